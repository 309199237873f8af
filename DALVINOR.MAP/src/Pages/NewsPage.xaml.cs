/*
 * Shows a news web page by passing its XAML web view and activity popup to the WebViewDownloadPage
 * base and setting the news address each time the page appears.
 */
using DALVINOR.MAP.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsPage : WebViewDownloadPage
    {
        
        public NewsPage()
        {
            InitializeComponent();

            // Tags the web view with this page's type name, here NewsPage.
            NewsWebViewItem.ParentPageName = this.GetType().Name;
            ActivityPopup = NewsActivityPopup;
            WebViewItem = NewsWebViewItem;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            NewsWebViewItem.Uri = new Uri("https://www.members.example/MobileNews");
        }

        
    }
}
