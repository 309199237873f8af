/*
 * Shows a web page in a web view and keeps an activity popup up while it loads. Each time the page
 * appears, it awaits a refresh call, sets the address, starts deleting all stored inbox
 * notifications and attaches navigation handlers. Each navigation shows the popup, and a finished
 * load dismisses it. On leaving, the handlers are detached and the popup is dismissed.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DALVINOR.MAP.Views;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Views.WebViews;


namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationInbox : ContentPage
    {


        public NotificationInbox()
        {
            InitializeComponent();

            // The popup goes up before any load starts and stays until OnLoadFinished or
            // OnDisappearing dismisses it.
            Device.BeginInvokeOnMainThread(() =>
            {
                NotificationActivityPopup.ShowIndicatorPopup();
            });
        }

        protected override async void OnAppearing()
        {
            // The refresh is awaited, so it finishes before the address is set.
            await SharedNotificationHelper.HandleInboxRefreshNotification(false);
            NotificationWebView.Uri = new Uri("https://inbox.union.example");
            // ClearRepo is not awaited, so the page carries on while the deletion runs.
            ClearRepo();
           
            base.OnAppearing();
            // These handlers are added on every appearance and removed in OnDisappearing, so they
            // never stack up and fire more than once.
            NotificationWebView.Navigating += OnNavigating;
            NotificationWebView.LoadFinished += OnLoadFinished;
        }

        protected async void ClearRepo()
        {
            await App.InboxNotificationRepository.DeleteAllAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            SizeChanged -= OnSizeChanged;
            NotificationWebView.Navigating -= OnNavigating;
            NotificationWebView.LoadFinished -= OnLoadFinished;
            MessagingCenter.Unsubscribe<String[]>(this, "WebViewAlert");
            Device.BeginInvokeOnMainThread(() =>
            {
                NotificationActivityPopup.DismissPopup();
            });
        }

        private void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            NotificationWebView.HeightRequest = Height;
            NotificationWebView.WidthRequest = Width;
        }
        private void OnNavigating(object sender, EventArgs<Uri> eventArgs)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                NotificationActivityPopup.ShowIndicatorPopup();
            });
        }
        private void OnLoadFinished(object sender, EventArgs eventArgs)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                NotificationActivityPopup.DismissPopup();
            });
        }
    }
}
