using System;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Common;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Infrastructure.Services.Factories;
using DALVINOR.MAP.Infrastructure.Services.Requests;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using DALVINOR.MAP.Logging;
using Logger = DALVINOR.MAP.LoggingInstance.Logger;

namespace DALVINOR.MAP.Infrastructure.Services
{
    public class UserService : BaseService, DALVINOR.MAP.Interfaces.Service_Interfaces.IUserService
    {
        /// <summary>
        /// Returns the member's ID, or null when offline, canceled, timed out, on any caught error,
        /// or when every attempt failed.
        /// </summary>
        public async Task<string> GetUserID(CancellationToken cancellationToken)
        {
            if (App.IsConnected == false)
            {
                return null;
            }

            string returnValue = null;

            //Ensure that cancellationToken is setup for a timeout. This keeps
            //Xamarin form BackgroundTasks from hanging during a request.
            if (cancellationToken.CanBeCanceled == false)
            {
                // A token that can never cancel gets replaced by one that fires after the request
                // timeout, so the request cannot wait forever.
                cancellationToken = new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token;
            }

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Authentication, token sync and up to four attempts happen inside this call;
                // cancellation surfaces here as OperationCanceledException.
                var response = await ValidateCookiesTokensAndExecuteHttpRequest(new GetGUIDForAuthenticatedUserCommand(),
                    cancellationToken);

                // A null response, which comes back when all four attempts skip the request,
                // leaves the result null.
                if (response is {IsSuccess: true})
                {
                    // The body is a JSON string literal, so it is deserialized as a string rather
                    // than used raw.
                    returnValue = JsonConvert.DeserializeObject<string>(response.JsonReponse);
                }
            }
            catch (OperationCanceledException)
            {
                // The request was canceled or timed out.
            }
            catch (Exception ex)
            {
                // Other failures are reported to App Center and the caller sees null, not an
                // exception.
                Crashes.TrackError(ex);
            }

            return returnValue;
        }

        /// <summary>
        /// Tries at most four times. Each failed authentication, token fetch or 401 uses up one
        /// attempt. Returns the last result, or null if no request was ever sent.
        /// </summary>
        protected async Task<IServiceResult> ValidateCookiesTokensAndExecuteHttpRequest(IHTTPRequestCommand httpRequestCommand, CancellationToken cancellationToken)
        {
            bool needsAuth = true;
            IServiceResult serviceResult = null;
            Logger.Debug(new LogMessageGenerator(() => $"In UserService.ValidateCookiesTokensAndExecuteHttpRequest() -"));
            //Make requests until we get a non authorization failure result or we give up . . .
            for (int numberOfAttempts = 0; numberOfAttempts < 4; numberOfAttempts++)
            {
                if (needsAuth)
                {
                    // Failing here skips the token and request for this attempt; needsAuth stays
                    // true, so the next attempt signs in again.
                    if (await EnsureDalvinorAuthenticationAsync() == false)
                    {
                        string errorMessage = "DALVINOR Authentication failed.";
                        Logger.Debug(new LogMessageGenerator(() => $"In UserService.ValidateCookiesTokensAndExecuteHttpRequest() - {errorMessage}"));
                        continue;
                    }

                    needsAuth = false;

                    //Shortcut on Cancel and TimeOut:
                    //Check that operation is canceld or that there is no more time. If there is no more time
                    //then no reason to keep attemping to make a request.
                    //An OperationCanceledException is thrown, through control flow out of the this method and handled
                    //by the catch block that calls this method.
                    cancellationToken.ThrowIfCancellationRequested();
                }

                //Synchronize request token if required:
                //If this request requires a token and getting the token fails try re-authenticating to DALVINOR
                //and then re-attempt to synchronize token. 
                if (httpRequestCommand.RequiresToken)
                {
                    var errorMessage = await ValidateOrGetToken(httpRequestCommand.TokenType, cancellationToken);
                    if (errorMessage != null)
                    {
                        // A failed token fetch forces re-authentication before the next attempt.
                        needsAuth = true;
                        continue;
                    }
                }

                //Shortcut on Cancel and TimeOut:
                //Check that operation is canceld or that there is no more time. If there is no more time
                //then no reason to keep attemping to make a request (skip the request it so otherwise
                //the time it takes to make a request that will turn out to be wasted.
                //An OperationCanceledException is thrown, through control flow out of the this method and handled
                //by the catch block that calls this method.
                cancellationToken.ThrowIfCancellationRequested();

                //Execute HttpRequest Command:
                serviceResult = await httpRequestCommand.Execute(cancellationToken);

                // Only a 401 keeps the loop going; success and other failures return at once.
                if (serviceResult.AuthorizationFailed == false)
                {
                    break;
                }

                needsAuth = true;
            }

            return serviceResult;

        }

        /// <summary>
        /// Returns null when the token is valid or was refreshed, or the error text from fetching
        /// it. Only the notification registration type is handled; the other types throw.
        /// </summary>
        protected async Task<string> ValidateOrGetToken(AuthTokenType authTokenType, CancellationToken cancellationToken)
        { 
            string tokenValidationErrorMessage = null;

            switch (authTokenType)
            {
                case AuthTokenType.NotificationRegistrationToken:
                    if (App.NotificationRegistrationToken.IsAuthTokenInvalid())
                    {
                        tokenValidationErrorMessage = await GetAuthTokenAsync(AuthTokenType.NotificationRegistrationToken,
                            cancellationToken);
                    }
                    break;
                case AuthTokenType.AnalyticsToken:
                    throw new NotImplementedException();
                case AuthTokenType.TascToken:
                    throw new NotImplementedException();
            }

            return tokenValidationErrorMessage;
        }
    }
}
