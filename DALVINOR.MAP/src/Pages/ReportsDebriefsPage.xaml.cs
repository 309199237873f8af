/*
 * Shows the debriefs index in a web view: the constructor hands this page's popup and web view to
 * the inherited page, and each appearance sets the fixed address.
 */
using System;
using DALVINOR.MAP.Common;
using DALVINOR.MAP.Views.WebViews;
using Xamarin.Forms;
using DALVINOR.MAP.Views;

namespace DALVINOR.MAP.Pages
{
    public partial class ReportsDebriefsPage : WebViewDownloadPage
    {
        public ReportsDebriefsPage()
        {
            // Must run first, because it creates the named XAML controls used on the next lines.
            InitializeComponent();

            ReportsDebriefsWebViewItem.ParentPageName = GetType().Name;
            ActivityPopup = ReportsDebriefsActivityPopup;
            WebViewItem = ReportsDebriefsWebViewItem;
        }

        protected override void OnAppearing()
        {
            ReportsDebriefsWebViewItem.Uri = new Uri("https://www.pilots-portal.example/Indexes/Debriefs");
            base.OnAppearing();
        }
    }
}
