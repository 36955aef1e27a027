using Communicator.Response;
using dorviVo.Base.BusinessObjects;

namespace dorviVo.Base.Data.Requests
{
    /// <summary>
    /// Request zum Erzeugen eines neuen Benutzers auf dem Server.
    /// </summary>
    /// Es ist, auf <see cref="RequestFunctions"/> zurückgreifend, ein Objekt vom
    /// Typ <see cref="CreateUserResponse"/> als Antwort zu erwarten. Der Request liefert, basierend auf den
    /// übergebenen Daten, auf dem Server in der Datenbank einen neuen Benutzer an. Auf Client- Seite können diese
    /// wahlweise mit den zurückgelieferten Daten befüllt oder mittels einer nachfolgenden GetUsers- Anforderung bei
    /// Bedarf aktualisiert werden.
    /// Im Falle einer fehlgeschlagenen Anforderung wird über die Response der Grund (<see cref="CreateUserResponse.ResponseState"/>) angegeben.
    public class CreateUserRequest : BaseRequest
    {
        private string mSessionKey;
        private UserBO mUser;

        /// <summary>
        /// Erzeugen eines neuen Benutzers.
        /// </summary>
        /// <param name="sessionKey">Der vom Server zur Validierung bereitgestellte 
        /// <see cref="RequestFunctions.SESSION_KEY_LENGTH">Sitzungsschlüssel</see>.</param>
        /// <param name="user">Das zu benutzende <see cref="UserBO">Benutzerobjekt</see>.</param>
        public CreateUserRequest(string sessionKey, UserBO user)
        {
            mSessionKey = sessionKey;
            mUser = user;
        }
        
        public override IResponse ProcessRequest()
        {
            return RequestFunctions.CreateUser(mSessionKey, mUser);
        }
    }
}
