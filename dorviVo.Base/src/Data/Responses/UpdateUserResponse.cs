/*
 * State-only reply to a user update. It can report that the user does not exist or that the chosen
 * login name is already taken.
 */
using Communicator.Response;

namespace dorviVo.Base.Data.Responses
{
    /// <summary>
    /// Response auf einen UpdateUser- Request.
    /// </summary>
    public class UpdateUserResponse : BaseResponse
    {
        public enum ResponseState
        {
            NoError,
            UnknownError,
            Timeout,
            ConnectionError,
            DatabaseError,
            InvalidSessionKey,
            UserNotFound,
            LoginNameAlreadyExists
        }

        public UpdateUserResponse(Communicator.Response.ResponseState state) : base(state)
        {
        }
    }
}
