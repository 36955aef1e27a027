/*
 * Editor of one user. A PasswordBox's password cannot be bound, so the boxes are filled from the
 * UserEditViewModel when it or its passwords change, and what the user types is written back and
 * marks the password as changed.
 */
namespace dorviVo.App.Views
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using dorviVo.App.ViewModels;

    /// <summary>
    /// Interaction logic for UserEditView.xaml
    /// </summary>
    public partial class UserEditView : UserControl
    {
        /// <summary>
        /// Set while UpdatePasswordBoxes writes the boxes, so OnPasswordChanged ignores the
        /// PasswordChanged events raised by those writes and neither marks the password as changed
        /// nor copies the values back.
        /// </summary>
        private bool mIsUpdatingBoxes;

        public UserEditView()
        {
            this.InitializeComponent();

            // Moves the PropertyChanged subscription from the old view model to the new one, so a
            // replaced editor no longer drives these boxes. The boxes are filled at once because
            // no property change announces the passwords a view model already holds.
            this.DataContextChanged += (sender, args) =>
            {
                if (args.OldValue is UserEditViewModel oldViewModel)
                {
                    oldViewModel.PropertyChanged -= this.OnViewModelPropertyChanged;
                }

                if (args.NewValue is UserEditViewModel viewModel)
                {
                    viewModel.PropertyChanged += this.OnViewModelPropertyChanged;
                    this.UpdatePasswordBoxes(viewModel);
                }
            };
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the two password properties reach the boxes; every other change is ignored
            // here.
            if (e.PropertyName == nameof(UserEditViewModel.Password) || e.PropertyName == nameof(UserEditViewModel.RepeatedPassword))
            {
                this.UpdatePasswordBoxes((UserEditViewModel)sender);
            }
        }

        private void UpdatePasswordBoxes(UserEditViewModel viewModel)
        {
            this.mIsUpdatingBoxes = true;
            // Null counts as an empty box. A box is written only when its text differs, so a value
            // the view model echoes back after OnPasswordChanged does not rewrite the box just
            // typed into.
            if (this.mPasswordBox.Password != (viewModel.Password ?? string.Empty))
            {
                this.mPasswordBox.Password = viewModel.Password ?? string.Empty;
            }

            if (this.mRepeatedPasswordBox.Password != (viewModel.RepeatedPassword ?? string.Empty))
            {
                this.mRepeatedPasswordBox.Password = viewModel.RepeatedPassword ?? string.Empty;
            }

            this.mIsUpdatingBoxes = false;
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (this.mIsUpdatingBoxes || !(this.DataContext is UserEditViewModel viewModel))
            {
                return;
            }

            // A change in either box copies both, so the view model holds the pair as shown, for
            // example "abc" and "ab" while the repeat is still being typed.
            viewModel.IsPasswordChanged = true;
            viewModel.Password = this.mPasswordBox.Password;
            viewModel.RepeatedPassword = this.mRepeatedPasswordBox.Password;
        }
    }
}
