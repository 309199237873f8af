/*
 * Shows a member lookup website in a web view and keeps a busy-indicator popup in step with its
 * loading. The constructor shows the indicator. OnAppearing sets the address, sizes the view to
 * the page, and attaches the navigation, load-finished and "WebViewAlert" handlers. It then either
 * leaves the page when offline or adds a Back toolbar item on non-Android platforms.
 * OnDisappearing detaches those handlers again, so each appearance registers them afresh.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DALVINOR.MAP.Data.Models;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MemberLookupPage : ContentPage
    {
        #region Constructor
        public MemberLookupPage()
        {
            InitializeComponent();
            WebViewItem.ParentPageName = GetType().Name;

            Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());
        }
        #endregion

        #region Override Methods
        protected override async void OnAppearing()
        {
            WebViewItem.Uri = new Uri("https://memberinfo.union.example/MemberLookup.aspx");

            base.OnAppearing();

            // Called once directly so the web view takes the page size now, before any later
            // SizeChanged event fires.
            OnSizeChanged(null, null);
            SizeChanged += OnSizeChanged;

            // Unsubscribing first keeps a repeated OnAppearing from registering the same message
            // handler twice.
            MessagingCenter.Unsubscribe<string[]>(this, "WebViewAlert");
            MessagingCenter.Subscribe<string[]>(this, "WebViewAlert", strings =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The array is read as title then message; a null payload skips the alert but
                    // still dismisses the indicator.
                    if (strings != null)
                        await DisplayAlert(strings[0], strings[1], "OK");
                    ActivityPopup.DismissPopup();
                });
            });

            WebViewItem.Navigating += OnNavigating;
            WebViewItem.LoadFinished += OnLoadFinished;

            // When offline, the indicator is dismissed before the alert so it does not cover it,
            // and the page is then popped.
            if (!App.IsConnected)
            {
                Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());

                await DisplayAlert("ERROR", "Unable to browse due to detected network connectivity issues.", "OK");
                await Navigation.PopAsync();
                return;
            }

            // Checking the existing item texts adds the Back item only once across repeated
            // appearances.
            if (!App.IsAndroid && ToolbarItems.All(toolbarItem => toolbarItem.Text != "Back"))
                ToolbarItems.Add(new ToolbarItem
                {
                    Text = "Back",
                    Priority = 0,
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command(() => WebViewItem.BackButtonAction?.Invoke())
                });

            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
        }

        protected override bool OnBackButtonPressed()
        {
            WebViewItem.BackButtonAction?.Invoke();

            // True tells Xamarin.Forms the press was handled and keeps the page; false lets the
            // page be popped.
            return WebViewItem.CanGoBackCheck;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            SizeChanged -= OnSizeChanged;
            WebViewItem.Navigating -= OnNavigating;
            WebViewItem.LoadFinished -= OnLoadFinished;

            MessagingCenter.Unsubscribe<string[]>(this, "WebViewAlert");

            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
        }
        #endregion

        #region Event Methods
        private void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            WebViewItem.HeightRequest = Height;
            WebViewItem.WidthRequest = Width;
        }

        private void OnNavigating(object sender, EventArgs<Uri> args) =>
            Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());

        private void OnLoadFinished(object sender, EventArgs<Uri> args) =>
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
        #endregion
    }
}
