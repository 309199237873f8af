/*
 * Lets the user enter a PIN and its confirmation, bound to a view model that validates and saves
 * it. On appearing, both entries are sized to 30% of the page width and the first is focused.
 * Create shows a busy popup, then either saves the PIN, sets the app's login flags and sends a
 * navigation message, or shows the view model's validation errors. Four typed characters move
 * focus from the first entry to the confirmation.
 */
using System;

using DALVINOR.MAP.Data;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Helpers.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AccountCreatePinCodePage : ContentPage
	{
		private AccountCreatePinCodeViewModel _viewModel;

		public AccountCreatePinCodePage()
		{
			InitializeComponent();

			_viewModel = _viewModel ?? new AccountCreatePinCodeViewModel();
			BindingContext = _viewModel;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Sizing runs once here so the entries have widths before any size change fires; the
			// handler ignores its arguments, so nulls are fine. A 400-wide page gives each entry
			// 120.
			OnSizeChanged(null, null);
			// Paired with the removal on disappearing, so repeated appearances never attach the
			// handler twice.
			SizeChanged += OnSizeChanged;
			PinCode.Focus();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			SizeChanged -= OnSizeChanged;
			// Resets the show-password switch so the PIN starts hidden when the page returns.
			ShowPasswordSwitch.IsToggled = false;
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });
        }

		void OnSizeChanged(object sender, EventArgs eventArgs)
		{
			var width = Width * 0.3;
			PinCode.WidthRequest = width;
			ConfirmPinCode.WidthRequest = width;
		}

		async void OnCreateClicked(object sender, EventArgs e)
		{
            Button button = (Button)sender;
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.ShowIndicatorPopup();
            });
            // Each branch dismisses the busy popup before navigating or alerting.
            if (_viewModel.CanSavePin)
			{
				await _viewModel.SavePinCodeAsync();

                App.LoggedIn = true;
                App.PinCodeCreated = true;

                // With a profile the user goes to the dashboard as a new navigation; otherwise
                // profile creation is pushed.
                if (await _viewModel.HasCreatedProfileAsync())
				{
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ActivityPopup.DismissPopup();
                    });

                    await TrackingEventHelper.SaveTrackingEventAsync(this.GetType().Name, button.StyleId, ElementType.Button, "Login");
                    MessagingCenter.Send(new NavMessage { Page = "Dashboard", ViewType = NavMessage.Type.NewNavigation }, "Dashboard");
				}
				else
				{
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ActivityPopup.DismissPopup();
                    });

                    MessagingCenter.Send(new NavMessage { Page = "Create", ViewType = NavMessage.Type.PushAsync }, "FlightProfile");
				}
			}
			else
			{
                Device.BeginInvokeOnMainThread(() =>
                {
                    ActivityPopup.DismissPopup();
                });

                await DisplayAlert("ERROR", _viewModel.ValidationErrors, "Retry");
			}
		}

		void OnClearClicked(object sender, EventArgs e)
		{
			PinCode.Text = string.Empty;
			ConfirmPinCode.Text = string.Empty;
			// Clear also turns the lock delay option back off.
			_viewModel.PinCodeTimeout = false;
			PinCode.Focus();
		}

		void OnTextChanged(object sender, TextChangedEventArgs e)
		{
			// Focus moves only at exactly four characters, so later edits past four do nothing.
			if (e.NewTextValue.Length == 4 && PinCode != null && ConfirmPinCode != null)
			{
				if ((Entry)sender == PinCode)
				{
					ConfirmPinCode.Focus();
				}
				else
				{
					ConfirmPinCode.Unfocus();
				}
			}
		}

		async void OnPinTimeoutCellTapped(object sender, EventArgs e)
		{
			await DisplayAlert("INFO", "Enabling the App Lock Delay feature will allow you to leave/dismiss the application and then come back to it in 5 minutes or less without being asked to enter in your Pin Code again.", "OK");
		}
	}
}
