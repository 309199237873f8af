/*
 * Three Xamarin.Forms renderers put custom web view elements on screen as Android WebViews, and a
 * notification factory turns push data into app notifications and posts them. Each renderer builds
 * its native WebView once through a shared WebViewHelper, then uses that helper for binding,
 * sizing and page-finished handling. Each renderer's nested Client reports page starts to the
 * element and reaches the renderer through a weak reference when a page finishes. The factory
 * reduces a Firebase RemoteMessage or a Bundle to a string dictionary and picks a notification
 * kind by testing the payload type, remote tags, emergency tags, broadcast tags and then an
 * explicit type string, in that order. CreateLocalNotification writes the type and id under the
 * same extra keys that Create reads, so a launch intent's Bundle can be fed back through the
 * Bundle path.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using AndroidX.Core.App;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.HotelSurvey;
using DALVINOR.MAP.Droid.Helpers;
using DALVINOR.MAP.Droid.Renderer;
using DALVINOR.MAP.Infrastructure;
using DALVINOR.MAP.Infrastructure.Repositories;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.NotificationManager.Client;
using DALVINOR.MAP.Views.WebViews;
using Firebase.Messaging;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(WebArchiveWebView), typeof(WebArchiveWebViewRenderer))]
[assembly: ExportRenderer(typeof(TripInfoWebView), typeof(TripInfoWebViewRenderer))]
[assembly: ExportRenderer(typeof(PlainWebView), typeof(PlainWebViewRenderer))]
namespace DALVINOR.MAP.Droid.Renderer
{
    public partial class WebArchiveWebViewRenderer : ViewRenderer<WebArchiveWebView, Android.Webkit.WebView>
    {
        /// <summary>
        /// Created on the first element change that builds the native control and kept for later
        /// element swaps; binding, unbinding, sizing and page-finished handling all go through it.
        /// </summary>
        private WebViewHelper _helper;

        public WebArchiveWebViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Only the first call that has an element builds the native WebView. Later calls, such as
        /// an element replacement, reuse the existing control and only move the helper's binding
        /// from the old element to the new one.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<WebArchiveWebView> e)
        {
            base.OnElementChanged(e);
            if (Control == null && e.NewElement != null)
            {
                _helper = new WebViewHelper(Element, Context);

                // The Client holds this renderer only weakly, so the native WebView client does
                // not keep the renderer alive.
                var webView = _helper.InitializeWebView(new Client(this, Element), new ChromeClient());

                // The element calls this on a back press. CanGoBackCheck reports whether the
                // WebView used the press: it is true after stepping back in its own history and
                // false when the history is empty, which leaves the back press to the page.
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

                SetNativeControl(webView);
                // Layout parameters are set after SetNativeControl so the WebView fills its parent
                // in both directions.
                webView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            }

            // The old element is unbound before the new one is bound, so handlers left on a
            // replaced element are detached. On the first call OldElement is null.
            _helper.Unbind(e.OldElement);
            _helper.Bind();
        }

        protected override void Dispose(bool disposing)
        {
            // Cleanup runs only on managed disposal while an element is still attached: any load
            // in progress is stopped and the helper is detached before the base class tears down
            // the control.
            if (disposing && Element != null)
            {
                Control?.StopLoading();
                _helper.Unbind(Element);
            }
            base.Dispose(disposing);
        }

        //change the size of the webview parent
        public override Xamarin.Forms.SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            // The platform's own measurement is handed to the helper, which returns the size the
            // parent will use.
            return _helper.GetDesiredSize(
                base.GetDesiredSize(widthConstraint, heightConstraint));
        }

        /// <summary>
        /// Reached only from Client.OnPageFinished, through the weak reference.
        /// </summary>
        private void OnPageFinished(string url)
        {
            _helper.OnPageFinished(url);
        }

        private class Client : BaseCookieWebViewClient
        {
            /// <summary>
            /// Weak so that a Client still referenced by the native WebView does not keep a
            /// disposed renderer from being collected.
            /// </summary>
            private readonly WeakReference<WebArchiveWebViewRenderer> _renderer;
            private readonly WebArchiveWebView _webView;

            public Client(WebArchiveWebViewRenderer renderer, WebArchiveWebView webView) : base(renderer.Context)
            {
                _renderer = new WeakReference<WebArchiveWebViewRenderer>(renderer);
                this._webView = webView;
            }

            //Constructor Legacy//
            public Client(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
            {
            }

            public override void OnPageStarted(Android.Webkit.WebView view, string url, Android.Graphics.Bitmap favicon)
            {
                base.OnPageStarted(view, url, favicon);
                // Every page start, including redirects, is passed to the element as a System.Uri
                // built from the raw url string.
                _webView.OnNavigating(new Uri(url));
            }

            //http or browser url
            protected override bool DoShouldOverrideUrlLoading(Android.Net.Uri uri)
            {
                // The cookie-handling base class is asked first, and a true from it ends the
                // decision before any scheme checks run.
                if (base.DoShouldOverrideUrlLoading(uri))
                {
                    return true;
                }

                // Web links are sent to the device browser.
                if (uri.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase) ||
                    uri.Scheme.Equals("http", StringComparison.OrdinalIgnoreCase))
                {
                    // Being offline only raises an alert through the "WebViewAlert" message. The
                    // launch below is still attempted.
                    if (!App.IsConnected)
                    {
                        MessagingCenter.Send(new string[] { "ERROR", "Unable to browse due to detected network connectivity issues." }, "WebViewAlert");
                    }
                    // Set for every http or https link before the external launch, whether or not
                    // the browser opens.
                    App.SkipPinCheck = true;
                    // The launch is queued on the main thread and not awaited, so this method
                    // returns true at once and the WebView never loads the link itself. A failed
                    // launch is reported later through "WebViewAlert".
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (!await Xamarin.Essentials.Launcher.TryOpenAsync(uri.ToString()))
                        {
                            MessagingCenter.Send(new string[] { "ERROR", "This device seems to be unable to open links in the default browser." }, "WebViewAlert");
                        }
                    });
                    return true;
                }
                else if(uri.Host.Equals("file", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                // Every other scheme and host returns false, which lets the WebView load it in
                // place.
                return false;
            }

            public override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                base.OnPageFinished(view, url);
                // If the renderer has already been collected, the helper's page-finished step is
                // skipped.
                if (_renderer != null && _renderer.TryGetTarget(out WebArchiveWebViewRenderer renderer))
                {
                    renderer.OnPageFinished(url);
                }
            }
        }
    }
}

namespace DALVINOR.MAP.Droid.Renderer
{
    public partial class TripInfoWebViewRenderer : ViewRenderer<TripInfoWebView, Android.Webkit.WebView>
    {
        /// <summary>
        /// Built once together with the native control, as in WebArchiveWebViewRenderer, and reused
        /// across element swaps.
        /// </summary>
        private WebViewHelper _helper;

        public TripInfoWebViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Builds the native WebView only on the first call that has an element and rebinds the
        /// helper on every call.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<TripInfoWebView> e)
        {
            base.OnElementChanged(e);
            if (Control == null && e.NewElement != null)
            {
                _helper = new WebViewHelper(Element, Context);

                var webView = _helper.InitializeWebView(new Client(this, Element), new ChromeClient());

                // A true CanGoBackCheck means the WebView went back in its own history. A false
                // one means there was nothing to go back to.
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

                SetNativeControl(webView);
                webView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            }

            // The binding moves from the old element to the new one. On the first call OldElement
            // is null.
            _helper.Unbind(e.OldElement);
            _helper.Bind();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Control?.StopLoading();
                // The helper is detached only on managed disposal while an element is still set.
                _helper.Unbind(Element);
            }
            base.Dispose(disposing);
        }

        //change the size of the webview parent
        public override Xamarin.Forms.SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            // The helper adjusts the base measurement before it reaches the parent.
            return _helper.GetDesiredSize(
                base.GetDesiredSize(widthConstraint, heightConstraint));
        }

        private void OnPageFinished(string url)
        {
            _helper.OnPageFinished(url);
        }

        private class Client : BaseCookieWebViewClient
        {
            /// <summary>
            /// Weak so the native client cannot keep the renderer alive after disposal.
            /// </summary>
            private readonly WeakReference<TripInfoWebViewRenderer> _renderer;
            private readonly TripInfoWebView _webView;

            public Client(TripInfoWebViewRenderer renderer, TripInfoWebView webView) : base(renderer.Context)
            {
                _renderer = new WeakReference<TripInfoWebViewRenderer>(renderer);
                this._webView = webView;
            }

            //Constructor Legacy//
            public Client(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
            {
            }

            public override void OnPageStarted(Android.Webkit.WebView view, string url, Android.Graphics.Bitmap favicon)
            {
                base.OnPageStarted(view, url, favicon);
                // Every page start is passed to the TripInfoWebView as a System.Uri.
                _webView.OnNavigating(new Uri(url));
            }

            //http or browser url
            protected override bool DoShouldOverrideUrlLoading(Android.Net.Uri uri)
            {
                if (base.DoShouldOverrideUrlLoading(uri))
                {
                    return true;
                }

                // Links to Constants.FakeUrlHost are commands, not navigations. Their path, for
                // example "/abc", is sent as Param of a "RefreshPage" message on
                // "RefreshTripInfo", and the load is cancelled. This check comes before the scheme
                // test, so an https link to that host refreshes the page instead of opening a
                // browser.
                if (uri.Host.Equals(Constants.FakeUrlHost, StringComparison.OrdinalIgnoreCase))
                {
                    MessagingCenter.Send(new RenderMessage() { Command = "RefreshPage", Param = uri.Path }, "RefreshTripInfo");
                    return true;
                }

                // Real web links go to the device browser as in WebArchiveWebViewRenderer. Unlike
                // that client, this one has no "file" host case.
                if (uri.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase) ||
                    uri.Scheme.Equals("http", StringComparison.OrdinalIgnoreCase))
                {
                    if (!App.IsConnected)
                    {
                        MessagingCenter.Send(new string[] { "ERROR", "Unable to browse due to detected network connectivity issues." }, "WebViewAlert");
                    }
                    // Set for every web link handed to the browser, even when the device is
                    // offline.
                    App.SkipPinCheck = true;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (!await Xamarin.Essentials.Launcher.TryOpenAsync(uri.ToString()))
                        {
                            MessagingCenter.Send(new string[] { "ERROR", "This device seems to be unable to open links in the default browser." }, "WebViewAlert");
                        }
                    });
                    return true;
                }

                // Anything else returns false and loads inside the WebView.
                return false;
            }

            public override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                base.OnPageFinished(view, url);
                if (_renderer != null && _renderer.TryGetTarget(out TripInfoWebViewRenderer renderer))
                {
                    renderer.OnPageFinished(url);
                }
            }
        }
    }
}

namespace DALVINOR.MAP.Droid.Renderer
{
    public partial class PlainWebViewRenderer : ViewRenderer<PlainWebView, Android.Webkit.WebView>
    {
        /// <summary>
        /// Set when the native control is first built and used for all later binding and sizing.
        /// </summary>
        private WebViewHelper _helper;

        public PlainWebViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Builds the WebView only on the first call that has an element and moves the helper's
        /// binding on every call.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<PlainWebView> e)
        {
            base.OnElementChanged(e);
            if (Control == null && e.NewElement != null)
            {
                _helper = new WebViewHelper(Element, Context);

                var webView = _helper.InitializeWebView(new Client(this, Element), new ChromeClient());

                // CanGoBackCheck tells the element whether the back press was used for WebView
                // history.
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

                SetNativeControl(webView);
                webView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            }

            // Detaches the replaced element before binding the current one. On the first call
            // OldElement is null.
            _helper.Unbind(e.OldElement);
            _helper.Bind();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                // Stops loading and unbinds only on managed disposal while an element is attached.
                Control?.StopLoading();
                _helper.Unbind(Element);
            }
            base.Dispose(disposing);
        }

        public override Xamarin.Forms.SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            // The helper gets the platform's measurement and returns the size the parent will use.
            return _helper.GetDesiredSize(base.GetDesiredSize(widthConstraint, heightConstraint));
        }

        private void OnPageFinished(string url)
        {
            _helper.OnPageFinished(url);
        }

        /// <summary>
        /// This client does not override DoShouldOverrideUrlLoading, so the cookie base class alone
        /// decides which links stay in the WebView.
        /// </summary>
        private class Client : BaseCookieWebViewClient
        {
            private readonly WeakReference<PlainWebViewRenderer> _renderer;
            private readonly PlainWebView _webView;

            public Client(PlainWebViewRenderer renderer, PlainWebView webView) : base(renderer.Context)
            {
                _renderer = new WeakReference<PlainWebViewRenderer>(renderer);
                this._webView = webView;
            }

            // Constructor Legacy //
            public Client(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
            {
            }

            public override void OnPageStarted(Android.Webkit.WebView view, string url, Android.Graphics.Bitmap favicon)
            {
                base.OnPageStarted(view, url, favicon);
                // Every page start is passed to the PlainWebView element as a System.Uri.
                _webView.OnNavigating(new System.Uri(url));
            }

            public override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                base.OnPageFinished(view, url);
                if (_renderer != null && _renderer.TryGetTarget(out PlainWebViewRenderer renderer))
                {
                    renderer.OnPageFinished(url);
                }
                // The zoom controls are shown each time a page finishes loading.
                view.InvokeZoomPicker();

                if (_renderer != null && _renderer.TryGetTarget(out PlainWebViewRenderer renderer1))
                {
                    renderer1.OnPageFinished(url);
                }
            }
        }
    }
}

namespace DALVINOR.MAP.Droid.Implementations
{
    /// <summary>
    /// Implementing the factory for both RemoteMessage and Bundle lets Firebase pushes and intent
    /// extras reach the same Create logic.
    /// </summary>
    public class NotificationFactory_Android : NotificationFactoryBase,
        INotificationFactory<RemoteMessage>,
        INotificationFactory<Bundle>
    {
        #region	Constants

        private const string TAG = nameof(NotificationFactory_Android);

        #endregion

        #region Interface Injected Services

        private readonly Context _context;
        /// <summary>
        /// Used only for remote and survey notifications, whose id points to a stored record.
        /// </summary>
        private readonly IRemoteNotificationRepository _remoteNotifRepo;

        public NotificationFactory_Android(Context context, IRemoteNotificationRepository remoteNotifRepo)
        {
            _context = context;
            _remoteNotifRepo = remoteNotifRepo;
        }

        #endregion

        #region Interface Implementation

        /// <summary>
        /// Completes synchronously. The message's Data dictionary goes straight to Create.
        /// </summary>
        public BaseNotification CreateAsync(RemoteMessage nativeMessage)
        {
            Log.Info(TAG, "Creating remote notification from RemoteNotification.");

            return Create(nativeMessage.Data);
        }

        public BaseNotification CreateAsync(Bundle bundle)
        {
            Log.Info(TAG, "Creating remote notification from Bundle.");

            IDictionary<string, string> nativeMessage =
                new Dictionary<string, string>();

            // Every bundle key not starting with "google" is copied as a string. KeySet holds each
            // key once, so Add never sees a duplicate.
            foreach (var key in bundle.KeySet())
            {
                if (key.StartsWith("google"))
                    continue;		// Google already sends us a normalized set of notification properties that these servers never use

                var value = bundle.GetString(key);

                nativeMessage.Add(key, value);
            }

            return Create(nativeMessage);
        }

        #endregion

        #region Private Helpers

        /// <summary>
        /// The checks run in a fixed order and the first match wins. A missing tag or type key
        /// defaults to an empty string, so its Contains test is false. Any parse, JSON or lookup
        /// failure is caught and logged, and null is returned.
        /// </summary>
        private BaseNotification Create(IDictionary<string, string> nativeMessage)
        {
            var message = nativeMessage;

            var broadcastTagsText = message.GetValueOrDefault("broadcastTags", string.Empty);

            var emergencyTagsText = message.GetValueOrDefault("emergencyTags", string.Empty);

            var remoteTagsText = message.GetValueOrDefault("remoteTags", string.Empty);

            var payloadType = message.GetValueOrDefault("payloadType", string.Empty);

            var notificationTypeString = message.GetValueOrDefault("notificationTypeString", string.Empty);

            var notificationIdString = message.GetValueOrDefault("notificationIdString", string.Empty);

            BaseNotification notification = null;

            try
            {
                // Matches any payloadType containing "InboxNotification", ignoring case. The send
                // time comes from the "payload" JSON, and the raw JSON is kept in CustomData so
                // CreateLocalNotification can read the message id from it later. A missing "badge"
                // converts to 0.
                if (payloadType.Contains("InboxNotification", StringComparison.InvariantCultureIgnoreCase))
                {
                    string customData = message.GetValueOrDefault("payload");
                    var notif = JsonConvert.DeserializeObject<InboxNotificationInfo>(customData);

                    notification = new RemoteNotification
                    {
                        NotificationType = DALVINOR.MAP.Core.Notifications.NotificationKind.InboxNotification.ToString(),
                        Title = message.GetValueOrDefault("title"),
                        Message = message.GetValueOrDefault("message"),
                        Badge = Convert.ToInt32(message.GetValueOrDefault("badge")),
                        DateSent = notif.CreateDateTime,
                        CustomData = customData,
                        New = true
                    };
                }
                else if (remoteTagsText.Contains("hotelsurvey", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The tracking event starts on the thread pool and is not awaited, so building
                    // the notification goes on at once.
                    var task = Task.Run(() =>
                   DALVINOR.MAP.Helpers.TrackingEventHelper.SaveTrackingEventAsync(TAG, Constants.TrackingEvent.Element.ActivityTracking, ElementType.RemoteTag, "In NotificationFactory_Android remoteTagsText.Contains.HotelTags."));
                    // The "remoteSentOn" value is JSON that supplies SentOn. The same raw text is
                    // also stored as CustomData.
                    var remoteHotalSurvey = RemoteHotelSurvey.FromJson(message.GetValueOrDefault("remoteSentOn"));

                    notification = new RemoteNotification
                    {
                        NotificationType = "Remote",
                        Title = message.GetValueOrDefault("remoteTitle"),
                        Message = message.GetValueOrDefault("remoteMessage"),
                        DateSent = remoteHotalSurvey.SentOn.ToUniversalTime(),
                        Tags = message.GetValueOrDefault("remoteTags"),
                        CustomData = message.GetValueOrDefault("remoteSentOn"),
                        New = true
                    };
                }
                else if (emergencyTagsText.Contains("template:emergency",
                                                        StringComparison.InvariantCultureIgnoreCase))
                {
                    // "emergencySentOn" is read with DateTime.Parse in the current culture and
                    // converted to UTC. A missing or malformed value throws and ends in the catch
                    // below with a null result.
                    notification = new RemoteNotification
                    {
                        NotificationType = "Emergency",
                        Title = message.GetValueOrDefault("emergencyTitle"),
                        Message = message.GetValueOrDefault("emergencyMessage"),
                        DateSent = DateTime.Parse(message.GetValueOrDefault("emergencySentOn")).ToUniversalTime(),
                        Tags = message.GetValueOrDefault("emergencyTags"),
                        CustomData = string.Empty,
                        New = true
                    };
                }
                else if (broadcastTagsText.Contains("template:broadcast",
                                                            StringComparison.InvariantCultureIgnoreCase))
                {
                    // Broadcasts follow the same shape as emergencies, using the
                    // broadcast-prefixed keys.
                    notification = new RemoteNotification
                    {
                        NotificationType = "Broadcast",
                        Title = message.GetValueOrDefault("broadcastTitle"),
                        Message = message.GetValueOrDefault("broadcastMessage"),
                        DateSent = DateTime.Parse(message.GetValueOrDefault("broadcastSentOn")).ToUniversalTime(),
                        Tags = message.GetValueOrDefault("broadcastTags"),
                        CustomData = string.Empty,
                        New = true
                    };
                }
                else
                {
                    // None of the tag or payload markers matched, so the explicit
                    // notificationTypeString decides.
                    if (string.IsNullOrEmpty(notificationTypeString))
                    {
                        if (message.ContainsKey("notificationKind"))
                        {
                            // With no type string but a "notificationKind" key, the kind, the data
                            // and a UTC send time are parsed here. A bad "sentOnDateUtc" throws
                            // and is caught below.
                            var notificationInfo = new DataNotificationInfo()
                            {
                                NotificationKind = message.GetValueOrDefault("notificationKind"),
                                NotificationData = message.GetValueOrDefault("notificationData"),
                                SentOnDateUtc = DateTime.Parse(message.GetValueOrDefault("sentOnDateUtc")).ToUniversalTime()
                            };

                            if (!Enum.TryParse(notificationInfo.NotificationKind, true,
                                out NotificationKind notificationKind))
                                notification = null;
                        }
                    }
                    else if (notificationTypeString == "Hotel")
                    {
                        // "Hotel" is matched exactly, with case. notificationIdString must parse
                        // as an int or int.Parse throws.
                        notification = new LocalHotelSurveyNotification
                        {
                            NotificationId = int.Parse(notificationIdString)
                        };
                    }
                    else if (Enum.TryParse(notificationTypeString, out NotificationTypes notifTypeParse))
                    {
                        switch (notifTypeParse)
                        {
                            case NotificationTypes.RemoteNotification:
                            case NotificationTypes.SurveyNotification:

                                // Blocks on the repository to load the stored notification by its
                                // id.
                                notification = _remoteNotifRepo.GetAsync(int.Parse(notificationIdString)).GetAwaiter().GetResult();
                                break;

                            case NotificationTypes.InboxRefreshNotification:
                                if (message.ContainsKey("notificationData"))
                                {
                                    // When the push carries "notificationData", the refresh
                                    // notification is deserialized from that JSON.
                                    notification = JsonConvert.DeserializeObject<InboxRefreshNotification>(message.GetValueOrDefault("notificationData"));
                                    break;
                                }
                                // Without data, a placeholder refresh notification is built from
                                // the id with "unknown" texts and today's date.
                                notification = new BaseNotification
                                {
                                    Id = int.Parse(notificationIdString),
                                    Message = "unknown",
                                    New = true,
                                    Title = "unknown",
                                    NotificationType = "InboxRefresh",
                                    DateSent = DateTime.Today
                                };
                                break;

                            default:
                                notification = null;
                                break;
                        }
                    }
                    else
                        notification = null;
                }


                if (notification != null)
                {
                    Log.Info(TAG, $"Created notification of type '{notification.GetType().Name}'.");
                }
                else
                {
                    Log.Info(TAG, "Unrecognized notification type. Ignoring...");
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged. The notification stays null, because each
                // branch assigns only after its values parse.
                Log.Error(TAG, "Could not create local notification: ", e.Message);
            }

            return notification;
        }

        #endregion

        #region Additional

        /// <summary>
        /// Builds the app's launch intent, adds type and id extras under the keys Create reads,
        /// strips links from blast messages and posts the notification. Notification.Id is also the
        /// Android notification id, so a later post with the same id replaces the earlier one.
        /// </summary>
        public void CreateLocalNotification(BaseNotification notification)
        {
            Log.Info(TAG, "Creating local notification for " + notification.Title + " (" + notification.NotificationType + ")");

            Intent intent = Android.App.Application.Context.PackageManager
                 .GetLaunchIntentForPackage(Android.App.Application.Context.PackageName);

            // The parse ignores case, so "inboxnotification" maps to InboxNotification. Any type
            // string that does not parse, such as "Emergency", is sent as Other.
            if (!Enum.TryParse(notification.NotificationType, true, out NotificationTypes notificationTypeString))
            {
                notificationTypeString = NotificationTypes.Other;
            }
            intent.PutExtra("notificationTypeString", notificationTypeString.ToString());
            RemoteNotification remoteNotification = notification as RemoteNotification;

            if (remoteNotification != null)
            {
                // For inbox notifications the id extra is the message id taken from the CustomData
                // JSON. For remote ones it is the notification's own Id. Other types get no id
                // extra.
                if (notification.NotificationType == NotificationTypes.InboxNotification.ToString() && remoteNotification.CustomData != null)
                {
                    InboxNotificationInfo notif = JsonConvert.DeserializeObject<InboxNotificationInfo>(remoteNotification.CustomData);
                    intent.PutExtra("notificationIdString", notif.MsgID.ToString());
                }
                else if (notification.NotificationType == NotificationTypes.RemoteNotification.ToString())
                {
                    intent.PutExtra("notificationIdString", notification.Id.ToString());
                }
            }

            // For blast notifications each anchor is replaced by its inner text: "<a
            // href=\"x\">Gate 4</a> changed" becomes "Gate 4 changed". The non-greedy group
            // handles each anchor separately.
            string message = NotificationType.IsBlastNotification(notification.NotificationType) ? Regex.Replace(notification.Message, @"<a [^>]+>(.*?)<\/a>", "$1") : notification.Message;

            // Both the builder and the manager are disposed after Notify returns.
            using (NotificationCompat.Builder builder = NotificationHelpers.CreateNotificationBuilder(_context, intent,
                notificationTypeString, notification.Id, notification.Title, message))
            {
                using (NotificationManagerCompat notificationManager = NotificationManagerCompat.From(_context))
                {
                    notificationManager.Notify(notification.Id, builder.Build());
                }
            }
        }

        /// <summary>
        /// Has no await inside, so the returned task is already completed with Create's result.
        /// </summary>
        public async Task<BaseNotification> Create(RemoteMessage nativeMessage)
        {
            Log.Info(TAG, "Creating remote notification from RemoteMessage.");

            return Create(nativeMessage.Data);
        }

        /// <summary>
        /// Goes through CreateAsync(Bundle) so keys starting with "google" are dropped first.
        /// </summary>
        public async Task<BaseNotification> Create(Bundle nativeMessage)
        {
            Log.Info(TAG, "Creating bundle notification from Bundle.");
            return CreateAsync(nativeMessage);
        }

        /// <summary>
        /// for debugging purpose only: creates a test local notification
        /// </summary>
        public void CreateLocalTestNotification()
        {
            // The notification id is drawn at random from this fixed list.
            int[] rec_locator = new int[]
            {
                300037, 300100, 300151, 300205, 300271, 300349, 300424, 300496, 300565
            };

            // Seeded from a new Guid's hash so that quick repeated calls do not repeat the same
            // sequence.
            Random rnd = new Random(Guid.NewGuid().GetHashCode());

            // The upper bound is exclusive, so index falls between 0 and 8 and always lands inside
            // the list.
            int index = rnd.Next(0, rec_locator.Length);

            // Each rnd.Next(1, 9) in the message yields a digit from 1 to 8.
            var notif = new
            {
                Id = rec_locator[index],
                Title = "Delayed Flight",
                New = true,
                Message = $"2/4 0914 POP{rnd.Next(1, 9)}-POP{rnd.Next(1, 9)} is showing a delayed status.",
                NotificationType = "InboxRefresh",
                DateSent = "2021-07-01T00:00:00Z"
            };


            // The keys feed both the notificationKind path and the explicit type path of Create.
            // With notificationTypeString set to "Other", Create takes the enum-parse branch,
            // where Other reaches the switch's default case.
            Bundle bundle = new Bundle();
            bundle.PutString("notificationKind", notif.NotificationType);
            bundle.PutString("Title", notif.Title);
            bundle.PutString("notificationData", JsonConvert.SerializeObject(notif));
            bundle.PutString("sentOnDateUtc", notif.DateSent);
            bundle.PutString("notificationIdString", notif.Id.ToString());
            bundle.PutString("notificationTypeString", "Other");
            bundle.PutString("msgid", notif.Id.ToString());
            bundle.PutString("title", notif.Title);
            bundle.PutString("message", notif.Title);

            BaseNotification notification = CreateAsync(bundle);
            CreateLocalNotification(notification);
        }
        #endregion
    }
}
