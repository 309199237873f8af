/*
 * Renders a CommuterWebView as a native Android WebView whose clients inject login scripts, offer
 * PDF links for download and capture form pages. OnElementChanged builds the WebView through
 * WebViewHelper. It attaches a Client for page events, a CommuterWebChromeClient for alerts and,
 * unless JavaScript is disabled, a CallbackObj that page scripts reach under the name Xamarin.
 * Client.OnPageFinished decides for each URL whether to inject a login script, redirect, or run a
 * capture script. The capture script reports back through window.alert, which
 * CommuterWebChromeClient.OnJsAlert hands to FileHelper.SaveWebPage. BackButtonWasPressed is
 * shared between the back-button action and Client, so a page reached by going back is not
 * captured.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Webkit;
using Microsoft.AppCenter.Crashes;
using DALVINOR.MAP;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Droid;
using DALVINOR.MAP.Droid.Helpers;
using DALVINOR.MAP.Droid.Implementations;
using DALVINOR.MAP.Droid.Renderer;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Pages;
using DALVINOR.MAP.Views.WebViews;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebViewClient = DALVINOR.MAP.Droid.Helpers.BaseCookieWebViewClient;

[assembly: ExportRenderer(typeof(CommuterWebView), typeof(CommuterWebViewRenderer))]
namespace DALVINOR.MAP.Droid.Renderer
{
    public class CommuterWebViewRenderer : ViewRenderer<CommuterWebView, global::Android.Webkit.WebView>
    {
        #region Fields

        /// <summary>
        /// Created once, together with the native control; Bind, Unbind, GetDesiredSize and
        /// finished-page handling all go through it.
        /// </summary>
        private WebViewHelper _helper;
        
        /// <summary>
        /// Public so CommuterWebChromeClient can reach it through its weak reference; it receives
        /// the alert messages raised by the capture script.
        /// </summary>
        public FileHelper_Android FileHelper;
        /// <summary>
        /// Set by the back-button action when a back step happens and cleared at the end of
        /// Client.OnPageFinished, so the page that back navigation lands on skips the capture
        /// script.
        /// </summary>
        public bool BackButtonWasPressed;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context">The context</param>
        public CommuterWebViewRenderer(Context context) : base(context)
        { }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Runs on every element change, but the WebView, its clients and the JavaScript bridge are
        /// built only when no native control exists yet and a new element is present.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<CommuterWebView> e)
        {
            base.OnElementChanged(e);
            // Kept across element changes; only the first call creates the FileHelper_Android.
            FileHelper = FileHelper ?? new FileHelper_Android(Context);

            if (Control == null && e.NewElement != null)
            {
                _helper = new WebViewHelper(Element, Context);

                // Client handles page start and finish, and the chrome client intercepts
                // JavaScript alerts; both get this renderer so they can reach its state.
                var webView = _helper.InitializeWebView(new Client(this, Element), new CommuterWebChromeClient(this));

                // Invoked by the shared view on back: CanGoBackCheck reports whether the WebView
                // had history to step into, and the flag marks the next finished page as reached
                // by going back.
                Element.BackButtonAction = () =>
                {
                    if (Control.CanGoBack())
                    {
                        Control.GoBack();
                        Element.CanGoBackCheck = true;
                        BackButtonWasPressed = true;
                    }
                    else
                    {
                        Element.CanGoBackCheck = false;
                    }
                };

                //Disable or enable Android JavaScript
                if(!Element.DisableJavaScript)
                {                    
                    // Page scripts can then call Xamarin.call(message), which CallbackObj.Call
                    // forwards to the element's MessageReceived.
                    webView.AddJavascriptInterface(new CallbackObj(this), "Xamarin");
                }
                
                // Control is null until this call, so the layout parameters below can only be set
                // after it.
                SetNativeControl(webView);

                Control.LayoutParameters = new global::Android.Views.ViewGroup.LayoutParams(global::Android.Views.ViewGroup.LayoutParams.MatchParent, global::Android.Views.ViewGroup.LayoutParams.MatchParent);
            }

            // Detaches the helper from the previous element before binding the current one, so
            // events are not handled for both.
            _helper.Unbind(e.OldElement);
            _helper.Bind();
        }

        /// <summary>
        /// Dispose of the renderer
        /// </summary>
        /// <param name="disposing">If disposing</param>
        protected override void Dispose(bool disposing)
        {
            // Only on managed disposal while an element is still attached: loading is stopped so
            // no more page callbacks arrive, then the helper is unbound.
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
            // The base measurement is passed through WebViewHelper, and its result is the size
            // requested.
            return _helper.GetDesiredSize(base.GetDesiredSize(widthConstraint, heightConstraint));
        }

        /// <summary>
        /// Flag for when page is finished
        /// </summary>
        /// <param name="url">The url</param>
        private void OnPageFinished(string url)
        {
            // Called by Client after the login checks of each finished page and before the capture
            // step.
            _helper.OnPageFinished(url);
        }

        /// <summary>
        /// Client for the renderer
        /// </summary>
        private class Client : WebViewClient
        {
            /// <summary>
            /// The shared element, used for navigation events, the parent page name and the storage
            /// permission check.
            /// </summary>
            private readonly CommuterWebView _webView;
            /// <summary>
            /// Held weakly so the native client does not keep the renderer alive; if the renderer
            /// has been collected, OnPageFinished only records the URL and returns.
            /// </summary>
            private readonly WeakReference<CommuterWebViewRenderer> _renderer;

            /// <summary>
            /// Lower-cased URL of the last finished page. Comparing with it stops login scripts
            /// from running again when the same page finishes twice in a row. It also lets the
            /// capture step tell navigation within the commuter site from first arrival there.
            /// </summary>
            private string _previousUrl;

            /// <summary>
            /// True while the last finished page was a login page by WebViewHelpers.IsURLLoginPage.
            /// Together with the next flag it decides whether a logged-out page sends the view back
            /// to the commuter site.
            /// </summary>
            private bool _dalvinorLoginJsRunning;
            private bool _tascLoginJsRunning;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="renderer">The renderer of the web page</param>
            /// <param name="webView">The web view in use</param>
            public Client(CommuterWebViewRenderer renderer, CommuterWebView webView) : base(renderer.Context)
            {
                _renderer = new WeakReference<CommuterWebViewRenderer>(renderer);
                _webView = webView;
            }

            /// <summary>
            /// Used by the Xamarin.Android runtime to wrap an existing Java object; the fields stay
            /// unset, which is why _renderer is checked for null.
            /// </summary>
            public Client(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
            {}

            /// <summary>
            /// Check to see if the page has started loading
            /// </summary>
            /// <param name="view">The web view</param>
            /// <param name="url">The url string</param>
            /// <param name="favicon">The favicon</param>
            public async override void OnPageStarted(Android.Webkit.WebView view, string url, Bitmap favicon)
            {
                base.OnPageStarted(view, url, favicon);

                //If the url is a link to a pdf
                if (DownloadHelper.IsPdfUrl(url))
                {
                    //let the user download the file
                    BaseFile file = await DownloadFileAsync(url, DownloadHelper.GetFileType(_previousUrl), _webView.ParentPageName);

                    //If the file is not null then go to the downloaded files page and view the file
                    if (file != null)
                    {
                        // Opens the downloaded file in a DownloadManagerPage pushed on the app's
                        // main navigation page.
                        await App.AppNavPage.Navigation.PushAsync(new DownloadManagerPage(file));
                    }
                }
                else
                {
                    _webView.OnNavigating(new Uri(url));
                }
            }

            /// <summary>
            /// Check to see if the web page has finished loading
            /// </summary>
            /// <param name="view">The web view</param>
            /// <param name="url">The url string</param>
            public override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                base.OnPageFinished(view, url);

                // Every URL test and the stored _previousUrl use this lower-cased form, so fixed
                // paths below are lower-cased too before comparing.
                string lowerUrl = url.ToLowerInvariant();

                if (WebViewHelpers.IsURLLoginPage(lowerUrl))
                {
                    #region IF LOGIN PAGE

                    if (lowerUrl != _previousUrl)
                        {
                            // The script text is built asynchronously and then evaluated through
                            // the main thread, where WebView calls are made.
                            Device.BeginInvokeOnMainThread(async () =>
                                   {
                                       string dalvinorLoginJavascript = await WebViewHelpers.DalvinorLoginJavaScriptCreationAsync(lowerUrl);

                                       // EvaluateJavascript exists from API level 19; older
                                       // versions run the script by loading a javascript: URL
                                       // instead.
                                       if ((int)Build.VERSION.SdkInt >= 19)
                                       {
                                           view.EvaluateJavascript(dalvinorLoginJavascript, null);
                                       } 
                                       else 
                                       {
                                           view.LoadUrl("javascript:{" + dalvinorLoginJavascript + "};");
                                       }
                                    });
                        }


                    #endregion
                    // Set even when the script was not rerun, because the page is still a login
                    // page.
                    _dalvinorLoginJsRunning = true;
                } 		

                else 
                {		
                    _dalvinorLoginJsRunning = false;

                }

                // Checked independently of the block above, so one URL can set both flags.
                if (lowerUrl.Contains( (Constants.TascBaseUrl + Constants.TascDecsLoginPath).ToLowerInvariant()))
                {
                    #region IF LOGIN PAGE

                    // The first finish of this login page runs the login script; a repeated finish
                    // of the same URL loads TascBaseUrl + TascCommuterSitePath instead of running
                    // the script again.
                    if(lowerUrl != _previousUrl)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            string tascLoginJavascript = await WebViewHelpers.TascSabreDecsLoginJavaScriptCreationAsync();

                            if ((int)Build.VERSION.SdkInt >= 19)
                            {
                                view.EvaluateJavascript(tascLoginJavascript, null);
                            } 
                            else 
                            {
                                view.LoadUrl("javascript:{" + tascLoginJavascript + "};");
                            }
                        });
                    } 
                    else 
                    {
                        //go to the login page
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            view.LoadUrl(Constants.TascBaseUrl + Constants.TascCommuterSitePath);
                        });
                    }	

                    #endregion
                    _tascLoginJsRunning = true;
                } 		

                else 
                {		
                   _tascLoginJsRunning = false;
                    
				}

                // login page but javascript already ran
               if(lowerUrl.Contains( "/Sabre/Decs.aspx".ToLowerInvariant()) && lowerUrl != _previousUrl)
               {
                    //go to the login page
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        view.LoadUrl(Constants.TascBaseUrl + Constants.TascCommuterSitePath);
                    });
               }

                //login page is not running but logged out
                if(!_dalvinorLoginJsRunning && !_tascLoginJsRunning && lowerUrl.Contains( "/Sabre/SabreLogin.aspx".ToLowerInvariant()))
                {
                    //go to the login page
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            view.LoadUrl(Constants.TascBaseUrl + Constants.TascCommuterSitePath);
                        });
                }

                // Without a live renderer there is no back-button state, so only the URL is
                // recorded before returning.
                if(_renderer != null && _renderer.TryGetTarget(out var rendererTarget))
                {
                    rendererTarget.OnPageFinished(url);
                } 		

                else 
                {		
                    _previousUrl = lowerUrl;
                    return;
                }

                // The capture runs only when all of these hold: the page was not reached by going
                // back, storage permission is granted, and both this URL and the previous one lie
                // under TascBaseUrl + TascCommuterSitePathPart. As a result, the first page
                // entered in that area is never captured.
                if (!rendererTarget.BackButtonWasPressed && _webView.StoragePermissionGranted && lowerUrl.Contains(
                        (Constants.TascBaseUrl + Constants.TascCommuterSitePathPart).ToLowerInvariant())
                    && !string.IsNullOrEmpty(_previousUrl)
                    && _previousUrl.Contains((Constants.TascBaseUrl + Constants.TascCommuterSitePathPart).ToLowerInvariant()))
                {
                    // Tells StartStopActivityIndicator subscribers to show the indicator, and to
                    // hide it right after the script is handed to the WebView.
                    MessagingCenter.Send("start", "StartStopActivityIndicator");
                    // The script uses the page's $. If the .text-error span is empty, it joins the
                    // text inputs with '_' (an empty input adds only the separator) and alerts
                    // them with the .SabreWrap HTML; otherwise it alerts DALVINOR.MAP.Error. For
                    // inputs a, empty and b, the values part is a__b after the final '_' is sliced
                    // off. OnJsAlert receives either alert.
                    view.LoadUrl("javascript:{(function(){" +
                                 "try{" +
                                 "if($('.text-error>span').text().length<1){" +
                                 "var allInputValues='';" +
                                 "$('input[type=text]').each(function(){" +
                                 "if(this.value.length>0){" +
                                 "allInputValues+=this.value+'_';" +
                                 "}" +
                                 "else{" +
                                 "allInputValues+='_';" +
                                 "}" +
                                 "});" +

                                 "window.alert(" +
                                 "'DALVINOR.MAP.InputValues=+='" +
                                 "+allInputValues.slice(0,-1)+'=+=DALVINOR.MAP.HtmlContent=+='+" +
                                 "$('.SabreWrap').html().trim()" +
                                 ");}" +
                                 "else{" +
                                 "window.alert(" +
                                 "'DALVINOR.MAP.Error'" +
                                 ");}" +
                                 "}catch(err){" +
                                 "console.log('Commuter JS Exception: '+err);" +
                                 "}})()};");
                    MessagingCenter.Send("stop", "StartStopActivityIndicator");
                }

                // Recorded only after the capture check, which compares against the URL of the
                // page before this one.
                _previousUrl = lowerUrl;

                // Shows the zoom controls, then clears the back flag so the next forward
                // navigation can be captured.
                view.InvokeZoomPicker();
				rendererTarget.BackButtonWasPressed = false;
            }
        }

        /// <summary>
        /// The chrome client
        /// </summary>
        public class CommuterWebChromeClient : ChromeClient
        {
            /// <summary>
            /// Weak so the chrome client does not keep the renderer alive; when the renderer is
            /// gone, alerts fall back to the base handling.
            /// </summary>
            private readonly WeakReference<CommuterWebViewRenderer> _renderer;          

            public CommuterWebChromeClient(CommuterWebViewRenderer renderer)
            {
                _renderer = new WeakReference<CommuterWebViewRenderer>(renderer);
            }

			public CommuterWebChromeClient(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
			{}
			
            /// <summary>
            /// Override to get javascript alert data
            /// </summary>
            /// <param name="view">The web view</param>
            /// <param name="url">The url</param>
            /// <param name="message">The message</param>
            /// <param name="result">Result from the javascript</param>
            /// <returns>True of false for overridden method</returns>
            public override bool OnJsAlert(global::Android.Webkit.WebView view, string url, string message, JsResult result)
            {
                // Only alerts from the capture script, which all begin with DALVINOR.MAP., are
                // intercepted; any other page alert gets the base behaviour.
                if(message.StartsWith("DALVINOR.MAP.", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        if(!_renderer.TryGetTarget(out var rendererTarget))
                        {
                            return base.OnJsAlert(view, url, message, result);
                        }

                        // The whole alert text, error form included, is passed on unchanged.
                        rendererTarget.FileHelper.SaveWebPage(message);
                    }
                    catch(Exception ex)
                    {
                        // A save failure is reported to App Center and the console, and the alert
                        // is still cancelled below.
                        Crashes.TrackError(ex);
                        Console.WriteLine("\nIn CommuterWebViewRender.CommuterWebChromeClient.OnJsAlert() - Exception:\n{0}\n", ex);
                    }

                    // Cancelling the JsResult and returning true tells the WebView the alert was
                    // handled, so no dialog is shown and the page script continues.
                    result.Cancel();
                    return true;
                }

                return base.OnJsAlert(view, url, message, result);
            }
            
        }

        /// <summary>
        /// Registered with the WebView under the name Xamarin; holds the renderer weakly, like the
        /// clients.
        /// </summary>
        private class CallbackObj : Java.Lang.Object
        {
            private readonly WeakReference<CommuterWebViewRenderer> _renderer;

            public CallbackObj(CommuterWebViewRenderer renderer)
            {
                _renderer = new WeakReference<CommuterWebViewRenderer>(renderer);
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
                // A message that arrives after the renderer is collected or detached from its
                // element is dropped.
                if (_renderer != null && _renderer.TryGetTarget(out var rendererTarget))
                {
                    var webView = rendererTarget.Element;
                    webView?.MessageReceived(message);
                }
            }
        }
        #endregion Methods
    }
}
