/*
 * Builds and configures a native Android WebView and ties it to a BaseWebView element, loading the
 * element's Uri or Source and loading again when either changes. InitializeWebView must run first:
 * every load and script injection goes through _nativeWebView and does nothing while that field is
 * null. Bind then subscribes to the element's script, content and property-change requests, and
 * Unbind removes those handlers from an old element. After each page finishes, OnPageFinished
 * injects a small JavaScript bridge unless the element disables JavaScript, then reports the
 * loaded URL back to the element.
 */
using System;
using System.ComponentModel;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using DALVINOR.MAP.Views.WebViews;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;
using Math = Java.Lang.Math;
using WebView = Android.Webkit.WebView;

namespace DALVINOR.MAP.Droid.Helpers
{
    public class WebViewHelper
    {
        private WebView _nativeWebView;
        private readonly Context _context;
        private readonly BaseWebView _baseWebView;
        private const string NativeFuncCall = "Xamarin.call";
        /// <summary>
        /// Defines Native(action, data) in the page; it sends a JSON string with keys a and d to
        /// Xamarin.call.
        /// </summary>
        private const string NativeFunction = "function Native(action, data){" + NativeFuncCall + "(JSON.stringify({ a: action, d: data }));}";

        public WebViewHelper(BaseWebView baseWebView, Context context)
        {
            _baseWebView = baseWebView;
            _context = context;
        }

        /// <summary>
        /// Missing clients fall back to default ones; the configured view is returned and also kept
        /// for later loads.
        /// </summary>
        public WebView InitializeWebView(WebViewClient webViewClient = null, WebChromeClient webChromeClient = null)
        {
            webViewClient = webViewClient ?? new WebViewClient();
            webChromeClient = webChromeClient ?? new WebChromeClient();
            var webView = new WebView(_context);
            webView.SetWebViewClient(webViewClient);
            webView.SetWebChromeClient(webChromeClient);
            webView.Settings.SetSupportZoom(true);
            webView.Settings.BuiltInZoomControls = true;
            // TextZoom is a percentage, so 100 shows text at its normal size.
            webView.Settings.TextZoom = 100;
            webView.Settings.MinimumFontSize = 1;
            webView.Settings.SetPluginState(WebSettings.PluginState.On);
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.JavaScriptCanOpenWindowsAutomatically = true;
            webView.Settings.DomStorageEnabled = true;
            webView.Settings.SetAppCacheEnabled(true);
            // Uses hardware layers from KitKat on and software layers on older versions.
            webView.SetLayerType((Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat) ? LayerType.Hardware : LayerType.Software, null);
            // A transparent background lets whatever lies behind the view show through where the
            // page paints nothing.
            webView.SetBackgroundColor(Android.Graphics.Color.Transparent);

            // For API 15-18 (Android 4.0 - 4.3)
            if(Build.VERSION.SdkInt <= BuildVersionCodes.JellyBeanMr2)
            {
                webView.Settings.SavePassword = false;
            }

            // For API 16+ (Android 4.1+)
            if(Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean)
            {
                webView.Settings.AllowUniversalAccessFromFileURLs = false;
                webView.Settings.AllowFileAccessFromFileURLs = false;
                webView.Settings.AllowContentAccess = true;
            }

            // Kept so that Load, Inject and the content loaders can reach the view.
            _nativeWebView = webView;
            
            return webView;
        }

        public SizeRequest GetDesiredSize(SizeRequest sizeRequest)
        {
            // Keeps the requested width but asks for a height of zero.
            sizeRequest.Request = new Size(sizeRequest.Request.Width, 0);

            return sizeRequest;
        }

        public void OnPageFinished(string url)
        {
            if(_baseWebView == null)
                return;

            // The bridge is injected again on every finished page, because scripts from an earlier
            // page do not carry over.
            if(!_baseWebView.DisableJavaScript)
            {
                Inject(NativeFunction);
                Inject(GetFuncScript());
            }

            _baseWebView.OnLoadFinished(new Uri(url));
        }

