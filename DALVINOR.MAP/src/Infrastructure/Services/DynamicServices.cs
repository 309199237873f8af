/*
 * Fetches data from the server over HTTP: a contact list or the current user's info, dynamic
 * properties, release notes and the required app version. Each public method checks connectivity
 * (except release notes) and hands off to a request method. It turns cancellation and unexpected
 * exceptions into a failure result, and reports the unexpected ones through Crashes.TrackError.
 * The authenticated request methods share one loop of up to four passes: re-run
 * EnsureDalvinorAuthenticationAsync after an authentication failure or a 401, and, for the
 * registration-service calls, refresh App.NotificationRegistrationToken when it is invalid.
 */
using DALVINOR.MAP.Common.Constants;
using DALVINOR.MAP.Common.Model;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using DALVINOR.MAP.Logging;
using Logger = DALVINOR.MAP.LoggingInstance.Logger;
using DALVINOR.MAP.RegistrationServices.Client;
using DALVINOR.MAP.Services.Client.Common.Swagger;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace DALVINOR.MAP.Infrastructure.Services
{
    public class DynamicServices : BaseService, IDynamicServices
    {
        /// <summary>
        /// Picks a display name, URL and HTTP verb for the requested item, then hands the request
        /// to GetDynamicResponseAsync. Every failure the try block sees comes back as a false
        /// ServiceResult instead of an exception.
        /// </summary>
        public async Task<ServiceResult> GetDynamicItemAsync(ServiceResult.DynamicEnum dynamicType, CancellationToken cancellationToken)
        {
            // When offline, returns at once, so no authentication or request is attempted.
            if (!App.IsConnected)
            {
                return ErrorExtensions.MakeFalseServiceResult("Unable to contact server due to detected network connectivity issues.", false);
            }

            string url;
            string server;
            string url2;
            HttpMethod httpMethod;
            string dynamicItemName;

            // Only ContactList and UserInfo are mapped. The URL is scheme + host + path, so
            // UserInfo becomes a GET whose path ends in /User/GetCurrentUserInfo, while
            // ContactList is sent as a POST with no body.
            switch (dynamicType)
            {
                case ServiceResult.DynamicEnum.ContactList:
                    dynamicItemName = "Contact List";
                    url = "https://";
                    server = "services.assoc.example";
                    url2 = "/Nat/MobileNatList";
                    httpMethod = HttpMethod.Post;
                    break;
                case ServiceResult.DynamicEnum.UserInfo:
                    dynamicItemName = "User Info";
                    url = "https://";
                    server = "services.assoc.example";
                    url2 = "/User/GetCurrentUserInfo";
                    httpMethod = HttpMethod.Get;
                    break;
                // This throw happens before the try block, so an unmapped enum value reaches the
                // caller as an exception, not as a failed ServiceResult.
                default:
                    throw new ArgumentOutOfRangeException(nameof(dynamicType), "In DynamicService.GetDynamicItemAsync() - The ServiceResult instance being passed in must contain a valid ServiceResult.DynamicEnum.");
            }

            try
            {
                // An already-cancelled token returns the canceled message without starting
                // authentication or sending anything.
                cancellationToken.ThrowIfCancellationRequested();

                return await GetDynamicResponseAsync($"{url}{server}{url2}", cancellationToken, dynamicType, httpMethod);
            }
            catch (OperationCanceledException)
            {
                // HttpClient reports a timeout as a TaskCanceledException, which derives from
                // OperationCanceledException, so timeouts and user cancellation share this
                // message.
                string errorMessage = $"The {dynamicItemName} request was canceled or timed out.";

                return ErrorExtensions.MakeFalseServiceResult(errorMessage, true);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return ErrorExtensions.MakeFalseServiceResult(ErrorExtensions.GetInnerExceptionsForDebugOrQa(e, $"An error has been thrown while trying to make the {dynamicItemName}", "Try again and contact the IT Help Desk if the problem persists."), false);
            }
        }

        /// <summary>
        /// Makes at most four passes. A pass can fail authentication, get a 401 (both retry), get
        /// another non-success status (returns at once) or succeed. On success, the raw body is
        /// stored in JsonResponse, and Result is set to true only when that body is non-empty.
        /// </summary>
        public async Task<ServiceResult> GetDynamicResponseAsync(string requestUrl, CancellationToken cancellationToken, ServiceResult.DynamicEnum dynamicType, HttpMethod httpMethod)
        {
            bool needsAuth = true;
            string errorMessage = null;

            var operationResult = new ServiceResult();

            // Example: pass 1 authenticates and gets a 401, which sets needsAuth; pass 2
            // authenticates again and gets 200 with a body, so it returns. If authentication fails
            // on all four passes, the loop ends with the authentication-failed message.
            for (var i = 0; i < 4; i++)
            {
                if (needsAuth)
                {
                    // An authentication failure does not throw. It uses up one of the four passes
                    // and leaves needsAuth true, so the next pass tries again.
                    if (!await EnsureDalvinorAuthenticationAsync())
                    {
                        errorMessage = "DALVINOR Authentication failed.";
                        Logger.Debug(new LogMessageGenerator(() => $"In DynamicService.GetDynamicResponseAsync() - {errorMessage}"));
                        continue;
                    }

                    needsAuth = false;

                    // Authentication can take a while, so cancellation is checked again before the
                    // request is built.
                    cancellationToken.ThrowIfCancellationRequested();
                }

                // A fresh request message is needed on every pass because HttpClient refuses to
                // send the same HttpRequestMessage twice. The client is also rebuilt from the
                // shared App.CookieContainer each time.
                using (var request = new HttpRequestMessage(httpMethod, requestUrl))
                using (var client = CreateHttpClient(App.CookieContainer))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    using (var response = await client.SendAsync(request,
                        HttpCompletionOption.ResponseContentRead,
                        cancellationToken).ConfigureAwait(false))
                    {
                        // A 401 is the only status that is retried. The continue leaves both using
                        // blocks, which disposes the response, client and request before the next
                        // pass authenticates again.
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            var errorMessageFromServer = string.IsNullOrEmpty(response.ReasonPhrase) ? $"Status Code: {response.StatusCode}" : $"{response.ReasonPhrase}. Status Code: {response.StatusCode}";
                            errorMessage = $"The request failed, server response: {errorMessageFromServer}. Try again and contact the IT Help Desk if the problem persists.";
                            needsAuth = true;
                            continue;
                        }

                        // Any other non-success status ends the method at once, with no further
                        // attempts.
                        if (!response.IsSuccessStatusCode)
                        {
                            var errorMessageFromServer = string.IsNullOrEmpty(response.ReasonPhrase) ? $"Status Code: {response.StatusCode}" : $"{response.ReasonPhrase}. Status Code: {response.StatusCode}";
                            return ErrorExtensions.MakeFalseServiceResult($"The request failed, server response: {errorMessageFromServer}. Try again and contact the IT Help Desk if the problem persists.", false);
                        }

                        var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                        operationResult.JsonResponse = responseContent;

                        // An empty body from a successful status is reported as a validation
                        // error, and Result is not set to true for it.
                        if (string.IsNullOrEmpty(operationResult.JsonResponse))
                        {
                            operationResult.ValidationErrors = "The requested data appears to be empty.";
                            return operationResult;
                        }

                        operationResult.Result = true;
                        return operationResult;
                    }
                }
            }

            // The loop ends only through continue, and each continue stores its reason in
            // errorMessage, so the caller sees the cause of the last failed pass.
            operationResult.ValidationErrors = string.IsNullOrEmpty(errorMessage) ? $"Connecting to the server failed after multiple attempts for unknown reasons. Try again and contact the IT Help Desk if the problem persists." : errorMessage;
            return operationResult;
        }
        /// <summary>
        /// Wraps RequestDynamicPropertiesAsync. Every failure built in this method carries
        /// StatusCode 20.
        /// </summary>
        public async Task<DynamicPropertyResponse> GetDynamicPropertiesAsync(CancellationToken cancellationToken)
        {
            if (!App.IsConnected)
            {
                return new DynamicPropertyResponse {StatusCode = 20, StatusMessage = "Unable to contact server due to detected network connectivity issues."};
            }

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                return await RequestDynamicPropertiesAsync(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return new DynamicPropertyResponse { StatusCode = 20, StatusMessage = "Gathering the latest dynamic properties was canceled or timed out." };
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return new DynamicPropertyResponse { StatusCode = 20, StatusMessage = ErrorExtensions.GetInnerExceptionsForDebugOrQa(e, "An error has been thrown while trying to gather the latest dynamic properties.", "Try again and contact the IT Help Desk if the problem persists.") };
            }
        }

        /// <summary>
        /// Release notes are optional here: every failure, including an empty build number,
        /// cancellation or a server error, returns an empty ReleaseNotesDto. Callers cannot tell
        /// "no notes" from "request failed". There is no connectivity check before the call.
        /// </summary>
        public async Task<ReleaseNotesDto> GetReleaseNotes(CancellationToken cancellationToken, string appBuild)
        {
            try
            {
                // This ArgumentException is thrown inside the try block, so it is caught below and
                // reported to Crashes instead of reaching the caller.
                if (string.IsNullOrEmpty(appBuild)) { throw new ArgumentException("App build number is empty or null"); }

                cancellationToken.ThrowIfCancellationRequested();

                return await GetReleaseNotesAsync(cancellationToken, appBuild);
            }
            catch (OperationCanceledException)
            {
                return new ReleaseNotesDto();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return new ReleaseNotesDto();
            }
        }

        public async Task<RequiredAppUpdateVersionResponse> GetRequiredAppUpdateVersionAsync(CancellationToken cancellationToken)
        {
            if (!App.IsConnected)
            {
                return new RequiredAppUpdateVersionResponse { StatusCode = 0, StatusMessage = "Unable to contact server due to detected network connectivity issues." };
            }

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                return await RequestRequiredAppUpdateVersionAsync(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return new RequiredAppUpdateVersionResponse { StatusCode = 0, StatusMessage = "Gathering the required app version info was canceled or timed out." };
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return new RequiredAppUpdateVersionResponse { StatusCode = 0, StatusMessage = ErrorExtensions.GetInnerExceptionsForDebugOrQa(e, "An error has been thrown while trying to gather the required app version.", "Try again and contact the IT Help Desk if the problem persists.") };
            }
        }

        /// <summary>
        /// Sends a single GET without an Authorization header and without retry. The path ends with
        /// the build number and "Android" or "iOS". The status code is not checked: any non-empty
        /// body is deserialized as release notes, whatever the status.
        /// </summary>
        private async Task<ReleaseNotesDto> GetReleaseNotesAsync(CancellationToken cancellationToken, string appBuild)
        {
            using (var client = CreateHttpClient(App.CookieContainer))
            using (var request = new HttpRequestMessage(HttpMethod.Get, $"https://mobile.assoc.example/DALVINOR.MAP.RegistrationServices/api/ReleaseNotes/GetReleaseNotes/{appBuild}/{(App.IsAndroid ? "Android" : "iOS")}"))
            using (var message = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false))
            {
                var json = await message.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (string.IsNullOrEmpty(json))
                {
                    return new ReleaseNotesDto();
                }

                return JsonConvert.DeserializeObject<ReleaseNotesDto>(json);
            }
        }

        /// <summary>
        /// Same retry loop as GetDynamicResponseAsync, plus a bearer token taken from
        /// App.NotificationRegistrationToken. A response counts as success only with a 2xx status
        /// and a body whose StatusCode is 1; every locally built failure uses StatusCode 0.
        /// </summary>
        private async Task<RequiredAppUpdateVersionResponse> RequestRequiredAppUpdateVersionAsync(CancellationToken cancellationToken)
        {
            bool needsAuth = true;
            string errorMessage = null;

            for (var i = 0; i < 4; i++)
            {
                if (needsAuth)
                {
                    if (!await EnsureDalvinorAuthenticationAsync())
                    {
                        errorMessage = "DALVINOR Authentication failed.";
                        Logger.Debug(new LogMessageGenerator(() => $"In DynamicServices.RequestRequiredAppUpdateVersionAsync() - {errorMessage}"));
                        continue;
                    }

                    needsAuth = false;

                    cancellationToken.ThrowIfCancellationRequested();
                }

                // The token is fetched only when the current one is invalid. GetAuthTokenAsync
                // returns null on success and an error string otherwise. An error sets needsAuth
                // so the next pass authenticates again before retrying the token.
                if (App.NotificationRegistrationToken.IsAuthTokenInvalid())
                {
                    var authTokenErrorMessage = await GetAuthTokenAsync(AuthTokenType.NotificationRegistrationToken, cancellationToken);

                    if (authTokenErrorMessage != null)
                    {
                        errorMessage = authTokenErrorMessage;
                        needsAuth = true;
                        continue;
                    }
                }

                cancellationToken.ThrowIfCancellationRequested();

                using (var client = CreateHttpClient(App.CookieContainer))
                using (var request = new HttpRequestMessage(HttpMethod.Get, $"https://mobile.assoc.example/DALVINOR.MAP.RegistrationServices/api/RequiredAppUpdateVersion/Platform/{(App.IsAndroid ? "Android" : "Apple")}"))
                {
                    // Uses the token's own type as the authorization scheme, or "bearer" when the
                    // type is empty.
                    request.Headers.Authorization = new AuthenticationHeaderValue(string.IsNullOrEmpty(App.NotificationRegistrationToken.TokenType) ? "bearer" : App.NotificationRegistrationToken.TokenType, App.NotificationRegistrationToken.AccessToken);

                    using (var response = await client.SendAsync(request,
                        HttpCompletionOption.ResponseContentRead,
                        cancellationToken).ConfigureAwait(false))
                    {
                        // The body is read before any status check because the 401 branch below
                        // takes the server's StatusMessage from the deserialized body.
                        var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                        // This check runs before the 401 test, so a 401 with an empty body returns
                        // here and is not retried.
                        if (string.IsNullOrEmpty(responseContent))
                        {
                            return new RequiredAppUpdateVersionResponse { StatusCode = 0, StatusMessage = $"The requested data appears to be empty. Status Code: {response.StatusCode}. Try again and contact the IT Help Desk if the problem persists." };
                        }

                        // Deserialization also runs before the 401 test. A body that is not valid
                        // JSON throws into the caller's catch block and never reaches the retry
                        // branch.
                        var requiredAppUpdateVersionResponse = JsonConvert.DeserializeObject<RequiredAppUpdateVersionResponse>(responseContent);

                        if (requiredAppUpdateVersionResponse == null)
                        {
                            return new RequiredAppUpdateVersionResponse { StatusCode = 0, StatusMessage = $"No errors detected but the response object is null. Status Code: {response.StatusCode}. Try again and contact the IT Help Desk if the problem persists." };
                        }

                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            var errorMessageFromServer = $"Status Code: {response.StatusCode}. Server Error Message: {(string.IsNullOrEmpty(requiredAppUpdateVersionResponse.StatusMessage) ? "The server error was null or empty" : requiredAppUpdateVersionResponse.StatusMessage)}";
                            errorMessage = $"The request failed, server response: {errorMessageFromServer}.\nTry again and contact the IT Help Desk if the problem persists.";
                            needsAuth = true;
                            continue;
                        }

                        // A 2xx transport status is not enough on its own; the payload's
                        // StatusCode must also be 1.
                        if (!response.IsSuccessStatusCode || requiredAppUpdateVersionResponse.StatusCode != 1)
                        {
                            return new RequiredAppUpdateVersionResponse
                            {
                                StatusCode = 0,
                                StatusMessage = $"The request failed, server response: Status Code: {response.StatusCode}. Server Error Message: {(string.IsNullOrEmpty(requiredAppUpdateVersionResponse.StatusMessage) ? "The server error was null or empty" : requiredAppUpdateVersionResponse.StatusMessage)}" + "Try again and contact the IT Help Desk if the problem persists."
                            };
                        }

                        return requiredAppUpdateVersionResponse;
                    }
                }
            }

            return new RequiredAppUpdateVersionResponse { StatusCode = 0, StatusMessage = string.IsNullOrEmpty(errorMessage) ? $"Submitting the expense failed after multiple attempts for unknown reasons. Try again and contact the IT Help Desk if the problem persists." : errorMessage };
        }

        /// <summary>
        /// Same loop and token handling as RequestRequiredAppUpdateVersionAsync, aimed at the
        /// dynamic property endpoint. Here the server's own StatusCode 10 means success, and
        /// locally built failures use 20.
        /// </summary>
        private async Task<DynamicPropertyResponse> RequestDynamicPropertiesAsync(CancellationToken cancellationToken)
        {
            string errorMessage = null;
            bool needsAuth = true;

            for (var i = 0; i < 4; i++)
            {
                if (needsAuth)
                {
                    if (!await EnsureDalvinorAuthenticationAsync())
                    {
                        errorMessage = "DALVINOR Authentication failed.";
                        Logger.Debug(new LogMessageGenerator(() => $"In DynamicServices.RequestDynamicPropertiesAsync() - {errorMessage}"));
                        continue;
                    }

                    needsAuth = false;

                    cancellationToken.ThrowIfCancellationRequested();
                }

                if (App.NotificationRegistrationToken.IsAuthTokenInvalid())
                {
                    var authTokenErrorMessage = await GetAuthTokenAsync(AuthTokenType.NotificationRegistrationToken, cancellationToken);

                    if (authTokenErrorMessage != null)
                    {
                        errorMessage = authTokenErrorMessage;
                        needsAuth = true;
                        continue;
                    }
                }

                cancellationToken.ThrowIfCancellationRequested();

                using (var client = CreateHttpClient(App.CookieContainer))
                using (var request = new HttpRequestMessage(HttpMethod.Get, "https://mobile.assoc.example/DALVINOR.MAP.RegistrationServices/api/DynamicProperty"))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue(string.IsNullOrEmpty(App.NotificationRegistrationToken.TokenType) ? "bearer" : App.NotificationRegistrationToken.TokenType, App.NotificationRegistrationToken.AccessToken);

                    // With ResponseHeadersRead, SendAsync returns as soon as the headers arrive,
                    // and ReadAsStringAsync below downloads the body while the response is still
                    // open.
                    using (var response = await client.SendAsync(request,
                        HttpCompletionOption.ResponseHeadersRead,
                        cancellationToken).ConfigureAwait(false))
                    {
                        var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            // Unlike the required-version call, this uses the raw body text, not a
                            // parsed message, so a 401 is retried whether or not its body is JSON.
                            var errorMessageFromServer = string.IsNullOrEmpty(responseContent) ? $"Status Code: {response.StatusCode}" : $"{responseContent} Status Code: {response.StatusCode}";
                            errorMessage = $"The request failed, server response: {errorMessageFromServer}. Try again and contact the IT Help Desk if the problem persists.";
                            needsAuth = true;
                            continue;
                        }

                        if (!response.IsSuccessStatusCode)
                        {
                            var errorMessageFromServer = string.IsNullOrEmpty(responseContent) ? $"Status Code: {response.StatusCode}" : $"{responseContent} Status Code: {response.StatusCode}";
                            return new DynamicPropertyResponse { StatusCode = 20, StatusMessage = $"The request failed, server response: {errorMessageFromServer}. Contact the IT Help Desk if the problem persists." };
                        }

                        if (string.IsNullOrEmpty(responseContent))
                        {
                            return new DynamicPropertyResponse { StatusCode = 20, StatusMessage = $"The requested data appears to be empty. Contact the IT Help Desk if the problem persists." };
                        }

                        // Deserialization runs on the thread pool through Task.Run, keeping JSON
                        // parsing off the calling context.
                        var dynamicPropertyResponse = await Task.Run(() => JsonConvert.DeserializeObject<DynamicPropertyResponse>(responseContent))
                            .ConfigureAwait(false);

                        if (dynamicPropertyResponse == null)
                        {
                            return new DynamicPropertyResponse { StatusCode = 20, StatusMessage = "No errors detected but the response object is null. Contact the IT Help Desk if the problem persists." };
                        }

                        // A non-success payload is passed on with only its StatusCode and
                        // StatusMessage; all other properties are dropped.
                        if (dynamicPropertyResponse.StatusCode != 10 /* Success */)
                        {
                            return new DynamicPropertyResponse { StatusCode = dynamicPropertyResponse.StatusCode, StatusMessage = dynamicPropertyResponse.StatusMessage };
                        }

                        return dynamicPropertyResponse;
                    }
                }
            }

            // As in the other loops, errorMessage holds the reason from the last failed pass when
            // all four passes are used up.
            return new DynamicPropertyResponse { StatusCode = 20, StatusMessage = string.IsNullOrEmpty(errorMessage) ? $"Gathering dynamic properties failed after multiple attempts. Try again and contact the IT Help Desk if the problem persists." : errorMessage };
        }
    }
}
