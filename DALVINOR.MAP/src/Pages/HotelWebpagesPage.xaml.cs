/*
 * Shows the hotel webpages site in the shared download-capable web view page, setting a fixed
 * address every time the page appears.
 */
using System;
using DALVINOR.MAP.Views.WebViews;

using Xamarin.Forms;

namespace DALVINOR.MAP.Pages
{
    public partial class HotelWebpagesPage : WebViewDownloadPage
    {
        public HotelWebpagesPage() : base()
        {
            InitializeComponent();

            // InitializeComponent must run first because it creates the XAML elements that are
            // handed to the base class's ActivityPopup and WebViewItem.
            HotelWebpagesWebViewItem.ParentPageName = GetType().Name;
            ActivityPopup = HotelWebpagesActivityPopup;
            WebViewItem = HotelWebpagesWebViewItem;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The address is reassigned on each appearance, not once in the constructor.
            HotelWebpagesWebViewItem.Uri = new Uri("https://www.union-portal.example/Committees/Hotel/Hotel-Webpages");
        }
    }
}
