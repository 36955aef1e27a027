using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using dorviVo.App.Models;
using dorviVo.App.Properties;
using dorviVo.App.ViewModels.Dialogs;

namespace dorviVo.App.Utils
{
    static class PatientDeleteHelper
    {
        /// <summary>
        /// Asks whether the patient is to be deleted and, if so, deletes it with its tests and data folder.
        /// </summary>
        public static async Task HandleDeletePatientAsync(PatientBO patient)
        {
            var sm = SimpleIoc.Default.GetInstance<StateManager.StateManager>();
            var dlg = new DialogViewModel(Resources.Dialog_DeletePatient_Title, Resources.Dialog_DeletePatient_Text, Resources.Button_Cancel, Resources.Dialog_DeletePatient_Button_Delete);
            var result = await sm.ShowDialogAsync(dlg).ConfigureAwait(false);
            if (result != StateManager.DialogResult.Negative)
            {
                return;
            }

            await SimpleIoc.Default.GetInstance<PatientModel>().DeleteAsync(patient).ConfigureAwait(false);
        }
    }
}
