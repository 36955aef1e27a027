/*
 * Sets up SimpleIoc and the settings for the view model tests and removes them again. The base
 * constructor points the storage and database paths at a new temporary folder, registers the real
 * models, FileOperator and a StateManager that uses the recording navigator, then opens the
 * database and gives the seeded admin a known password hash. The recording navigator stands in for
 * the main view model: it keeps the dialogs shown and the states navigated to, and answers each
 * dialog with a value the test sets. Dispose unregisters these services, restores the old paths,
 * releases pooled SQLite connections and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using dorviVo.App.Models;
using dorviVo.App.Properties;
using dorviVo.App.Utils;
using dorviVo.App.Utils.FileOperators;
using dorviVo.App.Utils.StateManager;
using dorviVo.Base.Data;
using dorviVo.Base.FileOperator;
using dorviVo.Base.Utils;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Data.Sqlite;
using Xunit;
using static dorviVo.Tests.TestSupport;

namespace dorviVo.Tests.Ui
{
    /// <summary>
    /// The UI tests share SimpleIoc and the settings, so they run alone.
    /// </summary>
    [CollectionDefinition("Ui", DisableParallelization = true)]
    public class UiCollection
    {
    }

    /// <summary>
    /// Stands in for MainViewModel (which needs WPF): records the dialogs and answers them.
    /// </summary>
    internal sealed class RecordingNavigator : INavigator
    {
        /// <summary>
        /// Every dialog shown, in order; the user management test checks it for the delete
        /// confirmation.
        /// </summary>
        public readonly List<IDialog> Dialogs = new List<IDialog>();
        /// <summary>
        /// Returned for each dialog, Cancel unless a test sets another answer before the dialog is
        /// shown.
        /// </summary>
        public DialogResult Answer = DialogResult.Cancel;
        public readonly List<INavigationState> Navigated = new List<INavigationState>();

        /// <summary>
        /// Records the state and completes at once, with no view to show.
        /// </summary>
        public Task OnNavigateAsync(INavigationState destination)
        {
            Navigated.Add(destination);
            return Task.CompletedTask;
        }

        public Task<DialogResult> OnShowDialogAsync(IDialog dialog)
        {
            Dialogs.Add(dialog);
            return Task.FromResult(Answer);
        }

        /// <summary>
        /// The busy mode calls do nothing here, so commands that enter or leave busy mode return
        /// without waiting for a UI.
        /// </summary>
        public void EnterBusyMode()
        {
        }

        public void EnterBusyMode(CancellationTokenSource cancellationToken)
        {
        }

        public void LeaveBusyMode()
        {
        }

        public void SetBusyProgress(string progress)
        {
        }

        public bool IsRecording { get; set; }
        public bool IsSyncing { get; set; }
        public bool IsSavePossible { get; set; }
    }

    /// <summary>
    /// Registers in SimpleIoc what App() registers for these jobs (the real models, FileOperator and
    /// DatabaseRequestFunctions on a fresh database in a temporary folder), with the recording
    /// navigator behind the StateManager, and gives the seeded admin a password (the operator's
    /// first step).
    /// </summary>
    public abstract class UiTestBase : IDisposable
    {
        /// <summary>
        /// The seeded admin's login name; the password hash built from it only matches when the
        /// admin logs in under this name.
        /// </summary>
        protected const string ADMIN = "garrovan";
        protected const string ADMIN_PASSWORD = "admin-secret";

        /// <summary>
        /// Each test instance gets its own folder, so files from one test never reach another.
        /// </summary>
        protected readonly string mFolder = Path.Combine(Path.GetTempPath(), "dorviVo-ui-" + Guid.NewGuid().ToString("N"));
        internal readonly RecordingNavigator mNavigator = new RecordingNavigator();
        /// <summary>
        /// Kept so Dispose can put the settings back for later tests.
        /// </summary>
        private readonly string mOldStoragePath = Settings.Default.StoragePath;
        private readonly string mOldDatabasePath = Settings.Default.DatabasePath;

        protected UiTestBase()
        {
            Directory.CreateDirectory(mFolder);
            Settings.Default.StoragePath = mFolder;
            // Application-scoped (read-only property): set in memory for the test only.
            Settings.Default["DatabasePath"] = mFolder;

            // Each Replace removes the earlier registration first, so a test never gets a model
            // left by the previous test.
            Replace<IAppVariant>(() => new AppVariant());
            Replace<IFileOperator>(() => new FileOperator());
            // StateManager's navigator is this test's recording navigator.
            Replace(() => new StateManager(null) { Navigator = mNavigator });
            Replace(() => new AuthenticationModel());
            Replace(() => new PatientModel());
            Replace(() => new UserModel());
            Replace(() => new LicenseModel());
            // Comes after the registrations; it registers and resolves the database request
            // functions, which open the database in the temporary folder, then sets the admin's
            // hash.
            OpenDatabaseWithAdminHash(PasswordHelper.CreatePwdHash(ADMIN, ADMIN_PASSWORD));
        }

        protected static AuthenticationModel Auth => SimpleIoc.Default.GetInstance<AuthenticationModel>();

        protected static Task LoginAsync(string loginName, string password)
        {
            // Hashes the login name and password as the login view model would, then calls
            // AuthenticationModel directly.
            return Auth.LoginAsync(loginName, PasswordHelper.CreatePwdHash(loginName, password));
        }

        public void Dispose()
        {
            SimpleIoc.Default.Unregister<IRequestFunctions>();
            SimpleIoc.Default.Unregister<IFileOperator>();
            SimpleIoc.Default.Unregister<StateManager>();
            SimpleIoc.Default.Unregister<AuthenticationModel>();
            SimpleIoc.Default.Unregister<PatientModel>();
            SimpleIoc.Default.Unregister<UserModel>();
            SimpleIoc.Default.Unregister<LicenseModel>();
            Settings.Default.StoragePath = mOldStoragePath;
            Settings.Default["DatabasePath"] = mOldDatabasePath;
            // Pooled SQLite connections can keep the database file open; clearing them lets the
            // folder be deleted.
            SqliteConnection.ClearAllPools();
            Directory.Delete(mFolder, true);
        }
    }
}
