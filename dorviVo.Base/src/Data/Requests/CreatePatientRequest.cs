using Communicator.Response;

namespace dorviVo.Base.Data.Requests
{
    /// <summary>
    /// Request zum Erzeugen eines neuen Patienten auf dem Server.
    /// </summary>
    /// Es ist, auf <see cref="RequestFunctions"/> zurückgreifend, ein Objekt vom
    /// Typ <see cref="CreatePatientResponse"/> als Antwort zu erwarten. Der Request liefert, basierend auf den
    /// übergebenen Daten, auf dem Server in der Datenbank einen neuen Patienten an. Auf Client- Seite können diese
    /// wahlweise mit den zurückgelieferten Daten befüllt oder mittels einer nachfolgenden GetPatients- Anforderung bei
    /// Bedarf aktualisiert werden.
    /// Im Falle einer fehlgeschlagenen Anforderung wird über die Response der Grund (<see cref="CreatePatientResponse.ResponseState"/>) angegeben.
    public class CreatePatientRequest : BaseRequest
    {
        private string mSessionKey;
        private PatientBO mPatient;

        /// <summary>
        /// Erzeugen eines neuen Patienten.
        /// </summary>
        /// <param name="sessionKey">Der vom Server zur Validierung bereitgestellte 
        /// <see cref="RequestFunctions.SESSION_KEY_LENGTH">Sitzungsschlüssel</see>.</param>
        /// <param name="patient">Das zu benutzende <see cref="PatientBO">Patientenobjekt</see>.</param>
        public CreatePatientRequest(string sessionKey, PatientBO patient)
        {
            mSessionKey = sessionKey;
            mPatient = patient;
        }
        
        public override IResponse ProcessRequest()
        {
            return RequestFunctions.CreatePatient(mSessionKey, mPatient);
        }
    }
}
