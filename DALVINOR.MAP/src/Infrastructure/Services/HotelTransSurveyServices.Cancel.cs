namespace DALVINOR.MAP.Infrastructure.Services
{
    using System.Net;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using DALVINOR.MAP.Data.Models;
    using Logger = DALVINOR.MAP.LoggingInstance.Logger;

    public partial class HotelTransSurveyServices
    {
        /// <summary>
        /// Same four passes as the submission: a failed sign-in or a 401 retries, any other
        /// failure returns at once.
        /// </summary>
        async Task<ServiceResult> ExecuteCancelHotelSurveyNotificationAsync(int notificationId, CancellationToken cancellationToken)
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
                        Logger.Debug(() => $"In HotelTransSurveyServices.ExecuteCancelHotelSurveyNotificationAsync() - {errorMessage}");
                        continue;
                    }

                    needsAuth = false;
                }

                cancellationToken.ThrowIfCancellationRequested();

                using HttpClient client = CreateHttpClient(App.CookieContainer);
                using var request = new HttpRequestMessage(HttpMethod.Post, $"{Constants.SecureProtocol}{Constants.DalvinorServicesUrl}/HotelMobileDebrief/CancelHotelMobileDebriefNotification/{notificationId}");
                using HttpResponseMessage message = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false);
                var reason = string.IsNullOrEmpty(message.ReasonPhrase) ? $"Status Code: {message.StatusCode}" : $"{message.ReasonPhrase}\n\nStatus Code: {message.StatusCode}";
                if (message.StatusCode == HttpStatusCode.Unauthorized)
                {
                    errorMessage = $"Failed to cancel the Hotel Survey, server response: {reason}. Try again and contact the IT Help Desk if the problem persists.";
                    needsAuth = true;
                    continue;
                }

                if (!message.IsSuccessStatusCode)
                {
                    return new ServiceResult { ValidationErrors = $"Failed to cancel the Hotel Survey, server response: {reason}\n\nTry again and contact the IT Help Desk if the problem persists." };
                }

                return new ServiceResult { Result = true };
            }

            return new ServiceResult { ValidationErrors = errorMessage };
        }
    }
}
