// Stand-in for Android.Webkit: a web view with no browser engine. It loads an address through the
// phone's network (AndroidClientHandler, so it reaches the stand-in server) with CookieManager's
// cookies, and calls its client as Android does: OnPageStarted, ShouldOverrideUrlLoading for a
// redirect, OnPageFinished or OnReceivedError, on the main thread. It keeps the page it loaded and
// its history; it runs no script (javascript: addresses and EvaluateJavascript do nothing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Newtonsoft.Json;

namespace Android.Webkit
{
    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }

    public enum MixedContentHandling
    {
        AlwaysAllow = 0,
        NeverAllow = 1,
        CompatibilityMode = 2,
    }

    public class WebSettings : Java.Lang.Object
    {
        public enum PluginState
        {
            On = 0,
            OnDemand = 1,
            Off = 2,
        }

        public bool BuiltInZoomControls { get; set; }
        public int TextZoom { get; set; }
        public int MinimumFontSize { get; set; }
        public bool JavaScriptEnabled { get; set; }
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool SavePassword { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowContentAccess { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public MixedContentHandling MixedContentMode { get; set; }

        public void SetSupportZoom(bool support)
        {
        }

        public void SetPluginState(PluginState state)
        {
        }

        public void SetAppCacheEnabled(bool flag)
        {
        }
    }

    public class WebResourceError : Java.Lang.Object
    {
        public WebResourceError(int errorCode, string description)
        {
            ErrorCode = errorCode;
            DescriptionFormatted = new Java.Lang.String(description);
        }

        public int ErrorCode { get; }

        public Java.Lang.ICharSequence DescriptionFormatted { get; }
    }

    public class SslErrorHandler : Java.Lang.Object
    {
        public void Proceed()
        {
        }

        public void Cancel()
        {
        }
    }

    public class JsResult : Java.Lang.Object
    {
        public void Cancel()
        {
        }

        public void Confirm()
        {
        }
    }

    public static class GeolocationPermissions
    {
        public interface ICallback
        {
            void Invoke(string origin, bool allow, bool retain);
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public WebViewClient()
        {
        }

        public WebViewClient(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;

        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;

        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error) => handler.Cancel();

        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public WebChromeClient()
        {
        }

        public WebChromeClient(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public virtual void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback)
        {
        }

        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;

        public virtual bool OnJsAlert(WebView view, string url, string message, JsResult result) => false;

        public abstract class FileChooserParams : Java.Lang.Object
        {
            public abstract Intent CreateIntent();
        }
    }

    public class WebView : ViewGroup
    {
        readonly List<string> _history = new List<string>();
        WebViewClient _client = new WebViewClient();
        int _load;

        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        /// <summary>The address of the page shown, or being loaded.</summary>
        public string Url { get; private set; }

        /// <summary>Stand-in only: the page shown (its HTML, or what a file held), for the device's screen.</summary>
        public string Content { get; private set; }

        public void SetWebViewClient(WebViewClient client) => _client = client;

        public void SetWebChromeClient(WebChromeClient client)
        {
        }

        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName)
        {
        }

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
        }

        public void InvokeZoomPicker()
        {
        }

        public void ClearCache(bool includeDiskFiles)
        {
        }

        public void StopLoading() => _load++;

        public bool CanGoBack() => _history.Count > 1;

        public void GoBack()
        {
            if (!CanGoBack())
                return;
            _history.RemoveAt(_history.Count - 1);
            var previous = _history[_history.Count - 1];
            _history.RemoveAt(_history.Count - 1);
            LoadUrl(previous);
        }

        public void LoadUrl(string url)
        {
            if (url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
                return;
            var load = ++_load;
            new Handler(Looper.MainLooper).Post(async () => await LoadAsync(url, load));
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            var load = ++_load;
            var url = historyUrl ?? "about:blank";
            new Handler(Looper.MainLooper).Post(() =>
            {
                if (load != _load)
                    return;
                _client.OnPageStarted(this, url, null);
                Show(url, data);
                _client.OnPageFinished(this, url);
            });
        }

        async Task LoadAsync(string url, int load)
        {
            Url = url;
            _client.OnPageStarted(this, url, null);
            for (var redirects = 0; ; redirects++)
            {
                string content;
                string location = null;
                try
                {
                    if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                    {
                        var path = new Uri(url).LocalPath;
                        content = File.Exists(path) ? File.ReadAllText(path) : throw new FileNotFoundException(path);
                    }
                    else
                    {
                        using (var client = new HttpClient(new Xamarin.Android.Net.AndroidClientHandler { AllowAutoRedirect = false, UseCookies = false }))
                        using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                        {
                            var cookies = CookieManager.Instance.GetCookie(url);
                            if (!string.IsNullOrEmpty(cookies))
                                request.Headers.Add("Cookie", cookies);
                            using (var response = await client.SendAsync(request))
                            {
                                if (response.Headers.TryGetValues("Set-Cookie", out var setCookies))
                                    foreach (var setCookie in setCookies)
                                        CookieManager.Instance.SetCookie(url, setCookie);
                                // An error status (404, 401) shows its page, as Android does.
                                if ((int)response.StatusCode >= 300 && (int)response.StatusCode < 400 && response.Headers.Location != null)
                                    location = new Uri(new Uri(url), response.Headers.Location).AbsoluteUri;
                                content = await response.Content.ReadAsStringAsync();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (load == _load)
                        _client.OnReceivedError(this, new Request(url), new WebResourceError(-1, ex.Message));
                    return;
                }

                if (load != _load)
                    return;
                if (location != null && redirects < 10)
                {
                    if (_client.ShouldOverrideUrlLoading(this, new Request(location)))
                        return;
                    url = Url = location;
                    continue;
                }

                Show(url, content);
                _client.OnPageFinished(this, url);
                return;
            }
        }

        void Show(string url, string content)
        {
            Url = url;
            Content = content;
            _history.Add(url);
        }

        /// <summary>Stand-in only: a link the user follows in the page, as the page's own navigation.</summary>
        public void FollowLink(string url)
        {
            if (!_client.ShouldOverrideUrlLoading(this, new Request(url)))
                LoadUrl(url);
        }

        sealed class Request : Java.Lang.Object, IWebResourceRequest
        {
            public Request(string url) => Url = Android.Net.Uri.Parse(url);

            public Android.Net.Uri Url { get; }
        }
    }

    /// <summary>
    /// The web views' cookies, one jar for the phone, kept in the device folder. The phone's network
    /// takes every host to the one stand-in server, so a cookie is that server's: by name, whatever
    /// host set it.
    /// </summary>
    public sealed class CookieManager : Java.Lang.Object
    {
        static readonly object FileLock = new object();

        public static CookieManager Instance { get; } = new CookieManager();

        static string File => Path.Combine(DeviceRuntime.Folder(), "webview-cookies.json");

        static Dictionary<string, string> Cookies
        {
            get => System.IO.File.Exists(File) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(System.IO.File.ReadAllText(File)) : new Dictionary<string, string>();
            set => System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(value));
        }

        public bool HasCookies
        {
            get { lock (FileLock) return Cookies.Count > 0; }
        }

        public void SetAcceptCookie(bool accept)
        {
        }

        public void Flush()
        {
        }

        /// <summary>Sets a cookie ("name=value; attributes") for an address or a bare host.</summary>
        public void SetCookie(string url, string value)
        {
            var pair = value.Split(';')[0].Split(new[] { '=' }, 2);
            lock (FileLock)
            {
                var cookies = Cookies;
                cookies[pair[0].Trim()] = pair.Length > 1 ? pair[1].Trim() : string.Empty;
                Cookies = cookies;
            }
        }

        public string GetCookie(string url)
        {
            lock (FileLock)
                return string.Join("; ", Cookies.Select(c => c.Key + "=" + c.Value));
        }

        public void RemoveAllCookies(IValueCallback callback)
        {
            lock (FileLock)
                Cookies = new Dictionary<string, string>();
        }

        public void RemoveAllCookie() => RemoveAllCookies(null);
    }

    public sealed class CookieSyncManager : Java.Lang.Object
    {
        public static CookieSyncManager CreateInstance(Context context) => new CookieSyncManager();
    }
}
