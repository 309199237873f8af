/*
 * Registers and unregisters this device's push-notification installations with a remote
 * registration service over HTTP, returning null on success and a user-facing message otherwise.
 * Each public method checks connectivity and supplies a timeout token when the caller's cannot be
 * canceled. It also turns cancellation and unexpected exceptions into messages, while the private
 * Execute methods do the network work. Both Execute methods run the same loop of up to four
 * attempts: re-run app-level authentication when flagged, fetch a new
 * App.NotificationRegistrationToken if it is invalid, then send. A 401 response or a token-fetch
 * error sends the loop back to authentication, and the JSON body is serialized once and reused by
 * every attempt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using DALVINOR.MAP.Logging;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Logger = DALVINOR.MAP.LoggingInstance.Logger;

namespace DALVINOR.MAP.Infrastructure.Services
{
    /// <summary>
    /// Keeps no instance state: it uses the inherited EnsureDalvinorAuthenticationAsync,
    /// GetAuthTokenAsync and CreateHttpClient, plus static App members such as IsConnected,
    /// CookieContainer and NotificationRegistrationToken.
    /// </summary>
    public class NotificationServices : BaseService, INotificationServices
    {
        public NotificationServices() { }

        // Creates or overwrites a notification registration on the registration server.
        public async Task<string> RegisterOrUpdateNotificationInstallAsync(IEnumerable<NotificationDeviceRegistration> registrations, CancellationToken cancellationToken)
        {
            // Returns before any other work when offline, so the caller gets a message rather than
            // an exception.
            if (!App.IsConnected)
                return "Unable to register or update the Notification Installation for push notifications due to detected connectivity issues.";

            // A token that cannot be canceled, such as default, is replaced by one that cancels
            // after ConstantNetworkSettings.RequestTimeout, so the whole operation, retries
            // included, is bounded by that single timeout.
            if (!cancellationToken.CanBeCanceled)
                cancellationToken = new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token;

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                return await ExecuteRegisterOrUpdateNotificationInstallAsync(registrations, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Timeouts from the token created above arrive here too, since
                // TaskCanceledException derives from OperationCanceledException, and they are
                // reported as a message without crash tracking.
                return "The Notification Installation request attempt was canceled or timed out.";
            }
            catch (Exception ex)
            {
                // Any other failure, including a reply body that cannot be deserialized, is
                // recorded with App Center crash tracking and then turned into a message from the
                // two strings given.
                Crashes.TrackError(ex);

                return ex.GetInnerExceptionsForDebugOrQa("There was an issue with registering for push notifications. Please try again at a later time.", "Try again and contact the IT Help Desk if the problem persists.");
            }
        }

        /// <summary>
        /// Returns null on success, the server's failure text for a non-401 error status, or the
        /// last recorded error once all four attempts are used; cancellation is thrown to the
        /// public wrapper.
        /// </summary>
        private async Task<string> ExecuteRegisterOrUpdateNotificationInstallAsync(IEnumerable<NotificationDeviceRegistration> registrations, CancellationToken cancellationToken)
        {
            var needsAuth = true;
            string errorMessage = null;
            // Serialized once outside the loop; each attempt wraps the same string in new content.
            var registrationsJson = JsonConvert.SerializeObject(registrations);

            // Four attempts in total, shared by authentication failures, token failures and 401
            // responses. For example, a 401 on attempt 1 leads to re-authentication and a second
            // send on attempt 2, while four authentication failures in a row end the loop without
            // any request being sent.
            for (var i = 0; i < 4; i++)
            {
                if (needsAuth)
                {
                    if (!await EnsureDalvinorAuthenticationAsync())
                    {
                        errorMessage = "DALVINOR Authentication failed.";
                        Logger.Debug(() => $"In NotificationServices.ExecuteRegisterOrUpdateNotificationInstallAsync() - {errorMessage}");

                        // The failure still uses up an attempt; needsAuth stays true, so the next
                        // pass tries authentication again.
                        continue;
                    }

                    needsAuth = false;

                    cancellationToken.ThrowIfCancellationRequested();
                }

                // Checked on every pass, not only after authentication, so a token that became
                // invalid between attempts is fetched again. A non-null result from
                // GetAuthTokenAsync is treated as an error message and forces re-authentication.
                if (App.NotificationRegistrationToken.IsAuthTokenInvalid())
                {
                    var getTokenErrors = await GetAuthTokenAsync(AuthTokenType.NotificationRegistrationToken, cancellationToken);

                    if (getTokenErrors != null)
                    {
                        errorMessage = getTokenErrors;
                        needsAuth = true;

                        continue;
                    }
                }

                cancellationToken.ThrowIfCancellationRequested();

                using (var client = CreateHttpClient(App.CookieContainer))
                using (var request = new HttpRequestMessage(HttpMethod.Put, "https://mobile.crewunion.example/DALVINOR.MAP.RegistrationServices/api/Registration"))
                {
                    // A new content each attempt: disposing the request disposes its content.
                    request.Content = new StringContent(registrationsJson);
                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    // Falls back to the "bearer" scheme when the stored token has no type.
                    request.Headers.Authorization = new AuthenticationHeaderValue(string.IsNullOrEmpty(App.NotificationRegistrationToken.TokenType) ? "bearer" : App.NotificationRegistrationToken.TokenType, App.NotificationRegistrationToken.AccessToken);
                    request.Headers.Add("api-version", "1");

                    // ResponseContentRead buffers the whole body before SendAsync completes, so
                    // the later ReadAsStringAsync reads from memory.
                    using (var message = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false))
                    {
                        // A 401 is the only status that retries. It records a message built from
                        // the reason phrase and status, e.g. "Unauthorized" followed by "Status
                        // Code: Unauthorized", and flags re-authentication; that message is
                        // returned only if no later attempt finishes.
                        if (message.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            string status;

                            if (!string.IsNullOrEmpty(message.ReasonPhrase))
                                status = message.ReasonPhrase + "\n\nStatus Code: " + message.StatusCode;
                            else
                                status = "Status Code: " + message.StatusCode;

                            errorMessage = "Failed to register for Push Notifications, server response: " + status + "\n\nTry again and contact the IT Help Desk if the problem persists.";
                            needsAuth = true;

                            continue;
                        }

                        var serverResponse = await message.Content.ReadAsStringAsync().ConfigureAwait(false);

                        // Any other non-success status ends the call at once without a retry. 410
                        // Gone gets its own wording, and other codes show the body or, when it is
                        // empty, the status code.
                        if (!message.IsSuccessStatusCode)
                        {
                            string reason;

                            if (message.StatusCode == System.Net.HttpStatusCode.Gone)
                            {
                                reason = "Connectivity issues detected on Notification Registration servers while attempting to register. Server response: " + serverResponse + "\n\nTry again and contact the IT Help Desk if the problem persists.";
                            }
                            else
                            {
                                reason = "Failed to register for Push Notifications, server response: " + (!string.IsNullOrEmpty(serverResponse) ? serverResponse : "Status Code: " + message.StatusCode) + "\n\nTry again and contact the IT Help Desk if the problem persists.";
                            }

                            return reason;
                        }

                        // A success body is read as a JSON list of NotificationDeviceRegistration
                        // and handed to ServiceHelpers to save; an empty body skips the save but
                        // still counts as success.
                        if (!string.IsNullOrEmpty(serverResponse))
                            await ServiceHelpers.SaveNotificationRegistrationResultsAsync(JsonConvert.DeserializeObject<List<NotificationDeviceRegistration>>(serverResponse)).ConfigureAwait(false);

                        return null;
                    }
                }
            }

            // Reached only when all four attempts ended in a continue; the generic text is used
            // only when the last recorded message is null or empty.
            return string.IsNullOrEmpty(errorMessage) ? "Registering or updating your Push Notification Registration failed after multiple attempts for unknown reasons. Try again and contact the IT Help Desk if the problem persists." : errorMessage;
        }

        // Removes all matching registered installation references.
        public async Task<string> UnregisterNotificationInstallAsync(IEnumerable<string> registrationIds, Action<IEnumerable<string>> regIdNotFoundDelegate, CancellationToken cancellationToken)
        {
            if (!App.IsConnected)
                return "Unable to unregister for push notifications due to detected connectivity issues.";

            // An empty or null id list means there is nothing to remove, so it returns success
            // without contacting the server; because this check comes after the connectivity
            // check, offline calls still get the offline message.
            if (registrationIds.IsNullOrEmpty())
                return null;

            if (!cancellationToken.CanBeCanceled)
                cancellationToken = new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token;

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                return await ExecuteUnregisterNotificationInstallAsync(registrationIds, regIdNotFoundDelegate, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return "The Notification Installation request attempt was canceled or timed out.";
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);

                return ex.GetInnerExceptionsForDebugOrQa("There was an exception while attempting to unregister for push notifications.", "Try again and contact the IT Help Desk if the problem persists.");
            }
        }

        /// <summary>
        /// Runs the same attempt loop as the register path, but sends a DELETE with the ids as a
        /// JSON body and treats 404 as a finished operation.
        /// </summary>
        private async Task<string> ExecuteUnregisterNotificationInstallAsync(System.Collections.IEnumerable registrationIds, Action<IEnumerable<string>> regIdNotFoundDelegate, CancellationToken cancellationToken)
        {
            var needsAuth = true;
            string errorMessage = null;
            var registrationsJson = JsonConvert.SerializeObject(registrationIds);

            for (var i = 0; i < 4; i++)
            {
                if (needsAuth)
                {
                    if (!await EnsureDalvinorAuthenticationAsync())
                    {
                        errorMessage = "DALVINOR Authentication failed.";
                        Logger.Debug(() => $"In NotificationServices.ExecuteUnregisterNotificationInstallAsync() - {errorMessage}");

                        continue;
                    }

                    needsAuth = false;

                    cancellationToken.ThrowIfCancellationRequested();
                }

                if (App.NotificationRegistrationToken.IsAuthTokenInvalid())
                {
                    var getTokenErrors = await GetAuthTokenAsync(AuthTokenType.NotificationRegistrationToken, cancellationToken);

                    if (getTokenErrors != null)
                    {
                        errorMessage = getTokenErrors;
                        needsAuth = true;

                        continue;
                    }
                }

                cancellationToken.ThrowIfCancellationRequested();

                // The query flag goes with the 404 branch below, which reads a list of ids from
                // the response body.
                var uriBuilder = new UriBuilder("https://mobile.crewunion.example/DALVINOR.MAP.RegistrationServices/api/Registration") { Query = "returnRegNotFound=true" };

                using (var client = CreateHttpClient(App.CookieContainer))
                using (var request = new HttpRequestMessage(HttpMethod.Delete, uriBuilder.Uri))
                {
                    // A new content each attempt: disposing the request disposes its content.
                    request.Content = new StringContent(registrationsJson);
                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    request.Headers.Authorization = new AuthenticationHeaderValue(App.NotificationRegistrationToken.TokenType, App.NotificationRegistrationToken.AccessToken);
                    request.Headers.Add("api-version", "1");

                    using (var message = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false))
                    {
                        if (message.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            string status;

                            if (!string.IsNullOrEmpty(message.ReasonPhrase))
                                status = message.ReasonPhrase + "\n\nStatus Code: " + message.StatusCode;
                            else
                                status = "Status Code: " + message.StatusCode;

                            errorMessage = "Failed to register for Push Notifications, server response: " + status + "\n\nTry again and contact the IT Help Desk if the problem persists.";
                            needsAuth = true;

                            continue;
                        }

                        // A 404 ends the call as success. When a delegate is given, the body is
                        // parsed as a string list and passed to it, e.g. ["a","b"] gives the
                        // delegate those two ids; without a delegate the body is never read.
                        if (message.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            if (regIdNotFoundDelegate != null)
                            {
                                var serverResponse = await message.Content.ReadAsStringAsync().ConfigureAwait(false);
                                var regIdsNotFound = JsonConvert.DeserializeObject<IEnumerable<string>>(serverResponse);
                                regIdNotFoundDelegate(regIdsNotFound);
                            }

                            return null;
                        }

                        // Any other non-success status returns at once without a retry, using the
                        // body when present and the status code otherwise.
                        var serverResponse2 = await message.Content.ReadAsStringAsync().ConfigureAwait(false);

                        if (!message.IsSuccessStatusCode)
                        {
                            string reason;

                            if (message.StatusCode == System.Net.HttpStatusCode.Gone)
                            {
                                reason = "Connectivity issues detected on Notification Registration servers while attempting to register. Server response: " + (!string.IsNullOrEmpty(serverResponse2) ? serverResponse2 : "Status Code: " + message.StatusCode) + "\n\nTry again and contact the IT Help Desk if the problem persists.";
                            }
                            else
                            {
                                reason = "Failed to unregister for Push Notifications, server response: " + (!string.IsNullOrEmpty(serverResponse2) ? serverResponse2 : "Status Code: " + message.StatusCode) + "\n\nTry again and contact the IT Help Desk if the problem persists.";
                            }

                            return reason;
                        }

                        // Any success status counts as done, and its body is not inspected.
                        return null;
                    }
                }
            }

            // Same fallback rule as the register loop: the generic text is used only when no
            // non-empty error was recorded.
            return string.IsNullOrEmpty(errorMessage) ? "Unregistering your Push Notification Registration failed after multiple attempts for unknown reasons. Try again and contact the IT Help Desk if the problem persists." : errorMessage;
        }

        /// <summary>
        /// Maps each registration to its RegistrationId and reuses the id-based overload, so its
        /// connectivity, empty-list and retry rules all apply; registrations itself must not be
        /// null, because Select throws on a null source.
        /// </summary>
        public async Task<string> UnregisterNotificationInstallAsync(IEnumerable<AzureNotificationRegistration> registrations, Action<IEnumerable<string>> regIdNotFoundDelegate, CancellationToken cancellationToken)
        {
            return await UnregisterNotificationInstallAsync(registrations.Select(x => x.RegistrationId), regIdNotFoundDelegate, cancellationToken);
        }
    }
}
