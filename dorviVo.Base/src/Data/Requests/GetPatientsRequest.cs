using Communicator.Response;

namespace dorviVo.Base.Data.Requests
{
    /// <summary>
    /// Request zum Abruf aller verfügbarer Patienten vom Server und deren Synchronisierung mit dem Client.
    /// </summary>
    /// Es liefert ein Objekt vom
    /// Typ <see cref="GetPatientsResponse"/> als Antwort und liefert so eine Liste aller verfügbarer Patienten.
    /// Die dabei angefragten Patienten verfügen über eine eindeutige Patienten-ID, welche demzufolge bei
    /// Versionsaktualisierungen nicht verändert werden dürfen. Ansonsten würden sämtliche Referenzen zu Tests im System
    /// verloren gehen. Der vorgeschlagene Aufruf ist einmalig beim Programmstart, sowie im Nachgang an weitere
    /// Aktion, welche die Patienten beeinflussen (bspw. das Anlegen oder Löschen).
    /// Im Falle einer fehlgeschlagenen Anforderung wird über die Response der Grund (<see cref="GetPatientsResponse.ResponseState"/>)
    /// angegeben.
    public class GetPatientsRequest : BaseRequest
    {
        private string mSessionKey;

        /// <summary>
        /// Abruf der Patienten.
        /// </summary>
        /// <param name="sessionKey">Der vom Server zur Validierung bereitgestellte 
        /// <see cref="RequestFunctions.SESSION_KEY_LENGTH">Sitzungsschlüssel</see>.</param>
        public GetPatientsRequest(string sessionKey)
        {
            mSessionKey = sessionKey;
        }
        
        public override IResponse ProcessRequest()
        {
            return RequestFunctions.GetPatients(mSessionKey);
        }
    }
}
