using Communicator.Response;
using dorviVo.Base.BusinessObjects;

namespace dorviVo.Base.Data.Requests
{
    /// <summary>
    /// Request zum Entfernen eines Benutzers auf dem Server.
    /// </summary>
    /// Es ist, auf <see cref="RequestFunctions"/> zurückgreifend, ein Objekt vom
    /// Typ <see cref="DeleteUserResponse"/> als Antwort zu erwarten. Der Request erwartet einen zu löschenden
    /// Benutzer, welcher auf dem Server gelöscht wird. Dieser ist auf dem Client mittels der Benutzer-ID eindeutig
    /// referenziert.
    /// Im Falle einer fehlgeschlagenen Anforderung wird über die Response der Grund (<see cref="DeleteUserResponse.ResponseState"/>) angegeben.
    public class DeleteUserRequest : BaseRequest
    {
        private string mSessionKey;
        private UserBO mUser;

        /// <summary>
        /// Löschen eines Benutzers auf dem Server.
        /// </summary>
        /// <param name="sessionKey">Der vom Server zur Validierung bereitgestellte 
        /// <see cref="RequestFunctions.SESSION_KEY_LENGTH">Sitzungsschlüssel</see>.</param>
        /// <param name="user">Das zu entfernende <see cref="UserBO">Benutzerobjekt</see>.</param>
        public DeleteUserRequest(string sessionKey, UserBO user)
        {
            mSessionKey = sessionKey;
            mUser = user;
        }
        
        public override IResponse ProcessRequest()
        {
            return RequestFunctions.DeleteUser(mSessionKey, mUser);
        }
    }
}
