/*
 * Shows a popup while the view model saves the new profile, logs the button press as a tracking
 * event, then asks for navigation to the Dashboard.
 */
using DALVINOR.MAP.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DALVINOR.MAP.Data.Models;

namespace DALVINOR.MAP.Pages
{
    public partial class FlightProfileCreatePage : ContentPage
    {
        private readonly DALVINOR.MAP.Data.ViewModels.FlightProfileCreateViewModel _viewModel;

        public FlightProfileCreatePage()
        {
            // The view model is bound before the XAML loads, so its bindings resolve against it.
            BindingContext = _viewModel = new DALVINOR.MAP.Data.ViewModels.FlightProfileCreateViewModel();
            InitializeComponent();
        }

        private async void OnCreateClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());
            await _viewModel.SaveProfileAsync();
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
            // The sender must be a Button; its StyleId names the tapped element in the event.
            await TrackingEventHelper.SaveTrackingEventAsync(GetType().Name, ((Button)sender).StyleId, ElementType.Button, null);

            // Runs only after saving and tracking finish.
            MessagingCenter.Send(new NavMessage
            {
                Page = "Dashboard",
                ViewType = NavMessage.Type.NewNavigation
            }, "Dashboard");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            
            // Also clears the popup if the page leaves mid-save.
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
        }
    }
}
