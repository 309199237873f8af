using System;
using DALVINOR.MAP.Common;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Helpers.Controls;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
    public partial class AccountSettingsPage : ContentPage
    {
        private readonly AccountSettingsViewModel _viewModel;
        private bool _skipFirstFocus;
        public Action OnPageDisappearingAction { get; }

        public AccountSettingsPage()
        {
            InitializeComponent();

            // Exposed so other code can force the passwords hidden again and reset the reveal
            // switch.
            OnPageDisappearingAction = () =>
            {
                ShowPasswordSwitch.IsToggled = false;
                ChangeIsPassword(true);
            };

            _viewModel = new AccountSettingsViewModel();
            BindingContext = _viewModel;

            // Shows the busy popup as soon as the page is built; OnAppearing dismisses it after
            // the account is loaded.
            Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowIndicatorPopup(); });
        }

#if false // another app's OnAppearing, left out of the build (README, "Not built here")
        protected override async void OnAppearing()
        {
            EmployeeNumber.ExtendedEntryAction = ExtendedEntryAction.AccountSettingsLookup;
            await _viewModel.Load();
            base.OnAppearing();

            // Cleared before the account check so that, with no current account (index -1), typing
            // still auto-advances between entries.
            _skipFirstFocus = false;
            // Subscribed on every appearance and removed in OnDisappearing, so the handler is
            // never attached twice.
            SizeChanged += OnSizeChanged;

            Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });

        #region PIN
            // With no selected account there is nothing to prefill and no feature record to
            // create, so the rest of the method is skipped.
            if (AccountHelper.Instance.CurrentAccountIndex == -1)
            {
                Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
                return;
            }

            EmployeeNumber.Text = AccountHelper.Instance.Login.EmployeeNumber;
            // The PIN entries are locked once an existing account's PIN is shown; they stay
            // editable only when no account is selected.
            PinCode.IsEnabled = false;
            ConfirmPinCode.IsEnabled = false;

            PinCode.Text = AccountHelper.Instance.CurrentAccount.Pin;
            ConfirmPinCode.Text = AccountHelper.Instance.CurrentAccount.Pin;
            PinCodeTimeoutSwitch.IsToggled = AccountHelper.Instance.CurrentAccount.PinTimeout;

            _viewModel.Account.UseFingerPrint = AccountHelper.Instance.Login.UseFingerPrint;
            AccountHelper.Instance.CurrentAccount.UseFingerPrint = AccountHelper.Instance.Login.UseFingerPrint;
            AccountHelper.Instance.CurrentAccount.UseAlternateUsername =
                AccountHelper.Instance.Login.UseAlternateUsername;

            // Set only after the stored employee number and PIN are written into the entries, so
            // those writes do not move focus; the early return above leaves it false.
            _skipFirstFocus = true;

            var accountFeatureObj = await _viewModel.GetAccountFeature();
            var downloadForm = await _viewModel.GetAgencyAssignedFeature();
            if (accountFeatureObj == null) return;


            // An empty Id means no stored feature record exists yet; every feature is switched on
            // before the record is created below.
            if (accountFeatureObj != null && accountFeatureObj.Id == Guid.Empty)
            {
                accountFeatureObj.AptCondition = true;
                accountFeatureObj.MarketingMaterials = true;
                accountFeatureObj.MstrOfCapn = true;
                accountFeatureObj.IntrntExprnc = true;
                accountFeatureObj.BgrndChk = true;
                accountFeatureObj.RepInstmnt = true;
                accountFeatureObj.EquipmentLst = true;
                accountFeatureObj.MgmtExecCnfrmtn = true;
                accountFeatureObj.TchSpprt = true;
                accountFeatureObj.LocksmthCrdntls = true;
                accountFeatureObj.FrmDwnlds = true;
                accountFeatureObj.CntntBlog = true;
                accountFeatureObj.LndLrd = true;
            }

            // A non-empty assigned form id turns on FrmDwnlds whatever the stored record held.
            if (downloadForm != null && downloadForm != Guid.Empty)
            {
                accountFeatureObj.FrmDwnlds = true;
            }
            #endregion

            // Runs after both feature branches, so IntrntExprnc is always saved as false, even
            // when the defaults block just set it to true.
            accountFeatureObj.IntrntExprnc = false;

            await _viewModel.CreateAccountFeature(accountFeatureObj);


        }
