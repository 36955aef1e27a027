/*
 * Returns a single TestBO alongside the state of a LoadTestDetails call. The nested ResponseState
 * adds TestNotFound to the shared error cases.
 */
using Communicator.Response;

namespace dorviVo.Base.Data.Responses
{
    /// <summary>
    /// Response auf einen LoadTestDetails- Request.
    /// </summary>
    public class LoadTestDetailsResponse : BaseResponse
    {
        public enum ResponseState
        {
            NoError,
            UnknownError,
            Timeout,
            ConnectionError,
            DatabaseError,
            InvalidSessionKey,
            TestNotFound
        }

        public TestBO Test { get; }

        public LoadTestDetailsResponse(Communicator.Response.ResponseState state, TestBO test) : base(state)
        {
            // Test is stored as passed, without any null check.
            Test = test;
        }
    }
}
