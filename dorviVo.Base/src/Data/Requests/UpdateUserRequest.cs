using Communicator.Response;
using dorviVo.Base.BusinessObjects;

namespace dorviVo.Base.Data.Requests
{
    /// <summary>
    /// Request zum Aktualisieren der Benutzerdaten eines Benutzers.
    /// </summary>
    public class UpdateUserRequest : BaseRequest
    {
        private string mSessionKey;
        private UserBO mUser;

        /// <summary>
        /// Erzeugen eines Aktualisierungsrequests für einen bestehenden Benutzer.
        /// </summary>
        /// <param name="sessionKey">Der vom Server zur Validierung bereitgestellte 
        /// <see cref="RequestFunctions.SESSION_KEY_LENGTH">Sitzungsschlüssel</see>.</param>
        /// <param name="user">Das zu benutzende <see cref="UserBO">Benutzerobjekt</see>. Der enthaltene Benutzer muss
        /// eine vorhandene Benutzer-ID (<see cref="UserBO.Id"/>) besitzen.</param>
        public UpdateUserRequest(string sessionKey, UserBO user)
        {
            mSessionKey = sessionKey;
            mUser = user;
        }
        
        public override IResponse ProcessRequest()
        {
            return RequestFunctions.UpdateUser(mSessionKey, mUser);
        }
    }
}
