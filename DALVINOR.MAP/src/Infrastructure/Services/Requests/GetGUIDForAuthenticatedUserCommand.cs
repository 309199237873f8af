/*
 * Fetches the authenticated user's ID from the registration server as JSON text by filling in the
 * base class's Execute steps. The constructor flags that the request needs the
 * notification-registration token, and the calling service checks or fetches that token before
 * Execute runs. The request carries the token in its Authorization header. On a success status the
 * body is stored unparsed in JsonReponse for the caller to deserialize.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Infrastructure.Services.Factories;

namespace DALVINOR.MAP.Infrastructure.Services.Requests
{
    public class GetGUIDForAuthenticatedUserCommand : HTTPRequestCommandBase
    {
        public GetGUIDForAuthenticatedUserCommand()
            : base()
        {
            RequiresDNNCookie = true;
            RequiresToken = true;
            TokenType = AuthTokenType.NotificationRegistrationToken;
            ServerDescription = "Registration Server";
        }


        protected override HttpClient CreateHttpClient()
        {
            return HttpClientFactory.Instance.CreateHttpClient(null);
        }

        protected override HttpRequestMessage CreateHttpRequestMessage()
        {

            string userIDUri =
                "https://mobile.registration.example/DALVINOR.MAP.RegistrationServices/api/User/UserID";
            return HttpRequestMessageFactory.CreateHttpRequestMessageWithAuthenticationCookiesAndTokens(HttpMethod.Get,
                    userIDUri,
                    AuthTokenType.NotificationRegistrationToken);
        }

        protected override IServiceResult CreateServiceResult()
        {
            return new ServiceResultBase();
        }

        protected override async Task ProcessResponse(HttpResponseMessage httpResponseMessage, IServiceResult serviceResult)
        {
            string dalvinorUserGUIDJason = await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
            // ProcessResponse runs only after ValidateRequestSuccess has accepted the status, so
            // success is set without looking at the body.
            serviceResult.IsSuccess = true;
            serviceResult.JsonReponse = dalvinorUserGUIDJason;
        }

        protected override async Task<HttpResponseMessage> SendHttpRequestAsync(HttpClient client, HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // ResponseContentRead completes only once the whole body is buffered, so
            // ProcessResponse can read it after the status check.
            return await client.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false);
        }
    }
}
