/*
 * Sets up a WebView client that keeps cookies persistent, sends tel, sms and mailto links to the
 * device's phone, messaging and email handlers, asks the user before going past a certificate
 * error, and logs load errors. Both ShouldOverrideUrlLoading overloads lead into
 * DoShouldOverrideUrlLoading, which subclasses can override. When a link cannot be handed off, the
 * failure is sent through MessagingCenter under "WebViewAlert" as a two-element array holding a
 * title and a text. DownloadFileAsync lets subclasses ask the user before a download and uses the
 * shared _inProgress flag to stop downloads from overlapping.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Net.Http;
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Android.Webkit.WebView;

namespace DALVINOR.MAP.Droid.Helpers
{
    public class BaseCookieWebViewClient : WebViewClient
    {
        /// <summary>
        /// True while DownloadFileAsync waits on its prompt or download, so a second call made in
        /// that time returns null at once.
        /// </summary>
        private bool _inProgress;

        /// <summary>
        /// Set only by the context constructor; it also owns the certificate error dialog.
        /// </summary>
        protected Context Context { get; private set; } = null;

        public BaseCookieWebViewClient(Context context)
        {
            Context = context;
            _inProgress = false;

            CookieManager cookieManager;

            // This is all for persisting cookies
            // Need to call CreateInstance for devices before API lvl 21
            if((int)Build.VERSION.SdkInt < 21)
            {
                // Before API 21 the sync manager has to be created before CookieManager.Instance
                // is used.
                CookieSyncManager.CreateInstance(Context);
                cookieManager = CookieManager.Instance;
            }
            else
            {
                // On API 21+ the manager is taken directly and flushed, which writes cookies held
                // in memory to persistent storage.
                cookieManager = CookieManager.Instance;
                // Required for API lvl 21+
                cookieManager.Flush();
            }

            // Set the cookies for the webview to persistent
            cookieManager.SetAcceptCookie(true);
        }

        /// <summary>
        /// Used by the Android runtime to wrap an existing Java object; Context stays unset.
        /// </summary>
        public BaseCookieWebViewClient(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            // Reapplied at the start of every page, so each page lays out at its viewport width
            // and opens zoomed out to fit the screen.
            view.Settings.UseWideViewPort = true;
            view.Settings.LoadWithOverviewMode = true;
        }

        [System.Obsolete("In Android 7.0+, this has been deprecated and replaced with ShouldOverrideUrlLoading(Android.Webkit.WebView view, IWebResourceRequest request). Keeping this for lower versions.")]
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            // Pre-Android 7.0 path; it parses the string so both overloads reach the same handler.
            return DoShouldOverrideUrlLoading(Android.Net.Uri.Parse(url));
        }

        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            return DoShouldOverrideUrlLoading(request.Url);
        }

        /// <summary>
        /// Returns true when another app takes the link, so the WebView does not load it, and false
        /// when the WebView should load the link itself.
        /// </summary>
        protected virtual bool DoShouldOverrideUrlLoading(Android.Net.Uri uri)
        {
            // A PDF link also opens a pushed PDFWebViewPage, but this step does not set the
            // result: an http or https PDF link still reaches return false below.
            if(DownloadHelper.IsPdfUrl(uri.ToString()))
                Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new PDFWebViewPage(uri.ToString(), true));

            switch(uri.Scheme)
            {
                case "tel":
                    // The dial attempt runs later on the main thread, and true is returned at
                    // once, so a failure shows up only as the alert message.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // SchemeSpecificPart is the text after the scheme, so "tel:123" gives
                        // "123".
                        var sentPhoneCall = await NetworkHelper.ToDevicePhoneAsync(uri.SchemeSpecificPart);

                        if(!sentPhoneCall)
                        {
                            MessagingCenter.Send(new string[] { "ERROR", "This device seems to be unable to make phone calls at this time." }, "WebViewAlert");
                        }
                    });
                    return true;
                case "sms":
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            // Any exception from the launcher is taken to mean the device cannot
                            // send SMS.
                            await Launcher.OpenAsync(uri.ToString());
                        }
                        catch(Exception)
                        {
                            MessagingCenter.Send(new string[] { "ERROR", "This device seems to be unable to send SMS messages at this time." }, "WebViewAlert");
                        }
                    });
                    return true;
                case "mailto":
                    // The URL is decoded first, so an escape such as %20 reaches the helper as a
                    // plain space. This case runs synchronously, unlike tel and sms.
                    var sendEmail = NetworkHelper.FormatAndSendEmailUrl(WebUtility.UrlDecode(uri.ToString()));

                    if(!sendEmail)
                    {
                        MessagingCenter.Send(new string[] { "ERROR", "This device seems to be unable to send emails at this time or an error occurred." }, "WebViewAlert");
                    }

                    return true;
            }

            return false;
        }

        /// <summary>
        /// The load waits until the user picks a button: Continue calls Proceed on the handler and
        /// Cancel calls Cancel.
        /// </summary>
        public override void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error)
        {
            var warningMessage = new AlertDialog.Builder(Context);
            string message;

            // The text depends only on the primary error; any other kind gets the generic message.
            switch(error.PrimaryError)
            {
                case SslErrorType.Untrusted:
                    message = "The certificate authority is not trusted.";
                    break;
                case SslErrorType.Expired:
                    message = "The certificate has expired.";
                    break;
                case SslErrorType.Idmismatch:
                    message = "The certificate Host names mismatch.";
                    break;
                case SslErrorType.Notyetvalid:
                    message = "The certificate is not yet valid.";
                    break;
                case SslErrorType.Invalid:
                    message = "The certificate is invalid.";
                    break;
                case SslErrorType.DateInvalid:
                    message = "The certificate has an invalid date.";
                    break;
                default:
                    message = "The were one or more errors with the certificate.";
                    break;
            }

            message += " If you trust this website you may continue anyway. Do you want to continue?";

            warningMessage.SetTitle("SSL Certificate Error");
            warningMessage.SetMessage(message);
            warningMessage.SetPositiveButton("Continue", (sender, args) => { handler.Proceed(); });
            warningMessage.SetNegativeButton("Cancel", (sender, args) => { handler.Cancel(); });
            warningMessage.Create().Show();
        }

        public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            base.OnReceivedError(view, request, error);
            // Only writes the code, the description and the failing URL to the console; nothing is
            // shown to the user.
            Console.WriteLine("\nIn Droid.BaseCookieWebViewRenderer - Error\nError Code: {0}\nDescription: {1}\nFailing URL: {2}\n", error.ErrorCode, error.DescriptionFormatted.ToString(), request.Url.ToString());
        }

        /// <summary>
        /// Returns the file only when no download is running and the user answers Yes; otherwise it
        /// returns null.
        /// </summary>
        protected async Task<BaseFile> DownloadFileAsync(string url, FileType fileType, string pageName)
        {
            if(!_inProgress)
            {
                _inProgress = true;

                try
                {
                    if(await App.AppNavPage.CurrentPage.DisplayAlert("INFO", "Do you want to download the file?", "Yes", "Cancel"))
                    {
                        var file = await ServiceHelpers.DownloadLinkClickDocumentAsync(url, fileType, pageName);

                        return file;
                    }
                }
                finally
                {
                    // Cleared in finally so that an exception or a declined prompt does not block
                    // later downloads.
                    _inProgress = false;
                }
            }

            return null;
        }
    }
}
