namespace Communicator.Response
{
    /// <summary>
    /// The answer of a request.
    /// </summary>
    public interface IResponse
    {
        ResponseState State { get; }
    }

    /// <summary>
    /// Outcome of a request: Completion tells whether the request ran, Code carries its result.
    /// The codes equal the values of the response classes' own ResponseState enums.
    /// </summary>
    public class ResponseState
    {
        public enum CompletionType
        {
            success,
            failure,
            OK = success
        }

        public static readonly ResponseState Success = new ResponseState(CompletionType.success, 0);
        public static readonly ResponseState ServerError = new ResponseState(CompletionType.success, 4);
        public static readonly ResponseState UnknownSession = new ResponseState(CompletionType.success, 5);
        public static readonly ResponseState InvalidData = new ResponseState(CompletionType.success, 6);
        public static readonly ResponseState PatientExists = new ResponseState(CompletionType.success, 7);
        public static readonly ResponseState UsernameTaken = new ResponseState(CompletionType.success, 7);

        public CompletionType Completion { get; }

        public int Code { get; }

        public ResponseState(CompletionType completion, int code)
        {
            Completion = completion;
            Code = code;
        }
    }

    public class BaseResponse : IResponse
    {
        public ResponseState State { get; }

        public BaseResponse(ResponseState state)
        {
            State = state;
        }
    }
}

namespace Communicator.Request
{
    using Communicator.Response;

    /// <summary>
    /// A request that can be processed.
    /// </summary>
    public interface IRequestDecorator
    {
        IResponse ProcessRequest();
    }
}
