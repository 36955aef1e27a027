/*
 * Outcome of a test deletion with no payload. The nested ResponseState differs from the patient
 * variant only in TestNotFound, and the constructor just forwards the state to BaseResponse.
 */
using Communicator.Response;

namespace dorviVo.Base.Data.Responses
{
    /// <summary>
    /// Response auf einen DeleteTest- Request.
    /// </summary>
    public class DeleteTestResponse : BaseResponse
    {
        public enum ResponseState
        {
            NoError,
            UnknownError,
            Timeout,
            ConnectionError,
            DatabaseError,
            InvalidSessionKey,
            TestNotFound
        }

        public DeleteTestResponse(Communicator.Response.ResponseState state) : base(state)
        {
            
        }
    }
}
