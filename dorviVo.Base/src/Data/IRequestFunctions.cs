/*
 * Contract for the server operations that the request classes forward to. BaseRequest resolves one
 * implementation from the IoC container, and every call returns an IResponse that the caller casts
 * to the matching response type. Login is the only method that takes no session key; the key it
 * returns is passed to all the others.
 */
using Communicator.Response;
using dorviVo.Base.BusinessObjects;

namespace dorviVo.Base.Data
{
    /// <summary>
    /// Functions which are needed by the SSO to implement the communication
    /// </summary>
    /// <seealso cref="RequestFunctions"/>
    public interface IRequestFunctions
    {
        IResponse Login(string username, string passwordHash);
        IResponse Logout(string sessionKey);
        IResponse GetPatients(string sessionKey);
        IResponse CreatePatient(string sessionKey, PatientBO patient);
        IResponse ProbeUpdatePatient(string sessionKey, PatientBO patient);
        IResponse UpdatePatient(string sessionKey, PatientBO patient);
        IResponse DeletePatient(string sessionKey, PatientBO patient);
        IResponse GetTests(string sessionKey);
        /// <summary>
        /// GetTestsRequest calls this overload only when it holds a patient; with a null patient it
        /// calls the single-argument overload instead.
        /// </summary>
        IResponse GetTests(string sessionKey, PatientBO patient);
        IResponse CreateTest(string sessionKey, TestBO test);
        IResponse UpdateTest(string sessionKey, TestBO test);
        IResponse DeleteTest(string sessionKey, TestBO test);
        IResponse LoadTestDetails(string sessionKey, TestBO test);
        IResponse CreateUser(string sessionKey, UserBO user);
        IResponse UpdateUser(string sessionKey, UserBO user);
        IResponse GetUsers(string sessionKey);
        IResponse DeleteUser(string sessionKey, UserBO user);
    }
}
