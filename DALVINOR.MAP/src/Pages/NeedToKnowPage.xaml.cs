/*
 * Opens the member "need to know" site in a WebViewDownloadPage. The constructor passes the base
 * class its popup and web view, and the address is set after the base OnAppearing returns.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NeedToKnowPage : WebViewDownloadPage
    {
        #region Constructor
        public NeedToKnowPage()
        {
            InitializeComponent();
            NeedToKnowWebItem.ParentPageName = GetType().Name;
            ActivityPopup = NeedToKnowActivityPopup;
            WebViewItem = NeedToKnowWebItem;
        }
        #endregion

        #region Override Methods
        protected override void OnAppearing()
        {
            base.OnAppearing();
            NeedToKnowWebItem.Uri = new Uri("https://www.union.example/MemberHome/mid/2993");
        }
        #endregion
    }
}
