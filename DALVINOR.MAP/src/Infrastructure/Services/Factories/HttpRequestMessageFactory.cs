using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Infrastructure.Security;
using System;
using System.Net.Http;
using System.Net.Http.Headers;


namespace DALVINOR.MAP.Infrastructure.Services.Factories
{
    public static class HttpRequestMessageFactory
    {
        /// <summary>
        /// Creates a request message that will be sent off to the server.  This message 
        /// will carry the authorization token of the given type and the API version header.
        /// </summary>
        /// <param name="httpMethod">the HTTP method.</param>
        /// <param name="requestUri">The request URI as string.</param>
        /// <param name="authTokenType">the type of token used for authorization.</param>
        /// <returns>
        /// Returns an HttpRequestMessage that can be used to make an HTTP Request.
        /// </returns>
        public static HttpRequestMessage CreateHttpRequestMessageWithAuthenticationCookiesAndTokens(HttpMethod httpMethod,
            string requestUri, AuthTokenType authTokenType)
        {
            // The URI string must be absolute or the constructor throws.
            HttpRequestMessage returnValue = new HttpRequestMessage(httpMethod, requestUri);

            // Read from the token as it stands right now; an empty or stale token is sent as it
            // is.
            returnValue.Headers.Authorization = GetAuthenticationHeaderValueWithAuthToken(authTokenType);
            // Every request made here declares API version 1.
            returnValue.Headers.Add("api-version", "1");

            return returnValue;
        }


        /// <summary>
        /// Creates a request message that will be sent off to the server.  This message 
        /// will carry the authorization token of the given type and the API version header.
        /// </summary>
        /// <param name="httpMethod">the HTTP method.</param>
        /// <param name="requestUri">The request URI as string.</param>
        /// <param name="content">the content that will be set to the HttpRequestMessage</param>
        /// <param name="authTokenType">the type of token used for authorization.</param>
        /// <returns>
        /// Returns an HttpRequestMessage that can be used to make an HTTP Request.
        /// </returns>
        public static HttpRequestMessage CreateHttpRequestMessageWithAuthenticationCookiesAndTokens(HttpMethod httpMethod,
            string requestUri, HttpContent content, AuthTokenType authTokenType)
        {
            HttpRequestMessage returnValue = CreateHttpRequestMessageWithAuthenticationCookiesAndTokens(httpMethod, requestUri, authTokenType);
            // The request takes the content and disposes it along with itself.
            returnValue.Content = content;

            return returnValue;
        }


        /// <summary>
        /// Only the notification registration token is supported; the other types throw
        /// NotImplementedException.
        /// </summary>
        private static AuthenticationHeaderValue GetAuthenticationHeaderValueWithAuthToken(AuthTokenType authTokenType)
        {
            AuthenticationHeaderValue authenticationHeaderValue = null;

            switch (authTokenType)
            {
                case AuthTokenType.NotificationRegistrationToken:
                    authenticationHeaderValue =
                        new AuthenticationHeaderValue(
                            string.IsNullOrEmpty(App.NotificationRegistrationToken.TokenType) ?
                                "bearer" : App.NotificationRegistrationToken.TokenType, App.NotificationRegistrationToken.AccessToken);
                    break;
                case AuthTokenType.AnalyticsToken:
                    throw new NotImplementedException();
                case AuthTokenType.TascToken:
                    throw new NotImplementedException();
            }

            return authenticationHeaderValue;
        }
    }
}
