/*
 * Gives each data test its own temporary folder and SQLite database, and registers the app's
 * FileOperator for it. The constructor points the DatabasePath setting at the folder before
 * opening the database with a known admin hash. Dispose undoes this in reverse: it removes the
 * registrations, restores the setting and deletes the folder. The static helpers send requests
 * through RequestWrapper, assert success and return what the tests build on.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Communicator.Request;
using Communicator.Response;
using dorviVo.App.Properties;
using dorviVo.App.Utils.FileOperators;
using dorviVo.Base.BusinessObjects;
using dorviVo.Base.Data;
using dorviVo.Base.Data.Requests;
using dorviVo.Base.Data.Responses;
using dorviVo.Base.FileOperator;
using dorviVo.Data;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Data.Sqlite;
using Xunit;
using static dorviVo.Tests.TestSupport;

namespace dorviVo.Tests.Data
{
    /// <summary>
    /// The data tests share SimpleIoc's IFileOperator and IRequestFunctions, so they run alone.
    /// </summary>
    [CollectionDefinition("Data", DisableParallelization = true)]
    public class DataCollection
    {
    }

    /// <summary>
    /// Each test gets a fresh data.db in its own temporary folder (the DatabasePath setting, through
    /// the app's FileOperator), migrated by DatabaseRequestFunctions as the app does at start-up, and
    /// the seeded admin with a known hash (the operator's first step).
    /// </summary>
    public abstract class DataTestBase : IDisposable
    {
        protected const string ADMIN = "garrovan";
        /// <summary>
        /// The hash LoginAsync uses by default for the seeded admin.
        /// </summary>
        protected const string ADMIN_HASH = "4F2C-admin-hash";

        /// <summary>
        /// Made unique per instance with a GUID, and xUnit makes a new instance for each test, so
        /// tests never share a database file.
        /// </summary>
        protected readonly string mFolder = Path.Combine(Path.GetTempPath(), "dorviVo-data-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured at construction so Dispose can restore the path used outside the test.
        /// </summary>
        private readonly string mOldDatabasePath = Settings.Default.DatabasePath;

        protected DataTestBase()
        {
            Directory.CreateDirectory(mFolder);
            // Set before FileOperator is registered and the database opened, so both use the test
            // folder.
            Settings.Default["DatabasePath"] = mFolder;
            Replace<IFileOperator>(() => new FileOperator());
            OpenDatabaseWithAdminHash(ADMIN_HASH);
        }

        public void Dispose()
        {
            // Removed so the next test registers fresh instances against its own folder.
            SimpleIoc.Default.Unregister<IRequestFunctions>();
            SimpleIoc.Default.Unregister<IFileOperator>();
            Settings.Default["DatabasePath"] = mOldDatabasePath;
            // Pooled SQLite connections keep data.db open, so the pools are cleared before the
            // folder can be deleted.
            SqliteConnection.ClearAllPools();
            // Recursive, so the database file and anything else written into the folder go too.
            Directory.Delete(mFolder, true);
        }

        protected static Task<IResponse> Run(IRequestDecorator request)
        {
            return RequestWrapper.RunCommandAsync(request);
        }

        protected static async Task<string> LoginAsync(string loginName = ADMIN, string hash = ADMIN_HASH)
        {
            var response = await Run(new LoginRequest(loginName, hash));
            Assert.Equal((int) LoginResponse.ResponseState.NoError, response.State.Code);
            // Success is asserted first, so the cast and session key are only read from a
            // successful login.
            return ((LoginResponse) response).User.SessionKey;
        }

        protected static async Task<UserBO> CreateUserAsync(string session, string loginName)
        {
            // The hash is the login name plus "-hash", for example "anna-hash", which later logins
            // rely on.
            var user = new UserBO { LoginName = loginName, DisplayName = loginName + " D.", PasswordHash = loginName + "-hash" };
            var response = await Run(new CreateUserRequest(session, user));
            Assert.Equal((int) CreateUserResponse.ResponseState.NoError, response.State.Code);
            return user;
        }

        protected static async Task<PatientBO> CreatePatientAsync(string session, string ssn)
        {
            var patient = new PatientBO { FirstName = "Eva", LastName = "Roth", SSN = ssn, Birthday = new DateTime(1970, 3, 4), Gender = PatientBO.GenderEnum.Female };
            var response = await Run(new CreatePatientRequest(session, patient));
            Assert.Equal((int) CreatePatientResponse.ResponseState.NoError, response.State.Code);
            // The same object the request was given is returned, and the tests compare against its
            // Id and fields.
            return patient;
        }

        protected static async Task<TestBO> CreateTestAsync(string session, PatientBO patient, UserBO user)
        {
            // Fixed values such as comment "walk", offset 1.25, distance 12.5 and Rollator, which
            // the tests read back.
            var test = new TestBO { Patient = patient, User = user, Date = new DateTime(2024, 5, 6, 7, 8, 9), Uid = Guid.NewGuid(), Comment = "walk", VideoOffset = 1.25, Aides = Aides.Rollator, Distance = 12.5 };
            var response = await Run(new CreateTestRequest(session, test));
            Assert.Equal((int) CreateTestResponse.ResponseState.NoError, response.State.Code);
            return test;
        }
    }
}
