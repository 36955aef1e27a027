using Communicator.Response;

namespace dorviVo.Base.Data.Responses
{
    /// <summary>
    /// Response auf einen CreatePatient- Request.
    /// </summary>
    /// Der erzeugte Patient kann über die <see cref="Id"/> auf dem Server referenziert werden.
    public class CreatePatientResponse : BaseResponse
    {
        public enum ResponseState
        {
            NoError,
            UnknownError,
            Timeout,
            ConnectionError,
            DatabaseError,
            InvalidSessionKey,
            PatientDataMissing,
            PatientAlreadyExists,
        }

        /// <summary>
        /// Die ID des erzeugten Patienten.
        /// </summary>
        public int Id { get; }

        public CreatePatientResponse(Communicator.Response.ResponseState state, int id) : base(state)
        {
            Id = id;
        }
    }
}
