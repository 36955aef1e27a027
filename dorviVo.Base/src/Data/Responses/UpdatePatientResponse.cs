/*
 * Result of an actual patient update, carrying only a state. It can report a missing patient or an
 * SSN that another record already uses.
 */
using Communicator.Response;

namespace dorviVo.Base.Data.Responses
{
    /// <summary>
    /// Response auf einen UpdatePatient- Request.
    /// </summary>
    public class UpdatePatientResponse : BaseResponse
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
        
        public UpdatePatientResponse(Communicator.Response.ResponseState state) : base(state)
        {
            
        }
    }
}
