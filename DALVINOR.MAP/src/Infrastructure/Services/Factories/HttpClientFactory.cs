using DALVINOR.MAP.Interfaces.Service_Interfaces;
using System.Net;
using System.Net.Http;

namespace DALVINOR.MAP.Infrastructure.Services.Factories
{
    /// <summary>
    /// Process-wide singleton; handlers come from the platform's native handler factory.
    /// </summary>
    public class HttpClientFactory : IHttpClientFactory
    {
        private readonly INativeHttpMessageHandlerFactory _messageHandlerFactory;

        /// <summary>
        /// Retrieves an instance of an HttpClientFactory assumes that the Init method has been called.
        /// </summary>
        /// <value>
        /// The instance of HttpClientFactory
        /// </value>
        public static IHttpClientFactory Instance { get; set; }

        /// <summary>
        /// Singleton Initialization method for instance HttpClientFactory
        /// </summary>
        /// <param name="nativeHttpMessageHandlerFactory">message handler factory</param>
        public static void Init(INativeHttpMessageHandlerFactory nativeHttpMessageHandlerFactory)
        {
            // Calling Init again replaces the instance; clients made earlier keep the old handler
            // factory.
            Instance = new HttpClientFactory(nativeHttpMessageHandlerFactory);
        }

        /// <summary>
        /// Singleton constructor 
        /// </summary>
        /// <param name="messageHandlerFactory">the native message handler factory</param>
        private HttpClientFactory(INativeHttpMessageHandlerFactory messageHandlerFactory)
        {
            _messageHandlerFactory = messageHandlerFactory;
        }

        /// <summary>
        /// Creates an HttpClient instance using the cookie container specified.
        /// </summary>
        /// <param name="cookieContainer">the cookie container</param>
        /// <returns>the new HttpClient</returns>
        public HttpClient CreateHttpClient(CookieContainer cookieContainer)
        {
            // Each call makes a new client and handler, which the caller owns and must dispose.
            return new HttpClient(_messageHandlerFactory.CreateNativeHandler(cookieContainer));
        }

        /// <summary>
        /// Creates an HttpClient instance using no cookies.
        /// </summary>
        /// <returns>the new HttpClient</returns>
        public HttpClient CreateHttpClient()
        {
            return new HttpClient(_messageHandlerFactory.CreateNativeHandler());
        }
    }
}
