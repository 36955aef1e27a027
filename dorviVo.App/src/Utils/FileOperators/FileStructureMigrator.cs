/*
 * Reads the stored folder-layout version and acts only when it is 0, since version 1, higher and
 * negative versions all return early. In that case it loads every stored test, cuts each of its
 * five data-file references down to a bare file name, and saves any test that changed. It then
 * moves each test folder from directly under the storage path into a folder for its patient.
 * Version 1 is written after the loop even if some destinations already existed; those tests stay
 * where they are, and one exception is thrown at the end.
 */
using GalaSoft.MvvmLight.Ioc;
using dorviVo.App.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace dorviVo.App.Utils.FileOperators
{
    static class FileStructureMigrator
    {
        public static async Task MigrateIfNeededAsync()
        {
            dorviVo.Base.FileOperator.IFileOperator fo = SimpleIoc.Default.GetInstance<dorviVo.Base.FileOperator.IFileOperator>();
            TestModel tm = SimpleIoc.Default.GetInstance<TestModel>();
            int currentVersion = fo.GetFolderInfoVersion();
            // Version 1 is the layout this method produces, so there is nothing to migrate.
            if(currentVersion == 1)
            {
                return;
            }
            if(currentVersion > 1)
            {
                // This data folder is newer than what this version of the application can handle,
                // so it is left as it is.
                return;
            }
            if(currentVersion < 0)
            {
                // Currently, we cannot do anything about this, so be ignore.
                return;
            }

            IList<TestBO> allTests = await tm.LoadReallyAllStoredTestsAsync().ConfigureAwait(false);
            // Set here rather than thrown at once, so one clash does not stop the remaining tests
            // from being moved.
            bool isDestinationExisting = false;
            foreach(TestBO test in allTests)
            {
                // Fix file paths.
                bool isChanged = false;
                // The same isChanged flag is passed to all five calls, so a directory part in any
                // one path is enough to save the test.
                test.VideoFilename = MigrateLocationInfo(test.VideoFilename, ref isChanged);
                test.PressureDataFilename = MigrateLocationInfo(test.PressureDataFilename, ref isChanged);
                test.AccelerationDataFilename = MigrateLocationInfo(test.AccelerationDataFilename, ref isChanged);
                test.GyroDataFilename = MigrateLocationInfo(test.GyroDataFilename, ref isChanged);
                test.MagnDataFilename = MigrateLocationInfo(test.MagnDataFilename, ref isChanged);
                if(isChanged)
                {
                    await tm.UpdateAsync(test).ConfigureAwait(false);
                }

                // Create folder structure.
                string currentFoldername = Path.Combine(Properties.Settings.Default.StoragePath, fo.BuildTestFoldername(test));
                string targetFolderPath = fo.BuildTestPath(test, test.Patient);
                string targetFolderPathWithoutTest = fo.BuildPatientPath(test.Patient);
                // A test without an old-style folder only gets its paths fixed.
                if(Directory.Exists(currentFoldername))
                {
                    if(Directory.Exists(targetFolderPath))
                    {
                        // Left where it is; the error is reported once the version is written, so
                        // later logins do not fail on it again.
                        isDestinationExisting = true;
                        continue;
                    }
                    // Directory.Move does not create missing parent folders of the destination, so
                    // the patient folder must exist first.
                    Directory.CreateDirectory(targetFolderPathWithoutTest);
                    Directory.Move(currentFoldername, targetFolderPath);
                }
            }

            fo.SetFolderInfoVersion(1);
            if(isDestinationExisting)
            {
                throw new Exception(Properties.Resources.Error_Migration_DestinationExists);
            }
        }

        /// <summary>
        /// Removes any directory part from a stored location and returns what is left; for example
        /// "C:\data\a.mp4" becomes "a.mp4" and sets isChanged, while "a.mp4" comes back unchanged.
        /// The flag is only ever set to true and never reset, and null or empty input is returned
        /// as it is.
        /// </summary>
        private static string MigrateLocationInfo(string info, ref bool isChanged)
        {
            if(string.IsNullOrEmpty(info))
            {
                return info;
            }
            string justFilename = Path.GetFileName(info);
            if(justFilename != info)
            {
                isChanged = true;
            }
            return justFilename;
        }
    }
}
