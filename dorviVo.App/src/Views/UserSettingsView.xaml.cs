/*
 * User management: the list of users and the editor of the picked or added user.
 */
namespace dorviVo.App.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for UserSettingsView.xaml
    /// </summary>
    public partial class UserSettingsView : UserControl
    {
        public UserSettingsView()
        {
            this.InitializeComponent();
        }
    }
}
