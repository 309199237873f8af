/*
 * Shows a fixed website in a web view, with a busy popup covering each page load. The popup opens
 * in the constructor and closes at the end of OnAppearing, when a load finishes, or when a
 * "WebViewAlert" message arrives. OnAppearing attaches the size, navigation and message handlers,
 * and OnDisappearing detaches all of them.
 */
using System;
using System.Linq;

using Xamarin.Forms;

using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Helpers;


namespace DALVINOR.MAP.Pages
{
    public partial class KnownCrewmemberPage : ContentPage
    {
        public KnownCrewmemberPage()
        {
            InitializeComponent();

            Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());
        }

        protected override async void OnAppearing()
        {
            WebViewItem.Uri = new Uri("http://www.knowncrewmember.org/airports/");

            base.OnAppearing();

            // Passing nulls applies the title and web view size at once, before any SizeChanged
            // fires; the handler ignores its arguments.
            OnSizeChanged(null, null);

            SizeChanged += OnSizeChanged;

            // Unsubscribing first keeps repeated appearances from stacking duplicate handlers for
            // the same message.
            MessagingCenter.Unsubscribe<string[]>(this, "WebViewAlert");
            MessagingCenter.Subscribe<string[]>(this, "WebViewAlert",
                                                   (strings) => Device.BeginInvokeOnMainThread(async () => {
                                                                    // strings[0] is the alert title and strings[1] the
                                                                    // message; a null array skips the alert but still
                                                                    // dismisses the popup.
                                                                    if (strings != null) await DisplayAlert(strings[0], strings[1], "OK");

                                                                    ActivityPopup.DismissPopup();
                                                                })
                                                 );

            WebViewItem.Navigating += OnNavigating;
            WebViewItem.LoadFinished += OnLoadFinished;

            // When offline, the page closes itself after the alert; OnDisappearing then removes
            // the handlers attached above.
            if (!App.IsConnected)
            {
                Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());

                await DisplayAlert("ERROR", "Unable to browse due to detected network connectivity issues.", "OK");
                await Navigation.PopAsync();

                return;
            }

            if (!App.IsAndroid)
                if (ToolbarItems.All(toolbarItem => toolbarItem.Text != "Back"))
                    ToolbarItems.Add(new ToolbarItem { Text = "Back", Priority = 0, Order = ToolbarItemOrder.Default, Command = new Command(WebViewItem.BackButtonAction) });

            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
        }

        protected override bool OnBackButtonPressed()
        {
            WebViewItem.BackButtonAction?.Invoke();

            // True consumes the hardware back press; false lets the default back behaviour pop the
            // page.
            return WebViewItem.CanGoBackCheck;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            SizeChanged -= OnSizeChanged;

            MessagingCenter.Unsubscribe<string[]>(this, "WebViewAlert");

            WebViewItem.Navigating -= OnNavigating;
            WebViewItem.LoadFinished -= OnLoadFinished;

            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
        }

        void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            // The short title is used only on non-Android phones in portrait.
            Title = !App.IsAndroid && App.IsPhone && DisplayHelper.IsPortrait(this) ? "KCM" : "Known Crewmember";

            WebViewItem.HeightRequest = Height;
            WebViewItem.WidthRequest = Width;
        }

        void OnNavigating(object sender, EventArgs<Uri> args) => Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());

        void OnLoadFinished(object sender, EventArgs<Uri> args) => Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
    }
}
