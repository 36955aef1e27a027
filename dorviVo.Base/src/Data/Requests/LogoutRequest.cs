/*
 * Stores the session key so that a later ProcessRequest passes it to Logout on the
 * IRequestFunctions implementation that BaseRequest obtained.
 */
using Communicator.Response;

namespace dorviVo.Base.Data.Requests
{
    /// <summary>
    /// Request zum Abmelden vom Server.
    /// </summary>
    /// <seealso cref="BaseRequest"/>
    public class LogoutRequest : BaseRequest
    {
        private string mSessionKey;

        public LogoutRequest(string sessionKey)
        {
            mSessionKey = sessionKey;
        }

        public override IResponse ProcessRequest()
        {
            return RequestFunctions.Logout(mSessionKey);
        }
    }
}
