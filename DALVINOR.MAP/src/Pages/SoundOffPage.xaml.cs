using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SoundOffPage : WebViewDownloadPage
    {
        public SoundOffPage()
        {
            InitializeComponent();

            SoundOffWebViewItem.ParentPageName = GetType().Name;
            ActivityPopup = SoundOffActivityPopup;
            WebViewItem = SoundOffWebViewItem;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            SoundOffWebViewItem.Uri = new Uri(Constants.SecureProtocol + Constants.DALVINORSoundOff);
        }
    }
}
