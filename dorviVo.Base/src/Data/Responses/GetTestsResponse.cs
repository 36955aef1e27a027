using System.Collections.Generic;
using Communicator.Response;

namespace dorviVo.Base.Data.Responses
{
    /// <summary>
    /// Response auf einen GetTests- Request.
    /// </summary>
    /// Referenzen zu den entsprechenden <see cref="TestBO"/> und <see cref="PatientBO"/> sind in den zurückgegebenen
    /// Objekten gesetzt worden.
    public class GetTestsResponse : BaseResponse
    {
        public enum ResponseState
        {
            NoError,
            UnknownError,
            Timeout,
            ConnectionError,
            DatabaseError,
            InvalidSessionKey,
            PatientNotFound
        }

        /// <summary>
        /// Die Testergebnisse gegebenenfalls gefilterter Testergebnisse.
        /// </summary>
        public List<TestBO> Tests { get; }

        public GetTestsResponse(Communicator.Response.ResponseState state, List<TestBO> tests) : base(state)
        {
            Tests = tests;
        }
    }
}
