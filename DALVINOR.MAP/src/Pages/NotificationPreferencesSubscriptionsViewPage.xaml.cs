using DALVINOR.MAP.Data.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPreferencesSubscriptionsViewPage : ContentPage
    {
        #region Public Methods

        public NotificationPreferencesSubscriptionsViewPage(string employeeNumber)
        {
            // Init
            InitializeComponent();

            // View Model
            BindingContext = _vm = new NotificationPreferencesSubscriptionViewModel(employeeNumber);

            // Caps the list at the full display height so the CollectionView gets a bounded size
            // inside the StackLayout; MainDisplayInfo.Height is in physical pixels, divided by the
            // display density to give device-independent units.
            CollectionView.HeightRequest = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Height / Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloads subscriptions every time the page appears, after the base handler runs.
            _vm.OnAppearing();
        }

        #endregion

        #region Fields

        NotificationPreferencesSubscriptionViewModel _vm;

        #endregion
    }
}
