using System;
using System.Linq;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Views;
using DALVINOR.MAP.Views.AccountCheckPinCode_Views;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages
{
    /// <summary>
    /// Asks for the PIN code, by keypad or fingerprint, before the app is used. The keypad is the
    /// portrait or the landscape view, following the page's shape. Shown as the start page it leads
    /// to the Dashboard; shown modally (resume, account settings) it closes itself.
    /// </summary>
    public class AccountCheckPinCodePage : ContentPage
    {
        private readonly AccountCheckPinCodeViewModel _viewModel;
        private readonly AccountCheckPinCodePortraitView _portraitView;
        private readonly AccountCheckPinCodeLandscapeView _landscapeView;

        public AccountCheckPinCodePage()
        {
            Title = "Enter Pin Code";
            _viewModel = new AccountCheckPinCodeViewModel();
            _portraitView = new AccountCheckPinCodePortraitView(this, _viewModel);
            _landscapeView = new AccountCheckPinCodeLandscapeView(this, _viewModel);

            ActivityIndicatorPopupItem = new ActivityIndicatorPopup
            {
                PageContent = this.IsPortrait() ? (View)_portraitView : _landscapeView
            };
            Content = ActivityIndicatorPopupItem;
        }

        /// <summary>
        /// Hosts the keypad view and shows the busy indicator over it.
        /// </summary>
        public ActivityIndicatorPopup ActivityIndicatorPopupItem { get; }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            SizeChanged += OnSizeChanged;
            _viewModel.ClearEnteredPinCode();

            var generalSettings = await App.GeneralSettingsRepo.GetAsync();
            _viewModel.FingerprintIsEnabled = generalSettings.EnableFingerprintAuthentication && await CrossFingerprint.Current.IsAvailableAsync();
            if (_viewModel.FingerprintIsEnabled)
            {
                await AuthenticateFingerPrintAsync();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            SizeChanged -= OnSizeChanged;
        }

        /// <summary>
        /// A PIN page must be passed: back does nothing.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            View keypad = Width >= Height ? (View)_landscapeView : _portraitView;
            if (ActivityIndicatorPopupItem.PageContent != keypad)
            {
                ActivityIndicatorPopupItem.PageContent = keypad;
            }
        }

        public async Task AuthenticateFingerPrintAsync()
        {
            var request = new AuthenticationRequestConfiguration("DALVINOR Mobile", "Confirm your fingerprint to sign in.");
            var result = await CrossFingerprint.Current.AuthenticateAsync(request);
            if (result.Authenticated)
            {
                await OnSuccessfulAuthAsync("Fingerprint", ElementType.TapGestureRecognizer);
            }
        }

        /// <summary>
        /// Signs the user in: records the login, then closes the modal PIN page or shows the
        /// Dashboard.
        /// </summary>
        public async Task OnSuccessfulAuthAsync(string styleId, ElementType elementType)
        {
            App.LoggedIn = true;
            await TrackingEventHelper.SaveTrackingEventAsync(GetType().Name, styleId, elementType, "Login");
            ActivityIndicatorPopupItem.DismissPopup();

            if (Navigation.ModalStack.Any(page => page == this || page == Parent))
            {
                await Navigation.PopModalAsync();
            }
            else
            {
                MessagingCenter.Send(new NavMessage { Page = "Dashboard", ViewType = NavMessage.Type.NewNavigation }, "Dashboard");
            }
        }
    }
}
