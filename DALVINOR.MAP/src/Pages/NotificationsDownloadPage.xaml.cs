using DALVINOR.MAP.Data.ViewModels;
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages
{
    public partial class NotificationsDownloadPage : ContentPage
    {
        readonly NotificationsDownloadViewModel _vm;

        public NotificationsDownloadPage()
        {
            InitializeComponent();
            BindingContext = _vm = new NotificationsDownloadViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing(progressBar.Width);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _vm.OnDisappearing();
        }
    }
}
