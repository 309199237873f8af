// Stand-in for 003's web view renderers (CookieWebViewRenderer and the others): the device has no
// browser engine, so a web view on screen shows its address, "loads" it at once (Navigating, then
// LoadFinished, as the native client reports them) and again whenever the address changes, and keeps
// no history, so back never goes back inside the page.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using DALVINOR.MAP.Views.WebViews;
using Xamarin.Forms;

namespace DALVINOR.MAP.StandInDevice
{
    public static class WebViews
    {
        static readonly ConditionalWeakTable<BaseWebView, object> Attached = new ConditionalWeakTable<BaseWebView, object>();

        public static Uri Address(BaseWebView webView) => webView.Uri ?? (webView.Source is UrlWebViewSource url && Uri.TryCreate(url.Url, UriKind.Absolute, out var uri) ? uri : null);

        /// <summary>Gives the page's web views what their renderer would: the back action and the first load.</summary>
        public static void Attach(Page page)
        {
            foreach (var webView in Screen.Views(page).OfType<BaseWebView>().ToList())
            {
                if (Attached.TryGetValue(webView, out _))
                    continue;
                Attached.Add(webView, null);

                webView.BackButtonAction = () => webView.CanGoBackCheck = false;
                webView.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == nameof(BaseWebView.Uri) || args.PropertyName == WebView.SourceProperty.PropertyName)
                        Load(webView);
                };
                Load(webView);
            }
        }

        static void Load(BaseWebView webView)
        {
            var address = Address(webView);
            if (address == null)
                return;
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                webView.OnNavigating(address);
                webView.OnLoadFinished(address);
            });
        }
    }
}
