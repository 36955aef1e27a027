/*
 * State-only reply to a test update. Besides TestNotFound, it can report that the video or sole
 * data path is already taken.
 */
using Communicator.Response;

namespace dorviVo.Base.Data.Responses
{
    /// <summary>
    /// Response auf einen UpdateTest- Request.
    /// </summary>
    public class UpdateTestResponse : BaseResponse
    {
        public enum ResponseState
        {
            NoError,
            UnknownError,
            Timeout,
            ConnectionError,
            DatabaseError,
            InvalidSessionKey,
            TestNotFound,
            VideoPathAlreadyExists, 
            SoleDataPathAlreadyExists,
        }

        public UpdateTestResponse(Communicator.Response.ResponseState state) : base(state)
        {
            
        }
    }
}
