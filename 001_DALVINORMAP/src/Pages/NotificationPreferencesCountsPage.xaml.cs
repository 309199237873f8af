using DALVINOR.MAP.Data.ViewModels;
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
            _vm.OnAppearing(chart.Width);
        }

        void OnManageStorageClicked(object sender, System.EventArgs e)
        {
            _vm.OnManageStorageTapped();
        }
    }
}
