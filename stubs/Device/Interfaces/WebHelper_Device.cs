// Stand-in for WebHelper_Android (003) and Android's WebView CookieManager: the web views' cookies,
// one jar for the whole phone.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;

namespace DALVINOR.MAP.StandInDevice
{
    public class WebHelper_Device : IWebHelper
    {
        public static CookieContainer Cookies { get; private set; } = new CookieContainer();

        public void DeleteAllCookies() => Cookies = new CookieContainer();

        public Task SetCookieAsync(Uri url, IEnumerable<Cookie> cookies)
        {
            foreach (var cookie in cookies)
                Cookies.Add(new Uri(url.GetLeftPart(UriPartial.Authority)), new Cookie(cookie.Name, cookie.Value));
            return Task.CompletedTask;
        }
    }
}
