/*
 * Manages the on-disk layout for recordings under Settings.Default.StoragePath. During a
 * recording, raw and CSV sensor data, a metadata CSV and a video go into a shared temp folder. The
 * Store methods then move them into a per-test folder below a per-patient folder, named from the
 * patient's SSN (or "anonymous") and the test's timestamp. The path builders only compute strings,
 * while most methods that touch the disk serialize through one single-slot semaphore, and the
 * async ones run that work on the thread pool. The expected order is to clear temp, write temp
 * data and metadata, then store into the test folder. The class also keeps a folder-layout version
 * number in an ini file and computes where report PDFs go.
 */
using GalaSoft.MvvmLight.Ioc;
using dorviVo.App.Properties;
using dorviVo.Base;
using dorviVo.Base.FileOperator;
using dorviVo.Base.SoleConnector;
using dorviVo.Base.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace dorviVo.App.Utils.FileOperators
{
    public sealed class FileOperator : IFileOperator, IDisposable
    {
        /// <summary>
        /// Only exposed through MaxClientSSNLength; nothing in this class checks an SSN against it.
        /// </summary>
        private const int MAX_CLIENT_SSN_LENGTH = 30;
        /// <summary>
        /// Only exposed through MaxDataStoragePathLength; no path built here is checked against it.
        /// </summary>
        private const int MAX_DATA_STORAGE_PATH_LENGTH = 107;

        private const string TEMP_FOLDER_NAME = "temp";
        private const string ANONYMOUS_FOLDER_NAME = "anonymous";
        private const string GARROVAN_FOLDER_NAME = "garrovan";

        /// <summary>
        /// Used in ExportCsvDataAsync to strip the extension: its length plus one for the dot gives
        /// the four characters of ".csv".
        /// </summary>
        private const string CSV_SUFFIX = "csv";

        /// <summary>
        /// Serializes disk access across threads. SemaphoreSlim is not reentrant, so code that
        /// holds it must never call a public method that waits on it, or the thread blocks forever.
        /// The locked bodies below therefore call only the non-waiting helpers: Build*, Get*Path
        /// and the private CreateDirectoryIfNotExists(string), not the public TestBO overload.
        /// </summary>
        private SemaphoreSlim mSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Recomputed on every access, so a changed StoragePath setting takes effect without
        /// recreating the operator.
        /// </summary>
        private string TempDirectory
        {
            get { return Path.Combine(Settings.Default.StoragePath, TEMP_FOLDER_NAME); }
        }

        /// <summary>
        /// Both a null patient and a patient with a null SSN map to the same "anonymous" folder.
        /// Otherwise the SSN is used verbatim as a folder name.
        /// </summary>
        private string BuildPatientFoldername(PatientBO patient)
        {
            return patient?.SSN ?? ANONYMOUS_FOLDER_NAME;
        }

        private string FolderInfoFilePath
        {
            get
            {
                // The file name embeds the value returned for the app variant, so each variant
                // keeps its own version file. The variant service is resolved from the container
                // on every access.
                return Path.Combine(Settings.Default.StoragePath, $"FolderInfo{SimpleIoc.Default.GetInstance<IAppVariant>().GetAppVariant()}.ini");
            }
        }

        /// <summary>
        /// Takes no lock itself; callers that need serialization must already hold mSemaphore.
        /// </summary>
        private void CreateDirectoryIfNotExists(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// The name is a four-digit year, two-digit month and day, a dash, then 24-hour hours,
        /// minutes and seconds, formatted with the invariant culture. Two tests of the same patient
        /// in the same second therefore resolve to the same folder.
        /// </summary>
        public string BuildTestFoldername(TestBO test)
        {
            return test.Date.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The patient is passed separately from test.Patient so that RelocateTestAsync can compute
        /// where a test used to live under its previous patient.
        /// </summary>
        public string BuildTestPath(TestBO test, PatientBO patient)
        {
            return Path.Combine(BuildPatientPath(patient), BuildTestFoldername(test));
        }

        /// <summary>
        /// Resolves to StoragePath\&lt;SSN or anonymous&gt;.
        /// </summary>
        public string BuildPatientPath(PatientBO patient)
        {
            return Path.Combine(Settings.Default.StoragePath, BuildPatientFoldername(patient));
        }

        /// <summary>
        /// Ensures the temp folder exists, then deletes each file and each subfolder one by one. A
        /// failure on one item is logged as a warning with its name plus an error with the
        /// exception, and the loop goes on, so only the items that could not be deleted remain.
        /// </summary>
        public Task ClearTempDirectoryAsync()
        {
            return Task.Run(() =>
            {
                // The wait blocks a pool thread rather than the caller; the finally below releases
                // it even when an exception escapes.
                mSemaphore.Wait();
                try
                {
                    CreateDirectoryIfNotExists(TempDirectory);
                    var directory = new DirectoryInfo(TempDirectory);

                    foreach (var file in directory.GetFiles())
                    {
                        try
                        {
                            file.Delete();
                        }
                        catch (Exception fileDeletionException)
                        {
                            // The null-conditional call skips logging if the container hands back
                            // null instead of a logger.
                            SimpleIoc.Default.GetInstance<ILogger>()?.Log("Failed to delete temp file: " + file.Name,
                                LogTag.FileOperator, LogLevel.Warning);
                            SimpleIoc.Default.GetInstance<ILogger>()?.Log(fileDeletionException.ToString(),
                                LogTag.FileOperator, LogLevel.Error);
                        }
                    }

                    // Subfolders are deleted recursively after the files, so a nested tree goes in
                    // one call.
                    foreach (var dir in directory.GetDirectories())
                    {
                        try
                        {
                            dir.Delete(true);
                        }
                        catch (Exception dirDeletionException)
                        {
                            SimpleIoc.Default.GetInstance<ILogger>()?.Log("Failed to delete temp folder: " + dir.Name,
                                LogTag.FileOperator, LogLevel.Warning);
                            SimpleIoc.Default.GetInstance<ILogger>()?.Log(dirDeletionException.ToString(),
                                LogTag.FileOperator, LogLevel.Error);
                        }
                    }
                }
                finally
                {
                    mSemaphore.Release();
                }
            });
        }

        /// <summary>
        /// Writes each of the eight byte arrays to its fixed, setting-named file in temp,
        /// overwriting any file of that name. A null or empty array is skipped, so a file left by
        /// an earlier recording stays in place unless ClearTempDirectoryAsync ran first.
        /// </summary>
        public Task WriteTempCollectedDataAsync(IRecordData recordData)
        {
            return Task.Run(() =>
            {
                mSemaphore.Wait();
                try
                {
                    var pressureDataPath = Path.Combine(TempDirectory, Settings.Default.PressureDataFilename);
                    var accelerationDataPath = Path.Combine(TempDirectory, Settings.Default.AccelerationDataFilename);
                    var gyroDataPath = Path.Combine(TempDirectory, Settings.Default.GyroDataFilename);
                    var magnDataPath = Path.Combine(TempDirectory, Settings.Default.MagnDataFilename);
                    var pressureCsvDataPath = Path.Combine(TempDirectory, Settings.Default.PressureCsvDataFilename);
                    var accelerationCsvDataPath = Path.Combine(TempDirectory, Settings.Default.AccelerationCsvDataFilename);
                    var gyroCsvDataPath = Path.Combine(TempDirectory, Settings.Default.GyroCsvDataFilename);
                    var magnCsvDataPath = Path.Combine(TempDirectory, Settings.Default.MagnCsvDataFilename);

                    // File.WriteAllBytes does not create folders, so the temp folder must exist
                    // before any write.
                    CreateDirectoryIfNotExists(TempDirectory);

                    // The "?.Any() == true" form treats null and empty arrays the same: both yield
                    // false and skip the write.
                    if (recordData.PressureData?.Any() == true)
                    {
                        File.WriteAllBytes(pressureDataPath, recordData.PressureData);
                    }
                    if (recordData.PressureCsvData?.Any() == true)
                    {
                        File.WriteAllBytes(pressureCsvDataPath, recordData.PressureCsvData);
                    }
                    if (recordData.AccelerationData?.Any() == true)
                    {
                        File.WriteAllBytes(accelerationDataPath, recordData.AccelerationData);
                    }
                    if (recordData.AccelerationCsvData?.Any() == true)
                    {
                        File.WriteAllBytes(accelerationCsvDataPath, recordData.AccelerationCsvData);
                    }
                    if (recordData.GyroData?.Any() == true)
                    {
                        File.WriteAllBytes(gyroDataPath, recordData.GyroData);
                    }
                    if (recordData.GyroCsvData?.Any() == true)
                    {
                        File.WriteAllBytes(gyroCsvDataPath, recordData.GyroCsvData);
                    }
                    if (recordData.MagnData?.Any() == true)
                    {
                        File.WriteAllBytes(magnDataPath, recordData.MagnData);
                    }
                    if (recordData.MagnCsvData?.Any() == true)
                    {
                        File.WriteAllBytes(magnCsvDataPath, recordData.MagnCsvData);
                    }              
                }
                finally
                {
                    mSemaphore.Release();
                }
            });
        }

        /// <summary>
        /// Produces a semicolon-separated CSV in temp with one header line and one data row; an
        /// existing metadata file is overwritten.
        /// </summary>
        public Task WriteTempMetaDataAsync(IRecordInformation recordInfo, IRecordingStartResult recordingStartResult)
        {
            return Task.Run(() =>
            {
                mSemaphore.Wait();
                try
                {
                    var metadataCsvDataPath = Path.Combine(TempDirectory, Settings.Default.MetadataCsvDataFilename);

                    CreateDirectoryIfNotExists(TempDirectory);

                    // Get file version
                    FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                    // The version is taken from the executing assembly's file version and written
                    // as major.minor.build.private.
                    string appVersion = fileVersion.FileMajorPart.ToString() + "." + fileVersion.FileMinorPart.ToString() + "." + fileVersion.FileBuildPart.ToString() + "." + fileVersion.FilePrivatePart.ToString();

                    // Write to csv file
                    StringBuilder sb = new StringBuilder();
                    // The eight header columns must stay in the same order as the Append calls
                    // below. A null sole address becomes an empty field, because null?.ToString()
                    // plus ";" is just ";".
                    sb.AppendLine("SW-Version;FW-VersionRight;FW-VersionLeft;PrimaryMac;SecondaryMac;StartTime[ms];LatencyRight[ms];LatencyLeft[ms]");
                    sb.Append(appVersion + ";");
                    sb.Append(recordInfo.TestBO.FirmwareVersionRight + ";");
                    sb.Append(recordInfo.TestBO.FirmwareVersionLeft + ";");
                    sb.Append(recordInfo.TestBO.SoleAddress?.ToString() + ";");
                    sb.Append(recordInfo.TestBO.SoleAddressSec?.ToString() + ";");
                    sb.Append(recordingStartResult.StartRecordingTimestamp.ToString() + ";");
                    sb.Append(recordingStartResult.StartRecordingLatencyRight.ToString() + ";");
                    // The last field has no trailing separator; AppendLine then ends the data row.
                    sb.Append(recordingStartResult.StartRecordingLatencyLeft);
                    sb.AppendLine();
                    File.WriteAllText(metadataCsvDataPath, sb.ToString());
                }
                finally
                {
                    mSemaphore.Release();
                }
            });
        }

        /// <summary>
        /// Moves temp files into the test's folder under their setting-defined names. A sensor's
        /// raw and CSV pair is moved only when the test has a non-empty filename for that sensor,
        /// and metadata is always attempted. Each move is skipped when the temp file is missing or
        /// the destination already exists, so data already in the test folder is never overwritten
        /// and the temp copy stays behind.
        /// </summary>
        public Task StoreTempCollectedDataAsync(TestBO test)
        {
            return Task.Run(() =>
            {
                mSemaphore.Wait();
                try
                {
                    // These helpers take no lock, which is what lets them be called while
                    // mSemaphore is held.
                    var pressureDataPathTemp = GetTempPressureDataPath();
                    var accelerationDataPathTemp = GetTempAccelerationDataPath();
                    var gyroDataPathTemp = GetTempGyroDataPath();
                    var magnDataPathTemp = GetTempMagnDataPath();
                    var pressureCsvDataPathTemp = Path.Combine(TempDirectory, Settings.Default.PressureCsvDataFilename);
                    var accelerationCsvDataPathTemp = Path.Combine(TempDirectory, Settings.Default.AccelerationCsvDataFilename);
                    var gyroCsvDataPathTemp = Path.Combine(TempDirectory, Settings.Default.GyroCsvDataFilename);
                    var magnCsvDataPathTemp = Path.Combine(TempDirectory, Settings.Default.MagnCsvDataFilename);
                    var metadataCsvDataPathTemp = Path.Combine(TempDirectory, Settings.Default.MetadataCsvDataFilename);

                    var testPath = BuildTestPath(test, test.Patient);
                    var pressureDataPath = Path.Combine(testPath, Settings.Default.PressureDataFilename);
                    var accelerationDataPath = Path.Combine(testPath, Settings.Default.AccelerationDataFilename);
                    var gyroDataPath = Path.Combine(testPath, Settings.Default.GyroDataFilename);
                    var magnDataPath = Path.Combine(testPath, Settings.Default.MagnDataFilename);
                    var pressureCsvDataPath = Path.Combine(testPath, Settings.Default.PressureCsvDataFilename);
                    var accelerationCsvDataPath = Path.Combine(testPath, Settings.Default.AccelerationCsvDataFilename);
                    var gyroCsvDataPath = Path.Combine(testPath, Settings.Default.GyroCsvDataFilename);
                    var magnCsvDataPath = Path.Combine(testPath, Settings.Default.MagnCsvDataFilename);
                    var metadataCsvDataPath = Path.Combine(testPath, Settings.Default.MetadataCsvDataFilename);

                    // File.Move needs the destination folder to exist, so the folder is created
                    // before any move.
                    CreateDirectoryIfNotExists(testPath);

                    if (!String.IsNullOrEmpty(test.PressureDataFilename))
                    {
                        if (File.Exists(pressureDataPathTemp) && !File.Exists(pressureDataPath))
                        {
                            File.Move(pressureDataPathTemp, pressureDataPath);
                        }
                        if (File.Exists(pressureCsvDataPathTemp) && !File.Exists(pressureCsvDataPath))
                        {
                            File.Move(pressureCsvDataPathTemp, pressureCsvDataPath);
                        }
                    }
                    if (!String.IsNullOrEmpty(test.AccelerationDataFilename))
                    {
                        if (File.Exists(accelerationDataPathTemp) && !File.Exists(accelerationDataPath))
                        {
                            File.Move(accelerationDataPathTemp, accelerationDataPath);
                        }
                        if (File.Exists(accelerationCsvDataPathTemp) && !File.Exists(accelerationCsvDataPath))
                        {
                            File.Move(accelerationCsvDataPathTemp, accelerationCsvDataPath);
                        }
                    }
                    if (!String.IsNullOrEmpty(test.GyroDataFilename))
                    {
                        if (File.Exists(gyroDataPathTemp) && !File.Exists(gyroDataPath))
                        {
                            File.Move(gyroDataPathTemp, gyroDataPath);
                        }
                        if (File.Exists(gyroCsvDataPathTemp) && !File.Exists(gyroCsvDataPath))
                        {
                            File.Move(gyroCsvDataPathTemp, gyroCsvDataPath);
                        }
                    }
                    if (!String.IsNullOrEmpty(test.MagnDataFilename))
                    {
                        if (File.Exists(magnDataPathTemp) && !File.Exists(magnDataPath))
                        {
                            File.Move(magnDataPathTemp, magnDataPath);
                        }
                        if (File.Exists(magnCsvDataPathTemp) && !File.Exists(magnCsvDataPath))
                        {
                            File.Move(magnCsvDataPathTemp, magnCsvDataPath);
                        }
                    }

                    // Metadata is not gated on any test filename, so it is moved whenever the temp
                    // file exists.
                    if (File.Exists(metadataCsvDataPathTemp) && !File.Exists(metadataCsvDataPath))
                    {
                        File.Move(metadataCsvDataPathTemp, metadataCsvDataPath);
                    }
                }
                finally
                {
                    mSemaphore.Release();
                }
            });
        }

        /// <summary>
        /// Does nothing when the test has no video filename or the destination already exists. The
        /// destination uses Settings.VideoFilename, whereas GetVideoPath uses test.VideoFilename.
        /// If the temp video is absent, File.Move throws; the exception faults the returned Task,
        /// and the finally still releases the lock.
        /// </summary>
        public Task StoreTempVideoAsync(TestBO test)
        {
            return Task.Run(() =>
            {
                mSemaphore.Wait();
                try
                {
                    if (String.IsNullOrEmpty(test.VideoFilename))
                    {
                        // Returning from inside try still runs the finally, so the semaphore is
                        // released on early exits too.
                        return;
                    }

                    var videoPathTemp = GetTempVideoPath();

                    var testPath = BuildTestPath(test, test.Patient);
                    var videoPath = Path.Combine(testPath, Settings.Default.VideoFilename);

                    if (File.Exists(videoPath))
                    {
                        return;
                    }
                    CreateDirectoryIfNotExists(testPath);

                    File.Move(videoPathTemp, videoPath);
                }
                finally
                {
                    mSemaphore.Release();
                }
            });
        }

        /// <summary>
        /// Reads the whole file into memory using the test's own PressureDataFilename; the byte
        /// array is returned as IEnumerable&lt;byte&gt;. A missing file faults the Task.
        /// </summary>
        public Task<IEnumerable<byte>> LoadPressureDataAsync(TestBO test)
        {
            return Task.Run<IEnumerable<byte>>(() =>
            {
                mSemaphore.Wait();
                try
                {
                    return File.ReadAllBytes(Path.Combine(BuildTestPath(test, test.Patient), test.PressureDataFilename));
                }
                finally
                {
                    mSemaphore.Release();
                }
            });
        }

        /// <summary>
        /// Recursively removes the test folder with all its files. If the folder does not exist,
        /// Directory.Delete throws and the Task faults.
        /// </summary>
        public Task DeleteAsync(TestBO test)
        {
            return Task.Run(() =>
            {
                mSemaphore.Wait();
                try
                {
                    Directory.Delete(BuildTestPath(test, test.Patient), true);
                }
                finally
                {
                    mSemaphore.Release();
                }
            });
        }

        /// <summary>
        /// Removes the whole patient folder, including every test in it. A null patient targets the
        /// shared anonymous folder.
        /// </summary>
        public Task DeleteAsync(PatientBO patient)
        {
            return Task.Run(() =>
            {
                mSemaphore.Wait();
                try
                {
                    Directory.Delete(BuildPatientPath(patient), true);
                }
                finally
                {
                    mSemaphore.Release();
                }
            });
        }

        /// <summary>
        /// Takes no lock, unlike the TestBO overload below.
        /// </summary>
        public void CreateTempDirectoryIfNotExists()
        {
            CreateDirectoryIfNotExists(TempDirectory);
        }

        /// <summary>
        /// Synchronous: the calling thread blocks until the semaphore is free.
        /// </summary>
        public void CreateDirectoryIfNotExists(TestBO test)
        {
            mSemaphore.Wait();
            try
            {
                var path = BuildTestPath(test, test.Patient);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            finally
            {
                mSemaphore.Release();
            }
        }

        /// <summary>
        /// Moves a test folder from the old patient's folder into the current patient's folder. If
        /// both resolve to the same path, for example the same SSN or both anonymous, nothing
        /// happens.
        /// </summary>
        public Task RelocateTestAsync(TestBO test, PatientBO oldPatient)
        {
            return Task.Run(() =>
            {
                mSemaphore.Wait();
                try
                {
                    var oldPath = BuildTestPath(test, oldPatient);
                    var newPath = BuildTestPath(test, test.Patient);
                    if (oldPath == newPath)
                    {
                        return;
                    }
                    // Directory.Move requires the destination's parent to exist. CreateDirectory
                    // returns quietly if the patient folder is already there.
                    Directory.CreateDirectory(BuildPatientPath(test.Patient));
                    Directory.Move(oldPath, newPath);
                }
                finally
                {
                    mSemaphore.Release();
                }
            });
        }

        /// <summary>
        /// Renames one patient folder to another. Directory.Move throws if the source is missing or
        /// the destination already exists, which faults the Task.
        /// </summary>
        public Task RelocatePatientAsync(PatientBO oldPatient, PatientBO newPatient)
        {
            return Task.Run(() =>
            {
                mSemaphore.Wait();
                try
                {
                    var oldPath = BuildPatientPath(oldPatient);
                    var newPath = BuildPatientPath(newPatient);
                    if (oldPath == newPath)
                    {
                        return;
                    }
                    Directory.Move(oldPath, newPath);
                }
                finally
                {
                    mSemaphore.Release();
                }
            });
        }

        /// <summary>
        /// Copies every .csv file in the test folder into the destination folder, appending the
        /// test timestamp to each name and overwriting existing copies. The destination folder must
        /// already exist.
        /// </summary>
        public Task ExportCsvDataAsync(TestBO test, string destinationFolderPath)
        {
            return Task.Run(() =>
            {
                mSemaphore.Wait();
                try
                {
                    var csvFilePaths = Directory.GetFiles(BuildTestPath(test, test.Patient), "*.csv");
                    var time = BuildTestFoldername(test);
                    Console.WriteLine("Export CSV: " + BuildTestPath(test, test.Patient));
                    foreach (var sourcePath in csvFilePaths)
                    {
                        var fileName = Path.GetFileName(sourcePath);
                        Console.WriteLine(fileName ?? "");
                        // Drops the last four characters and then appends the timestamp. For a
                        // file named "data.csv" (length 8), the first 4 characters "data" are
                        // kept, giving "data_<timestamp>.csv".
                        var csvFilename = fileName.Substring(0, fileName.Length - (CSV_SUFFIX.Length + 1)) + "_" + time + ".csv";
                        var csvDestinationPath = Path.Combine(destinationFolderPath, csvFilename);
                        File.Copy(sourcePath, csvDestinationPath, true);
                    }
                }
                finally
                {
                    mSemaphore.Release();
                }
            });
        }

        /// <summary>
        /// Keeps only the tests whose folder is on disk. It first collects the direct subfolders of
        /// each given patient's folder, then matches each test's computed path against that list.
        /// </summary>
        public IEnumerable<TestBO> FilterTestsWithExistingData(IEnumerable<TestBO> tests, IEnumerable<PatientBO> patients)
        {
            mSemaphore.Wait();
            try
            {
                var allTestDirs = new List<string>();
                // Appending null adds the anonymous folder, so tests without a patient can also
                // match.
                patients = patients.Concat(new[] { (PatientBO)null });
                foreach (var patient in patients)
                {
                    var path = BuildPatientPath(patient);
                    if (Directory.Exists(path))
                    {
                        var testDirs = Directory.GetDirectories(path);
                        // GetDirectories returns paths combined from the given path, so they have
                        // the same shape as BuildTestPath output. That matters because Contains
                        // below compares exact strings.
                        allTestDirs.AddRange(testDirs);
                    }
                }

                // ToList runs the filter now, while the lock is held. A lazy Where would run only
                // after the finally had released the semaphore.
                return tests.Where(t => allTestDirs.Contains(BuildTestPath(t, t.Patient))).ToList();
            }
            finally
            {
                mSemaphore.Release();
            }
        }

        /// <summary>
        /// Uses DatabasePath when it is not blank. Otherwise it uses the common application-data
        /// folder plus "garrovan" and the variant name. The chosen folder is created if missing.
        /// </summary>
        public string GetAppStoragePath()
        {
            mSemaphore.Wait();
            try
            {
                string appDataFolder;
                if (!string.IsNullOrWhiteSpace(Settings.Default.DatabasePath))
                {
                    appDataFolder = Settings.Default.DatabasePath;
                }
                else
                {
                    var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    var variant = SimpleIoc.Default.GetInstance<IAppVariant>().GetAppVariantName();
                    appDataFolder = Path.Combine(folderPath, GARROVAN_FOLDER_NAME, variant);
                }

                if (!Directory.Exists(appDataFolder))
                {
                    Directory.CreateDirectory(appDataFolder);
                }

                return appDataFolder;
            }
            finally
            {
                mSemaphore.Release();
            }
        }

        /// <summary>
        /// The file name comes from settings, so this answers whether the current recording wrote
        /// pressure data to temp.
        /// </summary>
        public bool CheckIfTempPressureDataExists()
        {
            mSemaphore.Wait();
            try
            {
                var pressureDataPathTemp = GetTempPressureDataPath();
                return File.Exists(pressureDataPathTemp);
            }
            finally
            {
                mSemaphore.Release();
            }
        }

        /// <summary>
        /// This and the other temp-path helpers take no lock, so they can be used while mSemaphore
        /// is held.
        /// </summary>
        public string GetTempPressureDataPath()
        {
            return Path.Combine(TempDirectory, Settings.Default.PressureDataFilename);
        }

        public string GetTempAccelerationDataPath()
        {
            return Path.Combine(TempDirectory, Settings.Default.AccelerationDataFilename);
        }

        public string GetTempGyroDataPath()
        {
            return Path.Combine(TempDirectory, Settings.Default.GyroDataFilename);
        }

        public string GetTempMagnDataPath()
        {
            return Path.Combine(TempDirectory, Settings.Default.MagnDataFilename);
        }

        public bool CheckIfTempAccelerationDataExists()
        {
            mSemaphore.Wait();
            try
            {
                var accelerationDataPathTemp = GetTempAccelerationDataPath();
                return File.Exists(accelerationDataPathTemp);
            }
            finally
            {
                mSemaphore.Release();
            }
        }

        public bool CheckIfTempGyroDataExists()
        {
            mSemaphore.Wait();
            try
            {
                var gyroDataPathTemp = GetTempGyroDataPath();
                return File.Exists(gyroDataPathTemp);
            }
            finally
            {
                mSemaphore.Release();
            }
        }

        public bool CheckIfTempMagnDataExists()
        {
            mSemaphore.Wait();
            try
            {
                var magnDataPathTemp = GetTempMagnDataPath();
                return File.Exists(magnDataPathTemp);
            }
            finally
            {
                mSemaphore.Release();
            }
        }

        /// <summary>
        /// GetPressureDataPath returns null when the test has no filename, and File.Exists(null)
        /// returns false, so such a test reports no data.
        /// </summary>
        public bool CheckIfPressureDataExists(TestBO test)
        {
            mSemaphore.Wait();
            try
            {
                return File.Exists(GetPressureDataPath(test));
            }
            finally
            {
                mSemaphore.Release();
            }
        }

        /// <summary>
        /// The same null-path rule applies: a test without a video filename reports false.
        /// </summary>
        public bool CheckIfVideoExists(TestBO test)
        {
            mSemaphore.Wait();
            try
            {
                return File.Exists(GetVideoPath(test));
            }
            finally
            {
                mSemaphore.Release();
            }
        }

        public string GetTempVideoPath()
        {
            return Path.Combine(TempDirectory, Settings.Default.VideoFilename);
        }

        /// <summary>
        /// Builds the path from the test's own VideoFilename, not from the settings name used when
        /// storing.
        /// </summary>
        public string GetVideoPath(TestBO test)
        {
            if (String.IsNullOrEmpty(test.VideoFilename))
            {
                return null;
            }

            return Path.Combine(BuildTestPath(test, test.Patient), test.VideoFilename);
        }

        /// <summary>
        /// The same pattern applies to each sensor getter below: null when the test has no filename
        /// for that sensor, otherwise the file inside the test folder.
        /// </summary>
        public string GetPressureDataPath(TestBO test)
        {
            if (String.IsNullOrEmpty(test.PressureDataFilename))
            {
                return null;
            }

            return Path.Combine(BuildTestPath(test, test.Patient), test.PressureDataFilename);
        }

        public string GetAccelerationDataPath(TestBO test)
        {
            if (String.IsNullOrEmpty(test.AccelerationDataFilename))
            {
                return null;
            }

            return Path.Combine(BuildTestPath(test, test.Patient), test.AccelerationDataFilename);
        }

        public string GetGyroDataPath(TestBO test)
        {
            if (String.IsNullOrEmpty(test.GyroDataFilename))
            {
                return null;
            }

            return Path.Combine(BuildTestPath(test, test.Patient), test.GyroDataFilename);
        }

        public string GetMagnDataPath(TestBO test)
        {
            if (String.IsNullOrEmpty(test.MagnDataFilename))
            {
                return null;
            }

            return Path.Combine(BuildTestPath(test, test.Patient), test.MagnDataFilename);
        }

        /// <summary>
        /// These getters return the configured names that the temp files are written under.
        /// </summary>
        public string GetPressureDataFilename()
        {
            return Settings.Default.PressureDataFilename;
        }

        public string GetVideoFilename()
        {
            return Settings.Default.VideoFilename;
        }

        public string GetAccelerationDataFilename()
        {
            return Settings.Default.AccelerationDataFilename;
        }

        public string GetGyroDataFilename()
        {
            return Settings.Default.GyroDataFilename;
        }

        public string GetMagnDataFilename()
        {
            return Settings.Default.MagnDataFilename;
        }

        /// <summary>
        /// This is an iterator, so nothing runs, including creating the temp folder, until the
        /// caller enumerates it. It yields a unique temp PDF path first, then the same report name
        /// inside each test's folder. With one test the name is
        /// Report_&lt;patient&gt;-&lt;test&gt;.pdf; with two, both parts are joined with an
        /// underscore.
        /// </summary>
        public IEnumerable<string> GetReportPaths(IEnumerable<TestBO> tests)
        {
            // Take(2) comes before OrderBy, so only the first two tests in the given order are
            // kept; those are then sorted by date.
            var testsSorted = tests?.Take(2).OrderBy(t => t.Date).ToList();
            if (testsSorted == null || !testsSorted.Any())
            {
                yield break;
            }

            // A test's patient may be null, which BuildPatientFoldername turns into "anonymous".
            var patients = testsSorted.Select(t => t.Patient).ToList();

            string extension = ".pdf";
            var filename = "Report_" + (testsSorted.Count == 1
                        ? BuildPatientFoldername(patients.Single()) + "-" + BuildTestFoldername(testsSorted.Single())
                        : BuildPatientFoldername(patients[0]) + "-" + BuildTestFoldername(testsSorted[0]) + "_" + BuildPatientFoldername(patients[1]) + "-" + BuildTestFoldername(testsSorted[1])) + extension;
            CreateDirectoryIfNotExists(TempDirectory);
            var tempPath = Path.Combine(TempDirectory, filename);
            var tempPathWithoutExtension = tempPath.Substring(0, tempPath.Length - extension.Length);
            var tempPathIndex = 1;
            // If Report_X.pdf exists, the loop tries Report_X_(1).pdf, then Report_X_(2).pdf, and
            // so on until it finds a free name.
            while (File.Exists(tempPath))
            {
                tempPath = string.Format("{0}_({1}){2}", tempPathWithoutExtension, tempPathIndex, extension);
                ++tempPathIndex;
            }
            yield return tempPath;
            // The per-test copy uses the plain filename, without any numeric suffix from the temp
            // step.
            yield return Path.Combine(BuildTestPath(testsSorted[0], patients[0]), filename);
            if (testsSorted.Count == 2)
            {
                yield return Path.Combine(BuildTestPath(testsSorted[1], patients[1]), filename);
            }
        }

        /// <summary>
        /// Returns 0 when no file exists, -1 when no version line is found, -2 when the value does
        /// not parse, and otherwise the parsed number. Lines are trimmed, and those starting with
        /// "!" or "#" are skipped. The first line starting with "version=" (any case) wins. For
        /// example, "Version=3" gives 3, but "version = 3" does not start with "version=" and gives
        /// -1.
        /// </summary>
        public int GetFolderInfoVersion()
        {
            mSemaphore.Wait();
            try
            {
                if (!File.Exists(FolderInfoFilePath))
                {
                    return 0; //no version file exists
                }

                var versionLine = File.ReadAllLines(FolderInfoFilePath)
                                       .Select(l => l.Trim())
                                       .Where(l => !l.StartsWith("!", StringComparison.InvariantCulture) && !l.StartsWith("#", StringComparison.InvariantCulture)) //filter comments
                                       .FirstOrDefault(l => l.StartsWith("version=", ignoreCase: true, culture: CultureInfo.InvariantCulture));

                if (string.IsNullOrEmpty(versionLine))
                {
                    return -1;
                }

                int version;
                // The text after the last '=' is parsed; int.TryParse accepts surrounding
                // whitespace, so "version= 3" yields 3.
                var versionText = versionLine.Substring(versionLine.LastIndexOf('=') + 1);
                if (!int.TryParse(versionText, out version))
                {
                    return -2;
                }

                return version;
            }
            finally
            {
                mSemaphore.Release();
            }
        }

        /// <summary>
        /// Replaces the file with the single line "version=N", written with the invariant culture.
        /// GetFolderInfoVersion reads it back as N. Passing 0, -1 or -2 stores a number that the
        /// reader also uses as a status code.
        /// </summary>
        public void SetFolderInfoVersion(int version)
        {
            mSemaphore.Wait();
            try
            {
                var fileInfoPath = FolderInfoFilePath;
                if (File.Exists(fileInfoPath))
                {
                    File.Delete(fileInfoPath);
                }

                File.WriteAllText(fileInfoPath, "version=" + version.ToString(CultureInfo.InvariantCulture));
            }
            finally
            {
                mSemaphore.Release();
            }
        }

        public int MaxClientSSNLength
        {
            get { return MAX_CLIENT_SSN_LENGTH; }
        }

        public int MaxDataStoragePathLength
        {
            get { return MAX_DATA_STORAGE_PATH_LENGTH; }
        }

        /// <summary>
        /// After disposal, any method that waits on mSemaphore throws ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            mSemaphore.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
