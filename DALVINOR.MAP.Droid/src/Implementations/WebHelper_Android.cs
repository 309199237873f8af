using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Webkit;
using DALVINOR.MAP.Droid.Implementations;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Uri = System.Uri;

[assembly: Dependency(typeof(WebHelper_Android))]
namespace DALVINOR.MAP.Droid.Implementations
{
    /// <summary>
    /// Wraps the process-wide WebView CookieManager so shared code can clear and seed the cookies
    /// that web views send.
    /// </summary>
    public class WebHelper_Android : IWebHelper
    {
        readonly CookieManager _cookieManager;

        public WebHelper_Android() : this(CrossCurrentActivity.Current.Activity) { }

        /// <summary>
        ///     Initializes a new instance of the <see cref="WebHelper_Android"/> class.
        /// </summary>
        /// <param name="context">Context object that is needed to accomplish task completion.</param>
        public WebHelper_Android(Context context)
        {
            Context = context;

            // Below API 21 (Lollipop), CookieSyncManager must be created before CookieManager is
            // used. From 21 on, Flush writes pending cookies to storage.
            if ((int)Build.VERSION.SdkInt < 21)
            {
                CookieSyncManager.CreateInstance(Context);
                _cookieManager = CookieManager.Instance;
            }
            else
            {
                _cookieManager = CookieManager.Instance;
                _cookieManager.Flush();
            }
        }

        /// <summary>
        /// Gets or sets the context.
        /// </summary>
        /// <value>
        /// The context.
        /// </value>
        protected Context Context { get; private set; }

        /// <summary>
        /// Clears Android's cookies.
        /// </summary>
        public void DeleteAllCookies()
        {
            if(_cookieManager.HasCookies)
            {
                if ((int)Build.VERSION.SdkInt >= 21)
                {
                    // A null callback starts the removal without waiting for it, so cookies may
                    // still be present briefly after this returns.
                    _cookieManager.RemoveAllCookies(null);
                }
                else
                {
                    _cookieManager.RemoveAllCookie();
                }
            }

            // A WebView can only be created on the UI thread. ClearCache clears the cache shared
            // by all app WebViews, so a temporary instance is enough.
            Device.BeginInvokeOnMainThread(() =>
            {
                var webView = new global::Android.Webkit.WebView(Context);
                webView.ClearCache(true);
            });
        }

        /// <summary>
        /// Sets the cookie asynchronously.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="cookies">The cookies.</param>
        /// <returns>A completed task.</returns>
        public Task SetCookieAsync(Uri url, IEnumerable<Cookie> cookies)
        {
            foreach (var cookie in cookies)
            {
                // Cookies are keyed by host only, so the URL's scheme and path are ignored.
                // Cookie.ToString gives the name=value form.
                _cookieManager.SetCookie(url.Host, cookie.ToString());
            }

            // Keeping in a awaitable method to preserve current structure usage.
            return Task.CompletedTask;
        }
    }
}
