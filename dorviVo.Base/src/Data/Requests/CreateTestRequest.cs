using Communicator.Response;

namespace dorviVo.Base.Data.Requests
{
    /// <summary>
    /// Request zum Erzeugen eines neuen Tests auf dem Server.
    /// </summary>
    /// Es ist, auf <see cref="RequestFunctions"/> zurückgreifend, ein Objekt vom
    /// Typ <see cref="CreateTestResponse"/> als Antwort zu erwarten. Der Request liefert, basierend auf den
    /// übergebenen Daten, auf dem Server in der Datenbank einen neuen Test an. Auf Client- Seite können diese
    /// wahlweise mit den zurückgelieferten Daten befüllt oder mittels einer nachfolgenden GetTests- Anforderung bei
    /// Bedarf aktualisiert werden.
    /// Im Falle einer fehlgeschlagenen Anforderung wird über die Response der Grund (<see cref="CreateTestResponse.ResponseState"/>) angegeben.
    public class CreateTestRequest : BaseRequest
    {
        private string mSessionKey;
        private TestBO mTest;

        /// <summary>
        /// Erzeugen eines neuen Tests.
        /// </summary>
        /// <param name="sessionKey">Der vom Server zur Validierung bereitgestellte 
        /// <see cref="RequestFunctions.SESSION_KEY_LENGTH">Sitzungsschlüssel</see>.</param>
        /// <param name="test">Das zu benutzende <see cref="TestBO">Testobjekt</see>.</param>
        public CreateTestRequest(string sessionKey, TestBO test)
        {
            mSessionKey = sessionKey;
            mTest = test;
        }
        
        public override IResponse ProcessRequest()
        {
            return RequestFunctions.CreateTest(mSessionKey, mTest);
        }
    }
}
