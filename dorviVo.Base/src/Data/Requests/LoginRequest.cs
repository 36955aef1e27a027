using Communicator.Response;

namespace dorviVo.Base.Data.Requests
{
    /// <summary>
    /// Request zur Authentifizierung am Server.
    /// </summary>
    public class LoginRequest : BaseRequest
    {
        private string mUsername;
        private string mPasswordHash;

        /// <summary>
        /// Erzeugen einer Login- Anforderung.
        /// </summary>
        /// <param name="username">Der Benutzername zur Authentifizierung.</param>
        /// <param name="passwordHash">Der <see cref="RequestFunctions.PASSWORD_HASH_LENGTH">Passworthash</see>.</param>
        public LoginRequest(string username, string passwordHash)
        {
            mUsername = username;
            mPasswordHash = passwordHash;
        }

        public override IResponse ProcessRequest()
        {
            return RequestFunctions.Login(mUsername, mPasswordHash);
        }
    }
}
