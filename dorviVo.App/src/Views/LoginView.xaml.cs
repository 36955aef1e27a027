/*
 * Login screen. A PasswordBox's password cannot be bound, so the login button hands it to the
 * LoginViewModel's LoginCommand as the command parameter.
 */
namespace dorviVo.App.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using dorviVo.App.ViewModels;

    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            this.InitializeComponent();
        }

        private void OnLoginClick(object sender, RoutedEventArgs e)
        {
            (this.DataContext as LoginViewModel)?.LoginCommand.Execute(this.mPasswordBox.Password);
        }
    }
}
