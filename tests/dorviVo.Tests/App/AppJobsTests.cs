/*
 * Runs app jobs end to end on the services AppTestBase registers. These jobs are saving a recorded
 * test with its files, exporting a test's CSV files, the live centre of pressure, moving tests
 * from the old flat folder layout into patient folders, saving and reloading settings, and
 * refusing a licence file. Tests that need the database log in first and create the patient
 * through PatientModel. The migration tests build the old layout by storing a test, deleting the
 * folder made for its patient, and writing its file straight under the storage path.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using dorviVo.App.Models;
using dorviVo.App.Properties;
using dorviVo.App.Utils;
using dorviVo.App.Utils.FileOperators;
using GalaSoft.MvvmLight.Ioc;
using Xunit;

namespace dorviVo.Tests.App
{
    [Collection("App")]
    public class AppJobsTests : AppTestBase
    {
        /// <summary>
        /// Settings.Save writes user.config under the user's data folder: off Windows it goes to a
        /// temporary folder instead.
        /// </summary>
        [ModuleInitializer]
        internal static void KeepUserConfigInTemp()
        {
            // One folder is shared by every run; it is created if absent and never removed.
            string userData = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dorviVo-tests-userdata")).FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", userData);
        }

        private static TestBO NewTest(PatientBO patient)
        {
            // A fixed date keeps the exported CSV name predictable. The user is read from
            // AuthenticationModel when NewTest is called, so it is the logged-in user only after
            // LoginAsync.
            return new TestBO
            {
                Date = new DateTime(2024, 5, 6, 7, 8, 9), Uid = Guid.NewGuid(), Patient = patient, Aides = Aides.Rollator,
                User = SimpleIoc.Default.GetInstance<AuthenticationModel>().User,
            };
        }

        [Fact]
        public async Task SaveTestStoresTheRecordedTestWithItsFilesInThePatientsFolder()
        {
            await LoginAsync();
            PatientBO patient = await CreatePatientAsync();
            // The temporary collected data must exist before the save, and the save must remove it
            // again.
            var data = new FakeRecordData { PressureData = new byte[] { 0xC0, 9 }, PressureCsvData = new byte[] { 0x41 } };
            await FileOperator.WriteTempCollectedDataAsync(data);
            TestModel testModel = SimpleIoc.Default.GetInstance<TestModel>();
            // The test itself has no patient; the save takes the patient from the entry mask.
            testModel.TempRecordInformation.TestBO = NewTest(null);
            testModel.RecordEntryMaskInformation.Patient = patient;
            testModel.RecordEntryMaskInformation.Comment = "after the operation";
            // Set to true so that the save clearing it can be seen.
            mNavigator.IsSavePossible = true;
            // A video of 150 frames (5 s at 30 fps) recorded over 10 s of real time.
            File.WriteAllBytes(FileOperator.GetTempVideoPath(), new byte[] { 1, 2 });
            DateTime firstFrame = new DateTime(2024, 5, 6, 7, 8, 10, DateTimeKind.Local);
            testModel.TempRecordInformation.FirstFrameTime = firstFrame;
            testModel.TempRecordInformation.LastFrameTime = firstFrame.AddSeconds(10);
            testModel.TempRecordInformation.WrittenFrames = 150;

            Assert.True(await RecordHelper.SaveTestAsync());

            // Single fails if the save stored no test or more than one.
            TestBO stored = (await testModel.LoadReallyAllStoredTestsAsync()).Single();
            Assert.Equal("after the operation", stored.Comment);
            Assert.Equal(patient.SSN, stored.Patient.SSN);
            Assert.Equal(data.PressureData, File.ReadAllBytes(FileOperator.GetPressureDataPath(stored)));
            Assert.True(File.Exists(Path.Combine(FileOperator.BuildTestPath(stored, patient), Settings.Default.PressureCsvDataFilename)));
            Assert.False(FileOperator.CheckIfTempPressureDataExists());
            Assert.False(mNavigator.IsSavePossible);
            // The local first-frame time is stored as UTC.
            Assert.Equal(firstFrame.ToUniversalTime(), stored.VideoStartTime);
            // 5 s of video over 10 s between the first and last frame gives 0.5.
            Assert.Equal(0.5, stored.VideoPlaybackRatio, 9);
        }

        [Fact]
        public async Task CsvExportCopiesTheTestsCsvFilesUnderTheirDatedNames()
        {
            var test = NewTest(new PatientBO { SSN = "P-1" });
            // The folder and files are made by hand, with no database entry and no login.
            string testFolder = FileOperator.BuildTestPath(test, test.Patient);
            Directory.CreateDirectory(testFolder);
            File.WriteAllText(Path.Combine(testFolder, "pressure.csv"), "t;p");
            File.WriteAllText(Path.Combine(testFolder, "pressure.bin"), "raw");
            string destination = Directory.CreateDirectory(Path.Combine(mFolder, "export")).FullName;

            await FileOperator.ExportCsvDataAsync(test, destination);

            // Only the .csv file is copied, its name extended with the test's date and time as
            // yyyyMMdd-HHmmss; the .bin file is left out.
            Assert.Equal(new[] { "pressure_20240506-070809.csv" }, Directory.GetFiles(destination).Select(Path.GetFileName));
        }

        [Fact]
        public void LiveCentreOfPressureFollowsEachFrame()
        {
            var controller = new CentreOfPressureController();
            int[] rest = Enumerable.Repeat(50, 12).ToArray();
            int[] toes = Enumerable.Repeat(600, 12).ToArray();
            int[] heel = Enumerable.Repeat(600, 12).ToArray();
            // The two frames differ only in where the peak is, sensor 0 or sensor 7, over a flat
            // 600.
            toes[0] = 1000;
            heel[7] = 1000;

            // Frames alternate between right (true) and left.
            controller.HandleNewLivePressureData(true, rest);
            controller.HandleNewLivePressureData(false, rest);
            controller.HandleNewLivePressureData(true, toes);
            // The right COP object is kept so it can be compared after a later frame.
            COPModel rightOnToes = controller.RightCOP;
            controller.HandleNewLivePressureData(false, toes);
            controller.HandleNewLivePressureData(true, heel);

            // Each frame yields a new COPModel, so the kept reference still holds the earlier
            // position.
            Assert.NotSame(rightOnToes, controller.RightCOP);
            Assert.True(rightOnToes.Y < controller.RightCOP.Y, "the right COP moves towards the heel");

            controller.HandleNewLivePressureData(false, heel);
            // Both soles carry the same frame, so each balance value is 1.0 and the split is 50.
            // The centre lies midway at X 0.5, with the right sole's Y.
            Assert.Equal(1.0, controller.LeftCOP.BalanceValue);
            Assert.Equal(1.0, controller.RightCOP.BalanceValue);
            Assert.Equal(50, controller.LeftBalanceValue);
            Assert.Equal(0.5, controller.CenterCOP.X, 6);
            Assert.Equal(controller.RightCOP.Y, controller.CenterCOP.Y, 6);
            controller.HandleNewLivePressureData(true, rest);
            controller.HandleNewLivePressureData(false, rest);
            // Back at rest, both balance values fall to 0 while the split stays 50.
            Assert.Equal((0.0, 50), (controller.LeftCOP.BalanceValue + controller.RightCOP.BalanceValue, controller.LeftBalanceValue));
        }

        private async Task<TestBO> StoreTestInOldLayoutAsync()
        {
            await LoginAsync();
            PatientBO patient = await CreatePatientAsync();
            TestBO test = NewTest(patient);
            // The old layout keeps a folder prefix in the file name; after migration only the bare
            // name must remain.
            test.PressureDataFilename = Path.Combine("old", "pressure.bin");
            Assert.True(await SimpleIoc.Default.GetInstance<TestModel>().CreateAsync(test));
            // Deleting the patient's folder leaves only the old flat folder under the storage
            // path.
            Directory.Delete(FileOperator.BuildPatientPath(patient), true);
            string oldFolder = Path.Combine(Settings.Default.StoragePath, FileOperator.BuildTestFoldername(test));
            Directory.CreateDirectory(oldFolder);
            File.WriteAllText(Path.Combine(oldFolder, "pressure.bin"), "raw");
            return test;
        }

        [Fact]
        public async Task MigrationMovesVersion0TestsIntoTheirPatientsFolders()
        {
            TestBO test = await StoreTestInOldLayoutAsync();

            await FileStructureMigrator.MigrateIfNeededAsync();

            TestBO migrated = (await SimpleIoc.Default.GetInstance<TestModel>().LoadReallyAllStoredTestsAsync()).Single();
            Assert.Equal("pressure.bin", migrated.PressureDataFilename);
            Assert.Equal("raw", File.ReadAllText(FileOperator.GetPressureDataPath(migrated)));
            // Version 1 marks the structure as migrated.
            Assert.Equal(1, FileOperator.GetFolderInfoVersion());
        }

        [Fact]
        public async Task MigrationReportsAnExistingTargetOnceAndLeavesNewerFoldersAlone()
        {
            TestBO test = await StoreTestInOldLayoutAsync();
            // A target folder already in the new layout makes the move fail.
            Directory.CreateDirectory(FileOperator.BuildTestPath(test, test.Patient));

            // The first run throws; the second runs without error and version 1 is set, so the
            // conflict is reported only once.
            await Assert.ThrowsAsync<Exception>(FileStructureMigrator.MigrateIfNeededAsync);
            await FileStructureMigrator.MigrateIfNeededAsync();
            Assert.Equal(1, FileOperator.GetFolderInfoVersion());

            // A version above 1 is left unchanged.
            FileOperator.SetFolderInfoVersion(2);
            await FileStructureMigrator.MigrateIfNeededAsync();
            Assert.Equal(2, FileOperator.GetFolderInfoVersion());
        }

        [Fact]
        public void SettingsAreSavedAndLoadedAgain()
        {
            string language = Settings.Default.Language;
            try
            {
                Settings.Default.Language = "German";
                Settings.Default.Save();
                Settings.Default.Language = "English";
                // Reload must bring back the saved value, not the in-memory one.
                Settings.Default.Reload();
                Assert.Equal("German", Settings.Default.Language);
            }
            finally
            {
                // Restoring and saving the original keeps later tests and runs on their usual
                // language.
                Settings.Default.Language = language;
                Settings.Default.Save();
            }
        }

        [Fact]
        public void ALicenceFileIsRefusedAndActivatingItKeepsTheActiveFile()
        {
            var licenseModel = new LicenseModel();
            string licensePath = Path.Combine(FileOperator.GetAppStoragePath(), Settings.Default.LicenseFilename);
            // A header, a JSON body and a four-character signature block, which the model must not
            // accept.
            File.WriteAllText(licensePath, "-----BEGIN LICENSE-----\n{\"ProductName\":\"garrovan\",\"ProductVariant\":1}\n-----BEGIN SIGNATURE-----\nAAAA\n");

            Assert.False(licenseModel.ScanForActivatedLicense());
            // Activation throws, yet the file stays in place and no licence becomes active.
            Assert.ThrowsAny<Exception>(() => licenseModel.Activate(licensePath));
            Assert.True(File.Exists(licensePath));
            Assert.Null(licenseModel.UsedLicense);
        }
    }
}
