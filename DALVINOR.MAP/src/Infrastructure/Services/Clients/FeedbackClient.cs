using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Infrastructure.Services.Factories;
using DALVINOR.MAP.Services.Client.Common.Swagger;
using Newtonsoft.Json;

namespace DALVINOR.MAP.RegistrationServices.Client
{
    /// <summary>
    /// Client of the registration services' feedback endpoint. The caller sets HttpClient, which
    /// carries the member-site cookies; the registration token goes in the request.
    /// </summary>
    public class FeedbackClient
    {
        private readonly string _baseUrl;
        private readonly JsonSerializerSettings _serializerSettings;

        public FeedbackClient(string baseUrl, HttpClient httpClient, JsonSerializerSettings serializerSettings)
        {
            _baseUrl = baseUrl;
            HttpClient = httpClient;
            _serializerSettings = serializerSettings;
        }

        public HttpClient HttpClient { get; set; }

        /// <summary>
        /// Throws ApiException when the server does not answer with success.
        /// </summary>
        public async Task PostAsync(FeedbackRequest feedback, CancellationToken cancellationToken)
        {
            var content = new StringContent(JsonConvert.SerializeObject(feedback, _serializerSettings), Encoding.UTF8, "application/json");
            using (var request = HttpRequestMessageFactory.CreateHttpRequestMessageWithAuthenticationCookiesAndTokens(HttpMethod.Post,
                $"{_baseUrl}/api/Feedback", content, AuthTokenType.NotificationRegistrationToken))
            using (var response = await HttpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                {
                    var responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    throw new ApiException($"The HTTP status code of the response was not expected ({(int)response.StatusCode}).", (int)response.StatusCode, responseText);
                }
            }
        }
    }
}
