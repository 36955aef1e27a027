/*
 * Pairs the request state with the list of users returned by a GetUsers call. Its nested
 * ResponseState lists only the general failures and has no user-specific case.
 */
using System.Collections.Generic;
using Communicator.Response;
using dorviVo.Base.BusinessObjects;

namespace dorviVo.Base.Data.Responses
{
    /// <summary>
    /// Response auf einen GetUsers- Request.
    /// </summary>
    public class GetUsersResponse : BaseResponse
    {
        public enum ResponseState
        {
            NoError,
            UnknownError,
            Timeout,
            ConnectionError,
            DatabaseError,
            InvalidSessionKey,
        }

        /// <summary>
        /// Die Liste der verfügbaren Benutzer.
        /// </summary>
        public List<UserBO> Users { get; }

        public GetUsersResponse(Communicator.Response.ResponseState state, List<UserBO> users) : base(state)
        {
            // The list is kept as the same reference that was passed in, unchecked and uncopied.
            Users = users;
        }
    }
}
