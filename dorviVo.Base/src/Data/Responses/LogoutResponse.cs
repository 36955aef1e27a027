/*
 * State-only reply to a logout. The nested ResponseState lists the general failures plus
 * InvalidSessionKey, and the constructor forwards just the state to BaseResponse.
 */
using Communicator.Response;

namespace dorviVo.Base.Data.Responses
{
    /// <summary>
    /// Response auf einen Logout- Request.
    /// </summary>
    /// <seealso cref="BaseResponse"/>
    public class LogoutResponse : BaseResponse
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
        
        public LogoutResponse(Communicator.Response.ResponseState state) : base(state)
        {
        }
    }
}
