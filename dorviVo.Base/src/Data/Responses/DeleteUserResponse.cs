/*
 * Outcome of a user deletion, holding no data beyond the state it passes to BaseResponse. Its
 * nested ResponseState ends with UserNotFound instead of a patient or test case.
 */
using Communicator.Response;

namespace dorviVo.Base.Data.Responses
{
    /// <summary>
    /// Response auf einen DeleteUser- Request.
    /// </summary>
    public class DeleteUserResponse : BaseResponse
    {
        public enum ResponseState
        {
            NoError,
            UnknownError,
            Timeout,
            ConnectionError,
            DatabaseError,
            InvalidSessionKey,
            UserNotFound
        }

        public DeleteUserResponse(Communicator.Response.ResponseState state) : base(state)
        {
        }
    }
}
