using Communicator.Response;

namespace dorviVo.Base.Data.Responses
{
    /// <summary>
    /// Response auf einen CreateUser- Request.
    /// </summary>
    /// Der erzeugte Benutzer kann über <see cref="Id"/> auf dem Server referenziert werden.
    public class CreateUserResponse : BaseResponse
    {
        public enum ResponseState
        {
            NoError,
            UnknownError,
            Timeout,
            ConnectionError,
            DatabaseError,
            InvalidSessionKey,
            UserDataMissing,
            UserAlreadyExists,
        }

        /// <summary>
        /// Die ID des erzeugten Benutzers.
        /// </summary>
        public int Id { get; }

        public CreateUserResponse(Communicator.Response.ResponseState state, int id) : base(state)
        {
            Id = id;
        }
    }
}
