// Stand-in for NativeHttpMessageHandlerFactory_Android (003) and the phone's network: every request
// goes to the stand-in server, DALVINOR_SERVER_URL (default http://127.0.0.1:5080), keeping its path
// and query. Cookies stay with the host the app named, as if that host had answered; redirects are
// not followed, as AndroidClientHandler is set up.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Interfaces.Service_Interfaces;

namespace DALVINOR.MAP.StandInDevice
{
    public class NativeHttpMessageHandlerFactory_Device : INativeHttpMessageHandlerFactory
    {
        public static Uri ServerUrl
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("DALVINOR_SERVER_URL");
                return new Uri(string.IsNullOrEmpty(url) ? "http://127.0.0.1:5080" : url);
            }
        }

        public HttpMessageHandler CreateNativeHandler(CookieContainer cookieContainer) => new ToServerHandler(cookieContainer);

        public HttpMessageHandler CreateNativeHandler() => CreateNativeHandler(null);

        class ToServerHandler : DelegatingHandler
        {
            readonly CookieContainer _cookies;

            public ToServerHandler(CookieContainer cookies) : base(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false })
            {
                _cookies = cookies;
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var asked = request.RequestUri;
                request.RequestUri = new Uri(ServerUrl, asked.PathAndQuery);
                if (_cookies != null && _cookies.GetCookieHeader(asked) is string cookieHeader && cookieHeader.Length > 0)
                    request.Headers.Add("Cookie", cookieHeader);

                MainThread.Instance?.RequestStarted();
                try
                {
                    var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                    if (_cookies != null && response.Headers.TryGetValues("Set-Cookie", out var setCookies))
                    {
                        foreach (var setCookie in setCookies)
                            _cookies.SetCookies(asked, setCookie);
                    }

                    response.RequestMessage.RequestUri = asked;
                    return response;
                }
                finally
                {
                    MainThread.Instance?.RequestEnded();
                }
            }
        }
    }
}
