/*
 * Drives a pair of soles through a serial BLE dongle. It scans for devices, connects and bonds,
 * subscribes to notifications, and runs recording, sync and file-collection commands through
 * mSIController. Raw dongle bytes enter through AddToSerialQueueCallback into a serial RX queue,
 * whose consumer thread hands them to the connection controller's parser. Attribute values come
 * back through ChannelRxQueue, where a second consumer routes them by attribute handle to message
 * or sync interpretation, readiness flags, or the pressure and accel worker pools. JSON that
 * mSIController produces reaches AnalyzeDataset, which completes whichever TaskCompletionSource
 * the waiting public method created; public operations serialize on mSemaphore, create their
 * completion sources before sending, and null them in finally. InitializeGarrovanInterface must
 * run before ConnectAsync, Dispose stops the worker pools, and ShutdownAsync disposes the
 * semaphores, so it has to be the last call on an instance.
 */
using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json;
using dorviVo.Base;
using dorviVo.Base.SoleConnector;
using dorviVo.Base.Utils;
using dorviVo.Ble;
using dorviVo.SoleConnector.Bluegiga.BLE.Events.ATTClient;
using dorviVo.SoleConnector.Bluegiga.BLE.Events.Connection;
using dorviVo.SoleConnector.Bluegiga.BLE.Events.GAP;
using dorviVo.SoleConnector.Bluegiga.BLE.Responses.Connection;
using dorviVo.SoleConnector.Bluegiga.BLE.Responses.GAP;
using dorviVo.SoleConnector.Bluegiga.BLE.Responses.SM;
using dorviVo.SoleConnector.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace dorviVo.SoleConnector.Controller
{
    /// <summary>
    /// Implements the sole controller on top of IConnectionController and reports its internal
    /// queue sizes through IQueueStatusProvider. An instance owns worker threads from construction
    /// until Dispose, plus two consumer threads that are started on demand and stopped by
    /// ShutdownAsync.
    /// </summary>
    public class BLEController : ISoleController, IDisposable, IQueueStatusProvider
    {
        /// <summary>
        /// Number of pressure worker threads, fixed at the processor count seen at construction.
        /// </summary>
        public readonly int PRESSURE_DATA_THREADS;
        /// <summary>
        /// Backlog cap for the pressure queue: the thread count, but never below 6. With 4
        /// processors that gives 4 workers and a cap of 6; with 8 processors it gives 8 and 8.
        /// </summary>
        public readonly int PRESSURE_DATA_QUEUE_LENGTH;
        /// <summary>
        /// Accel counterparts of the two pressure values, derived the same way from the processor
        /// count.
        /// </summary>
        public readonly int ACCEL_DATA_THREADS;
        public readonly int ACCEL_DATA_QUEUE_LENGTH;

        private readonly ILogger mLogger;
        /// <summary>
        /// Takes the raw message, pressure, accel and sync bytes through its Interpret methods and
        /// sends the Request and Query commands; the delegates registered in
        /// InitializeGarrovanInterface bring its output back into this class.
        /// </summary>
        private readonly IGarrovanInterfaceController mSIController;
        /// <summary>
        /// Owns the serial port adapter and the dongle commands. It also holds the completion
        /// sources for procedure, connection, blocking and ready replies, plus the channel and
        /// scan-response queues.
        /// </summary>
        private readonly IConnectionController mConnectionController;
        /// <summary>
        /// Per-stream data controllers: each one stores the caller's callback and supplies the
        /// delegate that mSIController invokes with decoded samples.
        /// </summary>
        private readonly IAcceleratorDataController mAcceleratorDataController;
        private readonly IPressureDataController mPressureDataController;
        private readonly IGyroDataController mGyroDataController;
        private readonly IMagnDataController mMagnDataController;
        /// <summary>
        /// Worker arrays, filled and started in the constructor and joined in Dispose.
        /// </summary>
        private readonly Thread[] mPressureDataThreads;
        private readonly Thread[] mAccelDataThreads;

        /// <summary>
        /// Handle of the current sole connection. DelegatedSendData uses it for every write and
        /// DisconnectAsync uses it to close the link; it is only assigned when step 1 of
        /// ConnectAsync reports a completed connection.
        /// </summary>
        private byte mConnection_Handle;
        /// <summary>
        /// Device chosen for ConnectAsync; firmware version and secondary address are written back
        /// into it during the connect.
        /// </summary>
        private ISoleDevice mSoleDevice;
        /// <summary>
        /// Attribute handles discovered for the sole's characteristics.
        /// ClientFindInformationCallback fills them during the connect, and the channel consumer
        /// and DelegatedSendData compare or use them afterwards.
        /// </summary>
        private GarrovanSole mGarrovanSole;
        /// <summary>
        /// Receives each matching scan result; set by StartScanningAsync and cleared by
        /// StopScanningAsync.
        /// </summary>
        private Action<ISoleDevice> mSoleDiscoveredCallback;
        /// <summary>
        /// Invoked by AnalyzeDataset for every status dataset; cleared by DisconnectAsync.
        /// </summary>
        private Action<ISoleDeviceStatus> mSoleDeviceStatusChangedCallback;
        /// <summary>
        /// Receives sync progress text such as "42 %" from the Record_Status branch of
        /// AnalyzeDataset.
        /// </summary>
        private Action<string> mLoadingProgressCallback;
        private Action mSyncFinished;
        private Action mSyncTimeout;
        /// <summary>
        /// One-shot timer that fires when no sync activity is seen for 15 s; see StartSyncAsync.
        /// </summary>
        private Timer mSyncWatchdog;
        /// <summary>
        /// Called with 1 for each sync packet and with the decoded sync info value; the value 2
        /// ends the sync.
        /// </summary>
        private Action<long> mSyncCallback;
        /// <summary>
        /// Invoked by the GRF branch of AnalyzeDataset; stored without taking the operation
        /// semaphore.
        /// </summary>
        private Action<bool, long, int, float, float, float> mGRFDataCallback;
        /// <summary>
        /// Reader over the latest JSON string; each AnalyzeDataset call replaces it.
        /// </summary>
        private JsonTextReader mJsonTextReader;
        /// <summary>
        /// Consumer task for scan responses, awaited by StopScanningAsync so that it can drain.
        /// </summary>
        private Task mScanHandler;
        /// <summary>
        /// Cache of the most recent status dataset; reset by DisconnectAsync.
        /// </summary>
        private ISoleDeviceStatus mLastKnownSoleDeviceStatus;

        /// <summary>
        /// Per-side, per-module recording flags. Null means no reply yet for the current request;
        /// the aggregate record status completes only once all eight are non-null.
        /// </summary>
        private bool? mSoleRightRecordPressureStatus;
        private bool? mSoleLeftRecordPressureStatus;
        private bool? mSoleRightRecordAccelerationStatus;
        private bool? mSoleLeftRecordAccelerationStatus;
        private bool? mSoleRightRecordGyroStatus;
        private bool? mSoleLeftRecordGyroStatus;
        private bool? mSoleRightRecordMagnStatus;
        private bool? mSoleLeftRecordMagnStatus;
        /// <summary>
        /// Per-side flash erase flags; DiscardDataAsync completes only when both become true.
        /// </summary>
        private bool? mSoleRightEraseStatus;
        private bool? mSoleLeftEraseStatus;

        /// <summary>
        /// Start of the current sync-rate window in Unix milliseconds, and the packets counted in
        /// that window. The Record_Status branch of AnalyzeDataset turns them into a rate and then
        /// starts a new window.
        /// </summary>
        private long syncStartTime;
        private long syncPacketCount;
        /// <summary>
        /// Set after the full sweep over connection numbers 0..255. ConnectAsync clears it when
        /// VerifySerialPort returns false, so the next close pass sweeps every number again.
        /// </summary>
        private bool mAllConnectionsClosed;

        private Thread mSerialPortRxQueueThread;
        /// <summary>
        /// Raw byte chunks from the serial port waiting for the parser thread. It is null while the
        /// handler is stopped, which makes AddToSerialQueueCallback log the bytes as dropped.
        /// </summary>
        private BlockingCollection<IEnumerable<byte>> mSerialPortRxQueue;
        /// <summary>
        /// Thread draining ChannelRxQueue; started once by StartChannelRxHandler.
        /// </summary>
        private Thread mChannelRxQueueThread;

        /// <summary>
        /// Lets a waiting operation give up on a disconnect: each waiting method races its reply
        /// against this task and nulls the field when it finishes.
        /// </summary>
        private TaskCompletionSource<DisconnectedEventArgs> mDisconnectedCompletion;
        /// <summary>
        /// File completions, created by StopDataCollectingAsync for each file it expects and
        /// completed by the matching Delegate...FileReceived callback.
        /// </summary>
        private TaskCompletionSource<byte[]> mPressureFileReceivedCompletion;
        private TaskCompletionSource<byte[]> mPressureCsvFileReceivedCompletion;
        private TaskCompletionSource<byte[]> mAccelFileReceivedCompletion;
        private TaskCompletionSource<byte[]> mAccelCsvFileReceivedCompletion;
        private TaskCompletionSource<byte[]> mGyroFileReceivedCompletion;
        private TaskCompletionSource<byte[]> mGyroCsvFileReceivedCompletion;
        private TaskCompletionSource<byte[]> mMagnFileReceivedCompletion;
        private TaskCompletionSource<byte[]> mMagnCsvFileReceivedCompletion;
        /// <summary>
        /// Reply completions completed from AnalyzeDataset. They are null when no call is waiting,
        /// which turns late or unsolicited replies into no-ops through the null-conditional
        /// TrySetResult calls.
        /// </summary>
        private TaskCompletionSource<ISoleDeviceStatus> mManualStatusRequestCompletion;
        private TaskCompletionSource<ISoleDeviceRecordStatus> mRecordStatusCompletion;
        /// <summary>
        /// Per-module, per-side completions that let StartRecordingAsync see which sole confirms
        /// first.
        /// </summary>
        private TaskCompletionSource<ISoleDeviceModuleStatus> mRecordRightPressureCompletion;
        private TaskCompletionSource<ISoleDeviceModuleStatus> mRecordLeftPressureCompletion;
        private TaskCompletionSource<ISoleDeviceModuleStatus> mRecordRightAccelCompletion;
        private TaskCompletionSource<ISoleDeviceModuleStatus> mRecordLeftAccelCompletion;
        private TaskCompletionSource<ISoleDeviceModuleStatus> mRecordRightGyroCompletion;
        private TaskCompletionSource<ISoleDeviceModuleStatus> mRecordLeftGyroCompletion;
        private TaskCompletionSource<ISoleDeviceModuleStatus> mRecordRightMagnCompletion;
        private TaskCompletionSource<ISoleDeviceModuleStatus> mRecordLeftMagnCompletion;
        private TaskCompletionSource<ISoleDeviceSyncStatus> mSyncStatusCompletion;
        private TaskCompletionSource<object> mFlashEraseStatusCompletion;
        /// <summary>
        /// Completed by the firmware branch of AnalyzeDataset with the two version arrays; only
        /// used during ConnectAsync step 5.
        /// </summary>
        private TaskCompletionSource<(int[] mcuVersion, int[] bleVersion)> mFirmwareVersionCompletion;
        private TaskCompletionSource<string> mSecondaryInfoCompletion;

        /// <summary>
        /// Connection handles opened by ConnectAsync. CloseAllConnectionsAsync copies and clears
        /// them under this list's lock.
        /// </summary>
        private readonly List<byte> mConnectionHandles = new List<byte>();
        /// <summary>
        /// Has no capacity of its own; HandleRxPressureData enforces PRESSURE_DATA_QUEUE_LENGTH
        /// before each Add.
        /// </summary>
        private readonly BlockingCollection<byte[]> mPressureDataQueue = new BlockingCollection<byte[]>();
        /// <summary>
        /// Cancelled only by Dispose; wakes workers blocked in Take and ends their loops.
        /// </summary>
        private readonly CancellationTokenSource mPressureDataThreadsCancellation = new CancellationTokenSource();
        private readonly BlockingCollection<byte[]> mAccelDataQueue = new BlockingCollection<byte[]>();
        private readonly CancellationTokenSource mAccelDataThreadsCancellation = new CancellationTokenSource();
        /// <summary>
        /// Serializes the public operations. Most of them take it with
        /// BLEConstants.SEMAPHORE_TIMEOUT_MS and throw TimeoutException if another call still holds
        /// it; the wait is synchronous and blocks the caller's thread for up to that time.
        /// </summary>
        private SemaphoreSlim mSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// These two guards make the starting and stopping of the two RX consumer threads mutually
        /// exclusive, so each handler is created at most once.
        /// </summary>
        private SemaphoreSlim mSerialPortRxQueueSemaphore = new SemaphoreSlim(1, 1);
        private SemaphoreSlim mChannelRxQueueSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// One permit per side. A GRF sample is dropped when the callback for the same side is
        /// still running.
        /// </summary>
        private readonly SemaphoreSlim grfDelegateSemaphoreRight = new SemaphoreSlim(1);
        private readonly SemaphoreSlim grfDelegateSemaphoreLeft = new SemaphoreSlim(1);

        /// <summary>
        /// Registers this class's find-information and serial-byte callbacks with the connection
        /// controller, then starts both worker pools at once. The workers block on empty queues
        /// until packets arrive and keep running until Dispose.
        /// </summary>
        public BLEController(ILogger logger,
            IAcceleratorDataController acceleratorDataController,
            IPressureDataController pressureDataController,
            IGyroDataController gyroDataController,
            IMagnDataController magnDataController,
            IGarrovanInterfaceController siController,
            IConnectionController connectionController)
        {
            mLogger = logger;
            mAcceleratorDataController = acceleratorDataController;
            mPressureDataController = pressureDataController;
            mGyroDataController = gyroDataController;
            mMagnDataController = magnDataController;
            mSIController = siController;
            mConnectionController = connectionController;

            // Both callbacks must be registered before any dongle traffic: discovered
            // characteristic handles and raw serial bytes reach this class only through them.
            mConnectionController.SetCallbacks(
                ClientFindInformationCallback,
                AddToSerialQueueCallback);

            PRESSURE_DATA_THREADS = Environment.ProcessorCount;
            PRESSURE_DATA_QUEUE_LENGTH = PRESSURE_DATA_THREADS >= 6 ? PRESSURE_DATA_THREADS : 6;

            ACCEL_DATA_THREADS = Environment.ProcessorCount;
            ACCEL_DATA_QUEUE_LENGTH = ACCEL_DATA_THREADS >= 6 ? ACCEL_DATA_THREADS : 6;

            mPressureDataThreads = new Thread[PRESSURE_DATA_THREADS];
            // New threads are foreground threads by default, so Dispose has to run before these
            // workers let the process end.
            for (var i = 0; i < PRESSURE_DATA_THREADS; i++)
            {
                var threadName = $"Pressure Data RX Worker {i}";
                // Each worker runs HandleRxPressureDataWorker until cancellation; its name appears
                // in that method's error log lines.
                mPressureDataThreads[i] = new Thread(HandleRxPressureDataWorker)
                {
                    Name = threadName,
                };
                mLogger.Log($"Start {threadName}", LogTag.Bluegiga, LogLevel.Info);
                mPressureDataThreads[i].Start();
            }

            mAccelDataThreads = new Thread[ACCEL_DATA_THREADS];
            for (var i = 0; i < ACCEL_DATA_THREADS; i++)
            {
                var threadName = $"Accel Data RX Worker {i}";
                mAccelDataThreads[i] = new Thread(HandleRxAccelDataWorker)
                {
                    Name = threadName,
                };
                mLogger.Log($"Start {threadName}", LogTag.Bluegiga, LogLevel.Info);
                mAccelDataThreads[i].Start();
            }
        }

        /// <summary>
        /// Cancelling the tokens makes Take throw OperationCanceledException in every blocked
        /// worker; the loop condition then fails and the thread ends, so each Join returns. The
        /// serial and channel consumer threads are not touched here; ShutdownAsync stops them.
        /// </summary>
        public void Dispose()
        {
            mPressureDataThreadsCancellation.Cancel();
            mAccelDataThreadsCancellation.Cancel();
            foreach (var thread in mPressureDataThreads)
            {
                thread.Join();
            }
            foreach (var thread in mAccelDataThreads)
            {
                thread.Join();
            }
        }

        /// <summary>
        /// Creates the serial RX queue and its consumer thread if they do not exist yet; a second
        /// call does nothing. Throws TimeoutException if the guard cannot be taken within
        /// SEMAPHORE_TIMEOUT_MS.
        /// </summary>
        private void StartRxHandler()
        {
            if (!mSerialPortRxQueueSemaphore.Wait(BLEConstants.SEMAPHORE_TIMEOUT_MS))
                throw new TimeoutException();

            try
            {
                // An existing queue means its consumer thread is already running.
                if (mSerialPortRxQueue != null)
                    return;

                Log("Serial RX Queue Created", LogLevel.Info);
                mSerialPortRxQueue = new BlockingCollection<IEnumerable<byte>>();

                // Bytes queued by AddToSerialQueueCallback reach ParseBytes only on this thread,
                // so it is started before callers await any dongle command.
                mSerialPortRxQueueThread = new Thread(() => SerialPortRxQueueConsumer())
                {
                    Name = "RxHandler"
                };

                mSerialPortRxQueueThread.Start();
            }
            finally
            {
                mSerialPortRxQueueSemaphore.Release();
            }
        }

        /// <summary>
        /// Marks the queue complete so the consumer's foreach drains what is left and returns, then
        /// joins that thread on the thread pool so the caller is not blocked. The guard is waited
        /// for without a timeout.
        /// </summary>
        private async Task StopRxHandlerAsync()
        {
            mSerialPortRxQueueSemaphore.Wait();

            try
            {
                try
                {
                    // Errors from CompleteAdding are ignored, and the field is nulled either way,
                    // so AddToSerialQueueCallback starts logging drops at once.
                    mSerialPortRxQueue?.CompleteAdding();
                }
                catch { }
                finally { mSerialPortRxQueue = null; }

                // Nothing to join when the handler was never started or is already stopped.
                if (mSerialPortRxQueueThread == null)
                    return;

                try
                {
                    await Task.Run(() => mSerialPortRxQueueThread.Join());
                }
                finally { mSerialPortRxQueueThread = null; }
            }
            finally
            {
                mSerialPortRxQueueSemaphore.Release();
            }
        }

        /// <summary>
        /// Runs on the RxHandler thread. The queue instance is fixed when the enumeration begins,
        /// so nulling the field later does not cut the loop short; the loop ends after
        /// CompleteAdding once every queued chunk has been parsed.
        /// </summary>
        private void SerialPortRxQueueConsumer()
        {
            foreach (var data in mSerialPortRxQueue.GetConsumingEnumerable())
            {
                mConnectionController.ParseBytes(data);
            }
        }

        /// <summary>
        /// Same start-once pattern for the attribute-value queue, which is stored on the connection
        /// controller rather than in this class.
        /// </summary>
        private void StartChannelRxHandler()
        {
            if (!mChannelRxQueueSemaphore.Wait(BLEConstants.SEMAPHORE_TIMEOUT_MS))
                throw new TimeoutException();

            try
            {
                if (mConnectionController.ChannelRxQueue != null)
                    return;

                Log("Serial Channel RX Queue Created", LogLevel.Info);
                // A fresh collection for each start, since StopChannelRxHandlerAsync completes and
                // discards the previous one.
                mConnectionController.ChannelRxQueue = new BlockingCollection<AttributeValueEventArgs>();

                mChannelRxQueueThread = new Thread(() => SerialPortChannelRxQueueConsumer())
                {
                    Name = "ChannelRxHandler"
                };

                mChannelRxQueueThread.Start();
            }
            finally
            {
                mChannelRxQueueSemaphore.Release();
            }
        }

        /// <summary>
        /// Mirror of StopRxHandlerAsync for the channel queue: complete it, null the property, then
        /// join the ChannelRxHandler thread off the caller's thread.
        /// </summary>
        private async Task StopChannelRxHandlerAsync()
        {
            mChannelRxQueueSemaphore.Wait();

            try
            {
                try
                {
                    mConnectionController.ChannelRxQueue?.CompleteAdding();
                }
                catch { }
                finally { mConnectionController.ChannelRxQueue = null; }

                if (mChannelRxQueueThread == null)
                    return;

                try
                {
                    await Task.Run(() => mChannelRxQueueThread.Join());
                }
                finally { mChannelRxQueueThread = null; }
            }
            finally
            {
                mChannelRxQueueSemaphore.Release();
            }
        }

        /// <summary>
        /// Loops until Dispose cancels. Take blocks until a packet arrives or the token is
        /// cancelled; an exception from InterpretPressureData is logged with the thread name, and
        /// the worker moves on to the next packet, so one bad packet cannot end the thread.
        /// </summary>
        private void HandleRxPressureDataWorker()
        {
            while (!mPressureDataThreadsCancellation.IsCancellationRequested)
            {
                try
                {
                    byte[] pressureDataBytes = mPressureDataQueue.Take(mPressureDataThreadsCancellation.Token);
                    mSIController.InterpretPressureData(pressureDataBytes);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    mLogger.Log($"pressure {Thread.CurrentThread.Name} {e.Message}", LogTag.Bluegiga, LogLevel.Error);
                }
            }
        }

        /// <summary>
        /// Drops a packet instead of blocking the channel consumer once the backlog reaches
        /// PRESSURE_DATA_QUEUE_LENGTH. With a cap of 6 and six packets still queued, the seventh is
        /// logged and discarded.
        /// </summary>
        private void HandleRxPressureData(byte[] pressureDataBytes)
        {
            if (mPressureDataQueue.Count >= PRESSURE_DATA_QUEUE_LENGTH)
            {
                mLogger.Log("all pressure data worker threads are busy, skip this packet", LogTag.Bluegiga, LogLevel.Info);
                return;
            }

            mPressureDataQueue.Add(pressureDataBytes);
        }

        /// <summary>
        /// Accel twin of the pressure worker, with the same cancellation and error handling.
        /// </summary>
        private void HandleRxAccelDataWorker()
        {
            while (!mAccelDataThreadsCancellation.IsCancellationRequested)
            {
                try
                {
                    byte[] accelDataBytes = mAccelDataQueue.Take(mAccelDataThreadsCancellation.Token);
                    mSIController.InterpretAccelerationData(accelDataBytes);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    mLogger.Log($"accel {Thread.CurrentThread.Name} {e.Message}", LogTag.Bluegiga, LogLevel.Error);
                }
            }
        }

        /// <summary>
        /// Accel twin of HandleRxPressureData, with the same drop rule against
        /// ACCEL_DATA_QUEUE_LENGTH.
        /// </summary>
        private void HandleRxAccelData(byte[] accelDataBytes)
        {
            if (mAccelDataQueue.Count >= ACCEL_DATA_QUEUE_LENGTH)
            {
                mLogger.Log("all accel data worker threads are busy, skip this packet", LogTag.Bluegiga, LogLevel.Info);
                return;
            }

            mAccelDataQueue.Add(accelDataBytes);
        }

        /// <summary>
        /// Dispatches each attribute value by comparing its handle with the handles found during
        /// the connect. Messages and sync data are interpreted on this thread, while pressure and
        /// accel are handed to the worker pools so their interpretation runs off this loop. Values
        /// from any other handle are ignored.
        /// </summary>
        private void SerialPortChannelRxQueueConsumer()
        {
            foreach (var data in mConnectionController.ChannelRxQueue.GetConsumingEnumerable())
            {
                if (data.atthandle.Equals(mGarrovanSole.att_handle_RX_primary_data))
                {
                    mSIController.InterpretMsgData(data.value);
                }
                else if (data.atthandle.Equals(mGarrovanSole.att_handle_RX_primary_pressure))
                {
                    HandleRxPressureData(data.value);
                }
                else if (data.atthandle.Equals(mGarrovanSole.att_handle_RX_primary_accel))
                {
                    HandleRxAccelData(data.value);
                }
                else if (data.atthandle.Equals(mGarrovanSole.att_handle_RX_primary_sync))
                {
                    mSIController.InterpretSyncData(data.value);
                }
                else if (data.atthandle.Equals(mGarrovanSole.att_handle_RX_primary_blocking))
                {
                    // A non-zero first byte means blocking. An empty value is ignored, so the
                    // waiting completion stays pending, and TrySetResult keeps a repeated
                    // notification from throwing once the completion is already set.
                    if (data.value.Length != 0)
                        mConnectionController
                            .BlockingCharacteristicValueCompletion
                            ?.TrySetResult(data.value[0] != 0);
                }
                else if (data.atthandle.Equals(mGarrovanSole.att_handle_RX_primary_rdy))
                {
                    // Same rule for the ready flag: a non-zero first byte means ready.
                    if (data.value.Length != 0)
                        mConnectionController.ReadyCharacteristicValueCompletion
                            ?.TrySetResult(data.value[0] != 0);
                }
            }
        }

        /// <summary>
        /// Hands this class's send, data, sync and log delegates to mSIController. ConnectAsync
        /// checks IsInitialized and throws if this has not run first.
        /// </summary>
        public void InitializeGarrovanInterface(
            string heatmapPath = null
        )
        {
            mSIController.Initialize(DelegatedSendData, DelegatedDataReceived, DelegatedSyncDataReceived, DelegatedLogMessageReceived);
        }

        public void DestroyGarrovanInterface()
        {
            mSIController.Destroy();
        }

        /// <summary>
        /// Prepares the dongle and starts discovery in this order: RX handlers, port check, dongle
        /// settings, a close pass over stale connections, scan parameters, the scan-response
        /// consumer and finally the discover command. Any failure disposes the serial port adapter
        /// and rethrows. Found devices reach soleDiscoveredCallback from the scan consumer task,
        /// not from the caller's thread.
        /// </summary>
        public async Task StartScanningAsync(string portName, Action<ISoleDevice> soleDiscoveredCallback)
        {
            mLogger.Log("> StartScanningAsync", LogTag.SoleConnector);

            if (!mSemaphore.Wait(BLEConstants.SEMAPHORE_TIMEOUT_MS))
                throw new TimeoutException();

            try
            {
                // Both consumers must run before the first dongle command, because replies travel
                // through these queues.
                StartChannelRxHandler();
                StartRxHandler();

                // The return value is ignored here; only ConnectAsync uses it, to force a full
                // close sweep.
                mConnectionController.VerifySerialPort(portName);
                mSoleDiscoveredCallback = soleDiscoveredCallback;

                await mConnectionController.InitDongleSettingsAsync().ConfigureAwait(false);
                // Clears connections left open by an earlier session before scanning; see
                // CloseAllConnectionsAsync.
                await CloseAllConnectionsAsync().ConfigureAwait(false);

                SetScanParametersEventArgs setScanParametersErgs = await mConnectionController.ConfigScanParameter();
                // A non-zero result is a dongle error code; it is turned into text for both the
                // log and the exception.
                if (setScanParametersErgs.result != 0)
                {
                    LogError("Could not set scan parameters", setScanParametersErgs.result);
                    throw new Exception("Could not set scan parameters: " + ErrorCodeToStringHelper.GetString(setScanParametersErgs.result));
                }

                // The queue and its consumer exist before the discover command is sent, so
                // responses that arrive immediately have somewhere to go.
                mConnectionController.ScanResponseQueue = new BlockingCollection<ScanResponseEventArgs>();
                mScanHandler = HandleScanAsync();
                DiscoverEventArgs discoverErgs = await mConnectionController.StartScanningForDevices();
                if (discoverErgs.result != 0)
                {
                    LogError("Could not start scanning", discoverErgs.result);
                    throw new Exception("Could not start scanning: " + ErrorCodeToStringHelper.GetString(discoverErgs.result));
                }
            }
            catch
            {
                mConnectionController.DisposeSerialPortAdapter();
                throw;
            }
            finally
            {
                mSemaphore.Release();
                mLogger.Log("< StartScanningAsync", LogTag.SoleConnector);
            }
        }

        /// <summary>
        /// On the first call, or again after ConnectAsync detects a reset dongle, sends a close for
        /// every connection number 0..255, which is 256 awaited calls. Every call also closes the
        /// handles this instance recorded. All responses are joined into one log line, such as
        /// connection=0x03 result=0x00~connection=0x04 result=0x00.
        /// </summary>
        private async Task CloseAllConnectionsAsync()
        {
            List<DisconnectEventArgs> responses = new List<DisconnectEventArgs>();

            mLogger.Log(">> CloseAllConnections", LogTag.SoleConnector);
            if (!mAllConnectionsClosed)
            {
                for (int i = 0; i <= 255; i++)
                {
                    mLogger.Log($"#### => Close Connection #{i} started", LogTag.SoleConnector,
                        LogLevel.Verbose);
                    responses.Add(await mConnectionController.CloseConnectionAsync(i));
                    mLogger.Log($"#### => Close Connection #{i} finished", LogTag.SoleConnector,
                        LogLevel.Verbose);
                }
                mAllConnectionsClosed = true;
            }

            // Copies and clears the list under its lock so that the awaited closes run without
            // holding it; a handle added meanwhile is kept for the next pass.
            List<byte> handles = new List<byte>();
            lock (mConnectionHandles)
            {
                handles.AddRange(mConnectionHandles);
                mConnectionHandles.Clear();
            }

            foreach (byte handle in handles)
            {
                mLogger.Log($"#### => Close old Connection #{handle} started", LogTag.SoleConnector,
                    LogLevel.Debug);
                responses.Add(await mConnectionController.CloseHandle(handle));
                mLogger.Log($"#### => Close old Connection #{handle} finished", LogTag.SoleConnector,
                    LogLevel.Debug);
            }

            // Fixed 200 ms pause after the last close, before the caller goes on to its next
            // dongle command.
            await Task.Delay(200).ConfigureAwait(false);

            string res = string.Join("~", responses.Select(r => $"connection=0x{r.connection:X2} result=0x{r.result:X2}"));
            mLogger.Log("<< CloseAllConnections | " + res, LogTag.SoleConnector);
        }

        /// <summary>
        /// Consumes scan responses on a pool thread until StopScanningAsync marks the queue
        /// complete. The returned task is kept in mScanHandler so that stop can await the drain.
        /// </summary>
        private Task HandleScanAsync()
        {
            return Task.Run(() =>
            {
                foreach (var item in mConnectionController.ScanResponseQueue.GetConsumingEnumerable())
                {
                    HandleFoundDevice(item);
                }
            });
        }

        /// <summary>
        /// Parses the advertising payload as a sequence of length-prefixed fields: one length byte,
        /// then that many bytes that start with a type byte. A device is reported only when the
        /// fields give the company ID first, the address second, and a name whose first three bytes
        /// match Sole_Identify_Right third.
        /// </summary>
        private void HandleFoundDevice(ScanResponseEventArgs scanResponseArgs)
        {
            List<byte[]> advert = new List<byte[]>();
            byte[] data = new byte[0];
            int length = 0;
            int indexOffset = 0;

            // Trace on bytes 02 01 06: at index 0, length becomes 2 and indexOffset becomes 1;
            // indexes 1 and 2 fill data[0] and data[1]; length reaches 0 and the field is
            // classified by data[0]. A zero length byte opens an empty field, so the following
            // byte is read as a new length.
            for (int i = 0; i < scanResponseArgs.data.Length; i++)
            {
                if (length == 0)
                {
                    length = scanResponseArgs.data[i];
                    data = new byte[scanResponseArgs.data[i]];
                    indexOffset = i + 1;
                }
                else
                {
                    data[i - indexOffset] = scanResponseArgs.data[i];
                    length = length - 1;

                    if (length == 0)
                    {
                        // Manufacturer field: bytes 1-2 are the company ID, and bytes 3-8 are the
                        // six-byte address, stored reversed.
                        if (data[0] == BLEConstants.MANUFACTURER_SPECIFIC_DATA)    // Data field Type
                        {
                            advert.Add(data.Skip(1).Take(2).ToArray());      // Manufacturer ID
                            advert.Add(data.Skip(3).Take(6).Reverse().ToArray());    // Mac address
                        }
                        else if (data[0] == BLEConstants.LOCAL_NAME)       // Data field Type
                        {
                            advert.Add(data.Skip(1).Take(9).ToArray());      // Device name
                        }

                    }
                }
            }


            // Because the checks are positional, a manufacturer field must come before the name
            // field; an advert that has only one of them, or has them in the other order, is
            // ignored.
            if (advert.Count >= 3 && advert[0].SequenceEqual(GarrovanConfig.Company_ID) && advert[2].Take(3).SequenceEqual(GarrovanConfig.Sole_Identify_Right))
            {
                // The identifier reverses the stored address back: stored bytes 66 55 44 33 22 11
                // give dongle-11:22:33:44:55:66. The list passed as the address keeps the stored
                // order, and the name is decoded as ASCII.
                mSoleDiscoveredCallback?.Invoke(new BleSoleDevice("dongle-" + string.Join(":", advert[1].Reverse().Select(b => b.ToString("x2"))), Encoding.ASCII.GetString(advert[2]), advert[1].ToList(), scanResponseArgs.address_type, scanResponseArgs.rssi));
            }
        }

        /// <summary>
        /// Completing the queue lets HandleScanAsync work through its remaining items. Awaiting
        /// that task before StopScanning means no discovery callback is still running when the
        /// dongle is told to stop.
        /// </summary>
        public async Task StopScanningAsync()
        {
            mLogger.Log("> StopScanningAsync", LogTag.SoleConnector);

            if (!mSemaphore.Wait(BLEConstants.SEMAPHORE_TIMEOUT_MS))
                throw new TimeoutException();

            try
            {
                mConnectionController.ScanResponseQueue.CompleteAdding();
                await mScanHandler.ConfigureAwait(false);
                mScanHandler = null;
                await mConnectionController.StopScanning();
            }
            catch
            {
                mConnectionController.DisposeSerialPortAdapter();
                throw;
            }
            finally
            {
                // Cleared even on failure, so any later scan result finds no callback; the
                // stop-scanning completion is reset for the next scan.
                mSoleDiscoveredCallback = null;
                mConnectionController.SetStopScanningCompletion(null);
                mSemaphore.Release();
                mLogger.Log("< StopScanningAsync", LogTag.SoleConnector);
            }
        }

        /// <summary>
        /// Connects and prepares one sole in numbered steps: connect, find the service and its
        /// characteristic handles, wait until the sole stops blocking, bond, wait until ready,
        /// subscribe to four notification streams, refresh the timestamp, read the firmware info
        /// and, optionally, the secondary address. Each step waits for the previous one to
        /// complete. Any exception disposes the serial port adapter and rethrows, and the finally
        /// block clears the connect completions whether or not the connect succeeded.
        /// </summary>
        public async Task ConnectAsync(string portName, ISoleDevice device, Action<ISoleDeviceStatus> soleDeviceStatusChangedCallback, Action connectionLostCallback)
        {
            mLogger.Log("> ConnectAsync", LogTag.SoleConnector);

            if (!mSemaphore.Wait(BLEConstants.SEMAPHORE_TIMEOUT_MS))
                throw new TimeoutException();

            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();

                // Replies reach AnalyzeDataset only through the delegates that
                // InitializeGarrovanInterface registers, so without them the firmware step could
                // never complete.
                if (!mSIController.IsInitialized())
                {
                    Debugger.Break();
                    throw new Exception("Garrovan interface was not initialized");
                }

                mSoleDevice = device;
                mSoleDeviceStatusChangedCallback = soleDeviceStatusChangedCallback;
                // Stored before any traffic so that a link lost during the remaining steps is
                // already reported.
                mConnectionController.SetConnectionLostCallback(connectionLostCallback);

                StartChannelRxHandler();
                StartRxHandler();

                if (!mConnectionController.VerifySerialPort(portName))
                {
                    //It seems like the dongle was rebooted/resettet before -> close all open connections
                    mAllConnectionsClosed = false;
                }

                await mConnectionController.InitDongleSettingsAsync().ConfigureAwait(false);
                await CloseAllConnectionsAsync().ConfigureAwait(false);

                mLogger.Log($"[Connect]: init completed ({sw.Elapsed.TotalMilliseconds}ms)", LogTag.BLEController);

                /* Step 1 */
                mLogger.Log("[Connect]: Start step 1", LogTag.BLEController);
                // Step 1 awaits the connection status; the address bytes are sent in the order
                // HandleFoundDevice stored them.
                StatusEventArgs statusErgs = await mConnectionController.ConnectToTarget(mSoleDevice.Address.ToArray(), mSoleDevice.AddressType);
                mLogger.Log($"[Connect]: Step 1 completed ({sw.Elapsed.TotalMilliseconds}ms)", LogTag.BLEController);

                /* Step 2 */
                mLogger.Log("[Connect]: Start step 2.1", LogTag.BLEController);
                // The flags form a bit set: the connected bit must be present, and other bits may
                // be set too. The new handle is recorded so that a later CloseAllConnectionsAsync
                // closes it.
                if ((statusErgs.flags & BLEConstants.CONNECTION_CONNECTED_COMPLETED) == BLEConstants.CONNECTION_CONNECTED_COMPLETED)
                {
                    mConnection_Handle = statusErgs.connection;
                    lock (mConnectionHandles)
                    {
                        mConnectionHandles.Add(mConnection_Handle);
                    }
                    mLogger.Log($"Connection handle: #{mConnection_Handle}", LogTag.BLEController);
                    // Starts the service search; its end is awaited through
                    // CompleteProcedureStatusTask, and ATT_Handlesearch_End must be above 0
                    // afterwards.
                    mConnectionController.SearchForPrimaryServiceUUID(statusErgs.connection);
                }
                else
                {
                    mLogger.Log("Could not connect", LogTag.BLEController, LogLevel.Warning);
                    throw new Exception("Could not connect");
                }
                ProcedureCompletedEventArgs procedureErgs = await mConnectionController.CompleteProcedureStatusTask();
                mLogger.Log($"[Connect]: Step 2.1 completed ({sw.Elapsed.TotalMilliseconds}ms)", LogTag.BLEController);

                mLogger.Log("[Connect]: Start step 2.2", LogTag.BLEController);
                if (procedureErgs.result == 0 && mConnectionController.ATT_Handlesearch_End > 0)
                {
                    // Starts characteristic discovery. ClientFindInformationCallback stores the
                    // handle for each UUID it recognises, and all seven handles are checked once
                    // the procedure completes.
                    mConnectionController.SearchForPrimaryUUID(procedureErgs.connection);
                }
                else
                {
                    Debugger.Break();
                    throw new Exception("Primary service UUID not found");
                }

                /* Step 2.2 */
                procedureErgs = await mConnectionController.CompleteProcedureStatusTask();
                // Zero is the unset value for every handle, so any missing characteristic fails
                // the connect here.
                if (procedureErgs.result != 0 ||
                    mGarrovanSole.att_handle_RX_primary_data == 0 ||
                    mGarrovanSole.att_handle_TX_primary_data == 0 ||
                    mGarrovanSole.att_handle_RX_primary_pressure == 0 ||
                    mGarrovanSole.att_handle_RX_primary_accel == 0 ||
                    mGarrovanSole.att_handle_RX_primary_blocking == 0 ||
                    mGarrovanSole.att_handle_RX_primary_rdy == 0 ||
                    mGarrovanSole.att_handle_RX_primary_sync == 0
                    )
                {
                    Debugger.Break();
                    throw new Exception("Not all handles found");
                }

                mLogger.Log($"[Connect]: Step 2.2 completed ({sw.Elapsed.TotalMilliseconds}ms)", LogTag.BLEController);

                /* Step 3 */
                mLogger.Log("[Connect]: Start step 3.1", LogTag.BLEController);
                // Polls the blocking characteristic every POLLING_DELAY_MS for up to 15 s,
                // delaying before each read. If the deadline passes while isBlocking is still
                // true, the loop ends and the connect fails with TimeoutException.
                bool isBlocking = true;
                var waitTimeout = DateTime.Now.AddMilliseconds(15 * 1000);
                do
                {
                    await Task.Delay(BLEConstants.POLLING_DELAY_MS).ConfigureAwait(false);
                    mLogger.Log($"bleSendCommand: ConnectAsync -> read blocking", LogTag.BLEController);
                    isBlocking = await mConnectionController.GetIsBlocking(procedureErgs.connection, mGarrovanSole.att_handle_RX_primary_blocking);
                }
                while (isBlocking && DateTime.Now < waitTimeout);

                if (isBlocking)
                {
                    Debugger.Break();
                    throw new TimeoutException("isBlocking timeout");
                }

                mLogger.Log($"[Connect]: Step 3.1 completed ({sw.Elapsed.TotalMilliseconds}ms)", LogTag.BLEController);

                mLogger.Log("[Connect]: Start step 3.2", LogTag.BLEController);
                // Bond attempts share one retry counter that starts at 2. On ERROR_OUT_OF_BONDS
                // the stored bonds are deleted before retrying, and a third such failure throws.
                // Any other error retries without deleting and allows four attempts in all: the
                // counter goes 2, 1, 0, -1, and the fourth failure throws.
                int retrysLeft = 2;
                bool succeded;
                do
                {
                    EncryptStartEventArgs bondingErgs = await mConnectionController.TryBondToSole(procedureErgs.connection);
                    if (bondingErgs.result == 0)
                    {
                        succeded = true;
                    }
                    else if (bondingErgs.result == BLEConstants.ERROR_OUT_OF_BONDS)
                    {
                        succeded = false;
                        if (retrysLeft <= 0)
                        {
                            Debugger.Break();
                            throw new Exception("Bonding failed too often");
                        }
                        --retrysLeft;

                        var deleteBondingErgs = await mConnectionController.SMDeleteBonding();
                        if (deleteBondingErgs.result != 0)
                        {
                            Debugger.Break();
                            throw new Exception("Deletion of bonding failed");
                        }
                    }
                    else
                    {
                        succeded = false;
                        if (retrysLeft < 0)
                        {
                            Debugger.Break();
                            throw new Exception("Bonding failed too often");
                        }
                        --retrysLeft;
                    }
                }
                while (!succeded);

                // The bond request's immediate result is followed by the connection status, which
                // carries the final bonding state. If that status is missing or reports failure,
                // the bonds are deleted before the exception is thrown.
                statusErgs = await mConnectionController.CompleteConnectionStatusTask();
                if (statusErgs == null || statusErgs.bonding == BLEConstants.DEVICE_BONDING_FAILURE)
                {
                    var deleteBondingErgs = await mConnectionController.SMDeleteBonding();
                    if (deleteBondingErgs.result != 0)
                    {
                        Debugger.Break();
                        throw new Exception("Deletion of bonding failed");
                    }
                    throw new Exception("Bonding failed in the long response");
                }
                mLogger.Log($"[Connect]: Step 3.2 completed ({sw.Elapsed.TotalMilliseconds}ms)", LogTag.BLEController);

                mLogger.Log($"[Connect]: Start step 3.3", LogTag.BLEController);
                // Same 15 s polling scheme as step 3.1, this time waiting for the ready flag to
                // turn true.
                bool isReady = true;
                waitTimeout = DateTime.Now.AddMilliseconds(15 * 1000);
                do
                {
                    await Task.Delay(BLEConstants.POLLING_DELAY_MS).ConfigureAwait(false);
                    mLogger.Log($"bleSendCommand: ConnectAsync -> read ready", LogTag.BLEController);
                    isReady = await mConnectionController.GetIsReady(procedureErgs.connection, mGarrovanSole.att_handle_RX_primary_rdy);
                }
                while (!isReady && DateTime.Now < waitTimeout);
                if (!isReady)
                {
                    Debugger.Break();
                    throw new TimeoutException("isReady timeout");
                }
                mLogger.Log($"[Connect]: Step 3.3 completed ({sw.Elapsed.TotalMilliseconds}ms)", LogTag.BLEController);
                /* Step 4 */
                mLogger.Log("[Connect]: Start step 4", LogTag.BLEController);

                // Stores the bonding value from the final connection status.
                mGarrovanSole.bonding_handle = statusErgs.bonding;

                // Each subscription writes to the characteristic handle plus Notify_handle_offset
                // and waits for its procedure to finish before the next one starts; a non-zero
                // result stops the connect. The order is data, pressure, accel, then sync.
                var rx_primary_data_notificationHandle = mGarrovanSole.att_handle_RX_primary_data + GarrovanConfig.Notify_handle_offset;
                mConnectionController.SubscribeToRXDataUUID(statusErgs.connection, (ushort)rx_primary_data_notificationHandle, "ProcedureStatus_SubscribeData");
                procedureErgs = await mConnectionController.CompleteProcedureStatusTask();
                mLogger.Log($"[Connect]: Step 4 completed ({sw.Elapsed.TotalMilliseconds}ms)", LogTag.BLEController);

                mLogger.Log("[Connect]: Start step 4.1", LogTag.BLEController);
                if (procedureErgs.result == 0)
                {
                    var rx_primary_pressure_notificationHandle = mGarrovanSole.att_handle_RX_primary_pressure + GarrovanConfig.Notify_handle_offset;
                    mConnectionController.SubscribeToRXDataUUID(statusErgs.connection, (ushort)rx_primary_pressure_notificationHandle, "ProcedureStatus_SubscribePressure");
                }
                else
                {
                    Debugger.Break();
                    throw new Exception("Could not subscribe to RX data UUID: " + ErrorCodeToStringHelper.GetString(procedureErgs.result));
                }
                procedureErgs = await mConnectionController.CompleteProcedureStatusTask();
                mLogger.Log($"[Connect]: Step 4.1 completed ({sw.Elapsed.TotalMilliseconds}ms)", LogTag.BLEController);

                mLogger.Log("[Connect]: Start step 4.1.2", LogTag.BLEController);
                if (procedureErgs.result == 0)
                {
                    var rx_primary_accel_notificationHandle = mGarrovanSole.att_handle_RX_primary_accel + GarrovanConfig.Notify_handle_offset;
                    mConnectionController.SubscribeToRXDataUUID(statusErgs.connection, (ushort)rx_primary_accel_notificationHandle, "ProcedureStatus_SubscribeAccel");
                }
                else
                {
                    Debugger.Break();
                    throw new Exception("Could not subscribe to RX data UUID: " + ErrorCodeToStringHelper.GetString(procedureErgs.result));
                }
                procedureErgs = await mConnectionController.CompleteProcedureStatusTask();
                mLogger.Log($"[Connect]: Step 4.1.2 completed ({sw.Elapsed.TotalMilliseconds}ms)", LogTag.BLEController);

                mLogger.Log("[Connect]: Start step 4.2", LogTag.BLEController);
                if (procedureErgs.result == 0)
                {
                    var rx_primary_sync_notificationHandle = mGarrovanSole.att_handle_RX_primary_sync + GarrovanConfig.Notify_handle_offset;
                    mConnectionController.SubscribeToRXDataUUID(statusErgs.connection, (ushort)rx_primary_sync_notificationHandle, "ProcedureStatus_SubscribeSync");
                }
                else
                {
                    Debugger.Break();
                    throw new Exception("Could not subscribe to RX sync UUID: " + ErrorCodeToStringHelper.GetString(procedureErgs.result));
                }
                procedureErgs = await mConnectionController.CompleteProcedureStatusTask();
                mLogger.Log($"[Connect]: Step 4.2 completed ({sw.Elapsed.TotalMilliseconds}ms)", LogTag.BLEController);

                // Checks the result of the last subscription, since no later step checks it.
                if (procedureErgs.result != 0)
                {
                    Debugger.Break();
                    throw new Exception("Could not subscribe to RX pressure UUID: " + ErrorCodeToStringHelper.GetString(procedureErgs.result));
                }

                mLogger.Log("[Connect]: Start step 4.3", LogTag.BLEController);
                // Sent without waiting for a reply.
                mSIController.RequestUpdateTimestamp();
                mLogger.Log($"[Connect]: Step 4.3 completed ({sw.Elapsed.TotalMilliseconds}ms)", LogTag.BLEController);

                /* Step 5 */
                mLogger.Log("[Connect]: Start step 5", LogTag.BLEController);
                // Created before the query is sent, so a quick reply handled by the firmware
                // branch of AnalyzeDataset already finds it; CompleteTask races it against a
                // disconnect.
                mFirmwareVersionCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<(int[] mcuVersion, int[] bleVersion)>("FirmwareVersion");
                mSIController.QueryFirmwareInfo();
                await CompleteTask(mFirmwareVersionCompletion.Task);

                // The task has already completed successfully here, so reading Result does not
                // block.
                mSoleDevice.SetFirmwareVersion(mFirmwareVersionCompletion.Task.Result);
                mLogger.Log($"[Connect]: Step 5 completed ({sw.Elapsed.TotalMilliseconds}ms)", LogTag.BLEController);

                /* Step 6 */
                mLogger.Log("[Connect]: Start step 6", LogTag.BLEController);
                // A shorter 2000 ms limit. A timeout here is logged and the connect still
                // succeeds, just without a secondary address.
                var timeout = 2000;
                mSecondaryInfoCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<string>(timeout, "SecondaryInfo");
                mSIController.QuerySecondaryInfo();

                try
                {
                    await CompleteTask(mSecondaryInfoCompletion.Task);
                    mSoleDevice.SetSecondaryMacAddress(mSecondaryInfoCompletion.Task.Result);
                    mLogger.Log($"[Connect]: Step 6 completed ({sw.Elapsed.TotalMilliseconds}ms)", LogTag.BLEController);
                }
                catch (TimeoutException)
                {
                    mLogger.Log($"[Connect]: Step 6 skipped - no sec info response within time limit of {timeout}ms ({sw.Elapsed.TotalMilliseconds}ms)", LogTag.BLEController);
                }

                sw.Stop();
            }
            catch (Exception e)
            {
                Debugger.Break();
                mLogger.Log("Exception in connect: " + e.Message, LogTag.BLEController);
                mConnectionController.DisposeSerialPortAdapter();
                throw;
            }
            finally
            {
                // Clearing every connect completion turns late replies into no-ops and lets the
                // next operation create fresh ones.
                mConnectionController.SetCompletionsNull();
                mDisconnectedCompletion = null;
                mFirmwareVersionCompletion = null;
                mSecondaryInfoCompletion = null;

                mSemaphore.Release();
                mLogger.Log("< ConnectAsync", LogTag.SoleConnector);
            }
        }

        // For Connect
        // Throws Exception on disconnects
        private async Task CompleteTask(Task taskToComplete)
        {
            // Reuses the existing disconnect completion or creates one;
            // RunContinuationsAsynchronously keeps the code that completes it from running this
            // method's continuation inline.
            if (mDisconnectedCompletion == null)
            {
                mDisconnectedCompletion = new TaskCompletionSource<DisconnectedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
            }

            // Awaiting the winner rethrows its fault, so a timed-out or failed reply surfaces here
            // with its own exception.
            var completedTask = await Task.WhenAny(taskToComplete, mDisconnectedCompletion.Task).ConfigureAwait(false);
            await completedTask.ConfigureAwait(false);

            // A disconnect that wins the race is logged with its reason code and turned into an
            // exception.
            if (completedTask == mDisconnectedCompletion.Task)
            {
                LogError("Disconnect event during connect", mDisconnectedCompletion.Task.Result.reason);
                throw new Exception("Disconnect event during connect");
            }
        }

        /// <summary>
        /// Clears the status callback and the cached status first, so nothing is reported during
        /// teardown, then closes mConnection_Handle. The handle stays in mConnectionHandles, so a
        /// later CloseAllConnectionsAsync sends it a close as well.
        /// </summary>
        public async Task DisconnectAsync()
        {
            mLogger.Log("> DisconnectAsync", LogTag.SoleConnector);

            if (!mSemaphore.Wait(BLEConstants.SEMAPHORE_TIMEOUT_MS))
                throw new TimeoutException();

            try
            {
                mSoleDeviceStatusChangedCallback = null;
                mLastKnownSoleDeviceStatus = null;
                await mConnectionController.DisconnectAsync(mConnection_Handle).ConfigureAwait(false);
            }
            catch
            {
                mConnectionController.DisposeSerialPortAdapter();
                throw;
            }
            finally
            {
                mDisconnectedCompletion = null;
                mSemaphore.Release();
                mLogger.Log("< DisconnectAsync", LogTag.SoleConnector);
            }
        }

        /// <summary>
        /// Resets all eight recording flags, sends one stop-all request and waits for the aggregate
        /// record status or a disconnect. Unlike StopRecordingAsync, no module is preset to false,
        /// so replies for every module on both sides are needed. A disconnect only logs and
        /// returns.
        /// </summary>
        public async Task CancelRecordingAsync()
        {
            mLogger.Log("> CancelRecordingAsync", LogTag.SoleConnector);

            if (!mSemaphore.Wait(BLEConstants.SEMAPHORE_TIMEOUT_MS))
                throw new TimeoutException();

            try
            {
                mSoleLeftRecordPressureStatus = null;
                mSoleRightRecordPressureStatus = null;
                mSoleLeftRecordAccelerationStatus = null;
                mSoleRightRecordAccelerationStatus = null;
                mSoleLeftRecordGyroStatus = null;
                mSoleRightRecordGyroStatus = null;
                mSoleLeftRecordMagnStatus = null;
                mSoleRightRecordMagnStatus = null;

                mDisconnectedCompletion = new TaskCompletionSource<DisconnectedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
                mRecordStatusCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<ISoleDeviceRecordStatus>("RecordStatus");

                mSIController.RequestStopAllRecording();

                var completedTask = await Task.WhenAny(mRecordStatusCompletion.Task, mDisconnectedCompletion.Task).ConfigureAwait(false);
                await completedTask.ConfigureAwait(false);

                if (completedTask == mDisconnectedCompletion.Task)
                {
                    LogError("Disconnect event during cancel recording", mDisconnectedCompletion.Task.Result.reason);
                    return;
                }

                // NoResult and SoleRecording become descriptive exceptions; Unexpected and any
                // unknown value call Debugger.Break and throw ArgumentOutOfRangeException.
                switch (mRecordStatusCompletion.Task.Result.CheckRecordStateStopped())
                {
                    case CheckRecordStateResult.NoResult:
                        throw new Exception("~~ Could not retrieve the recording status of both soles.");
                    case CheckRecordStateResult.SoleRecording:
                        throw new Exception("~~ One of the soles did not stop.");
                    case CheckRecordStateResult.Unexpected:
                    default:
                        Debugger.Break();
                        throw new ArgumentOutOfRangeException();
                    case CheckRecordStateResult.OK:
                        break;
                }
            }
            finally
            {
                mDisconnectedCompletion = null;
                mRecordStatusCompletion = null;
                mSemaphore.Release();
                mLogger.Log("< CancelRecordingAsync", LogTag.SoleConnector);
            }
        }

        /// <summary>
        /// Resets both erase flags, requests a flash erase and waits until both sides report
        /// erased. A disconnect that arrives first is logged and the method returns without error.
        /// </summary>
        public async Task DiscardDataAsync()
        {
            mLogger.Log("> DiscardDataAsync", LogTag.SoleConnector);

            if (!mSemaphore.Wait(BLEConstants.SEMAPHORE_TIMEOUT_MS))
                throw new TimeoutException();

            try
            {
                mSoleLeftEraseStatus = null;
                mSoleRightEraseStatus = null;

                mDisconnectedCompletion = new TaskCompletionSource<DisconnectedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
                // Completed with null by the Status_Flash branch of AnalyzeDataset once both flags
                // are true.
                mFlashEraseStatusCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout("FlashEraseStatus");

                mSIController.RequestEraseFlash();

                var completedTask = await Task.WhenAny(mFlashEraseStatusCompletion.Task, mDisconnectedCompletion.Task).ConfigureAwait(false);
                await completedTask.ConfigureAwait(false);

                if (completedTask == mDisconnectedCompletion.Task)
                {
                    LogError("Disconnect event during discard data", mDisconnectedCompletion.Task.Result.reason);
                    return;
                }
            }
            finally
            {
                mDisconnectedCompletion = null;
                mFlashEraseStatusCompletion = null;
                mSemaphore.Release();
                mLogger.Log("< DiscardDataAsync", LogTag.SoleConnector);
            }
        }

        /// <summary>
        /// Returns the next status dataset, or null when a disconnect wins the race. The same
        /// dataset also updates the cached status and fires the status-changed callback inside
        /// AnalyzeDataset.
        /// </summary>
        public async Task<ISoleDeviceStatus> RequestStatusAsync()
        {
            mLogger.Log("> RequestStatusAsync", LogTag.SoleConnector);

            if (!mSemaphore.Wait(BLEConstants.SEMAPHORE_TIMEOUT_MS))
                throw new TimeoutException();

            try
            {
                mDisconnectedCompletion = new TaskCompletionSource<DisconnectedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
                mManualStatusRequestCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<ISoleDeviceStatus>("ManualStatusRequest");

                mSIController.QueryStatusReport();

                // Same race as in CompleteTask: awaiting the winner rethrows a timeout raised by
                // the request completion.
                var completedTask = await Task.WhenAny(mManualStatusRequestCompletion.Task, mDisconnectedCompletion.Task).ConfigureAwait(false);
                await completedTask.ConfigureAwait(false);

                if (completedTask == mDisconnectedCompletion.Task)
                {
                    LogError("Disconnect event during request status", mDisconnectedCompletion.Task.Result.reason);
                    return null;
                }

                return mManualStatusRequestCompletion.Task.Result;
            }
            finally
            {
                mDisconnectedCompletion = null;
                mManualStatusRequestCompletion = null;
                mSemaphore.Release();
                mLogger.Log("< RequestStatusAsync", LogTag.SoleConnector);
            }
        }

        /// <summary>
        /// Resets the same eight flags as CancelRecordingAsync but sends a status query instead of
        /// a stop. It returns the aggregate once all eight flags are set, or null on a disconnect.
        /// </summary>
        public async Task<ISoleDeviceRecordStatus> RequestRecordStatusAsync()
        {
            mLogger.Log("> RequestRecordStatusAsync", LogTag.SoleConnector);

            if (!mSemaphore.Wait(BLEConstants.SEMAPHORE_TIMEOUT_MS))
                throw new TimeoutException();

            try
            {
                mSoleLeftRecordPressureStatus = null;
                mSoleRightRecordPressureStatus = null;
                mSoleLeftRecordAccelerationStatus = null;
                mSoleRightRecordAccelerationStatus = null;
                mSoleLeftRecordGyroStatus = null;
                mSoleRightRecordGyroStatus = null;
                mSoleLeftRecordMagnStatus = null;
                mSoleRightRecordMagnStatus = null;

                mDisconnectedCompletion = new TaskCompletionSource<DisconnectedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
                mRecordStatusCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<ISoleDeviceRecordStatus>("RecordStatus");

                mSIController.RequestAllStatuses();

                var completedTask = await Task.WhenAny(mRecordStatusCompletion.Task, mDisconnectedCompletion.Task).ConfigureAwait(false);
                await completedTask.ConfigureAwait(false);

                if (completedTask == mDisconnectedCompletion.Task)
                {
                    LogError("Disconnect event during request record status", mDisconnectedCompletion.Task.Result.reason);
                    return null;
                }

                return mRecordStatusCompletion.Task.Result;
            }
            finally
            {
                mDisconnectedCompletion = null;
                mRecordStatusCompletion = null;
                mSemaphore.Release();
                mLogger.Log("< RequestRecordStatusAsync", LogTag.SoleConnector);
            }
        }

        /// <summary>
        /// Completed from the sync-info branch of AnalyzeDataset, which maps 1 to synced, 2 to not
        /// synced and any other value to null.
        /// </summary>
        public async Task<ISoleDeviceSyncStatus> RequestSyncStatusAsync()
        {
            mLogger.Log("> RequestSyncStatusAsync", LogTag.SoleConnector);

            if (!mSemaphore.Wait(BLEConstants.SEMAPHORE_TIMEOUT_MS))
                throw new TimeoutException();

            try
            {
                mDisconnectedCompletion = new TaskCompletionSource<DisconnectedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
                mSyncStatusCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<ISoleDeviceSyncStatus>("SyncStatus");

                mSIController.QuerySyncStatus();

                var completedTask = await Task.WhenAny(mSyncStatusCompletion.Task, mDisconnectedCompletion.Task).ConfigureAwait(false);
                await completedTask.ConfigureAwait(false);


                if (completedTask == mDisconnectedCompletion.Task)
                {
                    LogError("Disconnect event during request record status", mDisconnectedCompletion.Task.Result.reason);
                    return null;
                }

                return mSyncStatusCompletion.Task.Result;
            }
            finally
            {
                mDisconnectedCompletion = null;
                mSyncStatusCompletion = null;
                mSemaphore.Release();
                mLogger.Log("< RequestSyncStatusAsync", LogTag.SoleConnector);
            }
        }

        /// <summary>
        /// Starts the enabled modules and measures how long each side takes to confirm. Disabled
        /// modules are preset to false, so the aggregate record status can complete on the enabled
        /// modules' replies alone. The procedure completion and all module completions are created
        /// before any request is sent.
        /// </summary>
        public async Task<IRecordingStartResult> StartRecordingAsync(IRecordConfiguration recordConfiguration, Action recordStartedRightCallback)
        {
            mLogger.Log("> StartRecordingAsync", LogTag.SoleConnector);

            if (!mSemaphore.Wait(BLEConstants.SEMAPHORE_TIMEOUT_MS))
                throw new TimeoutException();

            try
            {
                mConnectionController.ProcedureStatusCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<ProcedureCompletedEventArgs>("ProcedureStatus_StartRecording");

                mSoleLeftRecordPressureStatus = null;
                mSoleRightRecordPressureStatus = null;
                mSoleLeftRecordAccelerationStatus = null;
                mSoleRightRecordAccelerationStatus = null;
                mSoleLeftRecordGyroStatus = null;
                mSoleRightRecordGyroStatus = null;
                mSoleLeftRecordMagnStatus = null;
                mSoleRightRecordMagnStatus = null;

                mRecordStatusCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<ISoleDeviceRecordStatus>("RecordStatus");
                mRecordRightPressureCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<ISoleDeviceModuleStatus>("RecordRightPressure");
                mRecordLeftPressureCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<ISoleDeviceModuleStatus>("RecordLeftPressure");
                mRecordRightAccelCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<ISoleDeviceModuleStatus>("RecordRightAccel");
                mRecordLeftAccelCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<ISoleDeviceModuleStatus>("RecordLeftAccel");
                mRecordRightGyroCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<ISoleDeviceModuleStatus>("RecordRightGyro");
                mRecordLeftGyroCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<ISoleDeviceModuleStatus>("RecordLeftGyro");
                mRecordRightMagnCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<ISoleDeviceModuleStatus>("RecordRightMagn");
                mRecordLeftMagnCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<ISoleDeviceModuleStatus>("RecordLeftMagn");

                mLogger.Log("- StartRecordingAsync / requestUpdateTimestamp", LogTag.SoleConnector);
                mSIController.RequestUpdateTimestamp();

                // Reference time for both delays, taken after the timestamp request and before any
                // module start is sent.
                var recordStartTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();

                if (recordConfiguration.IsPressureActivated)
                {
                    mLogger.Log($"- StartRecordingAsync / requestRecordPressureStartInterval({recordConfiguration.PressureSamplePeriod})", LogTag.SoleConnector);
                    mSIController.RequestRecordPressureStartInterval(recordConfiguration.PressureSamplePeriod);
                }
                else
                {
                    mSoleLeftRecordPressureStatus = false;
                    mSoleRightRecordPressureStatus = false;
                }

                if (recordConfiguration.IsAccelerationActivated)
                {
                    mLogger.Log($"- StartRecordingAsync / requestRecordAccelStartInterval({recordConfiguration.AccelerationSamplePeriod})", LogTag.SoleConnector);
                    mSIController.RequestRecordAccelStartInterval(recordConfiguration.AccelerationSamplePeriod);
                }
                else
                {
                    mSoleLeftRecordAccelerationStatus = false;
                    mSoleRightRecordAccelerationStatus = false;
                }

                if (recordConfiguration.IsGyroActivated)
                {
                    mLogger.Log($"- StartRecordingAsync / requestRecordGyroStartInterval({recordConfiguration.GyroSamplePeriod})", LogTag.SoleConnector);
                    mSIController.RequestRecordGyroStartInterval(recordConfiguration.GyroSamplePeriod);
                }
                else
                {
                    mSoleLeftRecordGyroStatus = false;
                    mSoleRightRecordGyroStatus = false;
                }

                if (recordConfiguration.IsMagnActivated)
                {
                    mLogger.Log($"- StartRecordingAsync / requestRecordMagnStartInterval({recordConfiguration.MagnSamplePeriod})", LogTag.SoleConnector);
                    mSIController.RequestRecordMagnStartInterval(recordConfiguration.MagnSamplePeriod);
                }
                else
                {
                    mSoleLeftRecordMagnStatus = false;
                    mSoleRightRecordMagnStatus = false;
                }


                // Waits for the dongle's procedure acknowledgement, then opens a new sync-rate
                // window.
                await mConnectionController.ProcedureStatusCompletion.Task.ConfigureAwait(false);

                syncStartTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                syncPacketCount = 0;

                long recordRightEndTime = 0;
                long recordLeftEndTime = 0;

                // The side that confirms any module first decides the branch, and the right-start
                // callback fires as soon as the right side has confirmed. Example: with a start at
                // 1000 ms, a right confirmation at 1180 and a left one at 1250, the delays are 180
                // ms and 250 ms.
                var completedTask = await Task.WhenAny(mRecordRightPressureCompletion.Task, mRecordRightAccelCompletion.Task, mRecordLeftPressureCompletion.Task, mRecordLeftAccelCompletion.Task, mRecordLeftGyroCompletion.Task, mRecordRightGyroCompletion.Task, mRecordLeftMagnCompletion.Task, mRecordRightMagnCompletion.Task).ConfigureAwait(false);
                await completedTask.ConfigureAwait(false);

                if (completedTask == mRecordRightPressureCompletion.Task ||
                    completedTask == mRecordRightAccelCompletion.Task ||
                    completedTask == mRecordRightGyroCompletion.Task ||
                    completedTask == mRecordRightMagnCompletion.Task)
                {
                    recordRightEndTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                    recordStartedRightCallback?.Invoke();
                    completedTask = await Task.WhenAny(mRecordLeftPressureCompletion.Task, mRecordLeftAccelCompletion.Task, mRecordLeftGyroCompletion.Task, mRecordLeftMagnCompletion.Task).ConfigureAwait(false);
                    await completedTask.ConfigureAwait(false);
                    recordLeftEndTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                }
                else
                {
                    // The left side confirmed first, so its time is taken now, and the code then
                    // waits for any right confirmation.
                    recordLeftEndTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                    completedTask = await Task.WhenAny(mRecordRightPressureCompletion.Task, mRecordRightAccelCompletion.Task, mRecordRightGyroCompletion.Task, mRecordRightMagnCompletion.Task).ConfigureAwait(false);
                    await completedTask.ConfigureAwait(false);
                    recordRightEndTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                    recordStartedRightCallback?.Invoke();
                }

                // Completes only when AnalyzeDataset has all eight flags; see its record-status
                // branches.
                var record = await mRecordStatusCompletion.Task.ConfigureAwait(false);
                switch (record.CheckRecordStateRecording(recordConfiguration))
                {
                    case CheckRecordStateResult.NoResult:
                        throw new Exception("~~ Could not retrieve the recording status of both soles.");
                    case CheckRecordStateResult.SoleRecording:
                        throw new Exception("~~ One of the soles did not start.");
                    case CheckRecordStateResult.Unexpected:
                    default:
                        Debugger.Break();
                        throw new ArgumentOutOfRangeException();
                    case CheckRecordStateResult.OK:
                        break;
                };

                var recordDelayRight = recordRightEndTime - recordStartTime;
                var recordDelayLeft = recordLeftEndTime - recordStartTime;
                // Returns Guid.Empty as the identifier, together with the right end time and both
                // delays.
                return new RecordingStartResult(Guid.Empty, recordRightEndTime, recordDelayRight, recordDelayLeft);
            }
            finally
            {
                // Every recording completion is cleared, so replies after this point are dropped
                // by AnalyzeDataset.
                mConnectionController.ProcedureStatusCompletion = null;
                mRecordStatusCompletion = null;
                mRecordRightPressureCompletion = null;
                mRecordLeftPressureCompletion = null;
                mRecordRightAccelCompletion = null;
                mRecordLeftAccelCompletion = null;
                mRecordRightGyroCompletion = null;
                mRecordLeftGyroCompletion = null;
                mRecordRightMagnCompletion = null;
                mRecordLeftMagnCompletion = null;

                mSemaphore.Release();
                mLogger.Log("< StartRecordingAsync", LogTag.SoleConnector);
            }
        }

        /// <summary>
        /// Stops the enabled modules and waits first for the procedure acknowledgement, then for
        /// the aggregate status, with disabled modules preset to false as in StartRecordingAsync.
        /// The procedure result is checked only after the soles report stopped and a 100 ms pause
        /// has passed.
        /// </summary>
        public async Task StopRecordingAsync(IRecordConfiguration recordConfiguration)
        {
            mLogger.Log("> StopRecordingAsync", LogTag.SoleConnector);

            if (!mSemaphore.Wait(BLEConstants.SEMAPHORE_TIMEOUT_MS))
                throw new TimeoutException();

            try
            {
                mConnectionController.ProcedureStatusCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<ProcedureCompletedEventArgs>("ProcedureStatus_StopRecording");

                mSoleLeftRecordPressureStatus = null;
                mSoleRightRecordPressureStatus = null;
                mSoleLeftRecordAccelerationStatus = null;
                mSoleRightRecordAccelerationStatus = null;
                mSoleLeftRecordGyroStatus = null;
                mSoleRightRecordGyroStatus = null;
                mSoleLeftRecordMagnStatus = null;
                mSoleRightRecordMagnStatus = null;

                mRecordStatusCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<ISoleDeviceRecordStatus>("RecordStatus");

                if (recordConfiguration.IsPressureActivated)
                {
                    mLogger.Log("- StopRecordingAsync / requestRecordPressureStop", LogTag.SoleConnector);
                    mSIController.RequestRecordPressureStop();
                }
                else
                {
                    mSoleLeftRecordPressureStatus = false;
                    mSoleRightRecordPressureStatus = false;
                }

                if (recordConfiguration.IsAccelerationActivated)
                {
                    mLogger.Log("- StopRecordingAsync / requestRecordAccelStop", LogTag.SoleConnector);
                    mSIController.RequestRecordAccelStop();
                }
                else
                {
                    mSoleLeftRecordAccelerationStatus = false;
                    mSoleRightRecordAccelerationStatus = false;
                }

                if (recordConfiguration.IsGyroActivated)
                {
                    mLogger.Log("- StopRecordingAsync / requestRecordGyroStop", LogTag.SoleConnector);
                    mSIController.RequestRecordGyroStop();
                }
                else
                {
                    mSoleLeftRecordGyroStatus = false;
                    mSoleRightRecordGyroStatus = false;
                }

                if (recordConfiguration.IsMagnActivated)
                {
                    mLogger.Log("- StopRecordingAsync / requestRecordMagnStop", LogTag.SoleConnector);
                    mSIController.RequestRecordMagnStop();
                }
                else
                {
                    mSoleLeftRecordMagnStatus = false;
                    mSoleRightRecordMagnStatus = false;
                }

                // Its result is kept and judged only in the OK case below.
                var procedureErgs = await mConnectionController.ProcedureStatusCompletion.Task.ConfigureAwait(false);

                var record = await mRecordStatusCompletion.Task.ConfigureAwait(false);
                switch (record.CheckRecordStateStopped())
                {
                    case CheckRecordStateResult.NoResult:
                        throw new Exception("~~ Could not retrieve the recording status of both soles.");
                    case CheckRecordStateResult.SoleRecording:
                        throw new Exception("~~ One of the soles did not stop.");
                    case CheckRecordStateResult.Unexpected:
                    default:
                        Debugger.Break();
                        throw new ArgumentOutOfRangeException();
                    case CheckRecordStateResult.OK:
                        mLogger.Log("Waiting for 100ms", LogTag.BLEController);
                        await Task.Delay(100).ConfigureAwait(false);
                        mLogger.Log("Wait finished", LogTag.BLEController);

                        if (procedureErgs.result != 0)
                        {
                            throw new Exception("~~~ Could not stop recording: " + ErrorCodeToStringHelper.GetString(procedureErgs.result));
                        }
                        break;
                };
            }
            finally
            {
                mConnectionController.ProcedureStatusCompletion = null;
                mRecordStatusCompletion = null;

                mSemaphore.Release();
                mLogger.Log("< StopRecordingAsync", LogTag.SoleConnector);
            }
        }


        /// <summary>
        /// Registers file delegates for the enabled modules; StopDataCollectingAsync later waits
        /// for the files they deliver. On failure the delegates are removed again.
        /// </summary>
        public async Task StartDataCollectingAsync(IRecordConfiguration recordConfiguration)
        {
            mLogger.Log("> StartDataCollectingAsync", LogTag.SoleConnector);

            if (!mSemaphore.Wait(BLEConstants.SEMAPHORE_TIMEOUT_MS))
                throw new TimeoutException();

            try
            {
                mSIController.SetFileDelegates(
                    recordConfiguration.IsPressureActivated, DelegatedPressureFileReceived, DelegatePressureCsvFileReceived,
                    recordConfiguration.IsAccelerationActivated, DelegateAccelFileReceived, DelegateAccelCsvFileReceived,
                    recordConfiguration.IsGyroActivated,  DelegateGyroFileReceived, DelegateGyroCsvFileReceived,
                    recordConfiguration.IsMagnActivated,  DelegateMagnFileReceived, DelegateMagnCsvFileReceived
                );
            }
            catch
            {
                mSIController.CancelCollectingAndUnsetFileDelegates();
                throw;
            }
            finally
            {
                mSemaphore.Release();
                mLogger.Log("< StartDataCollectingAsync", LogTag.SoleConnector);
            }
        }

        /// <summary>
        /// Starts a sync that is guarded by a 15 s inactivity watchdog. The watchdog is created
        /// stopped, armed only after the sync start is acknowledged, and pushed back by every
        /// mSyncCallback call. Either the value 2 arrives and finished runs, or 15 s pass without a
        /// call and timeout runs; in both cases CleanupSync clears the sync state first.
        /// </summary>
        public async Task StartSyncAsync(Guid recordID, Action<string> loadingStatusCallback, Action finished, Action timeout)
        {
            mLogger.Log("> StartSyncAsync", LogTag.SoleConnector);

            if (!mSemaphore.Wait(BLEConstants.SEMAPHORE_TIMEOUT_MS))
                throw new TimeoutException();

            try
            {
                mLoadingProgressCallback = loadingStatusCallback;
                mSyncFinished = finished;
                mSyncTimeout = timeout;

                // A due time and period of -1 leave the timer stopped until Change arms it. The
                // callback copies mSyncTimeout before CleanupSync nulls it and then invokes the
                // copy; any exception on the timer thread is logged and swallowed.
                mSyncWatchdog = new Timer((object s) =>
                {
                    try
                    {
                        Action syncTimeout = mSyncTimeout;
                        CleanupSync();
                        syncTimeout?.Invoke();
                    }
                    catch
                    {
                        mLogger.Log("Sync watchdog timeout was swallowed.", LogTag.BLEController);
                    }
                }, null, -1, -1);

                // Invoked with 1 for each sync packet and with the sync info value from
                // AnalyzeDataset. Every call restarts the 15 s countdown; the value 2 disposes the
                // watchdog, waits 100 ms and then reports completion.
                mSyncCallback = (long syncInfo) =>
                {
                    mSyncWatchdog.Change(15 * 1000, -1);
                    if (syncInfo == 2)
                    {
                        mSyncWatchdog.Dispose();
                        mLogger.Log("Sync finished, stopped Sync-Watchdog.", LogTag.BLEController);

                        mLogger.Log("Waiting for 100ms", LogTag.BLEController);
                        // Blocks for 100 ms on whichever thread delivered the value 2.
                        Task.Delay(100).Wait();
                        mLogger.Log("Wait finished", LogTag.BLEController);

                        // The handler is copied before CleanupSync nulls the field, and invoked
                        // afterwards.
                        Action syncFinished = mSyncFinished;
                        CleanupSync();
                        syncFinished?.Invoke();
                    }
                };

                try
                {
                    // The procedure completion is scoped to this request and cleared even if the
                    // wait throws.
                    mConnectionController.ProcedureStatusCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<ProcedureCompletedEventArgs>("ProcedureStatus_StartSync");
                    mSIController.RequestSyncStart();
                    await mConnectionController.ProcedureStatusCompletion.Task.ConfigureAwait(false);
                }
                finally { mConnectionController.ProcedureStatusCompletion = null; }
                mSyncWatchdog.Change(15 * 1000, -1);
            }
            catch
            {
                // Any failure disposes the watchdog and drops the sync callbacks before
                // rethrowing.
                CleanupSync();
                throw;
            }
            finally
            {
                mSemaphore.Release();
                mLogger.Log("< StartSyncAsync", LogTag.SoleConnector);
            }
        }

        /// <summary>
        /// Sends a sync stop and waits for the dongle's procedure acknowledgement under the
        /// operation semaphore.
        /// </summary>
        public async Task CancelSyncAsync()
        {
            mLogger.Log("> CancelSyncAsync", LogTag.SoleConnector);

            if (!mSemaphore.Wait(BLEConstants.SEMAPHORE_TIMEOUT_MS))
                throw new TimeoutException();

            try
            {
                mConnectionController.ProcedureStatusCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<ProcedureCompletedEventArgs>("ProcedureStatus_CancelSync");
                mSIController.RequestSyncStop();
                await mConnectionController.ProcedureStatusCompletion.Task.ConfigureAwait(false);
            }
            finally
            {
                mConnectionController.ProcedureStatusCompletion = null;
                mSemaphore.Release();
                mLogger.Log("< CancelSyncAsync", LogTag.SoleConnector);
            }
        }

        /// <summary>
        /// Creates one file completion per expected file, tells mSIController to stop collecting,
        /// and waits for every file. The list is built in a fixed order and read back in the same
        /// order, so both blocks must test the same conditions. With pressure and gyro enabled in
        /// the DataLogger variant, the tasks are pressure, pressure csv, gyro, gyro csv, read with
        /// idx 0 to 3; outside that variant they are only pressure and gyro.
        /// </summary>
        public async Task<IRecordData> StopDataCollectingAsync(IRecordConfiguration recordConfiguration)
        {
            mLogger.Log("> StopDataCollectingAsync", LogTag.SoleConnector);

            if (!mSemaphore.Wait(BLEConstants.SEMAPHORE_TIMEOUT_MS))
                throw new TimeoutException();

            try
            {
                var tasks = new List<Task<byte[]>>();

                if (recordConfiguration.IsPressureActivated)
                {
                    mPressureFileReceivedCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<byte[]>("PressureFileReceived");
                    tasks.Add(mPressureFileReceivedCompletion.Task);

                    // Csv files are expected only in the DataLogger app variant.
                    if (SimpleIoc.Default.GetInstance<IAppVariant>().IsAppVariant(AppVariantType.DataLogger))
                    {
                        mPressureCsvFileReceivedCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<byte[]>("PressureCsvFileReceived");
                        tasks.Add(mPressureCsvFileReceivedCompletion.Task);
                    }
                }

                if (recordConfiguration.IsAccelerationActivated)
                {
                    mAccelFileReceivedCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<byte[]>("AccelFileReceived");
                    tasks.Add(mAccelFileReceivedCompletion.Task);

                    if (SimpleIoc.Default.GetInstance<IAppVariant>().IsAppVariant(AppVariantType.DataLogger))
                    {
                        mAccelCsvFileReceivedCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<byte[]>("AccelCsvFileReceived");
                        tasks.Add(mAccelCsvFileReceivedCompletion.Task);
                    }
                }

                if(recordConfiguration.IsGyroActivated)
                {
                    mGyroFileReceivedCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<byte[]>("GyroFileReceived");
                    tasks.Add(mGyroFileReceivedCompletion.Task);

                    if (SimpleIoc.Default.GetInstance<IAppVariant>().IsAppVariant(AppVariantType.DataLogger))
                    {
                        mGyroCsvFileReceivedCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<byte[]>("GyroCsvFileReceived");
                        tasks.Add(mGyroCsvFileReceivedCompletion.Task);
                    }
                }

                if(recordConfiguration.IsMagnActivated)
                {
                    mMagnFileReceivedCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<byte[]>("MagnFileReceived");
                    tasks.Add(mMagnFileReceivedCompletion.Task);

                    if (SimpleIoc.Default.GetInstance<IAppVariant>().IsAppVariant(AppVariantType.DataLogger))
                    {
                        mMagnCsvFileReceivedCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<byte[]>("MagnCsvFileReceived");
                        tasks.Add(mMagnCsvFileReceivedCompletion.Task);
                    }
                }

                // The completions exist before this call, so files delivered while it runs are not
                // lost.
                mSIController.StopCollectingAndUnsetFileDelegates();

                // Task.WhenAll keeps the results in task order whatever the arrival order, and one
                // failed or timed-out file faults the whole wait.
                var results = await Task.WhenAll(tasks).ConfigureAwait(false);

                byte[] pressureBytes = null,
                    pressureCsvBytes = null,
                    accelBytes = null,
                    accelCsvBytes = null,
                    gyroBytes = null,
                    gyroCsvBytes = null,
                    magnBytes = null,
                    magnCsvBytes = null;

                // Walks the results with the same conditions used when the list was built.
                int idx = 0;

                if (recordConfiguration.IsPressureActivated)
                {
                    pressureBytes = results[idx++];
                    if (SimpleIoc.Default.GetInstance<IAppVariant>().IsAppVariant(AppVariantType.DataLogger))
                    { pressureCsvBytes = results[idx++]; }
                }

                if (recordConfiguration.IsAccelerationActivated)
                {
                    accelBytes = results[idx++];
                    if (SimpleIoc.Default.GetInstance<IAppVariant>().IsAppVariant(AppVariantType.DataLogger))
                    { accelCsvBytes = results[idx++];}
                }

                if (recordConfiguration.IsGyroActivated)
                {
                    gyroBytes = results[idx++];
                    if (SimpleIoc.Default.GetInstance<IAppVariant>().IsAppVariant(AppVariantType.DataLogger))
                    { gyroCsvBytes = results[idx++]; }
                }

                if (recordConfiguration.IsMagnActivated)
                {
                    magnBytes = results[idx++];
                    if (SimpleIoc.Default.GetInstance<IAppVariant>().IsAppVariant(AppVariantType.DataLogger))
                    { magnCsvBytes = results[idx++]; }
                }

                return new RecordData(pressureBytes, pressureCsvBytes, accelBytes, accelCsvBytes, gyroBytes, gyroCsvBytes, magnBytes, magnCsvBytes);
            }
            catch
            {
                // On any failure, collection is cancelled and the file delegates are removed
                // before rethrowing.
                mSIController.CancelCollectingAndUnsetFileDelegates();
                throw;
            }
            finally
            {
                mSemaphore.Release();
                mLogger.Log("< StopDataCollectingAsync", LogTag.SoleConnector);
            }
        }

        /// <summary>
        /// Takes the operation semaphore without a timeout, disposes it and nulls it, then disposes
        /// the serial adapter. Each RX handler is stopped before its guard is taken for good and
        /// disposed; the stop has to come first because StopRxHandlerAsync and
        /// StopChannelRxHandlerAsync take the same guard.
        /// </summary>
        public async Task ShutdownAsync()
        {
            mLogger.Log("> ShutdownAsync", LogTag.SoleConnector);

            if (mSemaphore != null)
            {
                await mSemaphore.WaitAsync().ConfigureAwait(false);
                mSemaphore?.Dispose();
                mSemaphore = null;
            }

            mConnectionController.DisposeSerialPortAdapter();

            if (mSerialPortRxQueueSemaphore != null)
            {
                await StopRxHandlerAsync().ConfigureAwait(false);
                await mSerialPortRxQueueSemaphore.WaitAsync().ConfigureAwait(false);
                mSerialPortRxQueueSemaphore.Dispose();
                mSerialPortRxQueueSemaphore = null;
            }

            if (mChannelRxQueueSemaphore != null)
            {
                await StopChannelRxHandlerAsync().ConfigureAwait(false);
                await mChannelRxQueueSemaphore.WaitAsync().ConfigureAwait(false);
                mChannelRxQueueSemaphore.Dispose();
                mChannelRxQueueSemaphore = null;
            }

            mLogger.Log("< ShutdownAsync", LogTag.SoleConnector);
        }

        public async Task SetHeatmapActiveAsync(bool active)
        {
            mLogger.Log("> SetHeatmapActiveAsync", LogTag.SoleConnector);

            if (!mSemaphore.Wait(BLEConstants.SEMAPHORE_TIMEOUT_MS))
                throw new TimeoutException();

            try
            {
                mSIController.SetHeatmapActive(active);
            }
            finally
            {
                mSemaphore.Release();
                mLogger.Log("< SetHeatmapActiveAsync", LogTag.SoleConnector);
            }
        }

        /// <summary>
        /// Passes the caller's callback together with two forwarders that feed the primary and
        /// secondary heatmaps back into InvokeHeatmap, with true for primary and false for
        /// secondary.
        /// </summary>
        public async Task SetHeatmapDelegateAsync(Action<ISoleLiveHeatmapData> heatMapCallback)
        {
            mLogger.Log("> SetHeatmapDelegateAsync", LogTag.SoleConnector);

            if (!mSemaphore.Wait(BLEConstants.SEMAPHORE_TIMEOUT_MS))
                throw new TimeoutException();

            try
            {
                mSIController.SetHeatmapCallbackAndDelegates(heatMapCallback, DelegateHeatMapPrimaryReceived, DelegateHeatMapSecondaryReceived);
            }
            finally
            {
                mSemaphore.Release();
                mLogger.Log("< SetHeatmapDelegateAsync", LogTag.SoleConnector);
            }
        }

        /// <summary>
        /// Stores the callback in the pressure controller before taking the semaphore, then
        /// registers that controller's delegate with mSIController, so that decoded samples travel
        /// from mSIController to the pressure controller and then to the callback.
        /// </summary>
        public async Task SetPressureDataDelegateAsync(Action<bool, long, int[]> pressureDataCallback)
        {
            mLogger.Log("> SetPressureDataDelegateAsync", LogTag.SoleConnector);

            mPressureDataController.SetDataCallback(pressureDataCallback);

            if (!mSemaphore.Wait(BLEConstants.SEMAPHORE_TIMEOUT_MS))
                throw new TimeoutException();

            try
            {
                mSIController.SetPressureDataReceivedDelegate(
                    mPressureDataController.GetPressureDataReceivedDelegate());
            }
            finally
            {
                mSemaphore.Release();
                mLogger.Log("< SetPressureDataDelegateAsync", LogTag.SoleConnector);
            }
        }

        /// <summary>
        /// Accel version of the same two-stage wiring.
        /// </summary>
        public async Task SetAccelDataDelegateAsync(Action<bool, long, int[]> accelDataCallback)
        {
            mLogger.Log("> SetAccelDataDelegateAsync", LogTag.SoleConnector);

            mAcceleratorDataController.SetDataCallback(accelDataCallback);

            if (!mSemaphore.Wait(BLEConstants.SEMAPHORE_TIMEOUT_MS))
                throw new TimeoutException();

            try
            {
                mSIController.SetAccelDataReceivedDelegate(
                        mAcceleratorDataController.GetAccelDataReceivedDelegate());
            }
            finally
            {
                mSemaphore.Release();
                mLogger.Log("< SetAccelDataDelegateAsync", LogTag.SoleConnector);
            }
        }

        /// <summary>
        /// Gyro version of the same two-stage wiring.
        /// </summary>
        public async Task SetGyroDataDelegateAsync(Action<bool, long, int[]> gyroDataCallback)
        {
            mLogger.Log("> SetGyroDataDelegateAsync", LogTag.SoleConnector);

            mGyroDataController.SetDataCallback(gyroDataCallback);

            if (!mSemaphore.Wait(BLEConstants.SEMAPHORE_TIMEOUT_MS))
                throw new TimeoutException();

            try
            {
                mSIController.SetGyroDataReceivedDelegate(
                        mGyroDataController.GetGyroDataReceivedDelegate());
            }
            finally
            {
                mSemaphore.Release();
                mLogger.Log("< SetGyroDataDelegateAsync", LogTag.SoleConnector);
            }
        }

        /// <summary>
        /// Magn version of the same two-stage wiring.
        /// </summary>
        public async Task SetMagnDataDelegateAsync(Action<bool, long, int[]> magnDataCallback)
        {
            mLogger.Log("> SetMagnDataDelegateAsync", LogTag.SoleConnector);

            mMagnDataController.SetDataCallback(magnDataCallback);

            if (!mSemaphore.Wait(BLEConstants.SEMAPHORE_TIMEOUT_MS))
                throw new TimeoutException();

            try
            {
                mSIController.SetMagnDataReceivedDelegate(
                        mMagnDataController.GetMagnDataReceivedDelegate());
            }
            finally
            {
                mSemaphore.Release();
                mLogger.Log("< SetMagnDataDelegateAsync", LogTag.SoleConnector);
            }
        }

        /// <summary>
        /// Only stores the callback for the GRF branch of AnalyzeDataset; it takes no semaphore.
        /// </summary>
        public async Task SetGRFDataDelegateAsync(Action<bool, long, int, float, float, float> grfDataCallback)
        {
            mLogger.Log("> SetGRFDataDelegateAsync", LogTag.SoleConnector);

            mGRFDataCallback = grfDataCallback;

            mLogger.Log("< SetGRFDataDelegateAsync", LogTag.SoleConnector);
        }

        /// <summary>
        /// Starts or stops live pressure at the given interval and waits for the dongle's procedure
        /// acknowledgement.
        /// </summary>
        public async Task RequestLivePressureState(bool active, ushort interval)
        {
            mLogger.Log($"> {nameof(RequestLivePressureState)} ({active}, {interval})", LogTag.SoleConnector);

            if (!mSemaphore.Wait(BLEConstants.SEMAPHORE_TIMEOUT_MS))
                throw new TimeoutException();

            try
            {
                mConnectionController.ProcedureStatusCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<ProcedureCompletedEventArgs>("ProcedureStatus_LivePressure");
                mSIController.RequestStartOrStopLivePressure(active, interval);
                await mConnectionController.ProcedureStatusCompletion.Task.ConfigureAwait(false);
            }
            finally
            {
                mConnectionController.ProcedureStatusCompletion = null;
                mSemaphore.Release();
                mLogger.Log($"< {nameof(RequestLivePressureState)}", LogTag.SoleConnector);
            }
        }

        /// <summary>
        /// Accel twin of RequestLivePressureState.
        /// </summary>
        public async Task RequestLiveAccelState(bool active, ushort interval)
        {
            mLogger.Log($"> {nameof(RequestLiveAccelState)} ({active}, {interval})", LogTag.SoleConnector);

            if (!mSemaphore.Wait(BLEConstants.SEMAPHORE_TIMEOUT_MS))
                throw new TimeoutException();

            try
            {
                mConnectionController.ProcedureStatusCompletion = TimeoutHelper.CreateCompletionSourceWithTimeout<ProcedureCompletedEventArgs>("ProcedureStatus_LiveAccel");
                mSIController.RequestStartOrStopLiveAcceleration(active, interval);
                await mConnectionController.ProcedureStatusCompletion.Task.ConfigureAwait(false);
            }
            finally
            {
                mConnectionController.ProcedureStatusCompletion = null;
                mSemaphore.Release();
                mLogger.Log($"< {nameof(RequestLiveAccelState)}", LogTag.SoleConnector);
            }
        }

        /// <summary>
        /// Logs the values and forwards them without taking the operation semaphore. For instance,
        /// minimum values 10, 20, 30 are logged as {10 20 30 }, and an empty array as {}.
        /// </summary>
        public async Task ApplyHeatmapConfig(bool adaptiveMaxActive, int adaptiveMaxInitValue, bool adaptiveMinActive, int[] adaptiveMinInitValues)
        {
            var adaptiveMinInitValuesStr = "";
            foreach (var value in adaptiveMinInitValues)
            {
                adaptiveMinInitValuesStr += value.ToString() + " ";
            }
            mLogger.Log($"> {nameof(ApplyHeatmapConfig)} ({adaptiveMaxActive}, {adaptiveMaxInitValue}, {adaptiveMinActive}, {{{adaptiveMinInitValuesStr}}})", LogTag.SoleConnector);
            mSIController.SetHeatmapAdaptiveCalibration(adaptiveMaxActive, adaptiveMaxInitValue, adaptiveMinActive, adaptiveMinInitValues);
        }

        public async Task LoadDataContainerFile(byte[] containerBytes)
        {
            mSIController.LoadDataContainerFile(containerBytes);
        }

        public Tuple<string, ushort> GetRecordMetadata()
        {
            return mSIController.GetRecordMetadata();
        }

        /// <summary>
        /// Waits for the operation semaphore without a timeout, unlike most public methods.
        /// </summary>
        public async Task RequestFactoryReset()
        {
            await mSemaphore.WaitAsync();
            try
            {
                mSIController.RequestFactoryReset();
            }
            finally
            {
                mSemaphore.Release();
            }
        }

        /// <summary>
        /// Disposes the watchdog and clears the pressure, accel and gyro file completions and the
        /// sync callbacks. It is reached from the watchdog, the finish path and the failure path of
        /// StartSyncAsync.
        /// </summary>
        private void CleanupSync()
        {
            mSyncWatchdog?.Dispose();
            mPressureFileReceivedCompletion = null;
            mPressureCsvFileReceivedCompletion = null;
            mAccelFileReceivedCompletion = null;
            mAccelCsvFileReceivedCompletion = null;
            mGyroFileReceivedCompletion = null;
            mGyroCsvFileReceivedCompletion = null;
            mSyncFinished = null;
            mSyncTimeout = null;
            mSyncCallback = null;
            mLoadingProgressCallback = null;
        }

        /// <summary>
        /// Prefixes the current thread's name, such as RxHandler, so that log lines from the
        /// consumer threads can be told apart.
        /// </summary>
        private void Log(string message, LogLevel logLevel)
        {
            mLogger.Log($"{Thread.CurrentThread.Name} {message}", LogTag.BLEController, logLevel);
        }

        private void DelegatedLogMessageReceived(DrariDex.LogSeverityLevel severityLevel, string message)
        {
            Console.WriteLine($"LogMessageReceived: {message}");
            mLogger.Log($"LogMessageReceived: {message}", LogTag.BLEController);
        }

        /// <summary>
        /// Counts each packet for the rate computed in AnalyzeDataset and calls mSyncCallback with
        /// 1, which restarts the sync watchdog.
        /// </summary>
        private void DelegatedSyncDataReceived(string data)
        {
            syncPacketCount++;
            mSyncCallback?.Invoke(1);
        }

        /// <summary>
        /// Splits the hex dump into log lines of 1000 bytes; each full line ends with "-" to mark
        /// that it continues. For 2500 bytes the lines cover 0-999, 1000-1999 and 2000-2499; for
        /// 1000 bytes or fewer the loop is skipped and one line holds everything.
        /// </summary>
        private void LogBytes(byte[] bytes, LogTag tag, LogLevel level)
        {
            const int line_length = 1000;
            int i = 0;
            for (; i < bytes.Length - line_length; i += line_length)
                mLogger.Log(BitConverter.ToString(bytes, i, line_length) + "-", tag, level);
            mLogger.Log(BitConverter.ToString(bytes, i), tag, level);
        }

        /// <summary>
        /// Logs and dumps the file, then passes it to the waiting completion; with no call waiting,
        /// the file is only logged. Null data is dumped as empty and passed on as null.
        /// </summary>
        private void DelegatedPressureFileReceived(byte[] data)
        {
            mLogger.Log($"ReceivedPressureFile: {data?.Length} bytes", LogTag.BLEController, LogLevel.Info);
            LogBytes(data ?? Array.Empty<byte>(), LogTag.BLEController, LogLevel.Info);

            mPressureFileReceivedCompletion?.TrySetResult(data);
        }

        /// <summary>
        /// Csv dumps are logged at Debug level, the binary files at Info.
        /// </summary>
        private void DelegatePressureCsvFileReceived(byte[] data)
        {
            mLogger.Log($"ReceivedPressureCsvFile: {data?.Length} bytes", LogTag.BLEController, LogLevel.Info);
            LogBytes(data ?? Array.Empty<byte>(), LogTag.BLEController, LogLevel.Debug);

            mPressureCsvFileReceivedCompletion?.TrySetResult(data);
        }

        private void DelegateAccelFileReceived(byte[] data)
        {
            mLogger.Log($"ReceivedAccelFile: {data?.Length} bytes", LogTag.BLEController, LogLevel.Info);
            LogBytes(data ?? Array.Empty<byte>(), LogTag.BLEController, LogLevel.Info);

            mAccelFileReceivedCompletion?.TrySetResult(data);
        }

        private void DelegateAccelCsvFileReceived(byte[] data)
        {
            mLogger.Log($"ReceivedAccelCsvFile: {data?.Length} bytes", LogTag.BLEController, LogLevel.Info);
            LogBytes(data ?? Array.Empty<byte>(), LogTag.BLEController, LogLevel.Debug);

            mAccelCsvFileReceivedCompletion?.TrySetResult(data);
        }

        private void DelegateGyroFileReceived(byte[] data)
        {
            mLogger.Log($"ReceivedGyroFile: {data?.Length} bytes", LogTag.BLEController, LogLevel.Info);
            LogBytes(data ?? Array.Empty<byte>(), LogTag.BLEController, LogLevel.Info);

            mGyroFileReceivedCompletion?.TrySetResult(data);
        }

        private void DelegateGyroCsvFileReceived(byte[] data)
        {
            mLogger.Log($"ReceivedGyroCsvFile: {data?.Length} bytes", LogTag.BLEController, LogLevel.Info);
            LogBytes(data ?? Array.Empty<byte>(), LogTag.BLEController, LogLevel.Debug);

            mGyroCsvFileReceivedCompletion?.TrySetResult(data);
        }

        private void DelegateMagnFileReceived(byte[] data)
        {
            mLogger.Log($"ReceivedMagnFile: {data?.Length} bytes", LogTag.BLEController, LogLevel.Info);
            LogBytes(data ?? Array.Empty<byte>(), LogTag.BLEController, LogLevel.Info);

            mMagnFileReceivedCompletion?.TrySetResult(data);
        }

        private void DelegateMagnCsvFileReceived(byte[] data)
        {
            mLogger.Log($"ReceivedMagnCsvFile: {data?.Length} bytes", LogTag.BLEController, LogLevel.Info);
            LogBytes(data ?? Array.Empty<byte>(), LogTag.BLEController, LogLevel.Debug);

            mMagnCsvFileReceivedCompletion?.TrySetResult(data);
        }

        /// <summary>
        /// Writes outgoing bytes to the TX characteristic on the current connection, using the
        /// handles set during ConnectAsync.
        /// </summary>
        private void DelegatedSendData(byte[] data, byte length)
        {
            mConnectionController.DelegatedSendData(data, length, mConnection_Handle, mGarrovanSole.att_handle_TX_primary_data);
        }

        /// <summary>
        /// Every JSON string from mSIController is logged and then dispatched by AnalyzeDataset.
        /// </summary>
        private void DelegatedDataReceived(string data)
        {
            mLogger.Log($"DataReceived: {data}", LogTag.BLEController, LogLevel.Info);
            AnalyzeDataset(data);
        }

        /// <summary>
        /// Forwards the primary heatmap to InvokeHeatmap with true; the secondary forwarder below
        /// passes false.
        /// </summary>
        private async void DelegateHeatMapPrimaryReceived(byte[] rgba, uint length, uint width, uint height)
        {
            mSIController.InvokeHeatmap(true, rgba, length, width, height);
        }

        private async void DelegateHeatMapSecondaryReceived(byte[] rgba, uint length, uint width, uint height)
        {
            mSIController.InvokeHeatmap(false, rgba, length, width, height);
        }

        /// <summary>
        /// Reads the start of the JSON object and its first property name, then dispatches on that
        /// name to the matching AnalyzeDataHelper parser, with the reader positioned on that name.
        /// Each branch completes whichever waiting completion fits, so a dataset that no call is
        /// waiting for mostly has no effect. Status, sync info, sync progress and GRF data also
        /// feed callbacks, and unknown names are logged.
        /// </summary>
        public void AnalyzeDataset(string data)
        {
            mJsonTextReader = new JsonTextReader(new StringReader(data));
            mJsonTextReader.Read();
            mJsonTextReader.Read();

            if (mJsonTextReader.TokenType.Equals(JsonToken.PropertyName) && mJsonTextReader.Value.Equals(GarrovanConfig.Sync_Info_DataSet))
            {
                var syncInfo = AnalyzeDataHelper.AnalyzeSyncInfoDataset(mJsonTextReader);
                mSyncCallback?.Invoke(syncInfo);

                // 1 maps to synced, 2 to not synced, and any other value leaves the status null.
                if (mSyncStatusCompletion != null)
                {
                    bool? isSynced = null;
                    if (syncInfo == 1)
                        isSynced = true;
                    else if (syncInfo == 2)
                        isSynced = false;

                    mSyncStatusCompletion?.TrySetResult(new SoleDeviceSyncStatus(isSynced));
                }
            }
            else if (mJsonTextReader.TokenType.Equals(JsonToken.PropertyName) && mJsonTextReader.Value.Equals(GarrovanConfig.Status_DataSet))
            {
                // Completes a waiting manual status request, and always updates the cache and the
                // change callback.
                var status = AnalyzeDataHelper.AnalyzeStatusDataset(mJsonTextReader, true);
                mLastKnownSoleDeviceStatus = status;

                mManualStatusRequestCompletion?.TrySetResult(status);
                mSoleDeviceStatusChangedCallback?.Invoke(status);
            }
            else if (mJsonTextReader.TokenType.Equals(JsonToken.PropertyName) && mJsonTextReader.Value.Equals(GarrovanConfig.Record_Pressure_Status))
            {
                // Replies that arrive outside a record-status request are dropped and leave the
                // flags untouched.
                if (mRecordStatusCompletion == null)
                {
                    return;
                }

                var (leftSole, rightSole) = AnalyzeDataHelper.AnalyzeRecordStatus(mJsonTextReader);
                // A side missing from this reply keeps its earlier flag, which may still be null.
                if (leftSole != null)
                {
                    mSoleLeftRecordPressureStatus = leftSole;
                    mRecordLeftPressureCompletion?.TrySetResult(new SoleDeviceModuleStatus(mSoleLeftRecordPressureStatus));
                }
                if (rightSole != null)
                {
                    mSoleRightRecordPressureStatus = rightSole;
                    mRecordRightPressureCompletion?.TrySetResult(new SoleDeviceModuleStatus(mSoleRightRecordPressureStatus));
                }
                // All eight flags must be set. With only pressure enabled, the other six were
                // preset to false, so the second pressure reply completes the aggregate.
                if (mSoleLeftRecordPressureStatus != null &&
                    mSoleRightRecordPressureStatus != null &&
                    mSoleLeftRecordAccelerationStatus != null &&
                    mSoleRightRecordAccelerationStatus != null &&
                    mSoleLeftRecordGyroStatus != null &&
                    mSoleRightRecordGyroStatus != null &&
                    mSoleLeftRecordMagnStatus != null &&
                    mSoleRightRecordMagnStatus != null)
                {
                    mRecordStatusCompletion?.TrySetResult(
                        new SoleDeviceRecordStatus(
                            mSoleLeftRecordPressureStatus, mSoleRightRecordPressureStatus,
                            mSoleLeftRecordAccelerationStatus, mSoleRightRecordAccelerationStatus,
                            mSoleLeftRecordGyroStatus, mSoleRightRecordGyroStatus,
                            mSoleLeftRecordMagnStatus, mSoleRightRecordMagnStatus));
                }
            }
            else if (mJsonTextReader.TokenType.Equals(JsonToken.PropertyName) && mJsonTextReader.Value.Equals(GarrovanConfig.Record_Acceleration_Status))
            {
                // Same scheme as the pressure branch, applied to the acceleration flags and
                // completions.
                if (mRecordStatusCompletion == null)
                {
                    return;
                }

                var (leftSole, rightSole) = AnalyzeDataHelper.AnalyzeRecordStatus(mJsonTextReader);
                if (leftSole != null)
                {
                    mSoleLeftRecordAccelerationStatus = leftSole;
                    mRecordLeftAccelCompletion?.TrySetResult(new SoleDeviceModuleStatus(mSoleLeftRecordAccelerationStatus));
                }
                if (rightSole != null)
                {
                    mSoleRightRecordAccelerationStatus = rightSole;
                    mRecordRightAccelCompletion?.TrySetResult(new SoleDeviceModuleStatus(mSoleRightRecordAccelerationStatus));
                }
                if (mSoleLeftRecordPressureStatus != null &&
                    mSoleRightRecordPressureStatus != null &&
                    mSoleLeftRecordAccelerationStatus != null &&
                    mSoleRightRecordAccelerationStatus != null &&
                    mSoleLeftRecordGyroStatus != null &&
                    mSoleRightRecordGyroStatus != null &&
                    mSoleLeftRecordMagnStatus != null &&
                    mSoleRightRecordMagnStatus != null)
                {
                    mRecordStatusCompletion?.TrySetResult(
                        new SoleDeviceRecordStatus(
                            mSoleLeftRecordPressureStatus, mSoleRightRecordPressureStatus,
                            mSoleLeftRecordAccelerationStatus, mSoleRightRecordAccelerationStatus,
                            mSoleLeftRecordGyroStatus, mSoleRightRecordGyroStatus,
                            mSoleLeftRecordMagnStatus, mSoleRightRecordMagnStatus));
                }
            }
            else if (mJsonTextReader.TokenType.Equals(JsonToken.PropertyName) && mJsonTextReader.Value.Equals(GarrovanConfig.Record_Gyro_Status))
            {
                // Same scheme, applied to the gyro flags and completions.
                if (mRecordStatusCompletion == null)
                {
                    return;
                }

                var (leftSole, rightSole) = AnalyzeDataHelper.AnalyzeRecordStatus(mJsonTextReader);
                if (leftSole != null)
                {
                    mSoleLeftRecordGyroStatus = leftSole;
                    mRecordLeftGyroCompletion?.TrySetResult(new SoleDeviceModuleStatus(mSoleLeftRecordGyroStatus));
                }
                if(rightSole != null)
                {
                    mSoleRightRecordGyroStatus = rightSole;
                    mRecordRightGyroCompletion?.TrySetResult(new SoleDeviceModuleStatus(mSoleRightRecordGyroStatus));
                }
                if (mSoleLeftRecordPressureStatus != null &&
                    mSoleRightRecordPressureStatus != null &&
                    mSoleLeftRecordAccelerationStatus != null &&
                    mSoleRightRecordAccelerationStatus != null &&
                    mSoleLeftRecordGyroStatus != null &&
                    mSoleRightRecordGyroStatus != null &&
                    mSoleLeftRecordMagnStatus != null &&
                    mSoleRightRecordMagnStatus != null)
                {
                    mRecordStatusCompletion?.TrySetResult(
                        new SoleDeviceRecordStatus(
                            mSoleLeftRecordPressureStatus, mSoleRightRecordPressureStatus,
                            mSoleLeftRecordAccelerationStatus, mSoleRightRecordAccelerationStatus,
                            mSoleLeftRecordGyroStatus, mSoleRightRecordGyroStatus,
                            mSoleLeftRecordMagnStatus, mSoleRightRecordMagnStatus));
                }
            }
            else if (mJsonTextReader.TokenType.Equals(JsonToken.PropertyName) && mJsonTextReader.Value.Equals(GarrovanConfig.Record_Magn_Status))
            {
                // Same scheme, applied to the Magn flags and completions.
                if (mRecordStatusCompletion == null)
                {
                    return;
                }

                var (leftSole, rightSole) = AnalyzeDataHelper.AnalyzeRecordStatus(mJsonTextReader);
                if (leftSole != null)
                {
                    mSoleLeftRecordMagnStatus = leftSole;
                    mRecordLeftMagnCompletion?.TrySetResult(new SoleDeviceModuleStatus(mSoleLeftRecordMagnStatus));
                }
                if (rightSole != null)
                {
                    mSoleRightRecordMagnStatus = rightSole;
                    mRecordRightMagnCompletion?.TrySetResult(new SoleDeviceModuleStatus(mSoleRightRecordMagnStatus));
                }
                if (mSoleLeftRecordPressureStatus != null &&
                    mSoleRightRecordPressureStatus != null &&
                    mSoleLeftRecordAccelerationStatus != null &&
                    mSoleRightRecordAccelerationStatus != null &&
                    mSoleLeftRecordGyroStatus != null &&
                    mSoleRightRecordGyroStatus != null &&
                    mSoleLeftRecordMagnStatus != null &&
                    mSoleRightRecordMagnStatus != null)
                {
                    mRecordStatusCompletion?.TrySetResult(
                        new SoleDeviceRecordStatus(
                            mSoleLeftRecordPressureStatus, mSoleRightRecordPressureStatus,
                            mSoleLeftRecordAccelerationStatus, mSoleRightRecordAccelerationStatus,
                            mSoleLeftRecordGyroStatus, mSoleRightRecordGyroStatus,
                            mSoleLeftRecordMagnStatus, mSoleRightRecordMagnStatus));
                }
            }
            else if (mJsonTextReader.TokenType.Equals(JsonToken.PropertyName) && mJsonTextReader.Value.Equals(GarrovanConfig.Status_Flash))
            {
                if (mFlashEraseStatusCompletion == null)
                {
                    return;
                }

                // Each side may report in a separate dataset, and a flag keeps its value until the
                // next DiscardDataAsync resets it. Completion needs both flags true, so a false
                // report leaves the caller waiting until the completion times out.
                var (left, right) = AnalyzeDataHelper.AnalyzeFlashStatus(mJsonTextReader);
                if (left != null)
                {
                    mSoleLeftEraseStatus = left;
                }
                if (right != null)
                {
                    mSoleRightEraseStatus = right;
                }
                if (mSoleRightEraseStatus == true && mSoleLeftEraseStatus == true)
                {
                    mFlashEraseStatusCompletion?.TrySetResult(null);
                }
            }
            else if (mJsonTextReader.TokenType.Equals(JsonToken.PropertyName) && mJsonTextReader.Value.Equals(GarrovanConfig.Record_Status))
            {
                // The sync rate is counted over the window since the last progress report: 450
                // packets in 1500 ms give 450 * 1000 / 1500 = 300 Hz. Integer division drops
                // fractions, and a window of zero or less reports 0.
                var loadState = AnalyzeDataHelper.AnalyzeRecordStatusDataset(mJsonTextReader);

                var timeDifference = DateTimeOffset.Now.ToUnixTimeMilliseconds() - syncStartTime;
                var syncRate = timeDifference <= 0 ? 0 : syncPacketCount * 1000 / timeDifference ;
                mLogger.Log($"Sync Progress: {loadState} % {syncRate} hz {syncPacketCount} synced packets", LogTag.BLEController);
                syncStartTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                syncPacketCount = 0;

                mLoadingProgressCallback?.Invoke($"{loadState} %");
            }
            else if (mJsonTextReader.TokenType.Equals(JsonToken.PropertyName) && mJsonTextReader.Value.Equals(GarrovanConfig.FirmwareInfo_DataSet))
            {
                // Only ConnectAsync creates this completion, so firmware info outside a connect is
                // ignored.
                mFirmwareVersionCompletion?.TrySetResult(AnalyzeDataHelper.AnalyzeFirmwareInfoDataset(mJsonTextReader));
            }
            else if (mJsonTextReader.TokenType.Equals(JsonToken.PropertyName) && mJsonTextReader.Value.Equals(GarrovanConfig.SecondaryInfo_DataSet))
            {
                mSecondaryInfoCompletion?.TrySetResult(AnalyzeDataHelper.AnalyzeSecondaryInfoDataset(mJsonTextReader));
            }
            else if (mJsonTextReader.TokenType.Equals(JsonToken.PropertyName) && mJsonTextReader.Value.Equals(GarrovanConfig.GRF_Dataset))
            {
                mLogger.Log($"GRFDataReceived: {data}", LogTag.BLEController, LogLevel.Verbose);
                // Item1 selects the side, with true meaning right. Because Wait(0) does not block,
                // a sample for a side whose callback is still running on another thread is dropped
                // rather than queued.
                var grfData = AnalyzeDataHelper.DecodeJsonGRFData(mJsonTextReader);
                if (grfData != null)
                {
                    var semaphore = grfData.Value.Item1 ? grfDelegateSemaphoreRight : grfDelegateSemaphoreLeft;

                    if (semaphore.Wait(0))
                    {
                        mGRFDataCallback?.Invoke(grfData.Value.Item1, grfData.Value.Item2, grfData.Value.Item3, grfData.Value.Item4, grfData.Value.Item5, grfData.Value.Item6);
                        semaphore.Release();
                    }
                }
            }
            else
            {
                mLogger.Log($"Unknown JSON: {data}", LogTag.SoleConnector);
            }
        }

        /// <summary>
        /// Adds the calling file's name and source position, filled in by the caller-info
        /// attributes, plus the error code as text.
        /// </summary>
        private void LogError(string msg, ushort err, [CallerFilePath] string file = "", [CallerLineNumber] int lineNumber = 0)
        {
            mLogger.Log($"{Path.GetFileName(file)}:{lineNumber}: {msg}: {ErrorCodeToStringHelper.GetString(err)}", LogTag.BLEController, LogLevel.Error);
        }

        /// <summary>
        /// Reports each queue's current count under a fixed label, or null when that queue does not
        /// exist at the moment.
        /// </summary>
        IEnumerable<KeyValuePair<string, int?>> IQueueStatusProvider.GetQueueLengths()
        {
            yield return new KeyValuePair<string, int?>("BLEController.ChannelRxQueue", mConnectionController.ChannelRxQueue?.Count);
            yield return new KeyValuePair<string, int?>("BLEController.mPressureDataQueue", mPressureDataQueue?.Count);
            yield return new KeyValuePair<string, int?>("BLEController.mAccelDataQueue", mAccelDataQueue?.Count);
            yield return new KeyValuePair<string, int?>("BLEController.ScanResponseQueue", mConnectionController.ScanResponseQueue?.Count);
            yield return new KeyValuePair<string, int?>("BLEController.mSerialPortRxQueue", mSerialPortRxQueue?.Count);
        }

        /// <summary>
        /// Maps each discovered characteristic UUID to its handle field. Unknown UUIDs are ignored,
        /// and a repeated UUID overwrites the earlier handle.
        /// </summary>
        private void ClientFindInformationCallback(ushort chrhandle, byte[] uuid)
        {
            if (uuid.SequenceEqual(GarrovanConfig.UUID_Rx_Primary))
            {
                mGarrovanSole.att_handle_RX_primary_data = chrhandle;
            }
            else if (uuid.SequenceEqual(GarrovanConfig.UUID_Tx_Primary))
            {
                mGarrovanSole.att_handle_TX_primary_data = chrhandle;
            }
            else if (uuid.SequenceEqual(GarrovanConfig.UUID_Rx_Primary_Blocking))
            {
                mGarrovanSole.att_handle_RX_primary_blocking = chrhandle;
            }
            else if (uuid.SequenceEqual(GarrovanConfig.UUID_Rx_Primary_Pressure))
            {
                mGarrovanSole.att_handle_RX_primary_pressure = chrhandle;
            }
            else if (uuid.SequenceEqual(GarrovanConfig.UUID_Rx_Primary_Accel))
            {
                mGarrovanSole.att_handle_RX_primary_accel = chrhandle;
            }
            else if (uuid.SequenceEqual(GarrovanConfig.UUID_Rx_Primary_Rdy))
            {
                mGarrovanSole.att_handle_RX_primary_rdy = chrhandle;
            }
            else if (uuid.SequenceEqual(GarrovanConfig.UUID_Rx_Primary_Sync))
            {
                mGarrovanSole.att_handle_RX_primary_sync = chrhandle;
            }
        }

        /// <summary>
        /// Called by the connection controller with raw serial bytes. If the queue is null because
        /// the handler is stopped, the add is skipped and a warning is logged; if the queue is
        /// already marked complete, TryAdd throws, and the exception is caught and logged, so it
        /// never reaches the serial side.
        /// </summary>
        private void AddToSerialQueueCallback(List<byte> data)
        {
            try
            {
                mLogger.Log($"#### <= Received Bytes", LogTag.Bluegiga, LogLevel.Verbose);
                if (!(mSerialPortRxQueue?.TryAdd(data)).GetValueOrDefault())
                {
                    Log($"WARNING: Serial RX Data Received but could not be added to queue, Count: {mSerialPortRxQueue?.Count()}", LogLevel.Warning);
                }
            }
            catch
            {
                Log($"Serial RX Data Swallowed, Count: {mSerialPortRxQueue?.Count()}", LogLevel.Warning);
            }
        }
    }
}
