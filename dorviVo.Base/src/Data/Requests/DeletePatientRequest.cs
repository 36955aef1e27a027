using Communicator.Response;

namespace dorviVo.Base.Data.Requests
{
    /// <summary>
    /// Request zum Entfernen eines Patienten auf dem Server.
    /// </summary>
    /// Es ist, auf <see cref="RequestFunctions"/> zurückgreifend, ein Objekt vom
    /// Typ <see cref="DeletePatientResponse"/> als Antwort zu erwarten. Der Request erwartet einen zu löschenden
    /// Patienten, welcher auf dem Server gelöscht wird. Dieser ist auf dem Client mittels der Patienten-ID eindeutig
    /// referenziert.
    /// Im Falle einer fehlgeschlagenen Anforderung wird über die Response der Grund (<see cref="DeletePatientResponse.ResponseState"/>) angegeben.
    public class DeletePatientRequest : BaseRequest
    {
        private string mSessionKey;
        private PatientBO mPatient;

        /// <summary>
        /// Löschen eines Patienten auf dem Server.
        /// </summary>
        /// <param name="sessionKey">Der vom Server zur Validierung bereitgestellte 
        /// <see cref="RequestFunctions.SESSION_KEY_LENGTH">Sitzungsschlüssel</see>.</param>
        /// <param name="patient">Das zu entfernende <see cref="PatientBO">Patientenobjekt</see>.</param>
        public DeletePatientRequest(string sessionKey, PatientBO patient)
        {
            mSessionKey = sessionKey;
            mPatient = patient;
        }
        
        public override IResponse ProcessRequest()
        {
            return RequestFunctions.DeletePatient(mSessionKey, mPatient);
        }
    }
}
