using System;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlightProfileDetailsPage : ContentPage
    {
        private readonly FlightProfileDetailsPageViewModel _viewModel;

        /// <summary>
        /// A new profile.
        /// </summary>
        public FlightProfileDetailsPage() : this(null)
        {
        }

        public FlightProfileDetailsPage(Profile profile)
        {
            BindingContext = _viewModel = new FlightProfileDetailsPageViewModel(profile);
            InitializeComponent();
        }

        private async void OnSave(object sender, EventArgs e)
        {
            if (!_viewModel.CanSaveProfile)
            {
                await DisplayAlert("ERROR", _viewModel.ValidationErrors, "OK");
                return;
            }

            Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());
            await _viewModel.SaveProfileAsync();
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
            await Navigation.PopAsync();
        }

        private async void OnDelete(object sender, EventArgs e)
        {
            await _viewModel.DeleteProfileAsync();
            await Navigation.PopAsync();
        }

        private async void OnCancel(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
