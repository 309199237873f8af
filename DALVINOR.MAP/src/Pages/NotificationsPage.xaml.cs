/*
 * Creates a NotificationsViewModel for the given employee number and binds the page to it. The
 * page forwards its appearing and disappearing events to the view model, and cancels the view
 * model's cancellation token when either snooze picker loses focus.
 */
using DALVINOR.MAP.Data.ViewModels;
using MdView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPage : ContentPage
    {
        private NotificationsViewModel notificationsViewModel;

        public NotificationsPage(string employeeNumber)
        {
            InitializeComponent();
            // The same instance becomes both the binding context and the field, so the handlers
            // below act on the view model the XAML is bound to.
            BindingContext = notificationsViewModel = new NotificationsViewModel(employeeNumber);
            // HeightRequest uses the main display height as reported by Xamarin.Essentials, which
            // is in physical pixels, divided by the display density to give device-independent
            // units.
            CollectionView.HeightRequest = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density;
        }

        private void SnoozeTimePicker_Unfocused(object sender, FocusEventArgs e)
        {
            // Fires when the time picker loses focus, signalling any work observing this token.
            notificationsViewModel.CancelationToken.Cancel();
        }

        private void SnoozeDatePicker_Unfocused(object sender, FocusEventArgs e)
        {
            notificationsViewModel?.CancelationToken?.Cancel();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The base implementation runs before the view model is notified.
            this.notificationsViewModel.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.notificationsViewModel.OnAppearing();
        }
    }
}
