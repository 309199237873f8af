namespace DALVINOR.MAP.Infrastructure.Services
{
    using System;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    using DALVINOR.MAP.Data.Models;
    using DALVINOR.MAP.Interfaces.Service_Interfaces;

    /// <summary>
    /// Class AuthService.
    /// Implements the <see cref="BaseService" />
    /// Implements the <see cref="DALVINOR.MAP.Interfaces.Service_Interfaces.IAuthService" />
    /// </summary>
    /// <seealso cref="BaseService" />
    /// <seealso cref="DALVINOR.MAP.Interfaces.Service_Interfaces.IAuthService" />
    public class AuthService : BaseService, IAuthService, IAuthServices
    {
        #region "Constructor/Destructor"
        // Default constructor
        #endregion
        private readonly ITokenService _tokenService = new TokenService();

        #region "Public Services"
        /// <summary>Validates the provided DALVINOR Account information</summary>
        /// <param name="cancelToken">The cancel token.</param>
        /// <param name="empNumber">The employee number.</param>
        /// <param name="dalvinorPassword">The dalvinor password.</param>
        /// <param name="cookieContainer">The cookie container.</param>
        /// <returns>Task&lt;System.String&gt;.</returns>
        /// <seealso cref="IAuthService.IsDalvinorAccountValidAsync(CancellationToken, string, string, CookieContainer)" />
        public async Task<string> IsDalvinorAccountValidAsync(CancellationToken cancelToken, string empNumber, string dalvinorPassword, CookieContainer cookieContainer)
        {
            // The connectivity check comes before any network call, so an offline device gets a
            // message at once instead of a timeout.
            if (!App.IsConnected)
            {
                return "Unable to authenticate the DALVINOR Account due to detected network connectivity issues with the server.";
            }

            // The return value follows a string convention: null means the account was verified,
            // and any other value is a message for the user.
            try
            {
                var authResponse = await AuthenticateDalvinorAsync(empNumber, dalvinorPassword, cookieContainer, cancelToken);

                // A false result from authentication is not an exception, so it gets its own
                // message here instead of the generic error below.
                return authResponse ? null : "Failed to verify your DALVINOR Account. Contact the IT Help Desk if the problem persists.";
            }
            catch (OperationCanceledException)
            {
                // A user cancel and a timeout both arrive as OperationCanceledException, so one
                // message covers both.
                return "The DALVINOR Account Auth request was canceled or timed out.";
            }
            catch (Exception ex)
            {
                // Any other failure is turned into text and returned, so this method does not
                // throw for errors raised inside the try.
                return ex.GetInnerExceptionsForDebugOrQa(
                    "An error has been thrown while trying to verify your DALVINOR Account.", "Try again and contact the IT Help Desk if the problem persists.");
            }
        }

        /// <summary>Checks the DALVINOR credentials with the identity server, skipping its token cache.</summary>
        public async Task<string> IsDalvinorAccountValidAsync(CancellationToken cancellationToken, string empNumber, string dalvinorPassword)
        {
            if (!App.IsConnected)
            {
                return "Unable to authenticate the DALVINOR Account due to detected network connectivity issues with the server.";
            }

            return ToValidationErrors("DALVINOR", await _tokenService.VerifyCredentials(empNumber, dalvinorPassword, cancellationToken));
        }

        /// <summary>True only when the identity server refused the credentials; offline or failed checks count as not invalid.</summary>
        public async Task<bool> IsDalvinorAccountInvalidAsync(CancellationToken cancelToken, string empNumber, string dalvinorPassword)
        {
            if (!App.IsConnected)
            {
                return false;
            }

            var token = await _tokenService.VerifyCredentials(empNumber, dalvinorPassword, cancelToken);
            return token.IsError && token.Exception == null;
        }

        public async Task<string> IsSabreAccountValidAsync(CancellationToken cancelToken, string empNumber, string dalvinorPassword, string sabrePassword)
        {
            if (!App.IsConnected)
            {
                return "Unable to authenticate the Sabre Account due to detected network connectivity issues with the server.";
            }

            // The password given here is checked even after a saved one was refused; the token
            // request sets the flag again from the server's answer.
            App.SettingsInstance.AddOrUpdateValue(ConstantKeys.IsSabrePassowrdValid, true);
            return ToValidationErrors("Sabre", await _tokenService.GetTascDecsTokenAsync(empNumber, dalvinorPassword, empNumber, sabrePassword, App.CookieContainer, cancelToken));
        }

        public async Task<string> IsResAccountValidAsync(CancellationToken cancelToken, string empNumber, string dalvinorPassword, string resPassword)
        {
            if (!App.IsConnected)
            {
                return "Unable to authenticate the Res Account due to detected network connectivity issues with the server.";
            }

            return ToValidationErrors("Res", await _tokenService.GetTascResTokenAsync(empNumber, dalvinorPassword, empNumber, resPassword, App.CookieContainer, cancelToken));
        }
        #endregion

        /// <summary>Null for a token, as IsDalvinorAccountValidAsync above; otherwise the message for the user.</summary>
        private static string ToValidationErrors(string accountName, TokenInfo token)
        {
            if (!token.IsError)
            {
                return null;
            }

            return token.Exception is OperationCanceledException
                ? $"The {accountName} Account Auth request was canceled or timed out."
                : $"Failed to verify your {accountName} Account: {token.Error}. Contact the IT Help Desk if the problem persists.";
        }
    }
}
