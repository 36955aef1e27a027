/*
 * Base class for the sensor controllers: it turns each raw message into a parsed reading through
 * the subclass's UpdateLatestData and forwards that reading to one registered callback, logging
 * every message at debug level first.
 */
using System;
using System.Threading;
using dorviVo.Base;

namespace dorviVo.SoleConnector.Controller
{
    public abstract class DataController : IDataController
    {
        private readonly ILogger mLogger;
        /// <summary>
        /// Replaced on each SetDataCallback call; while null, readings are still parsed and stored
        /// but not forwarded.
        /// </summary>
        private Action<bool, long, int[]> mDataCallback = null;

        protected abstract (bool rightSole, long timestamp, int[] data)? UpdateLatestData(string jsonData);
        private readonly SemaphoreSlim delegateSemaphoreRight = new SemaphoreSlim(1);
        private readonly SemaphoreSlim delegateSemaphoreLeft = new SemaphoreSlim(1);

        public DataController(ILogger logger)
        {
            mLogger = logger;
        }

        public void SetDataCallback(Action<bool, long, int[]> dataCallback)
        {
            mDataCallback = dataCallback;
        }

        public Action<bool, long, int[]> GetDataReceivedDelegate()
        {
            return mDataCallback;
        }

        public void DelegatedDataReceived(string data)
        {
            mLogger.Log($"DataReceived: {data}", LogTag.SoleConnector, LogLevel.Debug);

            var updatedData = UpdateLatestData(data);
            if (updatedData != null)
            {
                var isRightSole = updatedData.Value.rightSole;
                var semaphore = isRightSole ? delegateSemaphoreRight : delegateSemaphoreLeft;
                // Wait(0) does not block: while the callback for the same sole is still running, a
                // new reading for that sole is dropped rather than queued, and left and right
                // callbacks may run at the same time.
                if (semaphore.Wait(0))
                {
                    try
                    {
                        mDataCallback?.Invoke(updatedData.Value.rightSole, updatedData.Value.timestamp, updatedData.Value.data);
                    }
                    finally
                    {
                        semaphore.Release();
                    }
                }
            }
        }
    }
}
