/*
 * Drives the application shell. It registers itself as the StateManager's navigator, owns the
 * header, the current sub content and the one open dialog, and exposes busy and shutdown flags for
 * binding. Its INavigator members, OnNavigateAsync and OnShowDialogAsync, switch content on the UI
 * dispatcher, suspending the old view model before resuming the new one. EnterBusyMode and
 * LeaveBusyMode set the busy state, and IsGuiEnabled is false while busy or while a dialog is
 * shown. Exceptions published by ExceptionObservable arrive through OnNext and become error
 * dialogs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using dorviVo.App.Models;
using dorviVo.App.Utils;
using dorviVo.App.Utils.StateManager;
using dorviVo.App.ViewModels.Dialogs;
using dorviVo.Base;
using dorviVo.Base.Utils;
using Application = System.Windows.Application;

namespace dorviVo.App.ViewModels
{
    /// <summary>
    /// The main view model of dorviVo.
    /// </summary>
    public class MainViewModel : BaseViewModel, INavigator, IObserver<Exception>
    {
        /// <summary>
        /// Subscription to ExceptionObservable, created in the constructor and disposed in
        /// OnCompleted.
        /// </summary>
        private readonly IDisposable disposable;
        private HeaderViewModel mHeaderViewModel;

        public MainViewModel()
        {
            var sm = SimpleIoc.Default.GetInstance<StateManager>();
            // Hands this instance to the StateManager as its INavigator before the header and the
            // exception subscription are set up.
            sm.Navigator = this;

            HeaderViewModel = new HeaderViewModel();
            disposable = SimpleIoc.Default.GetInstance<ExceptionObservable>().Subscribe(this);
        }

        public override async Task OnResumeAsync()
        {
            var sm = SimpleIoc.Default.GetInstance<StateManager>();

            // The header resumes first, then the sub content is restored from the StateManager's
            // current state. If that state is not a SubContentViewModel, the method returns here
            // and the license check below is skipped.
            await HeaderViewModel.OnResumeAsync().ConfigureAwait(true);
            SubContent = sm.CurrentNavigationState as SubContentViewModel;
            if (SubContent == null) return;
            await SubContent.OnResumeAsync().ConfigureAwait(true);

            // Repeats until a license scan succeeds. Each failed scan shows the license dialog. A
            // Positive result scans again, and any other result closes the main window and stops.
            while (!SimpleIoc.Default.GetInstance<LicenseModel>().ScanForActivatedLicense())
            {
                var licenseState = new LicenseDialogViewModel();
                var result = await sm.ShowDialogAsync(licenseState).ConfigureAwait(true);
                if (result != DialogResult.Positive)
                {
                    //Exit app
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Closing is marshalled onto the UI thread through the dispatcher.
                        Application.Current.MainWindow.Close();
                    });
                    return;
                }
            }
        }

        public override async Task OnSuspendAsync()
        {
            // Suspends in the reverse of resume order: sub content before header.
            if (SubContent != null) await SubContent.OnSuspendAsync().ConfigureAwait(false);
            await HeaderViewModel.OnSuspendAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Read from the IAppVariant in the container on every get.
        /// </summary>
        public static string ApplicationTitle => SimpleIoc.Default.GetInstance<IAppVariant>().GetProductNameLocalized();

        public HeaderViewModel HeaderViewModel
        {
            get => mHeaderViewModel;
            set
            {
                if (mHeaderViewModel == value) return;
                mHeaderViewModel = value;
                RaisePropertyChanged();
            }
        }

        private SubContentViewModel mSubContent;

        public SubContentViewModel SubContent
        {
            get => mSubContent;
            set
            {
                if (mSubContent == value) return;
                mSubContent = value;
                RaisePropertyChanged();
            }
        }

        private IDialog mDialog;

        public IDialog Dialog
        {
            get => mDialog;
            set
            {
                if (mDialog == value) return;
                mDialog = value;
                RaisePropertyChanged();
                // IsGuiEnabled depends on Dialog, so its change is announced as well.
                RaisePropertyChanged("IsGuiEnabled");
            }
        }
        
        private bool mIsBusyModeActive;

        public bool IsBusyModeActive
        {
            get => mIsBusyModeActive;
            set
            {
                if (mIsBusyModeActive == value) return;
                if (value == false)
                {
                    // Leaving busy mode clears the header's progress text, set through
                    // SetBusyProgress, before the flag flips.
                    HeaderViewModel.SyncProgress = "";
                }
                mIsBusyModeActive = value;
                RaisePropertyChanged();
                RaisePropertyChanged("IsGuiEnabled");
            }
        }

        /// <summary>
        /// Example: not busy and Dialog null gives true. Busy mode or an open dialog gives false.
        /// </summary>
        public bool IsGuiEnabled => !IsBusyModeActive && Dialog == null;

        private bool mIsReadyForShutdown;

        public bool IsReadyForShutdown
        {
            // Set to true only on the shutdown path, after the models have been shut down and just
            // before Application.Shutdown.
            get => mIsReadyForShutdown;
            set
            {
                if (mIsReadyForShutdown == value) return;
                mIsReadyForShutdown = value;
                RaisePropertyChanged();
            }
        }

        private bool mIsBusyModeCancelable;

        public bool IsBusyModeCancelable
        {
            get => mIsBusyModeCancelable;
            set
            {
                if (value == mIsBusyModeCancelable) return;
                mIsBusyModeCancelable = value;
                RaisePropertyChanged();
            }
        }

        private bool mIsBusyModeCancelling;

        public bool IsBusyModeCancelling
        {
            get => mIsBusyModeCancelling;
            set
            {
                if (mIsBusyModeCancelling == value) return;
                mIsBusyModeCancelling = value;
                RaisePropertyChanged();
            }
        }

        private RelayCommand<System.ComponentModel.CancelEventArgs> mCloseCommand;
        /// <summary>
        /// Guards against a second close request while one is still navigating to shutdown. The
        /// finally resets it even if navigation throws, so a later close can try again.
        /// </summary>
        private bool mIsCloseCommandRunning;
        public ICommand CloseCommand
        {
            get
            {
                if (mCloseCommand != null) return mCloseCommand;
                // Created once on first read. The CancelEventArgs parameter is not used by the
                // body.
                mCloseCommand = new RelayCommand<System.ComponentModel.CancelEventArgs>((parameter) =>
                {
                    HandleExceptions(async () =>
                   {
                       if (mIsCloseCommandRunning) return;
                       try
                       {
                           mIsCloseCommandRunning = true;
                           var sm = SimpleIoc.Default.GetInstance<StateManager>();
                           await sm.NavigateAsync(new ShutdownNavigationState()).ConfigureAwait(false);
                       }
                       finally
                       {
                           mIsCloseCommandRunning = false;
                       }
                    });
                });
                return mCloseCommand;
            }
        }

        private RelayCommand mCancelBusyModeCommand;

        public ICommand CancelBusyModeCommand
        {
            get
            {
                // Clears IsBusyModeCancelable so cancel cannot be pressed twice, marks
                // IsBusyModeCancelling, and cancels the source given to EnterBusyMode. With no
                // source, only the flags change.
                mCancelBusyModeCommand = mCancelBusyModeCommand ?? new RelayCommand(() =>
                {
                    HandleExceptions(() =>
                    {
                        IsBusyModeCancelable = false;
                        IsBusyModeCancelling = true;
                        mBusyModeCancellationToken?.Cancel();
                    });
                });
                return mCancelBusyModeCommand;
            }
        }

        public async Task OnNavigateAsync(INavigationState destination)
        {
            // Called off the UI thread, it re-invokes itself through the dispatcher and awaits the
            // returned task, so the rest of the method runs on the UI thread.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                await Application.Current.Dispatcher.Invoke(() => OnNavigateAsync(destination)).ConfigureAwait(true);
                return;
            }

            // Shutdown order: suspend content and header, run the model shutdown inside busy mode
            // (disposing the returned handle ends it), then set IsReadyForShutdown and shut the
            // application down.
            if (destination is ShutdownNavigationState)
            {
                var sm = SimpleIoc.Default.GetInstance<StateManager>();
                await OnSuspendAsync().ConfigureAwait(false);

                using (await sm.EnterBusyModeAsync().ConfigureAwait(false))
                {
                    await App.ShudownModelsAsync().ConfigureAwait(false);
                }

                IsReadyForShutdown = true;
                Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown());
            }
            else
            {
                var subViewModel = destination as SubContentViewModel;
                // Any other destination must be a SubContentViewModel. The old content is
                // suspended before SubContent is replaced, and the new one is resumed after it is
                // assigned.
                if (subViewModel == null) throw new ArgumentException("destination doesn't implement SubContentViewModel");
                if (SubContent != null) await SubContent.OnSuspendAsync().ConfigureAwait(true);
                SubContent = subViewModel;
                await subViewModel.OnResumeAsync().ConfigureAwait(true);
            }
        }

        public async Task<DialogResult> OnShowDialogAsync(IDialog dialog)
        {
            // Only one dialog at a time. A second request breaks into the debugger, logs, and
            // returns Cancel without showing anything.
            if (Dialog != null)
            {
                System.Diagnostics.Debugger.Break();
                SimpleIoc.Default.GetInstance<ILogger>().Log("Error: Prevented showing another dialog above the current one.", LogTag.None);
                return DialogResult.Cancel;
            }

            // The dialog receives this source through Completion. The method then waits on its
            // task, so it returns only once a result is set on it.
            var completion = new System.Threading.Tasks.TaskCompletionSource<DialogResult>();
            dialog.Completion = completion;

            // The dialog is shown and, if it is a BaseViewModel, resumed on the UI thread.
            // Afterwards it is suspended before Dialog is cleared, which also turns IsGuiEnabled
            // back on.
            await Application.Current.Dispatcher.Invoke(async () =>
            {
                Dialog = dialog;
                if (dialog is BaseViewModel baseViewModel) await baseViewModel.OnResumeAsync().ConfigureAwait(true);
            }).ConfigureAwait(true);

            var result = await completion.Task.ConfigureAwait(true);

            await Application.Current.Dispatcher.Invoke(async () =>
            {
                if (dialog is BaseViewModel baseViewModel) await baseViewModel.OnSuspendAsync().ConfigureAwait(true);
                Dialog = null;
            }).ConfigureAwait(true);

            return result;
        }

        /// <summary>
        /// Source from the latest EnterBusyMode call. It is null when busy mode is not cancelable
        /// or after LeaveBusyMode.
        /// </summary>
        private CancellationTokenSource mBusyModeCancellationToken;
        public void EnterBusyMode() => EnterBusyMode(null);

        /// <summary>
        /// Resets cancelling, stores the source, and makes busy mode cancelable only when a source
        /// is given. IsBusyModeActive is set last.
        /// </summary>
        public void EnterBusyMode(CancellationTokenSource cancellationToken)
        {
            IsBusyModeCancelling = false;
            mBusyModeCancellationToken = cancellationToken;
            IsBusyModeCancelable = cancellationToken != null;
            IsBusyModeActive = true;
        }

        /// <summary>
        /// IsBusyModeCancelling is not reset here. The next EnterBusyMode resets it.
        /// </summary>
        public void LeaveBusyMode()
        {
            IsBusyModeActive = false;
            mBusyModeCancellationToken = null;
            IsBusyModeCancelable = false;
        }

        /// <summary>
        /// Progress text goes to the header and is cleared when IsBusyModeActive turns false.
        /// </summary>
        public void SetBusyProgress(string progress) => HeaderViewModel.SyncProgress = progress;

        /// <summary>
        /// IsRecording, IsSyncing and IsSavePossible are pass-throughs to the header view model.
        /// </summary>
        public bool IsRecording
        {
            get => HeaderViewModel.IsRecording;
            set => HeaderViewModel.IsRecording = value;
        }
        public bool IsSyncing
        {
            get => HeaderViewModel.IsSyncing;
            set => HeaderViewModel.IsSyncing = value;
        }
        public bool IsSavePossible
        {
            get => HeaderViewModel.IsSavePossible;
            set => HeaderViewModel.IsSavePossible = value;
        }
        
        public void OnNext(Exception value)
        {
            // Turns the exception into a display message and shows the error dialog on a
            // thread-pool task without waiting for it.
            var message = ExceptionMessageHandler.GetMessageForException(value);
            System.Threading.Tasks.Task.Run(() => ShowErrorDialog(message)).ConfigureAwait(false);

        }

        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
            // Ends the ExceptionObservable subscription once the stream completes.
            disposable.Dispose();
        }
    }
}
