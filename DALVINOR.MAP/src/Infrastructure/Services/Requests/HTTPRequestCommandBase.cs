/*
 * Runs one HTTP request as a template. Execute builds the result, client and request through
 * abstract hooks and sends the request. It then either lets the subclass fill the result from the
 * response or copies the failure state into the result. ValidateRequestSuccess sorts failures into
 * unauthorized (401), gone (410) and all others, and each handler sets ErrorMessage and
 * AuthorizationFailed, which Execute reads afterwards. Subclasses set RequiresToken, TokenType and
 * ServerDescription in their constructors so callers can read them before Execute.
 */
using DALVINOR.MAP.Infrastructure.Services.Requests;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;

namespace DALVINOR.MAP.Infrastructure.Services.Requests
{
    public abstract class HTTPRequestCommandBase : IHTTPRequestCommand
    {
        public HTTPRequestCommandBase()
        {
            // AuthorizationFailed starts false, and a null RequestDescription selects the generic
            // wording in BuildStandardFailureMessage.
            AuthorizationFailed = false;
            RequestDescription = null;
        }

        public bool RequiresToken { get; set; }
        public bool RequiresDNNCookie { get; set; }
        public AuthTokenType TokenType { get; set; }
        /// <summary>
        /// Set by the failure handlers and copied into the result by Execute. A true value lets the
        /// calling service authenticate again and retry.
        /// </summary>
        protected bool AuthorizationFailed { get; set; }
        protected string ErrorMessage { get; set; }
        protected string RequestDescription { get; set; }
        protected string ServerDescription { get; set; }

        public async Task<IServiceResult> Execute(CancellationToken cancellationToken)
        {
            // The client, request and response are disposed when Execute returns, so the awaited
            // ProcessResponse must finish reading the response before that happens.
            var serviceResult = CreateServiceResult();
            using HttpClient client = CreateHttpClient();
            using HttpRequestMessage request = CreateHttpRequestMessage();
            using HttpResponseMessage httpResponseMessage = await SendHttpRequestAsync(client, request, cancellationToken);
            if (ValidateRequestSuccess(httpResponseMessage) == false)
            {
                serviceResult.IsSuccess = false;
                serviceResult.ErrorMessage = ErrorMessage;
                // Only the failure path copies AuthorizationFailed. On success the result keeps
                // whatever CreateServiceResult set, which is false for ServiceResultBase.
                serviceResult.AuthorizationFailed = AuthorizationFailed;
            }
            else
            {
                await ProcessResponse(httpResponseMessage, serviceResult);
            }
            return serviceResult;
        }

        protected abstract HttpClient CreateHttpClient();
        protected abstract HttpRequestMessage CreateHttpRequestMessage();
        protected abstract Task<HttpResponseMessage> SendHttpRequestAsync(HttpClient client, HttpRequestMessage request, CancellationToken cancellationToken);
        protected abstract IServiceResult CreateServiceResult();
        protected abstract Task ProcessResponse(HttpResponseMessage httpResponseMessage, IServiceResult serviceResult);

        protected virtual bool ValidateRequestSuccess(HttpResponseMessage httpResponseMessage)
        {
            // Any 2xx status counts as success. Every other status returns false after exactly one
            // handler has set ErrorMessage.
            if (httpResponseMessage.IsSuccessStatusCode)
            {
                return true;
            }
            else if (httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized)
            {
                HandleUnauthorizedRequest(httpResponseMessage);
            }
            else if (httpResponseMessage.StatusCode == HttpStatusCode.Gone)
            {
                HandleResourceIsGoneCondition(httpResponseMessage);
            }
            else
            {
                HandleGeneralRequestFailure(httpResponseMessage);
            }
            return false;
        }

        protected virtual void HandleResourceIsGoneCondition(HttpResponseMessage httpResponseMessage)
        {
            // With an empty reason phrase only the status appears, e.g. "Status Code: Gone".
            // Otherwise the phrase comes first, followed by two newlines.
            string statusCode = string.IsNullOrEmpty(httpResponseMessage.ReasonPhrase) ?
            $"Status Code: {httpResponseMessage.StatusCode}" : $"{httpResponseMessage.ReasonPhrase} \n\nStatus Code: {httpResponseMessage.StatusCode}";

            // Unlike the other failures, this message names ServerDescription and ignores
            // RequestDescription.
            ErrorMessage = $"Connectivity issues detected on {ServerDescription} servers while attempting to register. Server response: {statusCode}\n\n" +
                "Try again and contact the IT Help Desk if the problem persists.";
            AuthorizationFailed = false;
        }

        protected virtual void HandleUnauthorizedRequest(HttpResponseMessage httpResponseMessage)
        {
            ErrorMessage = BuildStandardFailureMessage(httpResponseMessage);
            // Only a 401 sets this to true, which signals the caller to re-authenticate.
            AuthorizationFailed = true;
        }

        protected virtual void HandleGeneralRequestFailure(HttpResponseMessage httpResponseMessage)
        {
            ErrorMessage = BuildStandardFailureMessage(httpResponseMessage);
            AuthorizationFailed = false;
        }

        protected virtual string BuildStandardFailureMessage(HttpResponseMessage httpResponseMessage)
        {
            string statusCode = string.IsNullOrEmpty(httpResponseMessage.ReasonPhrase) ?
                $"Status Code: {httpResponseMessage.StatusCode}" : $"{httpResponseMessage.ReasonPhrase} \n\nStatus Code: {httpResponseMessage.StatusCode}";

            // With RequestDescription "load data" and a 404 whose phrase is "Not Found", the
            // message begins "Failed to load data, server response: Not Found" and then gives
            // "Status Code: NotFound".
            string requestErrorMessage = RequestDescription == null ? $"The request failed, server response:" : $"Failed to {RequestDescription}, server response:";
            return $"{requestErrorMessage} {statusCode} \n\n Try again and contact the IT Help Desk if the problem persists.";
        }
    }
}
