/*
 * Creates HttpClient instances, optionally bound to a given CookieContainer for requests that
 * carry cookies.
 */
using System.Net;
using System.Net.Http;

namespace DALVINOR.MAP.Infrastructure.Services.Factories
{
    public interface IHttpClientFactory
    {
        HttpClient CreateHttpClient(CookieContainer cookieContainer);
        HttpClient CreateHttpClient();
    }
}
