using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Common;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Services.Factories;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Logging;
using IdentityModel.Client;
using Xamarin.Forms;

namespace DALVINOR.MAP.Infrastructure.Services
{
    /// <summary>
    /// Base of the app's services: clients from the platform's handler factory, the member-site
    /// session in App.CookieContainer, and the services' own tokens, which are issued under that
    /// session.
    /// </summary>
    public abstract class BaseService
    {
        protected int NumberOfHttpRetries { get; } = 4;

        protected HttpClient CreateHttpClient(CookieContainer cookieContainer)
        {
            return HttpClientFactory.Instance.CreateHttpClient(cookieContainer);
        }

        /// <summary>
        /// Signs the stored account in to the member site, or finds it still signed in. False when
        /// no account is stored or the sign-in failed.
        /// </summary>
        protected virtual async Task<bool> EnsureDalvinorAuthenticationAsync()
        {
            var account = await App.AccountRepo.GetAsync(App.AccountId).ConfigureAwait(false);
            if (account == null)
                return false;

            return await AuthenticateDalvinorAsync(account.EmployeeNumber, account.DalvinorPassword, App.CookieContainer, CancellationToken.None).ConfigureAwait(false);
        }

        protected async Task<bool> AuthenticateDalvinorAsync(string empNumber, string dalvinorPassword, CookieContainer cookieContainer, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var signedIn = await new DnnSiteAuthenticator(Logger.Instance).AuthenticateAsync(cookieContainer, empNumber, dalvinorPassword).ConfigureAwait(false);
            // The app's member-site session is the web views' too.
            if (signedIn && cookieContainer == App.CookieContainer)
                await DependencyService.Get<IWebHelper>().SetCookieAsync(Constants.DalvinorCookieUri, cookieContainer.GetCookies(Constants.DalvinorCookieUri).Cast<Cookie>()).ConfigureAwait(false);
            return signedIn;
        }

        /// <summary>
        /// Asks the service for its token under the member-site session and keeps it in App.
        /// Returns null on success, otherwise the message for the user.
        /// </summary>
        protected async Task<string> GetAuthTokenAsync(AuthTokenType authTokenType, CancellationToken cancellationToken)
        {
            string tokenUrl;
            switch (authTokenType)
            {
                case AuthTokenType.NotificationRegistrationToken:
                    tokenUrl = Constants.SecureProtocol + Constants.NotificationRegistrationUrl + Constants.NotificationRegistrationTokenPath;
                    break;
                case AuthTokenType.AnalyticsToken:
                    tokenUrl = Constants.SecureProtocol + Constants.AnalyticsServiceUrl + Constants.AnalyticsTokenPath;
                    break;
                case AuthTokenType.TascToken:
                    tokenUrl = Constants.SecureProtocol + Constants.TascNewUrl + Constants.TascTokenPath;
                    break;
                default:
                    tokenUrl = "https://mobile.crewunion.example/DALVINOR.MAP.ExpenseServices/token";
                    break;
            }

            try
            {
                var requestedAt = SystemTime.Now().ToUniversalTime();
                TokenResponse tokenResponse;
                using (var client = CreateHttpClient(App.CookieContainer))
                using (var response = await client.PostAsync(tokenUrl, null, cancellationToken).ConfigureAwait(false))
                {
                    tokenResponse = await ProtocolResponse.FromHttpResponseAsync<TokenResponse>(response).ConfigureAwait(false);
                }

                if (tokenResponse.IsError)
                    return $"Failed to retrieve a service token, server response: {tokenResponse.ErrorDescription ?? tokenResponse.Error}. Try again and contact the IT Help Desk if the problem persists.";

                var token = new TokenInfo
                {
                    Resource = tokenUrl,
                    Token = tokenResponse.AccessToken,
                    TokenType = tokenResponse.TokenType,
                    ExpiresAtUtc = requestedAt.AddSeconds(tokenResponse.ExpiresIn)
                };

                switch (authTokenType)
                {
                    case AuthTokenType.NotificationRegistrationToken:
                        App.NotificationRegistrationToken = token;
                        break;
                    case AuthTokenType.AnalyticsToken:
                        App.AnalyticsToken = token;
                        break;
                    case AuthTokenType.TascToken:
                        App.TascToken = token;
                        break;
                    default:
                        App.ExpenseToken = token;
                        break;
                }

                return null;
            }
            catch (OperationCanceledException)
            {
                // A cancel is the caller's to report, as it does for the request that follows.
                throw;
            }
            catch (Exception ex)
            {
                return ex.GetInnerExceptionsForDebugOrQa("An error has been thrown while trying to retrieve a service token.", "Try again and contact the IT Help Desk if the problem persists.");
            }
        }
    }
}
