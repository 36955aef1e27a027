using Communicator.Response;

namespace dorviVo.Base.Data.Requests
{
    /// <summary>
    /// Request zum Herunterladen von Messdaten, Video und Testinformationen von Server
    /// </summary>
    /// Es liefert ein Objekt vom
    /// Typ <see cref="LoadTestDetailsResponse"/> als Antwort und liefert so eine Liste der speziellen Daten aus dem Test.
    /// Eine Testbeschreibung enthält eine Referenz auf die einen Test.
    /// Die dabei angefragten Patienten verfügen über eine eindeutige Benutzer-ID, welche demzufolge bei
    /// Versionsaktualisierungen nicht verändert werden dürfen. Ansonsten würden sämtliche Referenzen zu Tests im System
    /// verloren gehen.
    /// Im Falle einer fehlgeschlagenen Anforderung wird über die Response der Grund (<see cref="LoadTestDetailsResponse.ResponseState"/>)
    /// angegeben.
    public class LoadTestDetailsRequest : BaseRequest
    {
        private string mSessionKey;
        private TestBO mTest;

        /// <summary>
        /// Erzeugen und senden einer LoadTestDetailsAktion.
        /// </summary>
        /// <param name="sessionKey">Der vom Server zur Validierung bereitgestellte 
        /// <see cref="RequestFunctions.SESSION_KEY_LENGTH">Sitzungsschlüssel</see>.</param>
        /// <param name="test">Das zu ladende <see cref="TestBO">Testobjekt</see>.</param>
        public LoadTestDetailsRequest(string sessionKey, TestBO test)
        {
            mSessionKey = sessionKey;
            mTest = test;
        }
        
        public override IResponse ProcessRequest()
        {
            return RequestFunctions.LoadTestDetails(mSessionKey, mTest);
        }
    }
}
