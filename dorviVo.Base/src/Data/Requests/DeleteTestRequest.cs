using Communicator.Response;

namespace dorviVo.Base.Data.Requests
{
    /// <summary>
    /// Request zum Entfernen eines Tests auf dem Server.
    /// </summary>
    /// Es ist, auf <see cref="RequestFunctions"/> zurückgreifend, ein Objekt vom
    /// Typ <see cref="DeleteTestResponse"/> als Antwort zu erwarten. Der Request erwartet einen zu löschenden
    /// Test, welcher auf dem Server gelöscht wird. Dieser ist auf dem Client mittels der Test-ID eindeutig
    /// referenziert.
    /// Im Falle einer fehlgeschlagenen Anforderung wird über die Response der Grund (<see cref="DeleteTestResponse.ResponseState"/>) angegeben.
    public class DeleteTestRequest : BaseRequest
    {
        private string mSessionKey;
        private TestBO mTest;

        /// <summary>
        /// Löschen eines Tests auf dem Server.
        /// </summary>
        /// <param name="sessionKey">Der vom Server zur Validierung bereitgestellte 
        /// <see cref="RequestFunctions.SESSION_KEY_LENGTH">Sitzungsschlüssel</see>.</param>
        /// <param name="test">Das zu entfernende <see cref="TestBO">Testobjekt</see>.</param>
        public DeleteTestRequest(string sessionKey, TestBO test)
        {
            mSessionKey = sessionKey;
            mTest = test;
        }
        
        public override IResponse ProcessRequest()
        {
            return RequestFunctions.DeleteTest(mSessionKey, mTest);
        }
    }
}
