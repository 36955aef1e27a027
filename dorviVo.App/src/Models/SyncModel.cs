/*
 * Runs sync requests one at a time on a dedicated background thread. RequestSync queues a request
 * and signals the run event, and the thread is also woken when the sole model enters its idle
 * state or a cancellation is requested. On each wake-up the thread peeks at the head of the queue
 * and blocks on SyncAsync. It removes the request only once the sync has finished or been
 * canceled, so a start that fails leaves the request queued for a retry. The queue and the
 * IsSyncing flag are changed only under mLock, and ShutDownAsync must follow Initialize because it
 * joins the thread that Initialize starts.
 */
using GalaSoft.MvvmLight.Ioc;
using dorviVo.Base;
using dorviVo.Base.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace dorviVo.App.Models
{
    /// <summary>
    /// Pairs a request id with its own cancellation source and a completion that the sync thread
    /// sets after the request has left the queue.
    /// </summary>
    class SyncRequest
    {
        public SyncRequest(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; } = Guid.Empty;

        public CancellationTokenSource Cancellation { get; } = new CancellationTokenSource();

        /// <summary>
        /// RunContinuationsAsynchronously keeps code that awaits this task from running inline on
        /// the sync thread when TrySetResult is called.
        /// </summary>
        public TaskCompletionSource<object> Completion { get; } = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    class SyncModel : BaseModel, IDisposable, IQueueStatusProvider
    {
        private readonly object mLock = new object();
        private Thread mThread = null;
        private ManualResetEventSlim mShutdownEvent = new ManualResetEventSlim();
        /// <summary>
        /// Auto-reset, so several Set calls made before the thread waits collapse into one wake-up,
        /// and each wake-up handles at most the head request.
        /// </summary>
        private AutoResetEvent mRunEvent = new AutoResetEvent(false);
        /// <summary>
        /// A request stays queued while its sync runs and is removed only after the sync ends,
        /// which lets CancelSyncAsync still find the running request.
        /// </summary>
        private Queue<SyncRequest> mSyncRequests = new Queue<SyncRequest>();
        private ILogger mLogger = null;

        /// <summary>
        /// Outcome of one SyncAsync call; only StartFailed leaves the request in the queue and
        /// schedules a retry.
        /// </summary>
        private enum SyncResultEnum
        {
            StartFailed,
            Canceled,
            Finished
        };

        public event Action SyncFinished;

        /// <summary>
        /// mLogger is set before the thread starts because the thread logs right away; the thread
        /// is running before idle notifications can signal it.
        /// </summary>
        public override void Initialize()
        {
            mLogger = SimpleIoc.Default.GetInstance<ILogger>();

            mThread = new Thread(ThreadFunction);
            mThread.Name = @"SyncThread";
            mThread.Start();

            SimpleIoc.Default.GetInstance<SoleModel>().IdleStateEntered += OnIdleStateEntered;
        }

        /// <summary>
        /// Unsubscribes first so idle notifications stop signalling, then sets the shutdown event
        /// and blocks until the thread has returned.
        /// </summary>
        public override Task ShutDownAsync()
        {
            SimpleIoc.Default.GetInstance<SoleModel>().IdleStateEntered -= OnIdleStateEntered;

            // Send shut down signal
            mShutdownEvent.Set();

            // Wait until thread terminates
            mThread.Join();

            // Disposing only after Join means the sync thread no longer waits on the events; a
            // pending retry thread may still touch mRunEvent and tolerates that.
            Dispose();

            return Task.FromResult((object)null);
        }

        public void Dispose()
        {
            mShutdownEvent?.Dispose();
            mRunEvent?.Dispose();

            mShutdownEvent = null;
            mRunEvent = null;
        }

        private void ThreadFunction()
        {
            var sm = SimpleIoc.Default.GetInstance<Utils.StateManager.StateManager>();

            while (true)
            {
                // Wait until run event or shutdown event is set
                mLogger.Log(@"SyncThread going to sleep.", LogTag.SyncModel);
                // WaitAny returns the index of the signalled handle, and if both are set it
                // returns the lower one, so shutdown wins over pending work.
                var result = WaitHandle.WaitAny(new WaitHandle[] { mShutdownEvent.WaitHandle, mRunEvent });
                switch (result)
                {
                    case 0:
                        mLogger.Log(@"SyncThread shutting down.", LogTag.SyncModel);
                        return;
                    case 1:
                        mLogger.Log(@"SyncThread woke up.", LogTag.SyncModel);
                        break;
                    default:
                        Debugger.Break();
                        throw new Exception("Unexpected wait result.");
                }

                // Get next sync request
                SyncRequest syncRequest;
                lock (mLock)
                {
                    // Wake-ups from the idle state or from a cancel can arrive with an empty
                    // queue; the thread then simply waits again.
                    if (!mSyncRequests.Any())
                    {
                        mLogger.Log(@"SyncThread found no syncRequest in queue.", LogTag.SyncModel);

                        continue;
                    }

                    // Peek rather than Dequeue, so the request stays visible to CancelSyncAsync
                    // during the sync.
                    syncRequest = mSyncRequests.Peek();
                }

                try
                {
                    mLogger.Log(@"SyncThread trying to start sync.", LogTag.SyncModel);
                    // Result blocks this dedicated thread until the sync ends; any exception
                    // arrives wrapped in an AggregateException and lands in the catch below.
                    SyncResultEnum syncResult = SyncAsync(syncRequest).Result;
                    switch (syncResult)
                    {
                        case SyncResultEnum.StartFailed:
                            mLogger.Log(@"SyncThread failed to start sync.", LogTag.SyncModel);
                            // A short-lived thread sets the run event after one second so the same
                            // head request is tried again; it ignores ObjectDisposedException
                            // because shutdown may dispose the event meanwhile.
                            new Thread(() => { Thread.Sleep(1000); try { mRunEvent?.Set(); } catch (ObjectDisposedException) { } })
                            { Name = @"SyncRetryThread" }.Start();
                            continue;
                        case SyncResultEnum.Canceled:
                            mLogger.Log(@"SyncThread finished witch result 'Canceled'.", LogTag.SyncModel);
                            break;
                        case SyncResultEnum.Finished:
                            mLogger.Log(@"SyncThread finished witch result 'Finished'.", LogTag.SyncModel);
                            sm.IsSavePossible = true;
                            break;
                        default:
                            Debugger.Break();
                            throw new Exception("Unexpected sync result.");
                    }
                }
                catch
                {
                    // A sync that threw keeps its request at the head of the queue and schedules
                    // no retry, so it runs again only on the next signal.
                    Debugger.Break();
                    continue;
                }

                // Removes the finished or canceled head request and clears IsSyncing under the
                // same lock that RequestSync uses to set it.
                lock (mLock)
                {
                    // Way to late to react on cancellation, so removing it here.
                    mSyncRequests.Dequeue();
                    mLogger.Log(@"SyncThread removed syncRequest from queue.", LogTag.SyncModel);

                    sm.IsSyncing = false;
                }

                // Notify about finished sync
                SyncFinished?.Invoke();

                // Completed last, so callers awaiting CancelSyncAsync resume only after the queue
                // and the SyncFinished handlers are done.
                syncRequest.Completion.TrySetResult(null);
            }
        }

        /// <summary>
        /// Entering the idle state wakes the sync thread, which picks up any request that was
        /// queued or left over from a failed start.
        /// </summary>
        private void OnIdleStateEntered()
        {
            mLogger.Log(nameof(OnIdleStateEntered), LogTag.SyncModel);

            mRunEvent.Set();
        }

        /// <summary>
        /// Stops the live heatmap, starts the sync, and then waits for either the sync's completion
        /// callback or the request's cancellation. Start errors map to StartFailed, cancellation
        /// maps to Canceled after asking the sole model to cancel, and other errors are rethrown.
        /// </summary>
        private async Task<SyncResultEnum> SyncAsync(SyncRequest syncRequest)
        {
            var sm = SimpleIoc.Default.GetInstance<SoleModel>();

            // A request canceled before it started skips the sync entirely, yet the thread still
            // dequeues and completes it.
            if (syncRequest.Cancellation.Token.IsCancellationRequested) return SyncResultEnum.Canceled;

            // Set up task completion source
            var syncCompletion = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);

            // Cancellation at any later point faults syncCompletion with a cancellation, which
            // turns the await below into the Canceled branch.
            syncRequest.Cancellation.Token.Register(() => { syncCompletion.TrySetCanceled(); });

            try
            {
                // Stop live heatmap before starting sync
                mLogger.Log(@"SyncThread StopLiveHeatmapAsync.", LogTag.SyncModel);
                await sm.StopLiveHeatmapAsync(Utils.RecordHelper.GetLiveHeatmapConfiguration()).ConfigureAwait(false);

                // Start sync
                mLogger.Log(@"SyncThread StartSyncAsync.", LogTag.SyncModel);
                // The callback completes syncCompletion; StartSyncAsync returning only means the
                // sync was started, not that it has finished.
                await sm.StartSyncAsync(syncRequest.Guid, () => { syncCompletion.TrySetResult(null); }).ConfigureAwait(false);
            }
            catch
            {
                // Failed to start sync
                return SyncResultEnum.StartFailed;
            }

            mLogger.Log(@"SyncThread waiting for sync to finish.", LogTag.SyncModel);
            try
            {
                // Wait for sync to finish
                await syncCompletion.Task.ConfigureAwait(false);
                return SyncResultEnum.Finished;
            }
            catch (OperationCanceledException)
            {
                // Sync was canceled
                await sm.CancelSyncAsync().ConfigureAwait(true);
                return SyncResultEnum.Canceled;
            }
            catch
            {
                Debugger.Break();
                throw;
            }
        }

        /// <summary>
        /// Every request gets Guid.Empty, so CancelSyncAsync treats the first of them as the one to
        /// cancel.
        /// </summary>
        public void RequestSync()
        {
            mLogger.Log(nameof(RequestSync), LogTag.SyncModel);

            lock (mLock)
            {
                SimpleIoc.Default.GetInstance<Utils.StateManager.StateManager>().IsSyncing = true;
                mSyncRequests.Enqueue(new SyncRequest(Guid.Empty));
                mRunEvent.Set();
            }
        }


        /// <summary>
        /// Cancels the first queued request with an empty guid, which is the head and therefore the
        /// running or next sync, and wakes the thread so a request waiting on a retry is handled.
        /// </summary>
        public Task CancelSyncAsync()
        {
            mLogger.Log(nameof(CancelSyncAsync), LogTag.SyncModel);

            SyncRequest syncRequest;
            lock (mLock)
            {
                syncRequest = mSyncRequests.FirstOrDefault((s) => s.Guid == Guid.Empty);

                syncRequest?.Cancellation.Cancel();

                mRunEvent.Set();
            }

            // With nothing queued, returns an already completed task; otherwise the task finishes
            // once the thread has dequeued the request.
            return syncRequest?.Completion.Task ?? Task.FromResult((object)null);
        }

        /// <summary>
        /// Reports a single entry, keyed "SyncModel.mSyncRequests", with the current queue count
        /// read under the lock.
        /// </summary>
        IEnumerable<KeyValuePair<string, int?>> IQueueStatusProvider.GetQueueLengths()
        {
            lock (mLock)
            {
                yield return new KeyValuePair<string, int?>($@"{nameof(SyncModel)}.{nameof(mSyncRequests)}", mSyncRequests?.Count);
            }
        }
    }
}
