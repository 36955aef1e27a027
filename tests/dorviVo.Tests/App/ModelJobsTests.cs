/*
 * Drives the app's patient, test and authentication models as the view models do, each one
 * resolved from SimpleIoc, so every call goes through the real request layer and database. Each
 * test logs in first through the base class. It then chains create, update, load and delete calls,
 * and checks the results the models hand back. Logging out is shown to leave the models returning
 * null rather than data.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using dorviVo.App.Models;
using GalaSoft.MvvmLight.Ioc;
using Xunit;

namespace dorviVo.Tests.App
{
    /// <summary>
    /// The models' data jobs as the view models call them, through the real database and FileOperator.
    /// </summary>
    [Collection("App")]
    public class ModelJobsTests : AppTestBase
    {
        /// <summary>
        /// Resolved from the container on every access, so each use gets whatever instance is
        /// registered at that moment.
        /// </summary>
        private static AuthenticationModel Authentication => SimpleIoc.Default.GetInstance<AuthenticationModel>();
        private static PatientModel Patients => SimpleIoc.Default.GetInstance<PatientModel>();
        private static TestModel Tests => SimpleIoc.Default.GetInstance<TestModel>();

        [Fact]
        public async Task LogoutEndsTheSessionSoTheModelsGetNoData()
        {
            await LoginAsync();
            // After logout the session is gone, so the user and both data loads below come back as
            // null instead of throwing.
            await Authentication.LogoutAsync();

            Assert.Null(Authentication.User);
            Assert.Null(await Patients.GetAsync());
            Assert.Null(await Tests.LoadReallyAllStoredTestsAsync());
        }

        [Fact]
        public async Task PatientsAreUpdatedAgainstATakenSsnAndDeleted()
        {
            await LoginAsync();
            PatientBO first = await CreatePatientAsync();
            // Gives the first patient a folder on disk, so the delete further down runs against a
            // patient that has one.
            System.IO.Directory.CreateDirectory(FileOperator.BuildPatientPath(first));
            var second = new PatientBO { FirstName = "Jan", LastName = "Berg", SSN = "P-0815", Birthday = new DateTime(1980, 1, 2) };
            Assert.Equal(PatientModel.CreateResultEnum.Success, await Patients.CreateAsync(second));

            // Borrows the first patient's SSN so the probe must report the clash without storing
            // anything.
            second.SSN = first.SSN;
            Assert.Equal(PatientModel.UpdateResultEnum.SsnAlreadyExists, await Patients.ProbeUpdateAsync(second));
            // A free SSN and a new last name make the real update go through.
            second.SSN = "P-0816";
            second.LastName = "Berger";
            Assert.Equal(PatientModel.UpdateResultEnum.Success, await Patients.UpdateAsync(second));
            Assert.True(await Patients.DeleteAsync(first));

            // Single() proves only the updated second patient is left after the first was deleted.
            PatientBO left = (await Patients.GetAsync()).Single();
            Assert.Equal(("P-0816", "Berger"), (left.SSN, left.LastName));
        }

        [Fact]
        public async Task TestsAreListedUpdatedLoadedWithDetailsAndDeleted()
        {
            await LoginAsync();
            PatientBO patient = await CreatePatientAsync();
            // The test is stored under the logged-in user, which the details load below reads back
            // as "garrovan".
            Assert.True(await Tests.CreateAsync(new TestBO { Date = new DateTime(2024, 5, 6), Uid = Guid.NewGuid(), Patient = patient, User = Authentication.User }));

            TestBO test = (await Tests.LoadReallyAllStoredTestsAsync()).Single();
            test.Comment = "second try";
            Assert.True(await Tests.UpdateAsync(test));
            // Reads the test again with its patient and user attached, so the new comment and the
            // related records come from storage.
            TestBO details = await Tests.LoadDetailsAsync(test);
            Assert.Equal("second try", details.Comment);
            Assert.Equal(patient.SSN, details.Patient.SSN);
            Assert.Equal("garrovan", details.User.LoginName);

            Assert.True(await Tests.DeleteAsync(test));
            Assert.Empty(await Tests.LoadReallyAllStoredTestsAsync());
            // Once the test is deleted, updating it reports false instead of storing it again.
            Assert.False(await Tests.UpdateAsync(test));
        }
    }
}
