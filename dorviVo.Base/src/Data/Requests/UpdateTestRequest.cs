using Communicator.Response;

namespace dorviVo.Base.Data.Requests
{
    /// <summary>
    /// Request zum Aktualisieren eines Tests auf dem Server.
    /// </summary>
    /// Es ist, auf <see cref="RequestFunctions"/> zurückgreifend, ein Objekt vom
    /// Typ <see cref="UpdateTestResponse"/> als Antwort zu erwarten. Der Request liefert, basierend auf den
    /// übergebenen Daten, einen aktualisierten Test auf dem Server.<br/>
    /// <b>ACHTUNG: Von anderen Benutzern vorgenommene Änderungen könnten bei nachfolgenden Updates überschrieben werden.</b>
    /// Auf Client- Seite können diese
    /// wahlweise mit den zurückgelieferten Daten befüllt oder mittels einer nachfolgenden GetTests- Anforderung bei
    /// Bedarf aktualisiert werden.
    /// Im Falle einer fehlgeschlagenen Anforderung wird über die Response der Grund (<see cref="UpdateTestResponse.ResponseState"/>) angegeben.
    public class UpdateTestRequest : BaseRequest
    {
        private string mSessionKey;
        private TestBO mTest;

        /// <summary>
        /// Aktualisieren eines Tests.
        /// </summary>
        /// <param name="sessionKey">Der vom Server zur Validierung bereitgestellte 
        /// <see cref="RequestFunctions.SESSION_KEY_LENGTH">Sitzungsschlüssel</see>.</param>
        /// <param name="test">Das zu benutzende <see cref="TestBO">Testobjekt</see>.</param>
        public UpdateTestRequest(string sessionKey, TestBO test)
        {
            mSessionKey = sessionKey;
            mTest = test;
        }
        
        public override IResponse ProcessRequest()
        {
            return RequestFunctions.UpdateTest(mSessionKey, mTest);
        }
    }
}
