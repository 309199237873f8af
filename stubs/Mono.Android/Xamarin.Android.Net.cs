// Stand-in for Xamarin.Android.Net.AndroidClientHandler, the phone's network stack: every request goes
// to the stand-in server (DALVINOR_SERVER_URL), keeping its path and query. Cookies are kept for the host
// the app named, as if that host had answered, and sent with every request whatever its host, as the web
// views' CookieManager sends its own (the server stands for the union's sites as one); redirects are
// followed only when AllowAutoRedirect is set, to the server likewise. Offline (DeviceRuntime.Online
// false), a request fails as with no network.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.App;

namespace Xamarin.Android.Net
{
    public class AndroidClientHandler : HttpClientHandler
    {
        static readonly HttpMessageInvoker Network = new HttpMessageInvoker(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false });

        /// <summary>The cookies to send and keep; none when null (unlike HttpClientHandler, null is allowed).</summary>
        public new CookieContainer CookieContainer { get; set; } = new CookieContainer();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            DeviceRuntime.OnRequestStarted();
            try
            {
                for (var redirects = 0; ; redirects++)
                {
                    if (!DeviceRuntime.Online)
                        throw new HttpRequestException("Unable to resolve host \"" + request.RequestUri.Host + "\": No address associated with hostname",
                            new WebException("No network", WebExceptionStatus.NameResolutionFailure));

                    var asked = request.RequestUri;
                    request.RequestUri = new Uri(DeviceRuntime.ServerUrl, asked.PathAndQuery);
                    if (UseCookies && CookieContainer != null)
                    {
                        request.Headers.Remove("Cookie");
                        // CookieContainer.GetAllCookies, which the phone's .NET has and netstandard2.0 does not show.
                        var cookies = (CookieCollection)typeof(CookieContainer).GetMethod("GetAllCookies").Invoke(CookieContainer, null);
                        if (string.Join("; ", cookies.Cast<Cookie>().Select(c => c.Name + "=" + c.Value)) is string cookieHeader && cookieHeader.Length > 0)
                            request.Headers.Add("Cookie", cookieHeader);
                    }

                    var response = await Network.SendAsync(request, cancellationToken).ConfigureAwait(false);
                    request.RequestUri = asked;
                    if (UseCookies && CookieContainer != null && response.Headers.TryGetValues("Set-Cookie", out var setCookies))
                    {
                        foreach (var setCookie in setCookies)
                        {
                            try
                            {
                                CookieContainer.SetCookies(asked, setCookie);
                            }
                            catch (CookieException)
                            {
                            }
                        }
                    }

                    var status = (int)response.StatusCode;
                    if (AllowAutoRedirect && status >= 300 && status < 400 && response.Headers.Location != null && redirects < MaxAutomaticRedirections)
                    {
                        var next = new HttpRequestMessage(status == 307 || status == 308 ? request.Method : HttpMethod.Get, new Uri(asked, response.Headers.Location));
                        response.Dispose();
                        request = next;
                        continue;
                    }

                    response.RequestMessage = request;
                    return response;
                }
            }
            finally
            {
                DeviceRuntime.OnRequestEnded();
            }
        }
    }
}
