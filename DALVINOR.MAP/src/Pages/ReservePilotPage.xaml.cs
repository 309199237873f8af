/*
 * Shows the reserve pilot site in a web view, handing the page's popup and web view to the
 * inherited page and setting the address from Constants after the base appearance logic.
 */
using System;
using DALVINOR.MAP.Common;
using DALVINOR.MAP.Views.WebViews;
using Xamarin.Forms;
using DALVINOR.MAP.Views;

namespace DALVINOR.MAP.Pages
{
    public partial class ReservePilotPage : WebViewDownloadPage
    {
        public ReservePilotPage()
        {
            // Creates the named XAML controls referenced below.
            InitializeComponent();

            ReservePilotWebItem.ParentPageName = GetType().Name;
            ActivityPopup = ReservePilotActivityPopup;
            WebViewItem = ReservePilotWebItem;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ReservePilotWebItem.Uri = new Uri(Constants.DalvinorReserveUrl);
        }
    }
}
