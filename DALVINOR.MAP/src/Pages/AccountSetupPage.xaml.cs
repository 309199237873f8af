/*
 * Code-behind for a Xamarin.Forms page that takes an employee number and two passwords, checks
 * them through AccountSetupViewModel and, on success, saves them and asks for the PIN-creation
 * page via MessagingCenter. The page binds to its view model, focuses the employee number entry
 * when it appears, and moves focus to the password entry once six characters are typed. During a
 * login attempt the activity popup is shown and all inputs and buttons are disabled; both the
 * success and failure branches re-enable them and dismiss the popup.
 */
using System;
using DALVINOR.MAP.Common;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountSetupPage : ContentPage
    {
        private AccountSetupViewModel _viewModel;

        public AccountSetupPage()
        {
            InitializeComponent();

            // The field is still null at this point, so each constructed page gets its own new
            // view model.
            _viewModel = _viewModel ?? new AccountSetupViewModel();

            BindingContext = _viewModel;
            EmployeeNumber.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence);
            // Only non-Android platforms get the extra Cancel toolbar item.
            if (!App.IsAndroid)
            {
                ToolbarItems.Add(new ToolbarItem
                {
                    Text = "Cancel",
                    Priority = 1,
                    Order = ToolbarItemOrder.Default,
                });
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            EmployeeNumber.Focus();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Turns the show-password switch off when leaving the page.
            ShowPasswordSwitch.IsToggled = false;

            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });
        }

        async void OnNextClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.ShowIndicatorPopup();
            });

            ((Button)sender).IsEnabled = false;
            ClearButton.IsEnabled = false;
            EmployeeNumber.IsEnabled = false;
            DalvinorPassword.IsEnabled = false;
            DecPassword.IsEnabled = false;

            // ValidateLoginInfoAsync runs only when CanLogin is true; if CanLogin is false, the
            // code goes straight to the error branch.
            var isSuccess = _viewModel.CanLogin;
            if (isSuccess)
            {
                isSuccess = await _viewModel.ValidateLoginInfoAsync();
            }

            if (isSuccess)
            {
                await _viewModel.SaveLoginAsync();
                ((Button)sender).IsEnabled = true;
                ClearButton.IsEnabled = true;
                EmployeeNumber.IsEnabled = true;
                DalvinorPassword.IsEnabled = true;
                DecPassword.IsEnabled = true;

                Device.BeginInvokeOnMainThread(() =>
                {
                    ActivityPopup.DismissPopup();
                });

                // The "Account" message asks a subscriber to push the CreatePinCode page; this
                // page does not navigate itself.
                MessagingCenter.Send(new NavMessage
                {
                    Page = "CreatePinCode",
                    ViewType = NavMessage.Type.PushAsync,
                }, "Account");
            }
            else
            {
                ((Button)sender).IsEnabled = true;
                ClearButton.IsEnabled = true;
                EmployeeNumber.IsEnabled = true;
                DalvinorPassword.IsEnabled = true;
                DecPassword.IsEnabled = true;
                EmployeeNumber.Focus();

                Device.BeginInvokeOnMainThread(() =>
                {
                    ActivityPopup.DismissPopup();
                });

                // The alert text comes from the view model's ValidationErrors, filled in by the
                // failed check.
                await DisplayAlert("ERROR", _viewModel.ValidationErrors, "Retry");
            }
        }

        void OnClearClicked(object sender, EventArgs e)
        {
            EmployeeNumber.Text = string.Empty;
            DalvinorPassword.Text = string.Empty;
            DecPassword.Text = string.Empty;
            EmployeeNumber.Focus();
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Focus moves only when the new text is exactly six characters long; a seven-character
            // paste does not move it.
            if (e.NewTextValue.Length > 0 && EmployeeNumber != null && DalvinorPassword != null && e.NewTextValue.Length == 6)
                // shift focus to DalvinorPassword Entry
                DalvinorPassword.Focus();
        }
    }
}
