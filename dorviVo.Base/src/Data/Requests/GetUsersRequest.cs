using Communicator.Response;

namespace dorviVo.Base.Data.Requests
{
    /// <summary>
    /// Request zum Abruf aller verfügbarer Benutzer vom Server und deren Synchronisierung mit dem Client.
    /// </summary>
    /// Die dabei angefragten Benutzer verfügen über eine eindeutige Benutzer-ID, welche demzufolge bei
    /// Versionsaktualisierungen nicht verändert werden dürfen. Der vorgeschlagene Aufruf ist einmalig beim
    /// Programmstart, sowie im Nachgang an weitere Aktion, welche die Benutzer beeinflussen (bspw. das Anlegen oder
    /// Löschen).
    /// Im Falle einer fehlgeschlagenen Anforderung wird über die Response der Grund (<see cref="GetUsersResponse.ResponseState"/>)
    /// angegeben.
    public class GetUsersRequest : BaseRequest
    {
        private string mSessionKey;

        /// <summary>
        /// Abruf der Benutzer.
        /// </summary>
        /// <param name="sessionKey">Der vom Server zur Validierung bereitgestellte 
        /// <see cref="RequestFunctions.SESSION_KEY_LENGTH">Sitzungsschlüssel</see>.</param>
        public GetUsersRequest(string sessionKey)
        {
            mSessionKey = sessionKey;
        }
        
        public override IResponse ProcessRequest()
        {
            return RequestFunctions.GetUsers(mSessionKey);
        }
    }
}
