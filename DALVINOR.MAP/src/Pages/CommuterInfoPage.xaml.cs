/*
 * Hosts an embedded web view for a commuter flight page and ties its setup and teardown to the
 * page lifecycle. On appearing it shows a busy indicator, checks storage-write permission, checks
 * connectivity and obtains an access token, leaving early if any of these stop it. Only then does
 * it attach size, navigation and messaging handlers and finally set the web view's address.
 * OnDisappearing detaches the same handlers and message subscriptions, so repeated appearances
 * don't stack them. The busy indicator is shown when navigation starts and dismissed when a load
 * finishes or when the web view sends a message.
 */
using System;
using System.Linq;
using Microsoft.AppCenter.Crashes;
using DALVINOR.MAP.Data.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Exception = System.Exception;
using DALVINOR.MAP.Helpers;
using Permissions = Xamarin.Essentials.Permissions;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommuterInfoPage : TascSabrePage
    {
        public CommuterInfoPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            // Always present an indefinite busy indicator when this page appears. This
            // addresses the indefinite indicator not being displayed on Android.
            Device.BeginInvokeOnMainThread(ActivityPopup.ShowIndicatorPopup);
            base.OnAppearing();

            // Determine whether we can prevent access to this page from the embedded browser.
            if (NetworkHelper.PermissionCheckInProgress)
            {
                CommuterWebViewItem.StoragePermissionGranted = false;
                await Navigation.PopAsync();
                return;
            }

            // Any failure during the permission check is reported to Crashes and treated as
            // permission not granted, so appearing carries on.
            try
            {
                var webViewItem = this.CommuterWebViewItem;                

                var permissionStatus =
                    await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>();

                webViewItem.StoragePermissionGranted = permissionStatus;
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
                this.CommuterWebViewItem.StoragePermissionGranted = false;
            }

            // When offline, the alert is shown and the page pops; the return skips the token
            // request and never sets the web view address.
            if (!App.IsConnected)
            {
                await DisplayAlert("ERROR",
                    "Unable to browse due to detected network connectivity issues.",
                    "OK");
                await Navigation.PopAsync();
                return;
            }

            // Will fetch the token if necessary.
            var accessToken = await AcquireSabreAccessTokenAsync(App.CookieContainer);
                
            // If no token is obtained, the method returns before any handler is attached or any
            // address is set, so nothing loads.
            if (!accessToken) return;

            SizeChanged += OnSizeChanged; // Event has not been fired yet - fired after resizing window after "this" is rendered.
            OnSizeChanged(null, null); // Event has been fired already, so we must call our callback

            CommuterWebViewItem.Navigating += OnNavigating;
            CommuterWebViewItem.LoadFinished += OnLoadFinished;

            // Unsubscribing first keeps a second OnAppearing without an OnDisappearing in between
            // from registering a duplicate handler.
            MessagingCenter.Unsubscribe<string[]>(
                this,
                "WebViewAlert");
            MessagingCenter.Subscribe<string[]>(
                this,
                "WebViewAlert",
                strings =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Element 0 is used as the alert title and element 1 as its message; a
                        // null array skips the alert but still dismisses the indicator.
                        if (strings != null)
                            await DisplayAlert(strings[0], strings[1], "OK");
                        ActivityPopup.DismissPopup();
                    });
                });

            MessagingCenter.Unsubscribe<string>(
                this,
                "StartStopActivityIndicator");
            MessagingCenter.Subscribe<string>(
                this,
                "StartStopActivityIndicator",
                (startStopString) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Only "start", in any letter case, shows the indicator; every other
                        // string, such as "stop" or "", dismisses it.
                        if (startStopString.ToLowerInvariant() == "start")
                        {
                            ActivityPopup.ShowIndicatorPopup();
                        }
                        else
                        {
                            ActivityPopup.DismissPopup();
                        }
                    });
                });

            if (!App.IsAndroid)
            {

                // The Back item is never removed in OnDisappearing, so this check stops each later
                // appearance from adding another copy.
                if (ToolbarItems.All(toolbarItem => toolbarItem.Text != "Back"))
                {
                    ToolbarItems.Add(new ToolbarItem
                    {
                        Text = "Back",
                        Priority = 1,
                        Order = ToolbarItemOrder.Default,
                        Command = new Command(CommuterWebViewItem.BackButtonAction)
                    });
                }
            }

            // Setting the address last means Navigating and LoadFinished are already attached, so
            // the first load shows and then dismisses the indicator.
            CommuterWebViewItem.Uri = new Uri(Constants.TascBaseUrl + "/Sabre/QuickFltMobile.aspx");

        }

        /// <summary>
        /// Runs the web view's back action first, then returns CanGoBackCheck; true tells
        /// Xamarin.Forms the press was handled, while false lets the default back handling run.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            CommuterWebViewItem.BackButtonAction?.Invoke();
            return CommuterWebViewItem.CanGoBackCheck;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            SizeChanged -= OnSizeChanged;

            CommuterWebViewItem.Navigating -= OnNavigating;
            CommuterWebViewItem.LoadFinished -= OnLoadFinished;

            MessagingCenter.Unsubscribe<string[]>(
                this,
                "WebViewAlert");

            MessagingCenter.Unsubscribe<string>(
                this,
                "StartStopActivityIndicator");

            // When leaving the page, always make sure we dismiss the indefinite busy
            // indicator. This addresses the indefinite indicator not disappearing
            // on Android.
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
        }

        /// <summary>
        /// Copies the page's current size into the web view's size requests so it fills the page.
        /// </summary>
        private void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            CommuterWebViewItem.HeightRequest = Height;
            CommuterWebViewItem.WidthRequest = Width;
        }

        private void OnNavigating(object sender, EventArgs<Uri> args)
        {
            Device.BeginInvokeOnMainThread(ActivityPopup.ShowIndicatorPopup);
        }

        private void OnLoadFinished(object sender, EventArgs<Uri> args)
        {
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
        }
    }
}
