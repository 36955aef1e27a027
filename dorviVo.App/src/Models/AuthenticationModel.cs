/*
 * Sends login and logout requests through RequestWrapper and keeps the logged-in user in User.
 * Response codes become exceptions. Any failed login clears User and throws, with
 * InvalidCredentialsException kept apart from other codes. LogoutAsync reads the session key from
 * the AuthenticationModel registered in SimpleIoc, and it clears User only when the server reports
 * success. RefreshUserDetails copies fields from a matching user object into User and raises
 * UserChanged so listeners can read the new details.
 */
using System;
using System.Threading.Tasks;
using dorviVo.Base.BusinessObjects;
using dorviVo.Base.Data.Requests;
using dorviVo.Base.Data.Responses;
using dorviVo.Data;
using GalaSoft.MvvmLight.Ioc;

namespace dorviVo.App.Models
{
    /// <summary>
    /// Thrown by LoginAsync when the server reports invalid credentials. The parameterless
    /// constructor uses the localized message from the resources.
    /// </summary>
    public class InvalidCredentialsException : Exception
    {
        public InvalidCredentialsException() : base(Properties.Resources.Error_InvalidCredentials)
        {
        }

        public InvalidCredentialsException(string message) : base(message)
        {
        }

        public InvalidCredentialsException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class AuthenticationModel : BaseModel
    {
        public event Action UserChanged;

        public static string SessionKey { get; private set; }
        public UserBO User { get; private set; }

        public AuthenticationModel()
        {
        }

        public async Task LoginAsync(string username, string passwordHash)
        {
            var response = await RequestWrapper.RunCommandAsync(new LoginRequest(username, passwordHash)).ConfigureAwait(false);

            switch (response.State.Code)
            {
                case (int) LoginResponse.ResponseState.NoError:
                    // On NoError the response is cast to LoginResponse to take the user. Every
                    // other branch clears User before throwing, so a failed login never leaves an
                    // earlier user in place.
                    User = ((LoginResponse) response).User;
                    break;

                case (int) LoginResponse.ResponseState.DatabaseError:
                    User = null;
                    // The message holds only the numeric response code, formatted with the
                    // invariant culture. A caller can tell this apart from the default branch only
                    // by the trace output.
                    throw new Exception(response.State.Code.ToString(System.Globalization.CultureInfo.InvariantCulture));

                case (int) LoginResponse.ResponseState.InvalidCredentials:
                    User = null;
                    throw new InvalidCredentialsException();

                default:
                    User = null;
                    System.Diagnostics.Trace.TraceError($"Unhandled response code: {response.State.Code}");
                    throw new Exception(response.State.Code.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public async Task LogoutAsync()
        {
            // This needs a logged-in user. If User on the registered instance is null, reading
            // SessionKey throws before any request is sent.
            var response = await RequestWrapper.RunCommandAsync(new LogoutRequest(SimpleIoc.Default.GetInstance<AuthenticationModel>().User.SessionKey))
                .ConfigureAwait(false);

            switch (response.State.Code)
            {
                case (int) LogoutResponse.ResponseState.NoError:
                    User = null;
                    break;

                // Unlike a failed login, a failed logout keeps User, so the app stays in its
                // logged-in state.
                case (int) LogoutResponse.ResponseState.DatabaseError:
                case (int) LogoutResponse.ResponseState.InvalidSessionKey:
                    throw new Exception(response.State.Code.ToString(System.Globalization.CultureInfo.InvariantCulture));

                default:
                    System.Diagnostics.Trace.TraceError($"Unhandled response code: {response.State.Code}");
                    throw new Exception(response.State.Code.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public void RefreshUserDetails(UserBO user)
        {
            // The call is ignored when nobody is logged in, when no user is given, or when the Ids
            // differ, so details of another account never overwrite the current one.
            if (User == null)
                return;

            if (user == null)
                return;

            if (User.Id != user.Id)
                return;

            // newUser starts as the same reference as User and is passed to CopyTo by ref.
            // Whatever CopyTo leaves in newUser is not assigned back to User.
            UserBO newUser = User;
            user.CopyTo(ref newUser);

            // Raised only after a copy for a matching Id.
            UserChanged?.Invoke();
        }

        public override void Initialize()
        {
        }

        /// <summary>
        /// Holds no resources, so shutdown completes at once.
        /// </summary>
        public override Task ShutDownAsync()
        {
            return Task.FromResult<object>(null);
        }
    }
}
