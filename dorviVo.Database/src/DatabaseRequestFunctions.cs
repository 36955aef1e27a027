/*
 * Serves the program's patient, test and user requests from a SQLite database through Entity
 * Framework Core, returning each result as a response object that carries a ResponseState. Each
 * public operation takes the instance's lock, opens its own short-lived DorviVoContext, and,
 * except for Login and Logout, first checks that the session key belongs to an active user. It
 * then queries or changes entities, saves, and converts the DTOs into business objects for the
 * response. Any exception inside an operation is traced and turned into ServerError. The
 * constructor has to run before any operation, because it selects the SQLite provider and brings
 * the schema up to date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Communicator.Response;
using dorviVo.Base.BusinessObjects;
using dorviVo.Base.Data;
using dorviVo.Base.Data.Responses;
using dorviVo.Database.DTOs;
using Microsoft.EntityFrameworkCore;
using dorviVo.Base;
using SQLitePCL;

namespace dorviVo.Database
{
    /// <summary>
    /// Stateless apart from the lock: sessions live in the User table, so any instance pointed at
    /// the same database sees the same logins.
    /// </summary>
    public sealed class DatabaseRequestFunctions : IRequestFunctions
    {
        /// <summary>
        /// Guards every public operation, so calls on one instance run one at a time; a call's
        /// checks and its write therefore cannot interleave with another call on this instance.
        /// Each instance has its own lock object, so separate instances are not serialized against
        /// each other.
        /// </summary>
        private object mLock = new object();

        /// <summary>
        /// Not wrapped in try/catch, unlike the operations, so a failure to set the provider or
        /// migrate reaches the caller as an exception.
        /// </summary>
        public DatabaseRequestFunctions()
        {
            // The provider must be registered before the first context opens a SQLite connection,
            // so this comes before Migrate.
            SQLitePCL.raw.SetProvider(new SQLite3Provider_e_sqlite3());

            using (var context = new DorviVoContext())
            {
                // Applies any pending migrations, creating the schema on first start, so later
                // queries find the tables they expect.
                context.Database.Migrate();
            }
        }
        /// <summary>
        /// Returns true only if a user that is neither deleted nor disabled currently holds this
        /// key. A null or empty key returns false without querying, so a key cleared by Logout, or
        /// never issued, is always rejected.
        /// </summary>
        private bool CheckIfSessionKeyExists(DorviVoContext dbContext, string sessionKey)
        {
            if (string.IsNullOrEmpty(sessionKey))
            {
                return false;
            }
            var user = dbContext.User.Where(u => u.SessionKey == sessionKey && !u.IsDeleted && !u.IsDisabled).FirstOrDefault();
            return (user == null) ? false : true;
        }
        /// <summary>
        /// Checks come in a fixed order: session first, then a null patient, then a duplicate SSN.
        /// A null patient with an unknown session therefore yields UnknownSession, not InvalidData.
        /// </summary>
        public IResponse CreatePatient(string sessionKey, PatientBO patient)
        {
            lock (mLock)
            {
                try
                {
                    using (var dbContext = new DorviVoContext())
                    {
                        if (!CheckIfSessionKeyExists(dbContext, sessionKey))
                        {
                            return new BaseResponse(ResponseState.UnknownSession);
                        }
                        if (patient == null)
                        {
                            return new BaseResponse(ResponseState.InvalidData);
                        }

                        // SSN acts as a uniqueness key for patients: any stored patient with an
                        // equal SSN blocks the insert with PatientExists.
                        var existingPatient = dbContext.Patient.Where(p => p.SSN == patient.SSN).FirstOrDefault();
                        if (existingPatient != null)
                        {
                            return new BaseResponse(ResponseState.PatientExists);
                        }

                        var patientDto = patient.ToPatientDtoWithoutRecursion();
                        dbContext.Patient.Add(patientDto);
                        dbContext.SaveChanges();

                        // Written back after SaveChanges, when the stored row's key is known, so
                        // the caller's PatientBO can be used at once in later calls such as
                        // UpdatePatient or GetTests.
                        patient.Id = patientDto.Id;

                        return new CreatePatientResponse(ResponseState.Success, patientDto.Id);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Exception: " + ex.Message);
                    return new BaseResponse(ResponseState.ServerError);
                }
            }
        }

        /// <summary>
        /// There is no null check on test, so a null test throws inside the try and comes back as
        /// ServerError rather than InvalidData.
        /// </summary>
        public IResponse CreateTest(string sessionKey, TestBO test)
        {
            lock (mLock)
            {
                try
                {
                    using (var dbContext = new DorviVoContext())
                    {
                        if (!CheckIfSessionKeyExists(dbContext, sessionKey))
                        {
                            return new BaseResponse(ResponseState.UnknownSession);
                        }

                        var testDto = test.ToTestDtoWithoutRecursion();
                        if (test.Patient != null)
                        {
                            // Attach tracks the patient carried by the new test as an existing,
                            // unchanged row, so saving the test links it to that patient instead
                            // of inserting a second patient record.
                            dbContext.Patient.Attach(testDto.Patient);
                        }
                        // The user is looked up by Id in this context, so the test references the
                        // stored user entity; if no user has that Id, Find yields null and the
                        // test is saved without a user.
                        testDto.User = test.User == null ? null : dbContext.User.Find(test.User.Id);
                        dbContext.Test.Add(testDto);
                        dbContext.SaveChanges();

                        // As in CreatePatient, the generated key is copied into the caller's
                        // object after saving.
                        test.Id = testDto.Id;

                        return new CreateTestResponse(ResponseState.Success, testDto.Id);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Exception: " + ex.Message);
                    return new BaseResponse(ResponseState.ServerError);
                }
            }
        }

        /// <summary>
        /// Removes the row outright; only the Id of the passed test is used, and an Id with no
        /// stored test gives InvalidData.
        /// </summary>
        public IResponse DeleteTest(string sessionKey, TestBO test)
        {
            lock (mLock)
            {
                try
                {
                    using (var dbContext = new DorviVoContext())
                    {
                        if (!CheckIfSessionKeyExists(dbContext, sessionKey))
                        {
                            return new BaseResponse(ResponseState.UnknownSession);
                        }

                        var testDto = dbContext.Test.Where(t => t.Id == test.Id).FirstOrDefault();
                        if (testDto == null)
                        {
                            return new BaseResponse(ResponseState.InvalidData);
                        }
                        dbContext.Test.Remove(testDto);
                        dbContext.SaveChanges();

                        return new DeleteTestResponse(ResponseState.Success);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Exception: " + ex.Message);
                    return new BaseResponse(ResponseState.ServerError);
                }
            }
        }

        /// <summary>
        /// Returns every patient in the table, with no filter and no paging.
        /// </summary>
        public IResponse GetPatients(string sessionKey)
        {
            lock (mLock)
            {

                try
                {
                    using (var dbContext = new DorviVoContext())
                    {
                        if (!CheckIfSessionKeyExists(dbContext, sessionKey))
                        {
                            return new BaseResponse(ResponseState.UnknownSession);
                        }

                        // No Include is used, so related tests are not loaded by this query; the
                        // conversion sees only what the entity holds.
                        var patientDtos = dbContext.Patient.Select(p => p).ToList();
                        var patients = patientDtos.Select(p => p.ToPatientBoWithRecursionIfFilled()).ToList();

                        return new GetPatientsResponse(ResponseState.Success, patients);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Exception: " + ex.Message);
                    return new BaseResponse(ResponseState.ServerError);
                }
            }
        }

        public IResponse GetTests(string sessionKey)
        {
            lock (mLock)
            {

                try
                {
                    using (var dbContext = new DorviVoContext())
                    {
                        if (!CheckIfSessionKeyExists(dbContext, sessionKey))
                        {
                            return new BaseResponse(ResponseState.UnknownSession);
                        }

                        // Patient and User are loaded by navigation name in the same query, so
                        // each returned test carries its patient and user.
                        var testDtos = dbContext.Test.Select(t => t).Include("Patient").Include("User").ToList();
                        // Sorting happens in memory after conversion, newest Date first: tests
                        // dated on the 3rd and the 10th come back as the 10th, then the 3rd.
                        var tests = testDtos.Select(t => t.ToTestBoWithoutRecursion()).OrderByDescending(t => t.Date).ToList();

                        return new GetTestsResponse(ResponseState.Success, tests);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Exception: " + ex.Message);
                    return new BaseResponse(ResponseState.ServerError);
                }
            }
        }

        /// <summary>
        /// Unlike the parameterless overload, the result is not sorted and each test's own Patient
        /// and User are not explicitly included. Only patient.Id is used; a null patient throws and
        /// yields ServerError.
        /// </summary>
        public IResponse GetTests(string sessionKey, PatientBO patient)
        {
            lock (mLock)
            {

                try
                {
                    using (var dbContext = new DorviVoContext())
                    {
                        if (!CheckIfSessionKeyExists(dbContext, sessionKey))
                        {
                            return new BaseResponse(ResponseState.UnknownSession);
                        }

                        // Tests are included so the patient's collection is filled in the same
                        // query; an Id with no stored patient gives InvalidData.
                        var patientDto = dbContext.Patient.Where(p => p.Id == patient.Id).Include("Tests").FirstOrDefault();

                        if (patientDto == null)
                        {
                            return new BaseResponse(ResponseState.InvalidData);
                        }

                        var tests = patientDto.Tests.Select(t => t.ToTestBoWithoutRecursion()).ToList();

                        return new GetTestsResponse(ResponseState.Success, tests);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Exception: " + ex.Message);
                    return new BaseResponse(ResponseState.ServerError);
                }
            }
        }

        /// <summary>
        /// Reloads one test by Id together with its patient and user.
        /// </summary>
        public IResponse LoadTestDetails(string sessionKey, TestBO test)
        {
            lock (mLock)
            {

                try
                {
                    using (var dbContext = new DorviVoContext())
                    {
                        if (!CheckIfSessionKeyExists(dbContext, sessionKey))
                        {
                            return new BaseResponse(ResponseState.UnknownSession);
                        }

                        var testDto = dbContext.Test.Where(t => t.Id == test.Id).Include("Patient").Include("User").FirstOrDefault();
                        if (testDto == null)
                        {
                            return new BaseResponse(ResponseState.InvalidData);
                        }

                        // Reassigning the parameter does not change the caller's object; the
                        // loaded data reaches the caller only through the response.
                        test = testDto.ToTestBoWithoutRecursion();
                        return new LoadTestDetailsResponse(ResponseState.Success, test);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Exception: " + ex.Message);
                    return new BaseResponse(ResponseState.ServerError);
                }
            }
        }

        /// <summary>
        /// Skips the session check, since this is where a session key is issued.
        /// </summary>
        public IResponse Login(string username, string passwordHash)
        {
            lock (mLock)
            {
                try
                {
                    using (var dbContext = new DorviVoContext())
                    {
                        // Matches the login name and the given hash exactly and ignores deleted or
                        // disabled users. A wrong name or hash is reported as UnknownSession;
                        // there is no separate state for a failed login.
                        var userDto = dbContext.User.Where(u => u.LoginName == username && u.PasswordHash == passwordHash && !u.IsDeleted && !u.IsDisabled).FirstOrDefault();
                        if (userDto == null)
                        {
                            return new BaseResponse(ResponseState.UnknownSession);
                        }

                        // Each successful login stores a fresh GUID as the key, replacing any
                        // earlier one, so a key from a previous login of the same user stops
                        // passing CheckIfSessionKeyExists.
                        userDto.SessionKey = Guid.NewGuid().ToString();
                        dbContext.SaveChanges();

                        UserBO user = userDto.ToUserBoWithoutRecursion();

                        return new LoginResponse(ResponseState.Success, user);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Exception: " + ex.Message);
                    return new BaseResponse(ResponseState.ServerError);
                }
            }
        }

        /// <summary>
        /// Looks up the key directly instead of using CheckIfSessionKeyExists, so a user who has
        /// been disabled or deleted can still end their session.
        /// </summary>
        public IResponse Logout(string sessionKey)
        {
            lock (mLock)
            {
                try
                {
                    using (var dbContext = new DorviVoContext())
                    {
                        var userDto = dbContext.User.Where(u => u.SessionKey == sessionKey).FirstOrDefault();
                        if (userDto == null)
                        {
                            return new BaseResponse(ResponseState.UnknownSession);
                        }

                        // Clearing the key to null means CheckIfSessionKeyExists rejects it from
                        // now on, since a null key returns false.
                        userDto.SessionKey = null;
                        dbContext.SaveChanges();

                        return new LogoutResponse(ResponseState.Success);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Exception: " + ex.Message);
                    return new BaseResponse(ResponseState.ServerError);
                }
            }
        }

        /// <summary>
        /// Runs the same checks as UpdatePatient but writes nothing, so a caller can find out
        /// beforehand whether an update would be refused. The answer reflects the database only at
        /// the time of this call; UpdatePatient repeats the checks itself.
        /// </summary>
        public IResponse ProbeUpdatePatient(string sessionKey, PatientBO patient)
        {
            lock (mLock)
            {
                try
                {
                    using (var dbContext = new DorviVoContext())
                    {
                        if (!CheckIfSessionKeyExists(dbContext, sessionKey))
                        {
                            return new BaseResponse(ResponseState.UnknownSession);
                        }

                        var patientDto = dbContext.Patient.Where(p => p.Id == patient.Id).FirstOrDefault();
                        if (patientDto == null)
                        {
                            return new BaseResponse(ResponseState.InvalidData);
                        }

                        // The duplicate search runs only when the SSN changes, so a patient
                        // keeping its own SSN never conflicts with itself. Example: patient 5
                        // holds SSN X; sending X skips the search, while sending Y when patient 7
                        // holds Y returns PatientExists.
                        if (string.Compare(patientDto.SSN, patient.SSN) != 0)
                        {
                            var patientExisting = dbContext.Patient.Where(p => p.SSN == patient.SSN).FirstOrDefault();
                            if (patientExisting != null)
                            {
                                return new BaseResponse(ResponseState.PatientExists);
                            }
                        }

                        return new ProbeUpdatePatientResponse(ResponseState.Success);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Exception: " + ex.Message);
                    return new BaseResponse(ResponseState.ServerError);
                }
            }
        }

        /// <summary>
        /// Validates as ProbeUpdatePatient does, then copies the editable fields onto the tracked
        /// entity and saves them in a single SaveChanges.
        /// </summary>
        public IResponse UpdatePatient(string sessionKey, PatientBO patient)
        {
            lock (mLock)
            {
                try
                {
                    using (var dbContext = new DorviVoContext())
                    {
                        if (!CheckIfSessionKeyExists(dbContext, sessionKey))
                        {
                            return new BaseResponse(ResponseState.UnknownSession);
                        }

                        var patientDto = dbContext.Patient.Where(p => p.Id == patient.Id).FirstOrDefault();
                        if (patientDto == null)
                        {
                            return new BaseResponse(ResponseState.InvalidData);
                        }

                        // Same self-exclusion as the probe: the SSN is checked for duplicates only
                        // when it differs from the stored value.
                        if (string.Compare(patientDto.SSN, patient.SSN) != 0)
                        {
                            var patientExisting = dbContext.Patient.Where(p => p.SSN == patient.SSN).FirstOrDefault();
                            if (patientExisting != null)
                            {
                                return new BaseResponse(ResponseState.PatientExists);
                            }
                        }

                        patientDto.FirstName = patient.FirstName;
                        patientDto.LastName = patient.LastName;
                        patientDto.SSN = patient.SSN;
                        // A null test list counts as empty. Tests are only added here; links
                        // missing from the list are not removed.
                        foreach (TestBO testBo in patient.TestBO ?? Enumerable.Empty<TestBO>())
                        {
                            // A stub holding only the Id is attached as an existing row, so saving
                            // sets that test's link to this patient without inserting a new test
                            // or overwriting its other columns.
                            TestDTO testDto = new TestDTO { Id = testBo.Id };
                            dbContext.Test.Attach(testDto);
                            patientDto.Tests.Add(testDto);
                        }
                        patientDto.Birthday = patient.Birthday;
                        patientDto.Gender = patient.Gender.Gender();
                        patientDto.Comment = patient.Comment;
                        dbContext.SaveChanges();

                        return new UpdatePatientResponse(ResponseState.Success);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Exception: " + ex.Message);
                    return new BaseResponse(ResponseState.ServerError);
                }
            }
        }

        /// <summary>
        /// A hard delete: the patient and all of its tests are removed in one SaveChanges, unlike
        /// DeleteUser, which only sets a flag.
        /// </summary>
        public IResponse DeletePatient(string sessionKey, PatientBO patient)
        {
            lock (mLock)
            {
                try
                {
                    using (var dbContext = new DorviVoContext())
                    {
                        if (!CheckIfSessionKeyExists(dbContext, sessionKey))
                        {
                            return new BaseResponse(ResponseState.UnknownSession);
                        }

                        // Tests are included so that RemoveRange has the patient's full test
                        // collection to delete.
                        var patientDto = dbContext.Patient.Where(p => p.Id == patient.Id).Include("Tests").FirstOrDefault();
                        if (patientDto == null)
                        {
                            return new BaseResponse(ResponseState.InvalidData);
                        }
                        dbContext.Test.RemoveRange(patientDto.Tests);
                        dbContext.Remove(patientDto);
                        dbContext.SaveChanges();

                        return new DeletePatientResponse(ResponseState.Success);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Exception: " + ex.Message);
                    return new BaseResponse(ResponseState.ServerError);
                }
            }
        }

        /// <summary>
        /// Overwrites nearly every column of the stored test with the values from test; only the Id
        /// is used for the lookup. Fields left unset in test are written as they are.
        /// </summary>
        public IResponse UpdateTest(string sessionKey, TestBO test)
        {
            lock (mLock)
            {
                try
                {
                    using (var dbContext = new DorviVoContext())
                    {
                        if (!CheckIfSessionKeyExists(dbContext, sessionKey))
                        {
                            return new BaseResponse(ResponseState.UnknownSession);
                        }

                        var testDto = dbContext.Test.Where(t => t.Id == test.Id).FirstOrDefault();
                        if (testDto == null)
                        {
                            return new BaseResponse(ResponseState.InvalidData);
                        }

                        // When test.Patient is null the test is saved with no patient; otherwise
                        // the patient is replaced by a DTO converted from the business object.
                        testDto.Patient = test.Patient?.ToPatientDtoWithoutRecursion();
                        testDto.Rating = test.Rating;
                        testDto.Comment = test.Comment;
                        testDto.VideoFilename = test.VideoFilename;
                        testDto.PressureDataFilename = test.PressureDataFilename;
                        testDto.AccelerationDataFilename = test.AccelerationDataFilename;
                        testDto.GyroDataFilename = test.GyroDataFilename;
                        testDto.MagnDataFilename = test.MagnDataFilename;
                        // NaN marks a distance that is not known and is stored as null: NaN
                        // becomes null, while 12.5 becomes 12.5.
                        testDto.Length = double.IsNaN(test.Distance) ? (double?)null : test.Distance;
                        testDto.SoleAddress = test.SoleAddress;
                        testDto.SoleAddressSec = test.SoleAddressSec;
                        testDto.Uid = test.Uid;
                        testDto.VideoStartTime = test.VideoStartTime;
                        testDto.VideoOffset = test.VideoOffset;
                        testDto.FirmwareVersionLeft = test.FirmwareVersionLeft;
                        testDto.FirmwareVersionRight = test.FirmwareVersionRight;
                        testDto.VideoPlaybackRatio = test.VideoPlaybackRatio;
                        testDto.Aides = test.Aides;

                        if (test.Patient != null)
                        {
                            // Attaching the converted patient as an existing row means SaveChanges
                            // only updates this test's link and does not insert a new patient.
                            dbContext.Patient.Attach(testDto.Patient);
                        }

                        dbContext.SaveChanges();

                        return new UpdateTestResponse(ResponseState.Success);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Exception: " + ex.Message);
                    return new BaseResponse(ResponseState.ServerError);
                }
            }
        }

        /// <summary>
        /// The session check comes before the null check, as in CreatePatient.
        /// </summary>
        public IResponse CreateUser(string sessionKey, UserBO user)
        {
            lock (mLock)
            {
                try
                {
                    using (var dbContext = new DorviVoContext())
                    {
                        if (!CheckIfSessionKeyExists(dbContext, sessionKey))
                        {
                            return new BaseResponse(ResponseState.UnknownSession);
                        }
                        if (user == null)
                        {
                            return new BaseResponse(ResponseState.InvalidData);
                        }

                        // Login names only need to be unique among non-deleted users, so a deleted
                        // user's name can be taken by a new account.
                        if (dbContext.User.Where(u => !u.IsDeleted && u.LoginName == user.LoginName).Any())
                        {
                            return new BaseResponse(ResponseState.UsernameTaken);
                        }

                        var userDto = user.ToUserDto();
                        dbContext.User.Add(userDto);
                        dbContext.SaveChanges();

                        // The new key is copied back into the caller's UserBO after saving.
                        user.Id = userDto.Id;

                        return new CreateUserResponse(ResponseState.Success, userDto.Id);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Exception: " + ex.Message);
                    return new BaseResponse(ResponseState.ServerError);
                }
            }
        }

        /// <summary>
        /// Copies every editable field from user, including PasswordHash, IsDeleted and IsAdmin. A
        /// caller that wants to keep the password must send the stored hash back, and this call can
        /// also delete, restore or disable an account.
        /// </summary>
        public IResponse UpdateUser(string sessionKey, UserBO user)
        {
            lock (mLock)
            {
                try
                {
                    using (var dbContext = new DorviVoContext())
                    {
                        if (!CheckIfSessionKeyExists(dbContext, sessionKey))
                        {
                            return new BaseResponse(ResponseState.UnknownSession);
                        }

                        var userDto = dbContext.User.Where(u => u.Id == user.Id).FirstOrDefault();
                        if (userDto == null)
                        {
                            return new BaseResponse(ResponseState.InvalidData);
                        }

                        // Compares names with the invariant culture. The uniqueness query runs
                        // only when the name changes, so a user keeping their own name does not
                        // conflict with themselves.
                        if (!(string.Compare(userDto.LoginName, user.LoginName, StringComparison.InvariantCulture) == 0))
                        {
                            var existingUser = dbContext.User.Where(u => !u.IsDeleted && u.LoginName == user.LoginName).FirstOrDefault();
                            if (existingUser != null)
                            {
                                return new BaseResponse(ResponseState.UsernameTaken);
                            }
                        }

                        userDto.LoginName = user.LoginName;
                        userDto.PasswordHash = user.PasswordHash;
                        userDto.DisplayName = user.DisplayName;
                        // The session key is left as it is, but once IsDisabled or IsDeleted is
                        // set, CheckIfSessionKeyExists rejects that user's key on their next
                        // request.
                        userDto.IsDisabled = user.IsDisabled;
                        userDto.IsDeleted = user.IsDeleted;
                        userDto.IsAdmin = user.IsAdmin;
                        dbContext.SaveChanges();

                        return new UpdateUserResponse(ResponseState.Success);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Exception: " + ex.Message);
                    return new BaseResponse(ResponseState.ServerError);
                }
            }
        }

        public IResponse GetUsers(string sessionKey)
        {
            lock (mLock)
            {
                try
                {
                    using (var dbContext = new DorviVoContext())
                    {
                        if (!CheckIfSessionKeyExists(dbContext, sessionKey))
                        {
                            return new BaseResponse(ResponseState.UnknownSession);
                        }

                        // Deleted users are left out, while disabled users are still listed.
                        var users = dbContext.User.Where(u => !u.IsDeleted).Select(dto => dto.ToUserBoWithoutRecursion()).ToList();
                        return new GetUsersResponse(ResponseState.Success, users);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Exception: " + ex.Message);
                    return new BaseResponse(ResponseState.ServerError);
                }
            }
        }

        /// <summary>
        /// A soft delete: the row stays and only IsDeleted is set, so tests that reference this
        /// user keep their link.
        /// </summary>
        public IResponse DeleteUser(string sessionKey, UserBO user)
        {
            lock (mLock)
            {
                try
                {
                    using (var dbContext = new DorviVoContext())
                    {
                        if (!CheckIfSessionKeyExists(dbContext, sessionKey))
                        {
                            return new BaseResponse(ResponseState.UnknownSession);
                        }

                        var userDto = dbContext.User.Where(u => u.Id == user.Id).FirstOrDefault();
                        if (userDto == null)
                        {
                            return new BaseResponse(ResponseState.InvalidData);
                        }

                        // Once IsDeleted is set, this user's session fails
                        // CheckIfSessionKeyExists, Login no longer matches them, and their login
                        // name becomes free for CreateUser and UpdateUser.
                        userDto.IsDeleted = true;
                        dbContext.SaveChanges();

                        return new DeleteUserResponse(ResponseState.Success);
                    }
                }
                catch (Exception ex)
                {
                    // As in every operation, only the exception message is traced, and the caller
                    // receives ServerError instead of the exception.
                    Trace.TraceError("Exception: " + ex.Message);
                    return new BaseResponse(ResponseState.ServerError);
                }
            }
        }
    }
}
