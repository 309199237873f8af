/*
 * Calls the DALVINOR services over HTTP for the hotel transportation survey. It fetches survey
 * info by debrief id and version, submits debrief answers, and cancels a survey notification. Each
 * public method first checks App.IsConnected, then turns cancellation and other exceptions into a
 * failed ServiceResult instead of letting them propagate. The fetch and submit paths share one
 * pattern: up to four attempts, authenticating before the first attempt and again after any 401.
 * Each attempt builds a fresh HttpClient on App.CookieContainer. When attempts run out, the last
 * recorded error message is reported.
 */
namespace DALVINOR.MAP.Infrastructure.Services
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading;
    using System.Threading.Tasks;
    using DALVINOR.MAP.Data.Models;
    using DALVINOR.MAP.Data.Models.HotelSurvey;
    using DALVINOR.MAP.Interfaces.Service_Interfaces;
    using DALVINOR.MAP.Logging;
    using Logger = DALVINOR.MAP.LoggingInstance.Logger;
    using Newtonsoft.Json;

    public partial class HotelTransSurveyServices : BaseService, IHotelTransSurveyServices
    {
        public HotelTransSurveyServices()
        {

        }

        /// <summary>
        /// Posts the debrief id and version number as JSON to the hotel survey info endpoint and
        /// returns the raw response body in JsonResponse. Result is set true only when the server
        /// answers with a success code and a non-empty body. An empty body returns the result with
        /// ValidationErrors filled in and Result never set.
        /// </summary>
        public async Task<ServiceResult> GetHotelTransSurveyInfoAsync(Guid debriefId, string versionNumber, CancellationToken cancellationToken)
        {
            // Fails at once without touching the network when the app reports no connectivity.
            if (!App.IsConnected)
            {
                return ErrorExtensions.MakeFalseServiceResult("Unable to contact server due to detected network connectivity issues.", false);
            }

            // needsAuth starts true, so the first attempt always authenticates. errorMessage keeps
            // the reason for the latest failed attempt so the final result can report it.
            bool needsAuth = true;
            string errorMessage = null;

            var serviceResult = new ServiceResult();

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Four attempts in all, and a failed authentication or a 401 each use one up. For
                // example, a 401 on the first pass sets needsAuth, the second pass
                // re-authenticates and resends, and a 200 there returns success. Any other
                // non-success status returns immediately without retrying.
                for (var i = 0; i < 4; i++)
                {
                    if (needsAuth)
                    {
                        // When authentication fails, the attempt is skipped with needsAuth still
                        // true, so the next pass tries to authenticate again.
                        if (!(await EnsureDalvinorAuthenticationAsync()))
                        {
                            errorMessage = "DALVINOR Authentication failed.";
                            Logger.Debug(() => $"In HotelTransSurveyServices.GetHotelTransSurveyInfoAsync() - {errorMessage}");
                            continue;
                        }

                        needsAuth = false;
                        // EnsureDalvinorAuthenticationAsync is not given the token, so
                        // cancellation is checked again once it returns.
                        cancellationToken.ThrowIfCancellationRequested();
                    }

                    // The anonymous object serializes to a JSON body with Id and VersionNumber
                    // properties.
                    var sendData = new
                    {
                        Id = debriefId,
                        VersionNumber = versionNumber
                    };

                    var debrief = JsonConvert.SerializeObject(sendData);
                    using var content = new StringContent(debrief);
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    using HttpClient client = CreateHttpClient(App.CookieContainer);
                    // A new client, content and request are built on each pass because an
                    // HttpRequestMessage can be sent only once. Every client shares
                    // App.CookieContainer, so cookies received earlier are sent with this request.
                    using var request = new HttpRequestMessage(HttpMethod.Post, Constants.SecureProtocol + Constants.DalvinorServicesUrl + Constants.DalvinorServicesGetHotelSurveyInfoPath)
                    {
                        Content = content,
                    };

                    cancellationToken.ThrowIfCancellationRequested();

                    // ResponseContentRead buffers the whole body before SendAsync completes, and
                    // the token can also abort the send itself.
                    using (HttpResponseMessage message = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false))
                    {
                        // A 401 records the server's reason and loops back with needsAuth set, so
                        // the next attempt re-authenticates instead of failing outright. If this
                        // was the fourth attempt, the recorded message becomes the final error.
                        if (message.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            // Falls back to the status code alone when the server sends no reason
                            // phrase, giving for example "Status Code: Unauthorized".
                            var reason = string.IsNullOrEmpty(message.ReasonPhrase) ? $"Status Code: {message.StatusCode}" : $"{message.ReasonPhrase}. Status Code: {message.StatusCode}";
                            errorMessage = $"The request failed, server response: {reason}. Try again and contact the IT Help Desk if the problem persists.";
                            needsAuth = true;
                            continue;
                        }

                        if (!message.IsSuccessStatusCode)
                        {
                            var reason = string.IsNullOrEmpty(message.ReasonPhrase) ?
                                $"Status Code: {message.StatusCode}" :
                                $"{message.ReasonPhrase}. Status Code: {message.StatusCode}";
                            return ErrorExtensions.MakeFalseServiceResult($"The request failed, server response: {reason}. Try again and contact the IT Help Desk if the problem persists.", false);
                        }

                        serviceResult.JsonResponse = await message.Content.ReadAsStringAsync().ConfigureAwait(false);
                        if (string.IsNullOrEmpty(serviceResult.JsonResponse))
                        {
                            serviceResult.ValidationErrors = "The requested data appears to be empty.";
                            return serviceResult;
                        }

                        serviceResult.Result = true;
                        return serviceResult;
                    }
                }

                // Reached only after all four attempts ended in an authentication failure or a
                // 401. The latest recorded message is used, or a generic one if none was set.
                serviceResult.ValidationErrors = string.IsNullOrEmpty(errorMessage) ?
                    "Connecting to the server failed after multiple attempts for unknown reasons. Try again and contact the IT Help Desk if the problem persists." :
                    errorMessage;
                return serviceResult;
            }
            catch (OperationCanceledException)
            {
                // Cancellation from the token, or a timed-out send surfacing as
                // TaskCanceledException (a subclass), lands here and is reported with the flag set
                // to true, unlike the other failure paths.
                return ErrorExtensions.MakeFalseServiceResult("The Hotel Survey request was canceled or timed out.", true);
            }
            catch (Exception ex)
            {
                // Other exceptions are sent to App Center Crashes, then turned into a failed
                // result with a message built by GetInnerExceptionsForDebugOrQa.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return ErrorExtensions.MakeFalseServiceResult(ErrorExtensions.GetInnerExceptionsForDebugOrQa(ex, "An error has been thrown while trying to make the Hotel Survey request", "Try again and contact the IT Help Desk if the problem persists."), false);
            }
        }


        /// <summary>
        /// Submits the debrief answers and converts every outcome into a ServiceResult. The offline
        /// and general-exception paths build the result directly with only ValidationErrors set,
        /// while cancellation goes through MakeFalseServiceResult.
        /// </summary>
        public async Task<ServiceResult> SendHotelSurveyDebriefAsync(HotelTransportSurveyDebriefAnswerRoot debriefAnswers, CancellationToken cancellationToken)
        {
            if (!App.IsConnected)
            {
                return new ServiceResult { ValidationErrors = "Unable to send hotel transportation survey due to detected connectivity issues." };
            }

            // A token that can never cancel, such as CancellationToken.None, is replaced with one
            // that cancels after ConstantNetworkSettings.RequestTimeout. This gives the submission
            // a time limit that ends in the cancellation branch.
            if (!cancellationToken.CanBeCanceled)
            {
                var tokenSource = new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout);
                cancellationToken = tokenSource.Token;
            }

            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                return await ExecuteSendHotelSurveyDebriefAsync(debriefAnswers, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return ErrorExtensions.MakeFalseServiceResult("The Hotel Survey submission was canceled or timed out.", true);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                var validationError = ErrorExtensions.GetInnerExceptionsForDebugOrQa(ex, "There was an exception while attempting to submit the Hotel Survey.", "Try again and contact the IT Help Desk if the problem persists.");
                return new ServiceResult { ValidationErrors = validationError };
            }
        }


        /// <summary>
        /// Wraps ExecuteCancelHotelSurveyNotificationAsync with the offline check and the exception
        /// mapping, and writes both exception paths to the debug log. Unlike the submit path, it
        /// adds no timeout token and does no cancellation check of its own before delegating.
        /// </summary>
        public async Task<ServiceResult> CancelHotelSurveyNotificationAsync(int notificationId, CancellationToken cancellationToken)
        {
            if (!App.IsConnected)
            {
                return new ServiceResult { ValidationErrors = "Unable to cancel survey due to detected connectivity issues." };
            }
            try
            {
                return await ExecuteCancelHotelSurveyNotificationAsync(notificationId, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                Logger.Debug(() => "\nIn CancelHotelSurveyNotificationAsync() - Canceled Exception:\n");
                return ErrorExtensions.MakeFalseServiceResult("The Hotel Survey cancellation was canceled or timed out.", true);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                Logger.Debug(() => $"\nIn CancelHotelSurveyNotificationAsync() - General Exception:\n{ex}\n");
                var validationError = ErrorExtensions.GetInnerExceptionsForDebugOrQa(ex, "There was an exception while attempting to cancel the Hotel Survey.", "Try again and contact the IT Help Desk if the problem persists.");
                return new ServiceResult { ValidationErrors = validationError };
            }
        }

        /// <summary>
        /// Runs the submit loop with the same four-attempt, re-authenticate-on-401 pattern as the
        /// fetch, but sends the serialized answers with PUT to the submit endpoint. Success returns
        /// Result true with whatever body came back, including an empty one. Exceptions are left
        /// for SendHotelSurveyDebriefAsync to map.
        /// </summary>
        async Task<ServiceResult> ExecuteSendHotelSurveyDebriefAsync(HotelTransportSurveyDebriefAnswerRoot debriefAnswers, CancellationToken cancellationToken)
        {
            bool needsAuth = true;
            string errorMessage = null;

            for (var i = 0; i < 4; i++)
            {
                if (needsAuth)
                {
                    if (!(await EnsureDalvinorAuthenticationAsync()))
                    {
                        errorMessage = "DALVINOR Authentication failed.";
                        Logger.Debug(() => $"In HotelTransSurveyServices.ExecuteSendHotelSurveyDebriefAsync() - {errorMessage}");
                        continue;
                    }

                    needsAuth = false;
                    cancellationToken.ThrowIfCancellationRequested();
                }

                cancellationToken.ThrowIfCancellationRequested();

                // Serialization runs on the thread pool and is repeated on every attempt. The
                // token only prevents it from starting if cancellation was already requested.
                var debrief = await Task.Run(() => JsonConvert.SerializeObject(debriefAnswers), cancellationToken).ConfigureAwait(false);
                using (HttpContent content = new StringContent(debrief))
                {
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    using HttpClient client = CreateHttpClient(App.CookieContainer);
                    using var request = new HttpRequestMessage(HttpMethod.Put, Constants.SecureProtocol + Constants.DalvinorServicesUrl + Constants.DalvinorServicesSubmitHotelSurveyInfoPath)
                    {
                        Content = content,
                    };

                    using HttpResponseMessage message = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false);
                    // A 401 marks the next attempt to re-authenticate. Here the reason phrase and
                    // status code are separated by blank lines rather than the ". " used by the
                    // fetch.
                    if (message.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        var reason = string.IsNullOrEmpty(message.ReasonPhrase) ? $"Status Code: {message.StatusCode}" : $"{message.ReasonPhrase}\n\nStatus Code: {message.StatusCode}";
                        errorMessage = $"Failed to submit Hotel Survey, server response: {reason}. Try again and contact the IT Help Desk if the problem persists.";
                        needsAuth = true;
                        continue;
                    }

                    // Any other non-success status ends the loop immediately with no retry.
                    if (!message.IsSuccessStatusCode)
                    {
                        var reason = string.IsNullOrEmpty(message.ReasonPhrase) ?
                                                 $"Status Code: {message.StatusCode}" :
                                                 $"{message.ReasonPhrase}\n\nStatus Code: {message.StatusCode}";
                        return new ServiceResult { ValidationErrors = $"Failed to register for Push Notifications, server response: {reason}\n\nTry again and contact the IT Help Desk if the problem persists." };
                    }

                    var result = new ServiceResult { Result = true };
                    result.JsonResponse = await message.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return result;
                }
            }

            // Reached only when all four attempts ended in an authentication failure or a 401, so
            // the latest recorded message is normally what is returned.
            return new ServiceResult { ValidationErrors = string.IsNullOrEmpty(errorMessage) ?
                "Registering or updating your Push Notification Registration failed after multiple attempts for unknown reasons. Try again and contact the IT Help Desk if the problem persists." :
                errorMessage
            };
        }
    }
}
