/*
 * Shows one of two settings panes, general or user, and passes lifecycle calls down to the view
 * model behind each pane. Resume and suspend are forwarded to both child view models one after
 * another: general resumes first, and suspension runs in the reverse order. Two commands are built
 * on first read, and each flips the pair of visibility flags. Those flags raise change
 * notification only when their value really changes. The general pane starts visible, and after
 * either command runs exactly one pane is shown.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Windows;
using dorviVo.App.Utils;
using dorviVo.App.Utils.StateManager;

namespace dorviVo.App.ViewModels
{
    class SettingsViewModel : SubContentViewModel
    {
        /// <summary>
        /// Starting state: the user pane is hidden and the general pane is shown.
        /// </summary>
        private bool mIsUserSettingsVisible = false;
        private bool mIsGeneralSettingsVisible = true;

        public GeneralSettingsViewModel GeneralSettings { get; } = new GeneralSettingsViewModel();
        public UserSettingsViewModel UserSettings { get; } = new UserSettingsViewModel();

        public SettingsViewModel()
        {
           
        }
        public override Task<bool> HandleNavigateAsync(INavigationState destination)
        {
            // Navigation away is never refused, and the destination is not looked at.
            return Task.FromResult(true);
        }

        public override async Task OnResumeAsync()
        {
            // The awaits run in sequence, so user settings resume only after general settings have
            // finished; because of ConfigureAwait(false), the second call may continue off the UI
            // thread.
            await GeneralSettings.OnResumeAsync().ConfigureAwait(false);
            await UserSettings.OnResumeAsync().ConfigureAwait(false);
        }

        public override async Task OnSuspendAsync()
        {
            // This is the reverse of the resume order: user settings suspend before general
            // settings.
            await UserSettings.OnSuspendAsync().ConfigureAwait(false);
            await GeneralSettings.OnSuspendAsync().ConfigureAwait(false);
        }

        public bool IsGeneralSettingsVisible
        {
            get
            {
                return this.mIsGeneralSettingsVisible;
            }
            set
            {
                // Assigning the current value returns early, so bindings see no redundant
                // PropertyChanged.
                if (this.mIsGeneralSettingsVisible == value)
                    return;

                this.mIsGeneralSettingsVisible = value;
                this.RaisePropertyChanged(nameof(IsGeneralSettingsVisible));
            }
        }

        private ICommand mUserManagementCommand;
        public bool IsUserSettingsVisible
        {
            get
            {
                return this.mIsUserSettingsVisible;
            }
            set
            {
                if (this.mIsUserSettingsVisible == value)
                    return;

                this.mIsUserSettingsVisible = value;
                this.RaisePropertyChanged(nameof(IsUserSettingsVisible));
            }
        }

        public ICommand UserManagementCommand
        {
            get
            {
                // The command is created once and cached, so every binding gets the same instance.
                if (this.mUserManagementCommand == null)
                    this.mUserManagementCommand = new RelayCommand(() =>
                    {
                        HandleExceptions(() =>
                        {
                            // Hiding comes before showing, so the two flags are never both true
                            // between the two notifications.
                            IsGeneralSettingsVisible = false;
                            IsUserSettingsVisible = true;
                        });
                    });

                return this.mUserManagementCommand;
            }
        }

        private ICommand mGeneralSettingsCommand;
        public ICommand GeneralSettingsCommand
        {
            get
            {
                if (this.mGeneralSettingsCommand == null)
                    this.mGeneralSettingsCommand = new RelayCommand(() =>
                    {
                        HandleExceptions(() =>
                        {
                            // This mirrors the user command: hide the user pane first, then show
                            // the general pane.
                            IsUserSettingsVisible = false;
                            IsGeneralSettingsVisible = true;
                        });
                    });

                return this.mGeneralSettingsCommand;
            }
        }
    }
}
