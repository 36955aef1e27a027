/*
 * Drives the user's jobs through view models on the real models and a fresh database, with
 * UiTestBase setting up the registrations and the recording navigator. Most commands run without
 * being awaited, so the tests poll with UntilAsync until an error message appears or the editor
 * closes, and dialogs report success through the Completion task they were given. Every test
 * except the navigation one first logs in through AuthenticationModel with the hash the login view
 * model would pass. Failure cases check that the dialog stayed open and that nothing was stored. A
 * few tests set private state by reflection or read build resources where WPF or WinForms would be
 * needed.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using dorviVo.App.Models;
using dorviVo.App.Properties;
using dorviVo.App.Utils.StateManager;
using dorviVo.App.ViewModels;
using dorviVo.App.ViewModels.Dialogs;
using dorviVo.Base.FileOperator;
using GalaSoft.MvvmLight.Ioc;
using Xunit;
using static dorviVo.Tests.TestSupport;

namespace dorviVo.Tests.Ui
{
    /// <summary>
    /// The user's jobs through the view models the views bind, on the real models and database.
    /// LoginViewModel's LoginCommand enters busy mode first, and StateManager's busy mode waits on
    /// WPF's Dispatcher, which does not run here: the login test takes the command's path from the
    /// call after busy mode on (the hash LoginViewModel passes to AuthenticationModel.LoginAsync).
    /// </summary>
    [Collection("Ui")]
    public class UiJobsTests : UiTestBase
    {
        /// <summary>
        /// Tries the wrong password first, so the refusal happens while no user is logged in.
        /// </summary>
        [Fact]
        public async Task Login_RightPasswordLogsInAndWrongIsRefused()
        {
            await Assert.ThrowsAsync<InvalidCredentialsException>(() => LoginAsync(ADMIN, "wrong-password"));
            Assert.Null(Auth.User);

            await LoginAsync(ADMIN, ADMIN_PASSWORD);

            Assert.Equal(ADMIN, Auth.User.LoginName);
            // A fresh login view model shows the name of the user who just logged in.
            Assert.Equal(ADMIN, new LoginViewModel().Username);
        }

        /// <summary>
        /// Completion is set here because the save command reports its result through it. The
        /// duplicate test passes a new empty list each time, so the refusal there does not come
        /// from this list.
        /// </summary>
        private static PatientDialogViewModel NewPatientDialog(string ssn)
        {
            return new PatientDialogViewModel(null, new List<PatientBO>())
            {
                Completion = new TaskCompletionSource<DialogResult>(),
                SSN = ssn,
                FirstName = "Ada",
                LastName = "Walker"
            };
        }

        [Fact]
        public async Task PatientDialog_SavesNewPatient()
        {
            await LoginAsync(ADMIN, ADMIN_PASSWORD);
            // The SSN is given with spaces around it; the saved patient has them trimmed.
            var dialog = NewPatientDialog(" P-100 ");

            dialog.SaveCommand.Execute(null);

            // Awaiting Completion waits for the asynchronous save to finish.
            Assert.Equal(DialogResult.Positive, await dialog.Completion.Task);
            var saved = (await SimpleIoc.Default.GetInstance<PatientModel>().GetAsync()).Single();
            Assert.Equal(("P-100", "Ada", "Walker"), (saved.SSN, saved.FirstName, saved.LastName));
            // Saving also creates the patient's folder under the storage path.
            Assert.True(Directory.Exists(SimpleIoc.Default.GetInstance<IFileOperator>().BuildPatientPath(saved)));
        }

        [Fact]
        public async Task PatientDialog_RefusesDuplicateSsn()
        {
            await LoginAsync(ADMIN, ADMIN_PASSWORD);
            var first = NewPatientDialog("P-200");
            first.SaveCommand.Execute(null);
            // The first patient has to be stored before the second dialog saves.
            await first.Completion.Task;

            var second = NewPatientDialog("P-200");
            second.SaveCommand.Execute(null);

            // The error is set asynchronously, so the test polls for it.
            await UntilAsync(() => second.ErrorMessage != null);
            Assert.Equal(Resources.PatientDialog_DuplicateSSN, second.ErrorMessage);
            // Completion stays open, so the dialog would stay shown.
            Assert.False(second.Completion.Task.IsCompleted);
            Assert.Single(await SimpleIoc.Default.GetInstance<PatientModel>().GetAsync());
        }

        [Fact]
        public async Task PatientDialog_RefusesEmptySsn()
        {
            await LoginAsync(ADMIN, ADMIN_PASSWORD);
            // Only whitespace counts as a missing SSN, not as a value.
            var dialog = NewPatientDialog("   ");

            dialog.SaveCommand.Execute(null);

            await UntilAsync(() => dialog.ErrorMessage != null);
            Assert.Equal(Resources.PatientDialog_MissingSSN, dialog.ErrorMessage);
            Assert.Empty(await SimpleIoc.Default.GetInstance<PatientModel>().GetAsync());
        }

        /// <summary>
        /// A null name opens a new-user editor; any other name selects that user, and Single throws
        /// if the name is not in the list. Either way the test waits until the settings view model
        /// has an editor.
        /// </summary>
        private static async Task<UserEditViewModel> OpenEditorAsync(UserSettingsViewModel settings, string loginName)
        {
            if (loginName == null)
            {
                settings.AddUserCommand.Execute(null);
            }
            else
            {
                settings.SelectedUser = settings.Users.Single(u => u.LoginName == loginName);
            }
            await UntilAsync(() => settings.UserEditViewModel != null);
            return settings.UserEditViewModel;
        }

        [Fact]
        public async Task UserManagement_CreatesEditsAndDeletesUser()
        {
            await LoginAsync(ADMIN, ADMIN_PASSWORD);
            var settings = new UserSettingsViewModel();
            // Loads the user list that OpenEditorAsync selects from.
            await settings.OnResumeAsync();

            var editor = await OpenEditorAsync(settings, null);
            editor.LoginName = "nurse";
            editor.DisplayName = "Nurse";
            editor.Password = editor.RepeatedPassword = "nurse-pass";
            editor.SaveCommand.Execute(null);
            // The editor closes when the save finishes, which the test waits for before the next
            // step.
            await UntilAsync(() => settings.UserEditViewModel == null);

            editor = await OpenEditorAsync(settings, "nurse");
            editor.DisplayName = "Head Nurse";
            editor.SaveCommand.Execute(null);
            await UntilAsync(() => settings.UserEditViewModel == null);
            Assert.Equal("Head Nurse", settings.Users.Single(u => u.LoginName == "nurse").DisplayName);

            // The edit kept the password that user management stored at creation.
            await LoginAsync("nurse", "nurse-pass");
            // Switches back to the admin before the delete.
            await LoginAsync(ADMIN, ADMIN_PASSWORD);

            // The delete dialog gets a Negative answer, and the user is still expected to be gone
            // afterwards.
            mNavigator.Answer = DialogResult.Negative;
            editor = await OpenEditorAsync(settings, "nurse");
            editor.DeleteCommand.Execute(null);
            await UntilAsync(() => settings.UserEditViewModel == null);

            // The navigator recorded exactly one dialog, a plain DialogViewModel.
            Assert.IsType<DialogViewModel>(Assert.Single(mNavigator.Dialogs));
            Assert.DoesNotContain(settings.Users, u => u.LoginName == "nurse");
            await Assert.ThrowsAsync<InvalidCredentialsException>(() => LoginAsync("nurse", "nurse-pass"));
        }

        [Fact]
        public async Task UserManagement_RefusesTakenLoginName()
        {
            await LoginAsync(ADMIN, ADMIN_PASSWORD);
            var settings = new UserSettingsViewModel();
            await settings.OnResumeAsync();
            var editor = await OpenEditorAsync(settings, null);
            editor.LoginName = ADMIN;
            editor.DisplayName = "Second admin";
            editor.Password = editor.RepeatedPassword = "other-pass";

            editor.SaveCommand.Execute(null);

            // The error message may start out empty rather than null, so the test waits for a
            // non-empty one.
            await UntilAsync(() => !string.IsNullOrEmpty(editor.ErrorMessage));
            Assert.Equal(Resources.Usermanagement_Error_LoginNameDuplicate, editor.ErrorMessage);
            // The editor's completion stays open and the admin still exists only once.
            Assert.False(editor.CompletionTask.IsCompleted);
            Assert.Single(settings.Users, u => u.LoginName == ADMIN);
        }

        [Fact]
        public void LicenseDialog_RefusesLicenseFile()
        {
            // The file lies in the test's temporary folder, which is removed on dispose.
            var file = Path.Combine(mFolder, "customer.lic");
            File.WriteAllText(file, "not a licence");
            var dialog = new LicenseDialogViewModel { Completion = new TaskCompletionSource<DialogResult>() };
            // The path comes from the WinForms file dialog of SelectLicenseCommand, which cannot run here.
            typeof(LicenseDialogViewModel).GetField("mLicenseFilePath", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(dialog, file);

            // The activation fails synchronously here, so the error text is checked right after
            // Execute without polling.
            dialog.ActivateCommand.Execute(null);

            Assert.Equal(Resources.License_ActivateFailed, dialog.ErrorText);
            Assert.False(dialog.Completion.Task.IsCompleted);
            // No activated license is found after the failed attempt.
            Assert.False(SimpleIoc.Default.GetInstance<LicenseModel>().ScanForActivatedLicense());
        }

        [Fact]
        public async Task Navigation_ShutdownIsNeverLeft()
        {
            var navigator = new RecordingNavigator();
            // The login view model is the starting state and is not reported to the navigator.
            var sm = new StateManager(new LoginViewModel()) { Navigator = navigator };

            await sm.NavigateAsync(new ShutdownNavigationState());
            // A navigation away from the shutdown state is ignored.
            await sm.NavigateAsync(new LoginViewModel());

            Assert.IsType<ShutdownNavigationState>(sm.CurrentNavigationState);
            // Only the move to shutdown reached the navigator.
            Assert.IsType<ShutdownNavigationState>(Assert.Single(navigator.Navigated));
        }

        [Fact]
        public void Help_ManualIsBuiltIntoTheAppUnderTheHelpCommandsKey()
        {
            // HelpCommand asks Application.GetResourceStream for /Resources/Manual/garrovan_manual_en.pdf: WPF looks it
            // up in the app's g.resources under the lower-cased path.
            using Stream resources = typeof(Resources).Assembly.GetManifestResourceStream("dorviVo.App.g.resources");
            // Reads the app assembly's g.resources, whose keys are lower-cased resource paths.
            using var reader = new ResourceReader(resources);
            Stream manual = reader.Cast<DictionaryEntry>()
                .Where(entry => (string)entry.Key == "resources/manual/garrovan_manual_en.pdf")
                .Select(entry => (Stream)entry.Value).Single();

            var header = new byte[5];
            // ReadExactly throws if the stream has fewer than five bytes.
            manual.ReadExactly(header);
            // A PDF file begins with the ASCII bytes %PDF-.
            Assert.Equal("%PDF-", System.Text.Encoding.ASCII.GetString(header));
        }

        [Fact]
        public void TestList_ShowsTestWithoutComment()
        {
            // Uses a test without a comment and a patient with first and last name.
            var item = new TestViewModel(3, new TestBO { Comment = null, Patient = new PatientBO { FirstName = "Ada", LastName = "Walker", SSN = "P-1" } });

            Assert.Null(item.Comment);
            // The item shows the patient as first and last name, and its Id is the patient's SSN.
            Assert.Equal(("Ada Walker", "P-1"), (item.Patient, item.Id));
        }
    }
}
