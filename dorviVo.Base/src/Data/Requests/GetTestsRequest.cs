using Communicator.Response;

namespace dorviVo.Base.Data.Requests
{
    /// <summary>
    /// Request zum Abruf gefilterter Testinformationen vom Server und deren Synchronisierung mit dem Client.
    /// </summary>
    /// Es liefert ein Objekt vom
    /// Typ <see cref="GetTestsResponse"/> als Antwort und liefert so eine Liste auf die Filterkriterien passender
    /// Tests. Eine Testbeschreibung enthält eine Referenz auf die einem Patienten zugeordnete ID.
    /// Die dabei angefragten Patienten verfügen über eine eindeutige Benutzer-ID, welche demzufolge bei
    /// Versionsaktualisierungen nicht verändert werden dürfen. Ansonsten würden sämtliche Referenzen zu Tests im System
    /// verloren gehen. Der vorgeschlagene Aufruf ist einmalig beim Programmstart, sowie im Nachgang an weitere
    /// Aktion, welche die Tests beeinflussen (bspw. das Anlegen oder Löschen).
    /// Im Falle einer fehlgeschlagenen Anforderung wird über die Response der Grund (<see cref="GetTestsResponse.ResponseState"/>)
    /// angegeben.
    public class GetTestsRequest : BaseRequest
    {
        private string mSessionKey;
        private PatientBO mPatient;

        /// <summary>
        /// Abruf der Tests, optional gefiltert.
        /// </summary>
        /// <param name="sessionKey">Der vom Server zur Validierung bereitgestellte 
        /// <see cref="RequestFunctions.SESSION_KEY_LENGTH">Sitzungsschlüssel</see>.</param>
        /// <param name="patient">Optional. Ein <see cref="PatientBO">Filterobjekt</see> zur Einschränkung der Anfrage.</param>
        public GetTestsRequest(string sessionKey, PatientBO patient = null)
        {
            mSessionKey = sessionKey;
            mPatient = patient;
        }
        
        public override IResponse ProcessRequest()
        {
            if (mPatient == null)
                return RequestFunctions.GetTests(mSessionKey);
            else
                return RequestFunctions.GetTests(mSessionKey, mPatient);
        }
    }
}
