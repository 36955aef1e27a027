/*
 * Result of an authentication attempt. It exposes the logged-in user and that user's session key,
 * and its nested ResponseState uses InvalidCredentials where other responses use
 * InvalidSessionKey.
 */
using Communicator.Response;
using dorviVo.Base.BusinessObjects;

namespace dorviVo.Base.Data.Responses
{
    /// <summary>
    /// Die Response auf einen Login Request.
    /// </summary>
    public class LoginResponse : BaseResponse
    {
        public enum ResponseState
        {
            NoError,
            UnknownError,
            Timeout,
            ConnectionError,
            DatabaseError,
            InvalidCredentials
        }

        public string SessionKey { get; }

        public UserBO User { get; }

        public LoginResponse(Communicator.Response.ResponseState state, UserBO user) : base(state)
        {
            // The key is read from user at construction, so user must not be null. A later change
            // to user.SessionKey is not reflected in SessionKey.
            SessionKey = user.SessionKey;
            User = user;
        }
    }
}
