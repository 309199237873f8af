using System;
using DALVINOR.MAP.Data.Models;
using Xamarin.Forms;

namespace DALVINOR.MAP.Views.WebViews
{
    /// <summary>
    /// Web view whose platform renderer reports each navigation and finished load by address,
    /// and sets the back action once the native view exists.
    /// </summary>
    public class BaseWebView : WebView
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(nameof(Uri), typeof(Uri), typeof(BaseWebView));

        /// <summary>
        /// The address to load; when it is null the renderer loads Source instead.
        /// </summary>
        public Uri Uri
        {
            get => (Uri)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }

        public bool DisableJavaScript { get; set; }

        /// <summary>
        /// Goes back in the page history; set by the renderer.
        /// </summary>
        public Action BackButtonAction { get; set; }

        /// <summary>
        /// Whether the last back action went back inside the page history.
        /// </summary>
        public bool CanGoBackCheck { get; set; }

        public EventHandler<string> JavaScriptLoadRequested { get; set; }
        public EventHandler<LoadContentEventArgs> LoadFromContentRequested { get; set; }
        public EventHandler<LoadContentEventArgs> LoadContentRequested { get; set; }

        public new event EventHandler<EventArgs<Uri>> Navigating;
        public event EventHandler<EventArgs<Uri>> LoadFinished;
        public event EventHandler<EventArgs<string>> JavaScriptMessageReceived;

        public void OnNavigating(Uri uri)
        {
            Navigating?.Invoke(this, new EventArgs<Uri>(uri));
        }

        public void OnLoadFinished(Uri uri)
        {
            LoadFinished?.Invoke(this, new EventArgs<Uri>(uri));
        }

        /// <summary>
        /// A message the page sent through the JavaScript bridge.
        /// </summary>
        public void MessageReceived(string message)
        {
            JavaScriptMessageReceived?.Invoke(this, new EventArgs<string>(message));
        }

        public class LoadContentEventArgs : EventArgs
        {
            public string BaseUri { get; set; }
            public string Content { get; set; }
        }
    }
}
