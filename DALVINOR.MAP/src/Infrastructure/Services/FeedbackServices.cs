/*
 * Submits user feedback through FeedbackClient after making sure the DALVINOR session and
 * App.NotificationRegistrationToken are valid. Authentication and token failures are retried for
 * up to NumberOfHttpRetries passes, but the first pass that reaches PostAsync ends the loop,
 * whether it succeeds or throws. Cancellation, ApiException and any other exception are caught and
 * turned into a false ServiceResult.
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
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Infrastructure.Services
{
    public class FeedbackServices : BaseService, IFeedbackServices
    {
        public async Task<ServiceResult> SendFeedbackAsync(FeedbackRequest feedback, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                bool needsAuth = true;
                string errorMessage = null;

                // Only authentication and token failures continue the loop. Once PostAsync is
                // reached, the method either returns or throws, so a rejected submission is never
                // sent twice.
                for (int i = 0; i < NumberOfHttpRetries; i++)
                {
                    if (needsAuth)
                    {
                        //Ensure we are authenticated for access to the api
                        //Do not continue if failed
                        if (!await EnsureDalvinorAuthenticationAsync())
                        {
                            errorMessage = "DALVINOR Authentication failed.";
                            Logger.Debug(new LogMessageGenerator(() => $"\nIn SendFeedbackAsync() - {errorMessage}"));
                            continue;
                        }

                        needsAuth = false;

                        cancellationToken.ThrowIfCancellationRequested();
                    }

                    // An invalid token is replaced before posting. A failed refresh forces
                    // authentication again on the next pass.
                    if (App.NotificationRegistrationToken.IsAuthTokenInvalid())
                    {
                        Logger.Info(new LogMessageGenerator(() => "\nIn SendFeedbackAsync() - Notification Services Auth token is invalid. Retrieving...\n"));
                        
                        var authTokenErrorMessage = await GetAuthTokenAsync(AuthTokenType.NotificationRegistrationToken, cancellationToken);
                        if (authTokenErrorMessage != null)
                        {
                            Logger.Debug(new LogMessageGenerator(() => $"\nIn SendFeedbackAsync() - Failed: { authTokenErrorMessage }\n"));
                            errorMessage = authTokenErrorMessage;
                            needsAuth = true;
                            continue;
                        }

                        Logger.Debug(new LogMessageGenerator(() => "\nIn SendFeedbackAsync() - Success.\n"));
                    }

                    // The client is given the registration services base URL. Its HttpClient is
                    // swapped for one from CreateHttpClient so the post uses App.CookieContainer;
                    // no Authorization header is set here.
                    var serviceClient = new FeedbackClient(WebConstants.RegistrationServicesUrl, null, null);
                    using (var client = CreateHttpClient(App.CookieContainer))
                    {
                        Logger.Debug(new LogMessageGenerator(() => $"\nIn SendFeedbackAsync() - Submitting feedback...\n"));

                        serviceClient.HttpClient = client;

                        // An exception from PostAsync leaves the loop and lands in one of the
                        // catch blocks below.
                        await serviceClient.PostAsync(feedback, cancellationToken);
                        Logger.Info(new LogMessageGenerator(() => $"\nIn SendFeedbackAsync() - Submit succeeded.\n"));

                        return new ServiceResultInstance().ToServiceResult(true);
                    }
                }

                // Reached only when every pass failed authentication or the token refresh, and
                // errorMessage then holds the last reason.
                return new ServiceResultInstance { ServiceResult = { Result = false, ValidationErrors = string.IsNullOrEmpty(errorMessage) ? "Sending feedback failed after multiple attempts for unknown reasons. Try again and contact the IT Help Desk if the problem persists." : errorMessage } }.ToServiceResult(false);
            }
            catch (OperationCanceledException)
            {
                return new ServiceResultInstance { ServiceResult = { Result = false, ValidationErrors = $"The request to send feedback was canceled or timed out." } }.ToServiceResult(false);
            }
            catch (ApiException ex)
            {
                Logger.Error(new LogMessageGenerator(() => $"{"\nIn SendFeedbackAsync() -"} Submission failed on server. Status: {ex.StatusCode} {ex.Message}\n"), exception: ex);

                // Uses ex.Response as the server's error text. When the server sent only an empty
                // JSON array, ex.Message is used instead, while the raw body is still kept in
                // JsonResponse.
                string responseBody = ex.Response.ToString();
                string specificErrorMessage = responseBody.Trim() == "[]" ? ex.Message : responseBody;

                return new ServiceResultInstance { ServiceResult = { Result = false, ValidationErrors = specificErrorMessage, JsonResponse = responseBody } }.ToServiceResult(false);
            }
            catch (Exception e)
            {
                // Unexpected exceptions are reported to App Center before being turned into a
                // user-facing message.
                Crashes.TrackError(e);
                return new ServiceResultInstance { ServiceResult = { Result = false, ValidationErrors = ErrorExtensions.GetInnerExceptionsForDebugOrQa(e, "An error has been thrown while trying to send feedback", "Try again and contact the IT Help Desk if the problem persists.") } }.ToServiceResult(false);
            }
        }
    }
}
