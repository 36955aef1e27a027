using Communicator.Response;

namespace dorviVo.Base.Data.Responses
{
    /// <summary>
    /// Response auf einen CreateTest- Request.
    /// </summary>
    /// Der erzeugte Test kann über <see cref="Id"/> auf dem Server referenziert werden.
    public class CreateTestResponse : BaseResponse
    {
        public enum ResponseState
        {
            NoError,
            UnknownError,
            Timeout,
            ConnectionError,
            DatabaseError,
            InvalidSessionKey,
            TestAlreadyExists
        }

        /// <summary>
        /// Die ID des erzeugten Tests.
        /// </summary>
        public int Id { get; }

        public CreateTestResponse(Communicator.Response.ResponseState state, int id) : base(state)
        {
            Id = id;
        }
    }
}
