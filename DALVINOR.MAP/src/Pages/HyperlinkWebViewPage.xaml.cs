/*
 * Shows an address supplied by the caller in the shared download-capable web view page, with its
 * back button hidden.
 */
using System;
using DALVINOR.MAP.Views.WebViews;
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages
{
    public partial class HyperlinkWebViewPage : WebViewDownloadPage
    {
        /// <summary>
        /// This holds the constructor argument until OnAppearing turns it into a Uri.
        /// </summary>
        string _uri { get; set; }

        public HyperlinkWebViewPage(string uri) : base()
        {
            InitializeComponent();
            _uri = uri;

            HyperlinkWebViewItem.ParentPageName = GetType().Name;
            ActivityPopup = HyperlinkActivityPopup;
            WebViewItem = HyperlinkWebViewItem;
            IsBackButtonVisible = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // new Uri throws if the stored string is null or is not a valid absolute address, and
            // that happens on each appearance.
            HyperlinkWebViewItem.Uri = new Uri(_uri);
        }
    }
}
