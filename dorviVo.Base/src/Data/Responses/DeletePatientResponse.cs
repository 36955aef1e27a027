/*
 * Carries only the outcome of a patient deletion. The nested ResponseState lists the possible
 * reasons, and the constructor hands a Communicator.Response.ResponseState to BaseResponse without
 * keeping any other data.
 */
using Communicator.Response;

namespace dorviVo.Base.Data.Responses
{
    /// <summary>
    /// Response auf einen DeletePatient- Request.
    /// </summary>
    public class DeletePatientResponse : BaseResponse
    {
        public enum ResponseState
        {
            NoError,
            UnknownError,
            Timeout,
            ConnectionError,
            DatabaseError,
            InvalidSessionKey,
            PatientNotFound
        }

        public DeletePatientResponse(Communicator.Response.ResponseState state) : base(state)
        {
            
        }
    }
}
