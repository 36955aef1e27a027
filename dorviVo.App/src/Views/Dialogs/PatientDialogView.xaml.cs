/*
 * Code-behind of the patient dialog view; its constructor only loads the XAML markup.
 */
namespace dorviVo.App.Views.Dialogs
{
    using System.Windows;
    using System.Windows.Controls;
    using dorviVo.App.ViewModels.Dialogs;

    public partial class PatientDialogView : UserControl
    {
        public PatientDialogView()
        {
            this.InitializeComponent();
        }

        private void OnCreatePatientClick(object sender, RoutedEventArgs e)
        {
            ((PatientDialogViewModel)this.DataContext).SelectedPatient = null;
        }
    }
}
