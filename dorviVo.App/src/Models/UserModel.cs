/*
 * Wraps the server requests for creating, listing, updating and deleting users, each sent through
 * RequestWrapper with the current session key. Creation returns the full user list fetched
 * afterwards, or null if the create was rejected. Updating also refreshes the signed-in user's
 * details locally, whatever the server answered.
 */
using GalaSoft.MvvmLight.Ioc;
using dorviVo.Base.BusinessObjects;
using dorviVo.Base.Data.Requests;
using dorviVo.Data;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace dorviVo.App.Models
{
    class UserModel : BaseModel
    {
        public override void Initialize()
        {
        }

        /// <summary>
        /// No await is used, so the returned task is already complete.
        /// </summary>
        public override async Task ShutDownAsync()
        {
        }

        /// <summary>
        /// On success a second request loads every user, so the caller gets the fresh list and not
        /// only the new user.
        /// </summary>
        public async Task<List<UserBO>> CreateAsync(UserBO user)
        {
            var authModel = SimpleIoc.Default.GetInstance<AuthenticationModel>();

            // create user
            var response = await RequestWrapper.RunCommandAsync(new CreateUserRequest(authModel?.User?.SessionKey, user)).ConfigureAwait(false);
            if (response.State.Code != (int) Base.Data.Responses.CreateUserResponse.ResponseState.NoError)
            {
                return null;
            }

            // get all users from database
            var getUser = await RequestWrapper.RunCommandAsync(new GetUsersRequest(authModel?.User?.SessionKey)).ConfigureAwait(false);
            return (getUser as Base.Data.Responses.GetUsersResponse).Users;
        }

        public async Task<List<UserBO>> GetAllAsync()
        {
            // load users
            var response = await RequestWrapper.RunCommandAsync(new GetUsersRequest(SimpleIoc.Default.GetInstance<AuthenticationModel>()?.User?.SessionKey)).ConfigureAwait(false);
            return (response as Base.Data.Responses.GetUsersResponse).Users;
        }

        /// <summary>
        /// RefreshUserDetails runs before the result is checked, so local details change even when
        /// the server rejects the update.
        /// </summary>
        public async Task<bool> UpdateAsync(UserBO user)
        {
            var authModel = SimpleIoc.Default.GetInstance<AuthenticationModel>();

            // update user in database
            var response = await RequestWrapper.RunCommandAsync(new UpdateUserRequest(authModel?.User?.SessionKey, user)).ConfigureAwait(false);

            // update user details in this app
            authModel?.RefreshUserDetails(user);

            return response.State.Code == (int) Base.Data.Responses.UpdateUserResponse.ResponseState.NoError;
        }

        /// <summary>
        /// True only when the server answers NoError.
        /// </summary>
        public async Task<bool> DeleteAsync(UserBO user)
        {
            var response = await RequestWrapper.RunCommandAsync(new DeleteUserRequest(SimpleIoc.Default.GetInstance<AuthenticationModel>()?.User?.SessionKey, user)).ConfigureAwait(false);

            return response.State.Code == (int) Base.Data.Responses.DeleteUserResponse.ResponseState.NoError;
        }
    }
}
