/*
 * Displays an operational report in a web view: the constructor hands its XAML popup and web view
 * to the download-page base class, and each appearance sets the report address.
 */
using DALVINOR.MAP.Views.WebViews;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OperationalReportPage : WebViewDownloadPage
    {
        public OperationalReportPage()
        {
            // Must run first, since the named XAML elements used below stay null until it creates
            // them.
            InitializeComponent();
            OperationalReportWebViewItem.ParentPageName = GetType().Name;
            ActivityPopup = OperationalReportActivityPopup;
            WebViewItem = OperationalReportWebViewItem;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs after the base handling on every appearance, so the address is reassigned each
            // time the page comes into view.
            OperationalReportWebViewItem.Uri = new Uri("https://www.member-portal.example/Services/Operational-Report");
        }
    }
}
