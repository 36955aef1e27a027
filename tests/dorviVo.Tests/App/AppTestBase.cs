/*
 * Builds the shared fixture for app tests. Each test gets a fresh temporary folder, and the
 * settings' storage and database paths point into it. New factories for the services the jobs
 * resolve from SimpleIoc.Default are handed to Replace. Dispose disposes the logger, unregisters a
 * list of service types, clears SQLite's connection pools and deletes the folder. Settings and the
 * container are process-wide, so the App collection runs its tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using dorviVo.App.Models;
using dorviVo.App.Properties;
using dorviVo.App.Utils;
using dorviVo.App.Utils.FileOperators;
using dorviVo.App.Utils.Logging;
using dorviVo.App.Utils.StateManager;
using dorviVo.Base;
using dorviVo.Base.Data;
using dorviVo.Base.FileOperator;
using dorviVo.Base.SoleConnector;
using dorviVo.Base.Utils;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Data.Sqlite;
using Xunit;
using static dorviVo.Tests.TestSupport;

namespace dorviVo.Tests.App
{
    /// <summary>
    /// The app tests share SimpleIoc and the settings, so they run alone.
    /// </summary>
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection
    {
    }

    /// <summary>
    /// Registers what App() registers for the jobs under test, with the storage and database folders
    /// of the settings in a temporary folder of each test.
    /// </summary>
    public abstract class AppTestBase : IDisposable
    {
        protected readonly string mFolder = Path.Combine(Path.GetTempPath(), "dorviVo-app-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Keeps the navigator state, so tests can read IsSavePossible after a save.
        /// </summary>
        internal readonly Ui.RecordingNavigator mNavigator = new Ui.RecordingNavigator();

        protected AppTestBase()
        {
            Directory.CreateDirectory(mFolder);
            // Storage and database both live under mFolder, so the delete in Dispose removes both.
            Settings.Default.StoragePath = Path.Combine(mFolder, "storage");
            Settings.Default["DatabasePath"] = Path.Combine(mFolder, "db");
            Replace<IAppVariant>(() => new AppVariant());
            Replace<ILogger>(() => new Logger());
            Replace<IFileOperator>(() => new FileOperator());
            // The StateManager gets the test's navigator, and its constructor argument is null.
            Replace(() => new StateManager(null) { Navigator = mNavigator });
            Replace(() => new AuthenticationModel());
            Replace(() => new PatientModel());
            Replace(() => new TestModel());
        }

        protected static IFileOperator FileOperator => SimpleIoc.Default.GetInstance<IFileOperator>();

        /// <summary>
        /// The database as the app opens it, with the seeded admin given a known hash, logged in
        /// through the AuthenticationModel.
        /// </summary>
        protected static async Task LoginAsync()
        {
            OpenDatabaseWithAdminHash("app-test-hash");
            // The password given is the same string that was set as the admin hash.
            await SimpleIoc.Default.GetInstance<AuthenticationModel>().LoginAsync("garrovan", "app-test-hash");
        }

        protected static async Task<PatientBO> CreatePatientAsync()
        {
            var patient = new PatientBO { FirstName = "Eva", LastName = "Roth", SSN = "P-4711", Birthday = new DateTime(1970, 3, 4), Gender = PatientBO.GenderEnum.Female };
            // Asserting here stops the test at the point where the patient could not be created.
            Assert.Equal(PatientModel.CreateResultEnum.Success, await SimpleIoc.Default.GetInstance<PatientModel>().CreateAsync(patient));
            return patient;
        }

        public void Dispose()
        {
            SimpleIoc.Default.GetInstance<ILogger>().Dispose();
            // The list also covers IRequestFunctions and ISoleConnector, which the constructor
            // does not register.
            foreach (var unregister in new Action[]
                     {
                         SimpleIoc.Default.Unregister<IRequestFunctions>, SimpleIoc.Default.Unregister<ILogger>,
                         SimpleIoc.Default.Unregister<IFileOperator>, SimpleIoc.Default.Unregister<StateManager>,
                         SimpleIoc.Default.Unregister<AuthenticationModel>, SimpleIoc.Default.Unregister<PatientModel>,
                         SimpleIoc.Default.Unregister<TestModel>, SimpleIoc.Default.Unregister<ISoleConnector>,
                     })
            {
                unregister();
            }
            // Pooled SQLite connections keep the database file open, so clearing the pools lets
            // the folder be deleted.
            SqliteConnection.ClearAllPools();
            Directory.Delete(mFolder, true);
        }
    }

    /// <summary>
    /// A plain holder for the recorded byte arrays; any array not set stays null.
    /// </summary>
    public class FakeRecordData : IRecordData
    {
        public byte[] PressureData { get; set; }
        public byte[] PressureCsvData { get; set; }
        public byte[] AccelerationData { get; set; }
        public byte[] AccelerationCsvData { get; set; }
        public byte[] GyroData { get; set; }
        public byte[] GyroCsvData { get; set; }
        public byte[] MagnData { get; set; }
        public byte[] MagnCsvData { get; set; }
    }
}
