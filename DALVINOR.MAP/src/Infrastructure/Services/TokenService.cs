/*
 * Gets OAuth access tokens with the resource-owner password grant and caches one token per
 * resource in a repository. GetTokenAsync returns a cached token while it has at least 30 seconds
 * left; otherwise it requests a new one and stores it only if the request succeeded. The Tasc
 * methods first get a primary token that way, then put it in the Authorization header of a
 * separate HttpClient to request a second token from a Tasc endpoint, and that second token is not
 * cached. Every request goes through the shared resilience policy, and any exception is returned
 * inside a TokenInfo marked as an error instead of being thrown.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Common;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Repositories;
using DALVINOR.MAP.Infrastructure.Services.Factories;
using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using DALVINOR.MAP.Logging;
using IdentityModel.Client;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;

namespace DALVINOR.MAP.Infrastructure.Services
{
    public class TokenService : ITokenService
    {
        private readonly string _tokenAddress;
        private readonly string _clientId;
        private readonly IResiliencePolicyRegistry _resiliencePolicyRegistry;
        private readonly IGenericRepository<TokenInfo> _tokenRepo;
        private readonly Factories.IHttpClientFactory _httpClientFactory;
        private readonly ILogger _logger;

        /// <summary>
        /// The parameterless constructor wires in the OIDC constants and app-wide singleton
        /// instances; the other constructor takes each dependency explicitly.
        /// </summary>
        public TokenService()
            : this(Constants.OIDC.TokenAddress, Constants.OIDC.ClientId, ResiliencePolicyRegistry.Instance,
                  Repositories.AccessTokenRepository.Instance, HttpClientFactory.Instance, Logger.Instance)
        {
        }

        public TokenService(string tokenAddress, string clientId,
            IResiliencePolicyRegistry resiliencePolicyRegistry,
            IGenericRepository<TokenInfo> tokenRepo,
            Factories.IHttpClientFactory httpClientFactory,
            ILogger logger)
        {
            _tokenAddress = tokenAddress;
            _clientId = clientId;
            _resiliencePolicyRegistry = resiliencePolicyRegistry;
            _tokenRepo = tokenRepo;
            _httpClientFactory = httpClientFactory;
            _logger = logger;
        }

        /// <summary>
        /// Removes every stored token, so the next GetTokenAsync call for any resource goes to the
        /// server.
        /// </summary>
        public async Task ClearTokenCacheAsync()
        {
            await _tokenRepo.DeleteAllAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// A cached token that expires in 45 seconds is returned as is. One with 29 seconds left,
        /// or one already expired (a negative span), is replaced by a new request. A failed request
        /// is returned but not saved, so the old cached entry stays in storage.
        /// </summary>
        public async Task<TokenInfo> GetTokenAsync(string resource, string employeeNum, string password, CancellationToken cancellationToken = default)
        {
            var accessToken = await GetTokenFromStorageAsync(resource).ConfigureAwait(false);
#pragma warning disable CA1508 // Avoid dead conditional code
            if (accessToken != null)
#pragma warning restore CA1508 // Avoid dead conditional code
            {

                // Both sides of the subtraction are UTC, so local time-zone offsets do not skew
                // the remaining time.
                var cachedExpiryTimeLeft = accessToken.ExpiresAtUtc.Subtract(SystemTime.Now().ToUniversalTime());

                if (cachedExpiryTimeLeft.TotalSeconds >= 30)
                {
                    return accessToken;
                }
            }

            accessToken = await RequestTokenAsync(resource, employeeNum, password, cancellationToken).ConfigureAwait(false);
            if (!accessToken.IsError)
            {
                await SaveTokenToStorageAsync(accessToken).ConfigureAwait(false);
            }

            return accessToken;
        }

        /// <summary>
        /// Truly verifies credentials by forcing a server communication.
        /// </summary>
        public async Task<TokenInfo> VerifyCredentials(string employeeNum, string password, CancellationToken cancellationToken = default)
        {
            // Passes a null resource, so no resource parameter is sent, and skips the cache in
            // both directions: nothing is read or saved.
            return await RequestTokenAsync(null, employeeNum, password, cancellationToken).ConfigureAwait(false);
        }

        public async Task<TokenInfo> GetTascDecsTokenAsync(string employeeNum, string dalvinorPassword,
            string decsUserId, string decsPassword, CookieContainer cookieContainer, CancellationToken cancellationToken = default)
        {
            // Stops early when the stored password-validity flag is false. The flag counts as true
            // when it was never set, and RequestTokenAsync updates it after each request for
            // TascDecsResourceId.
            if (!App.SettingsInstance.GetValueOrDefault("IsSabrePassowrdValid", true))
            {
                return new TokenInfo() { IsError = true, Error = "Saved Sabre password is invalid" };
            }

            // The primary token is cached under TascResourceId, so repeated calls reuse it until
            // it is within 30 seconds of expiry.
            var sabrePrimaryToken = await GetTokenAsync(Constants.TascResourceId, employeeNum, dalvinorPassword, cancellationToken);

            if (sabrePrimaryToken.IsError) return sabrePrimaryToken;

            string tascUrl = Constants.TascBaseUrl + "/tokenDecs";
            return await RequestTascSelfIssuedTokenAsync(tascUrl, Constants.TascDecsResourceId, sabrePrimaryToken, decsUserId, decsPassword, cookieContainer, cancellationToken);
        }

        /// <summary>
        /// Unlike the Decs variant, this method does not check the password-validity flag before
        /// requesting.
        /// </summary>
        public async Task<TokenInfo> GetTascResTokenAsync(string employeeNum, string dalvinorPassword,
            string resUserId, string resPassword, CookieContainer cookieContainer, CancellationToken cancellationToken = default)
        {
            var sabrePrimaryToken = await GetTokenAsync(Constants.TascResourceId, employeeNum, dalvinorPassword, cancellationToken);

            if (sabrePrimaryToken.IsError) return sabrePrimaryToken;

            string tascUrl = Constants.TascBaseUrl + "/tokenRes";
            return await RequestTascSelfIssuedTokenAsync(tascUrl, Constants.TascResResourceId, sabrePrimaryToken, resUserId, resPassword, cookieContainer, cancellationToken);
        }

        /// <summary>
        /// The primary token goes into the client's default Authorization header, so it is sent
        /// with the password-grant request; the client is disposed once that request finishes.
        /// </summary>
        private async Task<TokenInfo> RequestTascSelfIssuedTokenAsync(string tascSelfIssueTokenUrl, string tascSelfIssueResourceId, TokenInfo tascSabreToken, string userId, string password, CookieContainer cookieContainer, CancellationToken cancellationToken = default)
        {
            using (var tascClient = _httpClientFactory.CreateHttpClient(cookieContainer))
            {
                tascClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(tascSabreToken.TokenType, tascSabreToken.Token);

                return await RequestTokenAsync(tascClient, tascSelfIssueTokenUrl, tascSelfIssueResourceId, userId, password, cancellationToken);
            }
        }

        /// <summary>
        /// Checks database storage for a saved token. Will be null if a token doesn't exist.
        /// </summary>
        private async Task<TokenInfo> GetTokenFromStorageAsync(string resource)
        {
            return await _tokenRepo.GetAsync(x => x.Resource == resource);
        }

        private async Task SaveTokenToStorageAsync(TokenInfo tokenInfo)
        {
            // Acts as an upsert keyed by resource: it updates when a token for the same resource
            // is already stored and inserts otherwise.
            if ((await GetTokenFromStorageAsync(tokenInfo.Resource).ConfigureAwait(false)) != null)
            {
                await _tokenRepo.UpdateAsync(tokenInfo).ConfigureAwait(false);
            }
            else
            {
                await _tokenRepo.InsertAsync(tokenInfo).ConfigureAwait(false);
            }
        }

        private async Task<TokenInfo> RequestTokenAsync(string resource, string employeeNum, string password, CancellationToken cancellationToken)
        {
            string userName = employeeNum;

            // Appends the member domain suffix unless the name already ends with it, so callers
            // can pass either a bare employee number or a full user name.
            if (!userName.EndsWith("members.example"))
                userName += "@members.example";

            using (var client = _httpClientFactory.CreateHttpClient())
            {
                return await RequestTokenAsync(client, _tokenAddress, resource, userName, password, cancellationToken);
            }
        }

        private async Task<TokenInfo> RequestTokenAsync(HttpClient client, string tokenAddress, string resource, string userName, string password, CancellationToken cancellationToken)
        {
            // Taken before the request, so expiry is measured from the start of the request. For
            // example, sending at 10:00:00 with ExpiresIn 3600 gives 11:00:00, even if the reply
            // arrives at 10:00:02.
            var requestedAt = SystemTime.Now().ToUniversalTime();
            TokenInfo tokenInfo;
            try
            {
                // The PasswordTokenRequest is built inside the delegate, so each execution by the
                // policy builds its own request object.
                var tResp = await _resiliencePolicyRegistry.GetStandardHttpResilienceWithTokenResponse()
                    .ExecuteAsync(() => 
                    {
                        var tokenRequest = new PasswordTokenRequest
                        {
                            Address = tokenAddress,
                            ClientId = _clientId,
                            UserName = userName,
                            Password = password,
                        };
                        
                        // AddOptional adds the parameter only when a value is present, so a null
                        // resource sends no resource field.
                        tokenRequest.Parameters.AddOptional("resource", resource);

                        return client.RequestPasswordTokenAsync(tokenRequest, cancellationToken);
                    }).ConfigureAwait(false);

                // An error response does not throw: it is reported to crash tracking, activity
                // tracking and the logger, then still becomes a TokenInfo below with IsError set.
                if (tResp.IsError)
                {
                    var msg = "Error requesting token for resource '" + (resource ?? "<null>") + "': " + tResp.Error + " - " + tResp.ErrorDescription;

                    Crashes.TrackError(new AuthorizationException(msg));
                    await TrackingEventHelper.TrackActivityAsync(msg);
                    _logger.Info(() => msg);
                }

                // Only requests for TascDecsResourceId touch the password-validity flag. Success
                // sets it to true, and only an error whose description equals
                // TascDecsCredentialsError sets it to false; other errors leave it unchanged.
                if (resource == Constants.TascDecsResourceId)
                {
                    if (tResp.IsError)
                    {
                        if (tResp.ErrorDescription == Constants.TascDecsCredentialsError)
                        {
                            App.SettingsInstance.AddOrUpdateValue("IsSabrePassowrdValid", false);
                        }
                    }
                    else
                    {
                        App.SettingsInstance.AddOrUpdateValue("IsSabrePassowrdValid", true);
                    }
                }

                tokenInfo = new TokenInfo
                {
                    Resource = resource,
                    Token = tResp.AccessToken,
                    TokenType = tResp.TokenType,
                    ExpiresAtUtc = requestedAt.AddSeconds(tResp.ExpiresIn),
                    IsError = tResp.IsError,
                    Error = tResp.ErrorDescription ?? tResp.Error,
                    Exception = tResp.Exception
                };
            }
            catch (Exception ex)
            {
                // Exceptions end up here, including cancellation through cancellationToken, so
                // callers always get a TokenInfo with IsError set instead of an exception.
                tokenInfo = new TokenInfo
                {
                    Resource = resource,
                    IsError = true,
                    Error = ex.Message,
                    Exception = ex,
                };
            }

            return tokenInfo;
        }
    }
}
