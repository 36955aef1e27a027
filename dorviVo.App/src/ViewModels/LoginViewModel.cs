/*
 * Drives the login screen: it pre-fills the username from the current user, and on resume it ends
 * any open session and resets test entry state. The login command hashes the password, signs in
 * and runs file migration under busy mode, then navigates to settings. The commands are built once
 * on first access and reused after that. Services come from the SimpleIoc container each time, not
 * from stored fields.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using dorviVo.App.Models;
using dorviVo.App.Utils;
using dorviVo.App.Utils.FileOperators;
using dorviVo.App.Utils.StateManager;

namespace dorviVo.App.ViewModels
{
    public class LoginViewModel : SubContentViewModel
    {
        private string mUsername;
        private string mPassword;
        private RelayCommand<string> mLoginCommand;
        private ICommand mCloseCommand;

        public string Username
        {
            get => mUsername;
            set
            {
                // The equality check skips redundant PropertyChanged notifications when the bound
                // value is set again unchanged.
                if (mUsername == value)
                    return;
                mUsername = value;
                RaisePropertyChanged();
            }
        }

        public string Password
        {
            get => mPassword;
            set
            {
                if (mPassword == value)
                    return;
                mPassword = value;
                RaisePropertyChanged();
            }
        }

        public ICommand LoginCommand
        {
            get
            {
                // The password is taken from the command parameter, not from the Password
                // property, and is hashed together with Username before it is sent to LoginAsync.
                return mLoginCommand ?? (mLoginCommand = new RelayCommand<string>(
                           parameter =>
                           {
                               HandleExceptions(async () =>
                               {
                                   var sm = SimpleIoc.Default.GetInstance<StateManager>();
                                   var am = SimpleIoc.Default.GetInstance<AuthenticationModel>();
                                   SimpleIoc.Default.GetInstance<SoleModel>();
                                   // Disposing the busy-mode handle at the end of the using block
                                   // ends busy mode, so navigation below runs after login and
                                   // migration have finished.
                                   using (await sm.EnterBusyModeAsync().ConfigureAwait(true))
                                   {
                                       await am.LoginAsync(Username, PasswordHelper.CreatePwdHash(Username, parameter)).ConfigureAwait(true);
                                       // Migration runs only after LoginAsync completes; if login
                                       // throws, neither migration nor navigation happens.
                                       await FileStructureMigrator.MigrateIfNeededAsync().ConfigureAwait(false);
                                   }
                                   await sm.NavigateAsync(new SettingsViewModel()).ConfigureAwait(true);
                               });
                           }));
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                return mCloseCommand ?? (mCloseCommand = new RelayCommand(() =>
                           {
                               HandleExceptions(() =>
                               {
                                   // Dispatcher.Invoke makes the window close run on the UI thread
                                   // whatever thread the command runs on.
                                   Application.Current.Dispatcher.Invoke(() =>
                                   {
                                       Application.Current.MainWindow.Close();
                                   });
                               });
                           }));
            }
        }

        public override Task<bool> HandleNavigateAsync(INavigationState destination)
        {
            // Returns an already completed task holding true, whatever the destination is.
            return Task.FromResult(true);
        }

        public LoginViewModel()
        {
            var am = SimpleIoc.Default.GetInstance<AuthenticationModel>();
            // The null-conditional check also covers a container that returns no
            // AuthenticationModel; otherwise the username field stays empty.
            if (am?.User != null)
            {
                Username = am.User.LoginName;
            }
        }

        public override async Task OnResumeAsync()
        {
            var sm = SimpleIoc.Default.GetInstance<StateManager>();
            var am = SimpleIoc.Default.GetInstance<AuthenticationModel>();
            var tm = SimpleIoc.Default.GetInstance<TestModel>();
            using (await sm.EnterBusyModeAsync().ConfigureAwait(false))
            {
                // Logout happens only when a user with a non-blank session key exists, so resuming
                // without a signed-in user skips it.
                if(am?.User != null && !string.IsNullOrWhiteSpace(am.User.SessionKey)) 
                    await am.LogoutAsync().ConfigureAwait(false);
                tm.ResetRecordEntryMaskInformation();
            }
        }

        public override async Task OnSuspendAsync()
        {
        }
    }
}
