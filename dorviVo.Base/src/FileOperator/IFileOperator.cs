/*
 * Declares file storage for tests and patients: path and filename builders, existence checks, a
 * temp area, relocation, deletion, CSV export and pressure loading, plus IRecordInformation for
 * recording metadata. Recorded data comes in through WriteTempCollectedDataAsync and
 * WriteTempMetaDataAsync, which take the connector's IRecordData and IRecordingStartResult types.
 * The temp getters and CheckIfTemp methods address that temp area, and the two Store methods take
 * the test the stored data is meant for.
 */
namespace dorviVo.Base.FileOperator
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface IFileOperator
    {
        string BuildTestFoldername(TestBO test);

        /// <summary>
        /// Needs the patient as well as the test, while BuildTestFoldername needs only the test.
        /// </summary>
        string BuildTestPath(TestBO test, PatientBO patient);

        string BuildPatientPath(PatientBO patient);

        bool CheckIfTempPressureDataExists();

        bool CheckIfTempAccelerationDataExists();

        bool CheckIfTempGyroDataExists();

        bool CheckIfTempMagnDataExists();

        bool CheckIfPressureDataExists(TestBO test);

        bool CheckIfVideoExists(TestBO test);

        Task ClearTempDirectoryAsync();

        void CreateTempDirectoryIfNotExists();

        Task DeleteAsync(TestBO test);

        Task DeleteAsync(PatientBO patient);

        Task ExportCsvDataAsync(TestBO test, string destinationFolderPath);

        IEnumerable<TestBO> FilterTestsWithExistingData(IEnumerable<TestBO> tests, IEnumerable<PatientBO> patients);

        string GetAppStoragePath();

        string GetTempVideoPath();
        string GetTempPressureDataPath();
        string GetTempAccelerationDataPath();
        string GetTempGyroDataPath();
        string GetTempMagnDataPath();

        string GetVideoPath(TestBO test);
        string GetPressureDataPath(TestBO test);
        string GetAccelerationDataPath(TestBO test);
        string GetGyroDataPath(TestBO test);
        string GetMagnDataPath(TestBO test);


        string GetPressureDataFilename();
        string GetVideoFilename();
        string GetAccelerationDataFilename();
        string GetGyroDataFilename();
        string GetMagnDataFilename();

        int GetFolderInfoVersion();
        void SetFolderInfoVersion(int version);

        IEnumerable<string> GetReportPaths(IEnumerable<TestBO> tests);

        /// <summary>
        /// Returns IEnumerable&lt;byte&gt;, not byte[], so callers that need an array or a count
        /// must materialize it.
        /// </summary>
        Task<IEnumerable<byte>> LoadPressureDataAsync(TestBO test);

        Task RelocateTestAsync(TestBO test, PatientBO oldPatient);

        Task RelocatePatientAsync(PatientBO oldPatient, PatientBO newPatient);

        Task StoreTempCollectedDataAsync(TestBO test);

        Task StoreTempVideoAsync(TestBO test);

        Task WriteTempCollectedDataAsync(dorviVo.Base.SoleConnector.IRecordData recordData);

        Task WriteTempMetaDataAsync(IRecordInformation recordInfo, dorviVo.Base.SoleConnector.IRecordingStartResult recordingStartResult);

        int MaxClientSSNLength { get; }
        int MaxDataStoragePathLength { get; }
    }

    /// <summary>
    /// FirstFrameTime and LastFrameTime are nullable, so a recording can carry no frame times at
    /// all.
    /// </summary>
    public interface IRecordInformation
    {
        TestBO TestBO { get; set; }

        TimeSpan RecordingLength { get; set; }

        DateTime? FirstFrameTime { get; set; }

        DateTime? LastFrameTime { get; set; }

        int WrittenFrames { get; set; }
    }
}
