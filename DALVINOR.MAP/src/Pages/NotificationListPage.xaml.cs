/*
 * Shows the remote notifications held by a view model, reloading them whenever the page appears
 * and whenever a "NewNotificationMessageRefresh" string message arrives. Tapping an item, or its
 * "more" action, opens a details page; a tapped item whose CustomData parses as a hotel survey is
 * deleted instead and opened on the survey page. The delete and delete-all actions remove items
 * through static view model methods, then reload without tag checking. Every load goes through
 * RefreshAsync, and a busy popup is shown and dismissed on the main thread around each action.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.HotelSurvey;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Views;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationListPage : ContentPage
    {
        NotificationListViewModel _viewModel;
        INativeHelper _nativeHelper;

        public NotificationListPage()
        {
            InitializeComponent();
            _nativeHelper = _nativeHelper ?? DependencyService.Get<INativeHelper>();
            _viewModel = _viewModel ?? new NotificationListViewModel();
            BindingContext = _viewModel;
            // Opening the list clears the app icon badge.
            _nativeHelper.SetAppBadge(0);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Unsubscribing first keeps a single handler even though OnAppearing runs again each
            // time a details page closes; otherwise each message would refresh the list once per
            // earlier appearance.
            MessagingCenter.Unsubscribe<string>(this, "NewNotificationMessageRefresh");
            MessagingCenter.Subscribe<string>(this, "NewNotificationMessageRefresh", _ =>
            {
                // The message can arrive off the UI thread, so the refresh and badge reset are
                // moved onto the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await RefreshAsync(true);
                    _nativeHelper.SetAppBadge(0);

                    // Clear Notification Parameter
                    App.ParameterValue = null;
                });
            });
            await RefreshAsync(true);

            // Runs only after the list has loaded, so the notifications shown are marked as not
            // new.
            await NotificationListViewModel.MarkRemoteNotificationAsNotNewAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // No refreshes run while the page is hidden; OnAppearing subscribes again when it
            // returns.
            MessagingCenter.Unsubscribe<string>(this, "NewNotificationMessageRefresh");
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });
        }

        async void OnItemSelected(object sender, ItemTappedEventArgs args)
        {
            // Taps on anything other than a RemoteNotification are ignored.
            if (!(args.Item is RemoteNotification notification))
                return;

            await TrackingEventHelper.SaveTrackingEventAsync(GetType().Name, (sender as ListView).StyleId, ElementType.ListView);

            if (!string.IsNullOrEmpty(notification.CustomData))
            {
                RemoteHotelSurvey svy = RemoteHotelSurvey.FromJson(notification.CustomData);
                // A null parse result falls through to the ordinary details page.
                if (svy != null)
                {
                    HotelTransportAnsweredSurvey survey = HotelTransportAnsweredSurvey.From(svy);
                    // The notification is removed before the survey opens, so it is gone from the
                    // list when the user comes back.
                    await NotificationListViewModel.DeleteRemoteNotificationAsync(notification);
                    await ServiceHelpers.ShowHotelSurveyPageAsync(survey, notification);

                    return;
                }
            }

            NotificationDetailsPage detailsPage = new NotificationDetailsPage(notification);
            // Calling OnAppearing when the details page closes reloads the list and subscribes to
            // messages again.
            detailsPage.Disappearing += (sender2, e) =>
            {
                // NotificationText could have been edited. Refresh listview here.
                OnAppearing();
            };

            await Navigation.PushAsync(detailsPage);

            // Deselect Item
            NotificationListView.SelectedItem = null;
        }

        async void OnMore(object sender, System.EventArgs args)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.ShowIndicatorPopup();
            });

            // The "more" menu item carries the notification as its BindingContext.
            if (!(((MenuItem)sender).BindingContext is RemoteNotification notification))
                return;

            await TrackingEventHelper.SaveTrackingEventAsync(GetType().Name, (sender as MenuItem).StyleId, ElementType.MenuItem);

            NotificationDetailsPage detailsPage = new NotificationDetailsPage(notification);
            detailsPage.Disappearing += (sender2, e) =>
            {
                // NotificationText could have been edited. Refresh listview here.
                OnAppearing();
            };
            // The popup is dismissed before navigating so it does not stay over the details page.
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });
            await Navigation.PushAsync(detailsPage);

            // Deselect Item
            NotificationListView.SelectedItem = null;
        }

        async void OnDelete(object sender, System.EventArgs args)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.ShowIndicatorPopup();
            });
            if (!(((MenuItem)sender).BindingContext is RemoteNotification notification))
                return;

            await NotificationListViewModel.DeleteRemoteNotificationAsync(notification);
            // false turns off checkForValidTags for reloads after a delete.
            await RefreshAsync(false);

            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });
        }

        private async Task RefreshAsync(bool checkForValidTags)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.ShowIndicatorPopup();
            });
            // Binding ItemsSource to "." makes the list show its own BindingContext, so assigning
            // the collection at the end of this method replaces the items.
            NotificationListView.SetBinding(ListView.ItemsSourceProperty, ".");

            // A load already running in the view model makes this call return after only closing
            // the popup.
            if (_viewModel.IsInProgress)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ActivityPopup.DismissPopup();
                });
                return;
            }

            await _viewModel.RefreshRemoteNotificationListAsync(checkForValidTags);

            NotificationListView.BindingContext = _viewModel.RemoteNotifications;

            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });
        }

        async void OnDeleteAll(object sender, System.EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.ShowIndicatorPopup();
            });
            // Removes every stored notification, then reloads the now-empty list without tag
            // checking.
            await NotificationListViewModel.DeleteAllRemoteNotificationsAsync();
            await RefreshAsync(false);
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });
        }
    }
}