#endif

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            SizeChanged -= OnSizeChanged;

            ChangeIsPassword(true);

            Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
        }

        private void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            // Entry widths follow the page width, e.g. a 400-unit page gives 160 for the main
            // entries and 120 for the PIN entries.
            var mainWidthRequested = Width * 0.4;
            var pinWidthRequested = Width * 0.3;

            EmployeeNumber.WidthRequest = mainWidthRequested;
            DalvinorPassword.WidthRequest = mainWidthRequested;
            DecPassword.WidthRequest = mainWidthRequested;
            ResPassword.WidthRequest = mainWidthRequested;

            PinCode.WidthRequest = pinWidthRequested;
            ConfirmPinCode.WidthRequest = pinWidthRequested;
        }

        // Autofocus to Dalvinor/Dec/Sabre/Res entry box on when employee number
        // has been completely typed (6 characters.)
        private void OnEmpNumTextChanged(object sender, TextChangedEventArgs e)
        {
            // Moves focus only when the text is exactly 6 characters long, so typing a 7th
            // character does not jump again.
            if (!_skipFirstFocus && e.NewTextValue.Length > 0 && EmployeeNumber != null && DalvinorPassword != null &&
                e.NewTextValue.Length == 6)
            {
                DalvinorPassword.Focus();
            }
        }

        // Autofocus to confirm pin entry box on when PinCode
        // has been completely typed (4 characters.)
        private void OnPinCodeTextChanged(object sender, TextChangedEventArgs e)
        {
            // A 4-digit PIN in the first box moves to the confirm box; a 4-digit confirm PIN
            // closes the keyboard.
            if (!_skipFirstFocus && e.NewTextValue.Length == 4 && PinCode != null && ConfirmPinCode != null)
                if ((Entry) sender == PinCode)
                    ConfirmPinCode.Focus();
                else
                    ConfirmPinCode.Unfocus();
        }

        private async void OnPinTimeoutCellTapped(object sender, EventArgs e)
        {
            await DisplayAlert("INFO",
                "Enabling the App Lock Delay feature will allow you to leave/dismiss the application and then come back to it in 5 minutes or less without being asked to enter in your Pin Code again.",
                "OK");
        }

        private async void OnSaveClicked(object sender, EventArgs e)
        {

            var title = string.Empty;
            var msg = string.Empty;
            var resultBtn = string.Empty;

            Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowIndicatorPopup(); });
            ((Button) sender).IsEnabled = false;
            ClearButton.IsEnabled = false;
            CancelButton.IsEnabled = false;

            // Async login validation runs only when the synchronous check passes, so
            // ValidationErrors comes from whichever check failed.
            var isValid = _viewModel.CanSaveAccountSettings;

            // Validate first before saving
            if (isValid) isValid = await _viewModel.ValidateLoginInfoAsync();

            // Check if it passes validation
            if (isValid)
            {
                await _viewModel.SaveAccountAsync();
                ((Button) sender).IsEnabled = true;
                ClearButton.IsEnabled = true;
                CancelButton.IsEnabled = true;
                Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
                title = "SUCCESS";
                msg = "Account changes saved.";
                resultBtn = "OK";
            }
            else
            {
                ((Button) sender).IsEnabled = true;
                ClearButton.IsEnabled = true;
                CancelButton.IsEnabled = true;
                EmployeeNumber.Focus();
                Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
                title = "ERROR";
                msg = _viewModel.ValidationErrors;
                resultBtn = "Retry";
            }

            await DisplayAlert(title, msg, resultBtn);
        }

        private void OnClearClicked(object sender, EventArgs e)
        {
            EmployeeNumber.Text = string.Empty;

            DalvinorPassword.Text = string.Empty;
            DecPassword.Text = string.Empty;
            ResPassword.Text = string.Empty;

            PinCode.Text = string.Empty;
            ConfirmPinCode.Text = string.Empty;

            // Resets the timeout through the view model rather than the switch, so the binding
            // keeps both in step.
            _viewModel.PinCodeTimeout = false;
        }

        private async void OnCancel(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private void OnShowPasswordSwitchToogled(object sender, EventArgs e)
        {
            // Passwords are not revealed here; the PIN check page is pushed as a modal and is
            // expected to reveal them when it succeeds.
            if (ShowPasswordSwitch.IsToggled)
                MessagingCenter.Send(new NavMessage
                    {Page = "CheckPinCode", ViewType = NavMessage.Type.PushModalAsync}, "Account");
            else
                ChangeIsPassword(true);
        }

        /// <summary>
        /// Covers every secret entry, including the PIN boxes, so one call hides or shows them all
        /// together.
        /// </summary>
        private void ChangeIsPassword(bool isPassword)
        {
            DalvinorPassword.IsPassword = isPassword;
            DecPassword.IsPassword = isPassword;
            ResPassword.IsPassword = isPassword;
            PinCode.IsPassword = isPassword;
            ConfirmPinCode.IsPassword = isPassword;
        }
    }
}
