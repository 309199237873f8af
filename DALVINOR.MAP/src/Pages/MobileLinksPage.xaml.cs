/*
 * Opens the mobile links site in a WebViewDownloadPage. The constructor hands the base class this
 * page's popup and web view, and OnAppearing sets the address after the base class has run.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MobileLinksPage : WebViewDownloadPage
    {
        #region Constructor
        public MobileLinksPage()
        {
            InitializeComponent();
            MobileLinksWebViewItem.ParentPageName = GetType().Name;
            ActivityPopup = MobileLinksActivityPopup;
            WebViewItem = MobileLinksWebViewItem;
        }
        #endregion

        #region Override Methods
        protected override void OnAppearing()
        {
            base.OnAppearing();
            MobileLinksWebViewItem.Uri = new Uri("https://www.union.example/MobileLinks");
        }
        #endregion
    }
}
