/*
 * Returns the patient list together with the request state. The nested ResponseState has no
 * entity-specific case, only the shared connection, database and session failures.
 */
using System.Collections.Generic;
using Communicator.Response;

namespace dorviVo.Base.Data.Responses
{
    /// <summary>
    /// Response auf einen GetPatients- Request.
    /// </summary>
    public class GetPatientsResponse : BaseResponse
    {
        public enum ResponseState
        {
            NoError,
            UnknownError,
            Timeout,
            ConnectionError,
            DatabaseError,
            InvalidSessionKey,
        }

        /// <summary>
        /// Die Liste der verfügbaren Patienten.
        /// </summary>
        public List<PatientBO> Patients { get; }

        public GetPatientsResponse(Communicator.Response.ResponseState state, List<PatientBO> patients) : base(state)
        {
            // The list reference is stored exactly as passed, with no copy and no null check, so
            // callers see whatever the creator supplied.
            Patients = patients;
        }
    }
}
