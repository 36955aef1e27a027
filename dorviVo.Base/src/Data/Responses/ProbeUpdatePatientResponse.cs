/*
 * State-only reply to a trial patient update. Its nested ResponseState members match
 * UpdatePatientResponse one for one, including PatientNotFound and SsnAlreadyExists.
 */
using Communicator.Response;

namespace dorviVo.Base.Data.Responses
{
    /// <summary>
    /// Response auf einen ProbeUpdatePatient- Request.
    /// </summary>
    public class ProbeUpdatePatientResponse : BaseResponse
    {
        public enum ResponseState
        {
            NoError,
            UnknownError,
            Timeout,
            ConnectionError,
            DatabaseError,
            InvalidSessionKey,
            PatientNotFound,
            SsnAlreadyExists,
        }
        
        public ProbeUpdatePatientResponse(Communicator.Response.ResponseState state) : base(state)
        {
            
        }
    }
}
