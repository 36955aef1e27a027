/*
 * Code-behind of the license dialog view; its constructor only loads the XAML markup.
 */
namespace dorviVo.App.Views.Dialogs
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LicenseDialogView.xaml
    /// </summary>
    public partial class LicenseDialogView : UserControl
    {
        public LicenseDialogView()
        {
            this.InitializeComponent();
        }
    }
}
