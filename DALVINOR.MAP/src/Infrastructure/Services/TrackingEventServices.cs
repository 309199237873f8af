/*
 * Sends a batch of tracking events, together with device type, employee number, OS version and
 * build number, as one JSON POST to an analytics endpoint. It uses a loop of up to four attempts:
 * app-level authentication when flagged, a new App.AnalyticsToken when the current one is invalid,
 * then the send, with a 401 or token error flagging re-authentication. It returns false when
 * offline, when no account credentials are stored, on a 500 response, or after four unfinished
 * attempts, and true for any other response.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using DALVINOR.MAP.Logging;
using Newtonsoft.Json;
using Xamarin.Forms;
using Logger = DALVINOR.MAP.LoggingInstance.Logger;

namespace DALVINOR.MAP.Infrastructure.Services
{
    public class TrackingEventServices : BaseService, ITrackingEventServices
    {
        /// <summary>
        /// Static, so it is resolved through DependencyService on the first send and then shared by
        /// all instances.
        /// </summary>
        private static INativeHelper _nativeHelper;

        public TrackingEventServices() { }

        public async Task<bool> SendAnalyticsDataAsync(IEnumerable<TrackingEvent> trackingEvents)
        {
            if (!App.IsConnected)
                return false;


            var needsAuth = true;

            var account = await App.GenericAccountRepo.GetAsync(App.AccountId);
            // Missing account, employee number or password means nothing is sent; these checks run
            // before the native helper is resolved.
            if (account == null) return false;
            if (string.IsNullOrEmpty(account?.EmployeeNumber) || string.IsNullOrEmpty(account.DalvinorPassword))
                return false;

            if (_nativeHelper == null)
                _nativeHelper = DependencyService.Get<INativeHelper>();

            var analyticsData = new AnalyticsData
            {
                Events = trackingEvents,
                DeviceType = App.IsAndroid ? "Android" : "iOS",
                EmployeeNumber = account.EmployeeNumber,
                OsVersion = _nativeHelper.GetOsVersion(),
                AppVersion = _nativeHelper.GetBuildNumber()
            };

            // One timeout covers the whole call and every attempt. Cancellation is not caught
            // here, so an OperationCanceledException from ThrowIfCancellationRequested or
            // SendAsync reaches the caller.
            var cancellationToken = new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token;
            var serializedAnalyticsData = JsonConvert.SerializeObject(analyticsData);

            for (var i = 0; i < 4; i++)
            {
                if (needsAuth)
                {
                    if (!await EnsureDalvinorAuthenticationAsync())
                    {
                        var errorMessage = "DALVINOR Authentication failed.";
                        Logger.Debug(() => $"In TrackingEventServices.SendAnalyticsDataAsync() - {errorMessage}");

                        // The authentication failure is only logged, and it still uses up one of
                        // the four attempts.
                        continue;
                    }

                    needsAuth = false;

                    cancellationToken.ThrowIfCancellationRequested();
                }

                if (App.AnalyticsToken.IsAuthTokenInvalid())
                {
                    var getTokenErrors = await GetAuthTokenAsync(AuthTokenType.AnalyticsToken, cancellationToken);

                    // A non-null result is treated as a failure; it flags re-authentication and
                    // uses up an attempt.
                    if (getTokenErrors != null)
                    {
                        needsAuth = true;

                        continue;
                    }
                }

                cancellationToken.ThrowIfCancellationRequested();

                using (var client = CreateHttpClient(App.CookieContainer))
                using (var request = new HttpRequestMessage(HttpMethod.Post, "https://mobile.crewunion.example/DALVINOR.MAP.AnalyticsServices/api/AnalyticsReceiving"))
                {
                    // A new content each attempt: disposing the request disposes its content.
                    request.Content = new StringContent(serializedAnalyticsData);
                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    request.Headers.Authorization = new AuthenticationHeaderValue(string.IsNullOrEmpty(App.AnalyticsToken.TokenType) ? "bearer" : App.AnalyticsToken.TokenType, App.AnalyticsToken.AccessToken);

                    using (var message = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false))
                    {
                        // A 401 flags re-authentication and retries while attempts remain.
                        if (message.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            needsAuth = true;

                            continue;
                        }

                        if (message.IsSuccessStatusCode)
                            return true;

                        // Among non-success codes only 500 returns false. Any other error status,
                        // e.g. 400 or 404, falls through and returns true, with no retry.
                        if (message.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                        {
                            return false;
                        }

                        return true;
                    }
                }
            }

            return false;
        }
    }
}
