/*
 * Exercises each data request through RequestWrapper against a fresh SQLite file per test, using
 * the helpers and seeded admin that DataTestBase provides. The classes share the serial "Data"
 * collection, because they all use the same container registrations. The tests cover migration and
 * seeding, failures and shutdown inside the request worker, sessions, and the create, list, update
 * and delete rules for patients, tests and users. Those rules include refused duplicates,
 * not-found results on a repeated delete, and deleted users losing their login and session.
 * Results are read from the response state codes, each compared as an int with the matching
 * response enum.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Communicator.Action;
using Communicator.Request;
using Communicator.Response;
using dorviVo.Base.BusinessObjects;
using dorviVo.Base.Data.Requests;
using dorviVo.Base.Data.Responses;
using dorviVo.Database;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace dorviVo.Tests.Data
{
    /// <summary>
    /// Checks the database set-up itself and how the request worker copes with a request that
    /// throws or disposes its own action.
    /// </summary>
    [Collection("Data")]
    public class DatabaseTests : DataTestBase
    {
        [Fact]
        public void MigrateCreatesTheSchemaAndRunsAgainOnAMigratedFile()
        {
            // The base class migrated a fresh file; the app's start-up migrates it again.
            new DatabaseRequestFunctions();

            using (var context = new DorviVoContext())
            {
                // Both migrations must be applied in this order, with nothing applied twice by the
                // second migration run.
                Assert.Equal(new[] { "20190601120000_InitialCreate", "20230220125140_GyroAndMagFilesAdded" }, context.Database.GetAppliedMigrations());
                // The entity model must match the last migration, so no schema change is left
                // without a migration.
                Assert.False(context.Database.HasPendingModelChanges());
                // Reads the table directly, so the seeded "partner" appears here even though
                // GetUsers leaves it out.
                Assert.Equal(new[] { "garrovan", "partner" }, context.User.OrderBy(u => u.Id).Select(u => u.LoginName));
            }
        }

        /// <summary>
        /// A request whose processing throws, to see how RunCommandAsync reports it.
        /// </summary>
        private class ThrowingRequest : IRequestDecorator
        {
            public IResponse ProcessRequest() => throw new InvalidOperationException();
        }

        [Fact]
        public async Task AFailingRequestEndsTheTaskAsCancelled()
        {
            // ThrowsAsync matches the exact type, so the failure must surface as a cancelled task
            // rather than the InvalidOperationException.
            await Assert.ThrowsAsync<TaskCanceledException>(() => Run(new ThrowingRequest()));
        }

        /// <summary>
        /// Disposes the "default" action from inside a request that the same action is running,
        /// then still returns success.
        /// </summary>
        private class ShutdownRequest : IRequestDecorator
        {
            public IResponse ProcessRequest()
            {
                (ActionManager.Instance.GetAction("default") as IDisposable).Dispose();
                return new BaseResponse(ResponseState.Success);
            }
        }

        /// <summary>
        /// Code 0 is the success state; the 10-second WaitAsync turns a worker waiting on itself
        /// into a timeout.
        /// </summary>
        [Fact]
        public async Task TheDefaultActionDisposedOnItsOwnWorkerEndsAndIsCreatedAgain()
        {
            // App's shutdown disposes the default action; on its own worker that must not wait for itself.
            Assert.Equal(0, (await Run(new ShutdownRequest()).WaitAsync(TimeSpan.FromSeconds(10))).State.Code);
            // A later login proves a new default action is created and serves requests again.
            await LoginAsync();
        }
    }

    /// <summary>
    /// Session tests: login with a right and a wrong hash, and how a session behaves after logout.
    /// </summary>
    [Collection("Data")]
    public class SessionTests : DataTestBase
    {
        [Fact]
        public async Task LoginWithRightAndWrongHash()
        {
            // CreateUserAsync stores the hash "anna-hash", which the login below has to match.
            var user = await CreateUserAsync(await LoginAsync(), "anna");

            var session = await LoginAsync("anna", user.PasswordHash);
            Assert.False(string.IsNullOrEmpty(session));
            // Run directly instead of LoginAsync, because LoginAsync asserts success.
            var wrong = await Run(new LoginRequest("anna", "other-hash"));
            Assert.Equal((int) LoginResponse.ResponseState.InvalidCredentials, wrong.State.Code);
        }

        [Fact]
        public async Task LogoutEndsTheSession()
        {
            var session = await LoginAsync();

            // One logout succeeds; afterwards the same key is refused by other requests and by a
            // second logout.
            Assert.Equal((int) LogoutResponse.ResponseState.NoError, (await Run(new LogoutRequest(session))).State.Code);
            Assert.Equal((int) GetPatientsResponse.ResponseState.InvalidSessionKey, (await Run(new GetPatientsRequest(session))).State.Code);
            Assert.Equal((int) LogoutResponse.ResponseState.InvalidSessionKey, (await Run(new LogoutRequest(session))).State.Code);
        }
    }

    /// <summary>
    /// Patient tests: the SSN rules for create and update, updates without a test list, and
    /// deletion of a patient's tests.
    /// </summary>
    [Collection("Data")]
    public class PatientTests : DataTestBase
    {
        [Fact]
        public async Task CreatePatientRefusesADuplicateSsn()
        {
            var session = await LoginAsync();
            var patient = await CreatePatientAsync(session, "1234567890");

            // Only the SSN is set, so the clash alone is enough to refuse the create.
            var duplicate = await Run(new CreatePatientRequest(session, new PatientBO { SSN = "1234567890" }));
            Assert.Equal((int) CreatePatientResponse.ResponseState.PatientAlreadyExists, duplicate.State.Code);
            var listed = ((GetPatientsResponse) await Run(new GetPatientsRequest(session))).Patients.Single();
            // The single listed patient is the first one, with the fields CreatePatientAsync
            // filled in.
            Assert.Equal((patient.Id, "Roth", PatientBO.GenderEnum.Female), (listed.Id, listed.LastName, listed.Gender));
        }

        [Fact]
        public async Task ProbeUpdatePatientReportsATakenSsn()
        {
            var session = await LoginAsync();
            var patient = await CreatePatientAsync(session, "111");
            await CreatePatientAsync(session, "222");

            // "222" belongs to the second patient, so the probe reports it; "333" is free.
            patient.SSN = "222";
            Assert.Equal((int) ProbeUpdatePatientResponse.ResponseState.SsnAlreadyExists, (await Run(new ProbeUpdatePatientRequest(session, patient))).State.Code);
            patient.SSN = "333";
            Assert.Equal((int) ProbeUpdatePatientResponse.ResponseState.NoError, (await Run(new ProbeUpdatePatientRequest(session, patient))).State.Code);
        }

        [Fact]
        public async Task UpdatePatientWithoutTestListStoresTheChanges()
        {
            var session = await LoginAsync();
            var patient = await CreatePatientAsync(session, "111");

            patient.SSN = "112";
            patient.Comment = "knee";
            // A null test list must not stop the update from storing the new SSN and comment.
            patient.TestBO = null;
            Assert.Equal((int) UpdatePatientResponse.ResponseState.NoError, (await Run(new UpdatePatientRequest(session, patient))).State.Code);
            var stored = ((GetPatientsResponse) await Run(new GetPatientsRequest(session))).Patients.Single();
            Assert.Equal(("112", "knee"), (stored.SSN, stored.Comment));
        }

        [Fact]
        public async Task DeletePatientWithTestsRemovesBoth()
        {
            var session = await LoginAsync();
            var patient = await CreatePatientAsync(session, "111");
            var other = await CreatePatientAsync(session, "222");
            // Each patient gets a test, so the delete can be seen to remove only the deleted
            // patient's one.
            await CreateTestAsync(session, patient, null);
            var kept = await CreateTestAsync(session, other, null);

            Assert.Equal((int) DeletePatientResponse.ResponseState.NoError, (await Run(new DeletePatientRequest(session, patient))).State.Code);
            Assert.Equal(other.Id, ((GetPatientsResponse) await Run(new GetPatientsRequest(session))).Patients.Single().Id);
            Assert.Equal(kept.Id, ((GetTestsResponse) await Run(new GetTestsRequest(session, null))).Tests.Single().Id);
            // Deleting the same patient again reports PatientNotFound.
            Assert.Equal((int) DeletePatientResponse.ResponseState.PatientNotFound, (await Run(new DeletePatientRequest(session, patient))).State.Code);
        }
    }

    /// <summary>
    /// Test record tests: storing, listing with and without a patient filter, moving, deleting and
    /// loading details.
    /// </summary>
    [Collection("Data")]
    public class TestTests : DataTestBase
    {
        [Fact]
        public async Task CreateTestOfTheLoggedInUserStoresIt()
        {
            // Logs in directly because the full UserBO is needed, and LoginAsync returns only the
            // session key.
            var user = ((LoginResponse) await Run(new LoginRequest(ADMIN, ADMIN_HASH))).User;
            var patient = await CreatePatientAsync(user.SessionKey, "111");

            var test = await CreateTestAsync(user.SessionKey, patient, user);

            var stored = ((GetTestsResponse) await Run(new GetTestsRequest(user.SessionKey, null))).Tests.Single();
            // 1.25, 12.5 and Rollator are the values CreateTestAsync writes, read back unchanged.
            Assert.Equal((test.Id, patient.Id, user.Id, 1.25, 12.5, Aides.Rollator), (stored.Id, stored.Patient.Id, stored.User.Id, stored.VideoOffset, stored.Distance, stored.Aides));
        }

        [Fact]
        public async Task GetTestsListsAllOrThoseOfOnePatient()
        {
            var session = await LoginAsync();
            var patient = await CreatePatientAsync(session, "111");
            var other = await CreatePatientAsync(session, "222");
            var first = await CreateTestAsync(session, patient, null);
            var second = await CreateTestAsync(session, other, null);

            // A null patient lists every test, here 2; passing a patient lists only that patient's
            // test.
            Assert.Equal(2, ((GetTestsResponse) await Run(new GetTestsRequest(session, null))).Tests.Count);
            Assert.Equal(second.Id, ((GetTestsResponse) await Run(new GetTestsRequest(session, other))).Tests.Single().Id);
        }

        [Fact]
        public async Task UpdateTestMovesItToAnotherPatient()
        {
            var session = await LoginAsync();
            var test = await CreateTestAsync(session, await CreatePatientAsync(session, "111"), null);
            var other = await CreatePatientAsync(session, "222");

            test.Patient = other;
            test.Rating = 4;
            Assert.Equal((int) UpdateTestResponse.ResponseState.NoError, (await Run(new UpdateTestRequest(session, test))).State.Code);
            // The test is found under the new patient, with its new rating.
            var stored = ((GetTestsResponse) await Run(new GetTestsRequest(session, other))).Tests.Single();
            Assert.Equal(4, stored.Rating);
        }

        [Fact]
        public async Task DeleteTestRemovesItOnce()
        {
            var session = await LoginAsync();
            var test = await CreateTestAsync(session, await CreatePatientAsync(session, "111"), null);

            Assert.Equal((int) DeleteTestResponse.ResponseState.NoError, (await Run(new DeleteTestRequest(session, test))).State.Code);
            // A second delete of the same test reports TestNotFound.
            Assert.Equal((int) DeleteTestResponse.ResponseState.TestNotFound, (await Run(new DeleteTestRequest(session, test))).State.Code);
        }

        [Fact]
        public async Task LoadTestDetailsBringsPatientAndUser()
        {
            var session = await LoginAsync();
            var user = await CreateUserAsync(session, "anna");
            var test = await CreateTestAsync(session, await CreatePatientAsync(session, "111"), user);

            // Only the Id is sent; the response brings the patient's SSN, the user's login name
            // and the stored comment "walk".
            var loaded = ((LoadTestDetailsResponse) await Run(new LoadTestDetailsRequest(session, new TestBO { Id = test.Id }))).Test;
            Assert.Equal(("111", "anna", "walk"), (loaded.Patient.SSN, loaded.User.LoginName, loaded.Comment));
        }
    }

    /// <summary>
    /// User tests: login-name clashes on create and rename, listing that leaves deleted users out,
    /// and deletion ending a user's login and session.
    /// </summary>
    [Collection("Data")]
    public class UserTests : DataTestBase
    {
        [Fact]
        public async Task CreateUserRefusesATakenLoginName()
        {
            var session = await LoginAsync();
            await CreateUserAsync(session, "anna");

            var taken = await Run(new CreateUserRequest(session, new UserBO { LoginName = "anna" }));
            Assert.Equal((int) CreateUserResponse.ResponseState.UserAlreadyExists, taken.State.Code);
        }

        [Fact]
        public async Task GetUsersListsTheUsersNotDeleted()
        {
            var session = await LoginAsync();
            await CreateUserAsync(session, "anna");

            var users = ((GetUsersResponse) await Run(new GetUsersRequest(session))).Users;
            // Sorted names: "partner" is missing because it belongs to a deleted seed user.
            Assert.Equal(new[] { "anna", "garrovan" }, users.Select(u => u.LoginName).OrderBy(n => n));
        }

        [Fact]
        public async Task UpdateUserRenamesLikeCreateUserChecksNames()
        {
            var session = await LoginAsync();
            var anna = await CreateUserAsync(session, "anna");

            // Renaming to the admin's login name is refused just as a create would be.
            anna.LoginName = ADMIN;
            Assert.Equal((int) UpdateUserResponse.ResponseState.LoginNameAlreadyExists, (await Run(new UpdateUserRequest(session, anna))).State.Code);
            // "partner" belongs to a deleted seed user only, which CreateUser does not count either.
            anna.LoginName = "partner";
            // The new hash must be stored too, since the login below uses it.
            anna.PasswordHash = "partner-hash";
            Assert.Equal((int) UpdateUserResponse.ResponseState.NoError, (await Run(new UpdateUserRequest(session, anna))).State.Code);
            await LoginAsync("partner", "partner-hash");
        }

        [Fact]
        public async Task DeleteUserEndsItsLogin()
        {
            var session = await LoginAsync();
            var anna = await CreateUserAsync(session, "anna");
            var annasSession = await LoginAsync("anna", anna.PasswordHash);

            // Deleting anna makes her hash fail to log in and her open session invalid.
            Assert.Equal((int) DeleteUserResponse.ResponseState.NoError, (await Run(new DeleteUserRequest(session, anna))).State.Code);
            Assert.Equal((int) LoginResponse.ResponseState.InvalidCredentials, (await Run(new LoginRequest("anna", anna.PasswordHash))).State.Code);
            Assert.Equal((int) GetPatientsResponse.ResponseState.InvalidSessionKey, (await Run(new GetPatientsRequest(annasSession))).State.Code);
            // Creating "anna" again succeeds, so a deleted user's login name is free once more.
            await CreateUserAsync(session, "anna");
        }
    }
}
