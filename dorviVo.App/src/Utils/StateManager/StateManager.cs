/*
 * Tracks the current navigation state and moves to a new one only after the current state agrees
 * to be left. One semaphore lets only one navigation run at a time; the state change is announced
 * through a lazily built event, then forwarded to the Navigator. A second semaphore lets only one
 * busy mode run at a time: entering returns a handle, and disposing that handle lets a background
 * task leave busy mode and free the slot. Dialogs and the recording, syncing and save flags pass
 * straight through to the Navigator.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using dorviVo.App.Utils.Events;

namespace dorviVo.App.Utils.StateManager
{
    internal sealed class StateManager : IDisposable
    {
        private INavigationState mCurrentNavigationState;
        /// <summary>
        /// Held for the whole of NavigateAsync, so a second call waits until the first call's leave
        /// check and Navigator callback have finished.
        /// </summary>
        private readonly SemaphoreSlim mSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// A count of 0 means a busy mode is active; NavigateAsync reads this to block shutdown.
        /// </summary>
        private SemaphoreSlim mBusyModeSemaphore = new SemaphoreSlim(1, 1);

        public StateManager(INavigationState initialState)
        {
            // A null initial state equals the unset field, so the setter returns early and no
            // event fires.
            CurrentNavigationState = initialState;
        }

        public INavigator Navigator { get; set; }

        public INavigationState CurrentNavigationState
        {
            get => mCurrentNavigationState;
            private set
            {
                if (mCurrentNavigationState == value)
                {
                    return;
                }

                mCurrentNavigationState = value;
                CurrentNavigationStateEvent.Invoke();
            }
        }

        private InitialFireEvent<INavigationState> mCurrentNavigationStateEvent;

        /// <summary>
        /// Built on first use with a getter that returns the current state field, so it always
        /// reads the latest value.
        /// </summary>
        public InitialFireEvent<INavigationState> CurrentNavigationStateEvent =>
            mCurrentNavigationStateEvent =
                mCurrentNavigationStateEvent ??
                new InitialFireEvent<INavigationState>(() => mCurrentNavigationState);

        public async Task NavigateAsync(INavigationState destination)
        {
            // Going to shutdown while a busy mode holds the slot breaks into an attached debugger
            // and returns without navigating.
            if (mBusyModeSemaphore.CurrentCount == 0 && destination is ShutdownNavigationState)
            {
                if (Debugger.IsAttached) Debugger.Break();
                return;
            }

            await mSemaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                if (CurrentNavigationState != null)
                {
                    // The current state decides whether it may be left; false keeps it current and
                    // skips the Navigator.
                    var leave =
                        await CurrentNavigationState.HandleNavigateAsync(destination).ConfigureAwait(false);

                    if (!leave)
                    {
                        return;
                    }
                }

                // The state is changed before the Navigator is told, so listeners to the event
                // already see the destination.
                CurrentNavigationState = destination;

                if (Navigator != null)
                {
                    await Navigator.OnNavigateAsync(destination).ConfigureAwait(false);
                }
            }
            finally
            {
                mSemaphore.Release();
            }
        }


        public Task<DialogResult> ShowDialogAsync(IDialog dialog)
        {
            return Navigator.OnShowDialogAsync(dialog);
        }

        /// <summary>
        /// A second caller waits here until the earlier handle is disposed and its background task
        /// has released the slot.
        /// </summary>
        public async Task<BusyHandle> EnterBusyModeAsync()
        {
            await mBusyModeSemaphore.WaitAsync().ConfigureAwait(false);
            Navigator?.EnterBusyMode();
            // Blocks until the dispatcher reaches ContextIdle, so higher-priority work such as
            // rendering the busy view runs before this returns.
            System.Windows.Application.Current.Dispatcher.Invoke(() => { Thread.Sleep(0); },
                System.Windows.Threading.DispatcherPriority.ContextIdle);

            var busyCompletion = new TaskCompletionSource<object>();

            var busyHandle = new BusyHandle(busyCompletion);

            // Not awaited: it stays parked until the handle completes busyCompletion, then lets
            // the UI settle before leaving busy mode and freeing the slot.
            Task.Run(async () =>
            {
                await busyCompletion.Task.ConfigureAwait(false);
                System.Windows.Application.Current.Dispatcher.Invoke(() => { Thread.Sleep(0); },
                    System.Windows.Threading.DispatcherPriority.ContextIdle);

                Navigator?.LeaveBusyMode();
                mBusyModeSemaphore.Release();
            });

            return busyHandle;
        }

        public async Task<CancelableBusyHandle> EnterCancelableBusyModeAsync()
        {
            await mBusyModeSemaphore.WaitAsync().ConfigureAwait(false);
            var cancellationTokenSource = new CancellationTokenSource();

            // The Navigator gets the token source so it can cancel; the handle gets only its
            // token, which long work should check.
            Navigator?.EnterBusyMode(cancellationTokenSource);

            var busyCompletion = new TaskCompletionSource<object>();

            var cancelableBusyHandle = new CancelableBusyHandle(busyCompletion, cancellationTokenSource.Token);

            System.Windows.Application.Current.Dispatcher.Invoke(() => { Thread.Sleep(0); },
                System.Windows.Threading.DispatcherPriority.ContextIdle);

            Task.Run(async () =>
            {
                await busyCompletion.Task.ConfigureAwait(false);
                System.Windows.Application.Current.Dispatcher.Invoke(() => { Thread.Sleep(0); },
                    System.Windows.Threading.DispatcherPriority.ContextIdle);

                Navigator?.LeaveBusyMode();
                mBusyModeSemaphore.Release();
            });

            return cancelableBusyHandle;
        }

        public class BusyHandle : IDisposable
        {
            private readonly TaskCompletionSource<object> mCompletion;

            public BusyHandle(TaskCompletionSource<object> completion)
            {
                mCompletion = completion;
            }

            public void Dispose()
            {
                // Completing the source wakes the background task started when busy mode was
                // entered.
                mCompletion?.SetResult(null);
                GC.SuppressFinalize(this);
            }
        }

        public class CancelableBusyHandle : BusyHandle
        {
            public CancelableBusyHandle(TaskCompletionSource<object> completion, CancellationToken cancellationToken) :
                base(completion)
            {
                CancellationToken = cancellationToken;
            }

            public CancellationToken CancellationToken { get; }
        }

        /// <summary>
        /// Reads and writes go straight to the Navigator; this class keeps no copy of these flags.
        /// </summary>
        public bool IsRecording
        {
            get => Navigator.IsRecording;
            set => Navigator.IsRecording = value;
        }

        public bool IsSyncing
        {
            get => Navigator.IsSyncing;
            set => Navigator.IsSyncing = value;
        }

        public bool IsSavePossible
        {
            get => Navigator.IsSavePossible;
            set => Navigator.IsSavePossible = value;
        }

        /// <summary>
        /// Frees both semaphores; busy-mode tasks still running release into them later.
        /// </summary>
        public void Dispose()
        {
            mSemaphore?.Dispose();
            mBusyModeSemaphore?.Dispose();
        }
    }
}
