/*
 * Landscape PIN-check screen that forwards user input to a view model and its host page. Clear and
 * reset act on the view model; a confirmed reset also wipes the cached inbox data and sends a
 * navigation message to the setup page. A fingerprint tap plays a short shrink-and-restore
 * animation and asks the host page to authenticate. When the entry holds four characters, the view
 * model checks the passcode and, on success, the host page completes sign-in.
 */
using System;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Views.AccountCheckPinCode_Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountCheckPinCodeLandscapeView : ContentView
    {
        private readonly AccountCheckPinCodeViewModel _viewModel;
        private readonly AccountCheckPinCodePage _parentPage;
        /// <summary>
        /// Static, so it is shared by every instance; it is set only while still null, so the first
        /// parent page's type name sticks for the process.
        /// </summary>
        private static string _parentPageName;

        public AccountCheckPinCodeLandscapeView(AccountCheckPinCodePage parentPage,
            AccountCheckPinCodeViewModel viewModel)
        {
            InitializeComponent();

            _parentPage = _parentPage ?? parentPage;
            _parentPageName = _parentPageName ?? parentPage.GetType().Name;

            var currentViewModel = _viewModel ?? viewModel;
            BindingContext = currentViewModel;
            _viewModel = currentViewModel;
        }
        private void OnClearClicked(object sender, EventArgs e)
        {
            _viewModel.ClearEnteredPinCode();
        }

        private async void OnResetClicked(object sender, EventArgs e)
        {
            // The busy indicator is shown before the action sheet, and both branches below dismiss
            // it.
            Device.BeginInvokeOnMainThread(() =>
            {
                _parentPage.ActivityIndicatorPopupItem.ShowIndicatorPopup();
            });

            // The partly typed PIN is cleared whether or not the reset is confirmed.
            _viewModel.ClearEnteredPinCode();
            var result = await _parentPage
                .DisplayActionSheet("Reset All Login Information?", "Cancel", "Confirm Reset");

            // The choice is matched against the button's exact text; Cancel or dismissing the
            // sheet takes the else branch.
            if (result == "Confirm Reset")
            {
                await _viewModel.ResetAccountAsync();
                // The cached inbox subscriptions and messages go with the account, as in portrait.
                await new InboxSubscriptionService().ClearInboxSubscriptionCacheAsync();
                await new InboxNotificationMessagesService().ClearNotificationMessagesCacheAsync();
                Device.BeginInvokeOnMainThread(() =>
                {
                    _parentPage.ActivityIndicatorPopupItem.DismissPopup();
                });

                // The "Account" key is the channel a subscriber must listen on to replace
                // navigation with the setup page.
                MessagingCenter.Send(new NavMessage
                {
                    Page = "Setup", ViewType = NavMessage.Type.NewNavigation
                }, "Account");
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _parentPage.ActivityIndicatorPopupItem.DismissPopup();
                });
            }
        }

        private async void OnFingerprintTapped(object sender, EventArgs e)
        {
            var img = (Image) sender;
            // The animation is skipped if the length conversion fails or a ScaleTo is already
            // running, so repeated taps don't stack it.
            if (DisplayHelper.ConvertToAnimationLength(50, out var length) &&
                !img.AnimationIsRunning("ScaleTo"))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await img.ScaleTo(0.75, length, Easing.CubicInOut);
                    await img.ScaleTo(1, length, Easing.CubicInOut);
                });
            }

            // Authentication runs even when the animation is skipped, and it does not wait for the
            // animation.
            await _parentPage.AuthenticateFingerPrintAsync();
        }

        private async void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Only exactly four characters trigger a check; three or five do nothing.
            if (!string.IsNullOrEmpty(e.NewTextValue) && e.NewTextValue.Length == 4)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _parentPage.ActivityIndicatorPopupItem.ShowIndicatorPopup();
                });

                // On failure the callback hides the indicator and shows the error.
                if (await _viewModel.CheckEnteredPasscodeAsync(
                    async (error) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _parentPage.ActivityIndicatorPopupItem.DismissPopup();
                        });

                        await _parentPage.DisplayAlert("ERROR", error, "OK");
                    }))
                {
                    await _parentPage.OnSuccessfulAuthAsync(((Entry) sender).StyleId, ElementType.TextChanged);
                }
            }
        }
    }
}
