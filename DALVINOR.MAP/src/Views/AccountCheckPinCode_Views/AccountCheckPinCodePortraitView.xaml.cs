using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Effects;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Pages;
using DALVINOR.MAP.Infrastructure.Services;

using DALVINOR.MAP;
using System;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Data.Models;

namespace DALVINOR.MAP.Views.AccountCheckPinCode_Views
{
    public partial class AccountCheckPinCodePortraitView : ContentView
    {
        // read-only references to view model, parentPage, and local data services
        // made readonly since we don't need them to be modified (always point to the same data)
        readonly AccountCheckPinCodeViewModel _viewModel;
        readonly AccountCheckPinCodePage _parentPage;
        readonly InboxNotificationMessagesService _notificationLocalStore = new InboxNotificationMessagesService();
        readonly InboxSubscriptionService _subscriptionLocalStore = new InboxSubscriptionService();

        // made static and default to null since we only need one record / instance of it
        static string _parentPageName = null;

        public AccountCheckPinCodePortraitView(AccountCheckPinCodePage parentPage, AccountCheckPinCodeViewModel viewModel)
        {
            // initialize the component
            InitializeComponent();

            // make sure the parentPage and viewModel are set/assigned
            _parentPage = _parentPage ?? parentPage;
            // Static and filled only once, so every later instance keeps the type name of the
            // first parent page it was given.
            _parentPageName = _parentPageName ?? parentPage.GetType().Name;
            // The readonly fields are still null inside the constructor, so these assignments
            // always take the arguments.
            _viewModel = _viewModel ?? viewModel;

            // assign the viewModel as the BindingContext to run the viewModel/view binding
            BindingContext = _viewModel;

            // create a reset button to attach to the parentPage
            var resetButton = new ToolbarItem
            {
                Text = "Reset",
                Order = ToolbarItemOrder.Secondary,
                Priority = 0
            };

            // attach the on-click event to the button
            resetButton.Clicked += OnResetClicked;

            // add the item to the parentPage
            parentPage.ToolbarItems.Add(resetButton);
        }

        /// <summary>
        /// The Clear button is enabled only by its length trigger, so this runs only when the entry
        /// has text.
        /// </summary>
        void OnClearClicked(object sender, EventArgs e)
        {
            // clear entered PIN code from view model
            _viewModel.ClearEnteredPinCode();
        }

        async void OnResetClicked(object sender, EventArgs e)
        {
            // begin the process to show the loading ActivityIndicator modal view
            Device.BeginInvokeOnMainThread(() =>
            {
                _parentPage.ActivityIndicatorPopupItem.ShowIndicatorPopup();

            });
            // clear entered PIN code from view model
            _viewModel.ClearEnteredPinCode();
            // The indicator is already shown while the sheet is open. Both branches below dismiss
            // it.
            var response = await _parentPage.DisplayActionSheet("Reset All Login Information?", "Cancel", "Confirm Reset");
            // Only the exact "Confirm Reset" text resets. Cancel, or closing the sheet, returns
            // something else and falls to the dismiss-only branch.
            if (response == "Confirm Reset")
            {
                // reset the account information
                await _viewModel.ResetAccountAsync();

                // clear the local subscription and notifications store
                await _subscriptionLocalStore.ClearInboxSubscriptionCacheAsync();
                // Account details are reset before the cached subscriptions and messages are
                // cleared. Navigation to setup comes last, after the indicator is dismissed.
                await _notificationLocalStore.ClearNotificationMessagesCacheAsync();

                // dismiss the loading ActivityIndicator modal view
                Device.BeginInvokeOnMainThread(() =>
                {
                    _parentPage.ActivityIndicatorPopupItem.DismissPopup();

                });
                // redirect to new setup page
                MessagingCenter.Send(new NavMessage() { Page = "Setup", ViewType = NavMessage.Type.NewNavigation }, "Account");
            }
            else
            {
                // dismiss the loading ActivityIndicator modal view
                Device.BeginInvokeOnMainThread(() =>
                {
                    _parentPage.ActivityIndicatorPopupItem.DismissPopup();

                });
            }
        }

        async void OnFingerprintTapped(object sender, EventArgs e)
        {
            // Assumes this handler is attached only to an Image's tap recognizer.
            var img = (Image)sender;
            // convert animation length
            if (DisplayHelper.ConvertToAnimationLength(50, out uint length))
            {
                // check fingerprint image is not already animating
                if (!img.AnimationIsRunning("ScaleTo"))
                {
                    // animate the fingerprint so user knows it's being clicked
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Shrinks the image to 75% and then restores it, with each half lasting
                        // the converted length.
                        await img.ScaleTo(0.75, length, Easing.CubicInOut);
                        await img.ScaleTo(1, length, Easing.CubicInOut);
                    });
                }
            }
            // attempt finger print authentication
            await _parentPage.AuthenticateFingerPrintAsync();
        }

        async void OnPortraitTextChanged(object sender, TextChangedEventArgs e)
        {
            // Verification runs only when the masked text reaches exactly four characters. The
            // keypad triggers disable every digit button at length four, so the entry cannot grow
            // past it.
            if (!string.IsNullOrEmpty(e.NewTextValue) && e.NewTextValue.Length == 4)
            {
                // begin the process to show the loading ActivityIndicator modal view
                Device.BeginInvokeOnMainThread(() =>
                {
                    _parentPage.ActivityIndicatorPopupItem.ShowIndicatorPopup();

                });
                // The error callback dismisses the indicator before awaiting the alert, so the
                // alert is not covered by the popup. This handler does not dismiss the indicator
                // on success.
                if (await _viewModel.CheckEnteredPasscodeAsync(async (string error) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _parentPage.ActivityIndicatorPopupItem.DismissPopup();

                    });
                    await _parentPage.DisplayAlert("ERROR", error, "OK");
                }))
                {
                    // navigate to the notification, inbox, notes, or home page screens
                    await _parentPage.OnSuccessfulAuthAsync(((Entry)sender).StyleId, ElementType.TextChanged);
                }
            }

        }
    }
}