        public void Inject(string script)
        {
            try
            {
                // A script runs by loading a javascript: URL. If the view is already disposed, the
                // exception is logged and the script is dropped.
                _nativeWebView?.LoadUrl($"javascript: {script}");
            }
            catch(ObjectDisposedException e)
            {
                Console.WriteLine($"\nIn Droid.WebViewHelper.Inject() - Disposed Exception:\n{e}\n");
            }
        }

        public void Load(Uri uri)
        {
            if(uri != null)
                _nativeWebView?.LoadUrl(uri.AbsoluteUri);
        }

        public void LoadFromContent(object sender, BaseWebView.LoadContentEventArgs contentArgs)
        {
            var baseUri = new Uri(contentArgs.BaseUri ?? "file:///android_asset/");

            _baseWebView.Uri = new Uri(baseUri, contentArgs.Content);
        }

        public void LoadContent(object sender, BaseWebView.LoadContentEventArgs contentArgs)
        {
            var baseUri = contentArgs.BaseUri ?? "file:///android_asset/";

            // Loads the HTML string itself; the base URL resolves its relative links and assets.
            _nativeWebView?.LoadDataWithBaseURL(baseUri, contentArgs.Content, "text/html", "UTF-8", null);
        }

        public void LoadFromString(string html)
        {
            _nativeWebView?.LoadDataWithBaseURL("file:///android_asset/", html, "text/html", "UTF-8", null);
        }

        /// <summary>
        /// NativeFunc stores the callback in NativeFuncs and sends its index as c. Since push
        /// returns the new length, the first callback gets index 0 and the second gets 1. At the
        /// end, window.NativeFuncsReady is called if the page defined it, so the page learns the
        /// bridge exists.
        /// </summary>
        private string GetFuncScript()
        {
            var sb = new StringBuilder();

            sb.Append("NativeFuncs = [];");
            sb.Append("function NativeFunc(action, data, callback){");
            sb.Append("  var callbackIdx = NativeFuncs.push(callback) - 1;");
            sb.Append(NativeFuncCall);
            sb.Append("(JSON.stringify({ a: action, d: data, c: callbackIdx }));}");
            sb.Append(" if (typeof(window.NativeFuncsReady) !== 'undefined') { ");
            sb.Append("   window.NativeFuncsReady(); ");
            sb.Append(" } ");

            return sb.ToString();
        }

        public void Bind()
        {
            // A set Uri is loaded before Source is considered. The three request handlers are
            // assigned, replacing any the element held, while PropertyChanged gains one more
            // handler.
            if(_baseWebView != null)
            {
                if(_baseWebView.Uri != null)
                    Load(_baseWebView.Uri);
                else
                    LoadSource();

                _baseWebView.JavaScriptLoadRequested = OnInjectRequest;
                _baseWebView.LoadFromContentRequested = LoadFromContent;
                _baseWebView.LoadContentRequested = LoadContent;
                _baseWebView.PropertyChanged += OnElementPropertyChanged;
            }
        }

        /// <summary>
        /// A new address or source set on the element is loaded.
        /// </summary>
        private void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A Source change is ignored while Uri is set, matching the order used in Bind.
            if(e.PropertyName == nameof(BaseWebView.Uri))
                Load(_baseWebView.Uri);
            else if(e.PropertyName == nameof(BaseWebView.Source) && _baseWebView.Uri == null)
                LoadSource();
        }

        public void LoadSource()
        {
            // Only HTML and URL sources are loaded; any other source type is ignored.
            if(_baseWebView.Source is HtmlWebViewSource htmlWebViewSource)
            {
                LoadFromString(htmlWebViewSource.Html);
            }
            else if(_baseWebView.Source is UrlWebViewSource urlWebViewSource)
            {
                Load(new Uri(urlWebViewSource.Url));
            }
        }

        public void Unbind(BaseWebView oldElement)
        {
            // Detaches this helper's handlers from the given element; a null element is skipped.
            if(oldElement != null)
            {
                oldElement.JavaScriptLoadRequested -= OnInjectRequest;
                oldElement.LoadFromContentRequested -= LoadFromContent;
                oldElement.LoadContentRequested -= LoadContent;
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            }
        }

        public void OnInjectRequest(object sender, string script)
        {
            Inject(script);
        }
    }
}
