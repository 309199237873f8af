using DALVINOR.MAP.Data.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages
{
    public partial class NotificationPreferencesCountsPage : ContentPage
    {
        readonly NotificationPreferencesCountsViewModel _vm;

        public NotificationPreferencesCountsPage()
        {
            InitializeComponent();
            BindingContext = _vm = new NotificationPreferencesCountsViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Before its first layout the chart has no width (-1): it then spans the display
            // less the page's padding.
            _vm.OnAppearing(chart.Width > 0 ? chart.Width : DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density - 40);
        }

        void OnManageStorageClicked(object sender, System.EventArgs e)
        {
            _vm.OnManageStorageTapped();
        }
    }
}
