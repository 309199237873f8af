/*
 * Renders a CookieWebView as a native Android WebView that injects login scripts for several
 * sign-in pages and bridges page JavaScript back to the shared view. OnElementChanged builds the
 * WebView once through WebViewHelper with a Client for page events and a plain ChromeClient. It
 * adds a CallbackObj named Xamarin unless JavaScript is disabled, and allows mixed content on
 * Lollipop and later. Client.OnPageFinished notifies the renderer first, then picks at most one
 * login script by URL. _previousUrl, _originalUrl and _redirectCount limit how often scripts are
 * injected.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using DALVINOR.MAP;
using DALVINOR.MAP.Droid;
using DALVINOR.MAP.Droid.Helpers;
using DALVINOR.MAP.Droid.Implementations;
using DALVINOR.MAP.Droid.Renderer;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Views.WebViews;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebViewClient = DALVINOR.MAP.Droid.Helpers.BaseCookieWebViewClient;

[assembly: ExportRenderer(typeof(CookieWebView), typeof(CookieWebViewRenderer))]
namespace DALVINOR.MAP.Droid.Renderer
{
    public class CookieWebViewRenderer : ViewRenderer<CookieWebView, global::Android.Webkit.WebView>
    {
        #region Fields

        /// <summary>
        /// Created together with the native control and reused afterwards for binding, measuring
        /// and finished-page handling.
        /// </summary>
        private WebViewHelper _helper;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context">The context</param>
        public CookieWebViewRenderer(Context context) : base(context)
        {}

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The native WebView is built only on the first change that brings an element while no
        /// control exists; later changes only rebind the helper.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<CookieWebView> e)
        {
            base.OnElementChanged(e);

            if (Control == null && e.NewElement != null)
            {
                _helper = new WebViewHelper(Element, Context);

                // A plain ChromeClient is used here, so this renderer does not intercept
                // JavaScript alerts.
                var webView = _helper.InitializeWebView(new Client(this, Element), new ChromeClient());
                
                // CanGoBackCheck tells the shared view whether a back step inside the WebView
                // happened.
                Element.BackButtonAction = () =>
                {
                    if (Control.CanGoBack())
                    {                        
                        Control.GoBack();
                        Element.CanGoBackCheck = true;
                    }
                    else
                    {
                        Element.CanGoBackCheck = false;
                    }
                };

                //Disable or enable Android JavaScript
                if(!Element.DisableJavaScript)
                {                    
                    // Page scripts reach CallbackObj.Call as Xamarin.call(message).
                    webView.AddJavascriptInterface(new CallbackObj(this), "Xamarin");
                }
                
                // Allow mixing of http and https web page content in compatibility mode
				if(Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
				{
					// CompatibilityMode lets an https page load some http content; the setting
					// exists only from Lollipop on, hence the version check.
					webView.Settings.MixedContentMode = global::Android.Webkit.MixedContentHandling.CompatibilityMode;
				}

                // Control is only available after this call, so the layout parameters follow it.
                SetNativeControl(webView);

                Control.LayoutParameters = new global::Android.Views.ViewGroup.LayoutParams(global::Android.Views.ViewGroup.LayoutParams.MatchParent, global::Android.Views.ViewGroup.LayoutParams.MatchParent);
            }

            // Unbinds the previous element before binding the current one.
            _helper.Unbind(e.OldElement);
            _helper.Bind();
        }

        /// <summary>
        /// Dispose of the renderer
        /// </summary>
        /// <param name="disposing">If disposing</param>
        protected override void Dispose(bool disposing)
        {
            // On managed disposal with an element still attached, loading is stopped before the
            // helper lets go of the element.
            if (disposing && Element != null)
            {
                Control?.StopLoading();
                _helper.Unbind(Element);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets the desired size of the renderer
        /// </summary>
        /// <param name="widthConstraint">The width constraint</param>
        /// <param name="heightConstraint">The height constraint</param>
        /// <returns>The desired size</returns>
        public override SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            // The helper adjusts the base measurement into the size that is requested.
            return _helper.GetDesiredSize(base.GetDesiredSize(widthConstraint, heightConstraint));
        }

        /// <summary>
        /// Flag for when the page is finished
        /// </summary>
        /// <param name="url">The url</param>
        private void OnPageFinished(string url)
        {
            // Called by Client at the start of each finished-page handling, before any login
            // script is chosen.
            _helper.OnPageFinished(url);
        }

        /// <summary>
        /// The web client for the renderer
        /// </summary>
        private class Client : WebViewClient
        {
            private readonly CookieWebView _cookieWebView;
            /// <summary>
            /// Held weakly so the native client does not keep the renderer alive; once it is
            /// collected, the renderer is simply not notified.
            /// </summary>
            private readonly WeakReference<CookieWebViewRenderer> _renderer;

            /// <summary>
            /// Set only for URLs containing decs.aspx. The repeat check below therefore suppresses
            /// scripts only when a decs.aspx page finishes twice in a row.
            /// </summary>
            private string _previousUrl;
            /// <summary>
            /// Lower-cased URL of the first page this client finished; never changed afterwards.
            /// </summary>
            private string _originalUrl;
            /// <summary>
            /// Counts injections of the Decs login script; after three, that script is no longer
            /// run by this client.
            /// </summary>
            private int _redirectCount;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="renderer">The renderer of the web page</param>
            /// <param name="cookieWebView">The web view in use</param>
            public Client(CookieWebViewRenderer renderer, CookieWebView cookieWebView) : base(renderer.Context)
            {
                _renderer = new WeakReference<CookieWebViewRenderer>(renderer);
                _cookieWebView = cookieWebView;
            }

            /// <summary>
            /// Used by the Xamarin.Android runtime to wrap an existing Java object; the fields stay
            /// unset, hence the null check on _renderer.
            /// </summary>
            public Client(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
            {}

            /// <summary>
            /// Flag for when the page has started to load
            /// </summary>
            /// <param name="view">The web view</param>
            /// <param name="url">The url string</param>
            /// <param name="favicon">The favicon</param>
            public override void OnPageStarted(global::Android.Webkit.WebView view, string url, Bitmap favicon)
			{
				base.OnPageStarted(view, url, favicon);
				//If the url is not a pdf
				if (!DownloadHelper.IsPdfUrl(url))
				{
					_cookieWebView.OnNavigating(new Uri(url));
				}
			}

            /// <summary>
            /// Flag for when the page has finished loading
            /// </summary>
            /// <param name="view">The web view</param>
            /// <param name="url">The url string</param>
            public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
            {
                base.OnPageFinished(view, url);

                try
                {
                    // The renderer is notified before any login decision, whether or not a script
                    // is injected.
                    if(_renderer != null && _renderer.TryGetTarget(out var rendererTarget))
                    {
                        rendererTarget.OnPageFinished(url);
                    }

                    string lowerCurrentUrl = url.ToLowerInvariant();

                    if (_originalUrl == null)
                    {
                        _originalUrl = lowerCurrentUrl;
                    }

                    // Example: after x/decs.aspx finishes, _previousUrl holds it, so a second
                    // finish of x/decs.aspx skips every login script, while x/other finishing
                    // twice runs its script both times.
                    if (lowerCurrentUrl != _previousUrl)
                    {
                        // The branches are tried in order, and only the first matching one injects
                        // a script.
                        if (WebViewHelpers.IsURLLoginPage(lowerCurrentUrl))
                        {
                            #region IF LOGIN PAGE

                            // The script is built asynchronously and evaluated through the main
                            // thread; EvaluateJavascript needs API level 19, and older versions
                            // load a javascript: URL.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                try
                                {
                                    string dalvinorLoginJavascript = await WebViewHelpers.DalvinorLoginJavaScriptCreationAsync(lowerCurrentUrl);

                                    if((int)Build.VERSION.SdkInt >= 19)
                                    {
                                        view.EvaluateJavascript(dalvinorLoginJavascript, null);
                                    } 
                                    else 
                                    {
                                        view.LoadUrl("javascript:{" + dalvinorLoginJavascript + "};");
                                    }
                                }
                                catch (ObjectDisposedException)
                                {
                                    Console.WriteLine("\nIn " + GetType().Name + " - Disposed Exception\n");
                                }
                            });

                            #endregion
                        }

                        else if (lowerCurrentUrl.Contains((Constants.TascBaseUrl + Constants.TascDecsLoginPath).ToLowerInvariant()))
                        {
                            #region IF LOGIN PAGE

                            // Runs the Decs login script for a URL under the Decs login path that
                            // is not decs.aspx itself, at most three times per client. Example:
                            // with _redirectCount at 2 it runs and the count becomes 3, and the
                            // next such page gets no script.
                            if (!lowerCurrentUrl.Contains("/Sabre/Decs.aspx".ToLowerInvariant()) && _redirectCount < 3 && !string.IsNullOrEmpty(_originalUrl))
                            {
                                _redirectCount++;
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    string tascDecsLoginJavascript = await WebViewHelpers.TascSabreDecsLoginJavaScriptCreationAsync();

                                    if((int)Build.VERSION.SdkInt >= 19)
                                    {
                                        view.EvaluateJavascript(tascDecsLoginJavascript, null);
                                    }
                                    else
                                    {
                                        view.LoadUrl("javascript:{" + tascDecsLoginJavascript + "};");
                                    }
                                });
                            }

                            #endregion
                        }

                        else if (lowerCurrentUrl.Contains((Constants.TascBaseUrl + Constants.TascResLoginPath).ToLowerInvariant()))
                        {
                            #region IF LOGIN PAGE

                            //login javascript here
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                string tascResLoginJavascript = await WebViewHelpers.TascSabreResLoginJavaScriptCreationAsync();

                                if((int)Build.VERSION.SdkInt >= 19)
                                {
                                    view.EvaluateJavascript(tascResLoginJavascript, null);
                                }
                                else
                                {
                                    view.LoadUrl("javascript:{" + tascResLoginJavascript + "};");
                                }
                            });

                            #endregion
                        }

                        else if (lowerCurrentUrl.StartsWith(Constants.DalvinorReserveUrl))
                        {
                            #region IF LOGIN PAGE
                            
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                string dalvinorResLoginJavascript = await WebViewHelpers.DalvinorReserveLoginJavaScriptCreationAsync();

                                if((int)Build.VERSION.SdkInt >= 19)
                                {
                                    view.EvaluateJavascript(dalvinorResLoginJavascript, null);
                                } 
                                else 
                                {
                                    view.LoadUrl("javascript:{" + dalvinorResLoginJavascript + "};");
                                }
                            });

                            #endregion
                        }
                    }


                    // Only decs.aspx pages are remembered as the previous URL.
                    if (lowerCurrentUrl.Contains("decs.aspx"))
                    {
                        _previousUrl = lowerCurrentUrl;
                    }

                    // Shows the zoom controls after every finished page, whichever branch ran.
                    view.InvokeZoomPicker();
                }
                catch (ObjectDisposedException)
                {
                    // Reached when a disposed object is touched during this handling; the
                    // remaining steps are skipped.
                    Console.WriteLine("\nIn " + GetType().Name + " - Disposed Exception\n");
               }                      
            }
        }

        /// <summary>
        /// Registered with the WebView under the name Xamarin; keeps only a weak reference to the
        /// renderer.
        /// </summary>
        private class CallbackObj : Java.Lang.Object
        {
            private readonly WeakReference<CookieWebViewRenderer> _webHybrid;

            public CallbackObj(CookieWebViewRenderer webHybrid)
            {
                _webHybrid = new WeakReference<CookieWebViewRenderer>(webHybrid);
            }

            public CallbackObj(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
            {
                                
            }

            /// <summary>
            /// Javascript objec to call from html
            /// </summary>
            /// <param name="message">The message from the html</param>
            [Android.Webkit.JavascriptInterface]
            [Java.Interop.Export("call")]
            public void Call(string message)
            {
                try
                {
                    // Messages are dropped when the renderer is gone or has no element, and a
                    // disposal during the call is caught and logged.
                    if (_webHybrid != null && _webHybrid.TryGetTarget(out var rendererTarget))
                    {
                        var webView = rendererTarget.Element;
                        webView?.MessageReceived(message);
                    }
                }
                catch (ObjectDisposedException)
                {
                    Console.WriteLine("\nIn " + GetType().Name + " - Disposed Exception\n");
                }
            }
        }
        
        
        #endregion Methods
    }
}
