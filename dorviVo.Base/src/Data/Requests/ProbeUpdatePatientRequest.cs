using Communicator.Response;

namespace dorviVo.Base.Data.Requests
{
    /// <summary>
    /// Request zur Prüfung der Daten eines Patienten auf dem Server auf Vollständigkeit.
    /// </summary>
    /// Es ist, auf <see cref="RequestFunctions"/> zurückgreifend, ein Objekt vom
    /// Typ <see cref="ProbeUpdatePatientResponse"/> als Antwort zu erwarten. Der Request liefert, basierend auf den
    /// übergebenen Daten.
    /// Falls die DB- Anfrage ohne Probleme läuft, werden für einzelne Eigenschaften auch noch Informationen
    /// zurückgegeben, unter welcher Bedingung ein Update durchgesetzt werden kann. Falls hier alles zusammenpasst,
    /// erfolgt als Response <see cref="ProbeUpdatePatientResponse.ResponseState.NoError"/>, ansonsten wird der
    /// Grund angegeben.
    public class ProbeUpdatePatientRequest : BaseRequest
    {
        private string mSessionKey;
        private PatientBO mPatient;

        public ProbeUpdatePatientRequest(string sessionKey, PatientBO patient)
        {
            mSessionKey = sessionKey;
            mPatient = patient;
        }

        public override IResponse ProcessRequest()
        {
            return RequestFunctions.ProbeUpdatePatient(mSessionKey, mPatient);
        }
    }
}
