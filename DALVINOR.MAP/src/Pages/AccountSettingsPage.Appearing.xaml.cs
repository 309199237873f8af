/*
 * Runs each time the account settings page appears: applies the size layout and subscribes to size
 * changes, then either calls ChangeIsPassword(false) when the show-password switch is on or loads
 * account info into the entry fields, and finally dismisses the activity popup.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace DALVINOR.MAP.Pages
{
    public partial class AccountSettingsPage : ContentPage
    {
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Applies the layout for the current size before any SizeChanged event arrives.
            OnSizeChanged(null, null);
            SizeChanged += OnSizeChanged;

            if (ShowPasswordSwitch.IsToggled)
            {
                ChangeIsPassword(false);
            }
            else
            {
                await _viewModel.GetAccountInfoAsync();

                // The flag stays raised only while the fields are being filled.
                _skipFirstFocus = true;
                EmployeeNumber.Text = _viewModel.EmployeeNumber;
                DalvinorPassword.Text = _viewModel.DalvinorPassword;
                DecPassword.Text = _viewModel.DecPassword;
                ResPassword.Text = _viewModel.ResPassword;
                PinCode.Text = _viewModel.PinCode;
                // The confirmation matches the loaded PIN.
                ConfirmPinCode.Text = PinCode.Text;
                _viewModel.HasResAccount = !_viewModel.ResPassword.IsNullOrEmpty();
                _skipFirstFocus = false;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });
        }
    }
}
