/*
 * Drives the notification storage statistics screen: it loads message counts for the logged-in
 * account from the server and from the local cache, and exposes them as bindable labels and bar
 * widths. It also runs the storage actions: clear cache, purge deleted, restore deleted and
 * download all. Tapping manage storage pushes a page that shares the _request object, and when
 * this view appears again OnAppearing runs the action that request names, or reloads the counts
 * when there is no request. Each action asks for confirmation in an action sheet, clears _request,
 * sets IsBusy and finishes with GetCountsAsync. IsBusy is the shared guard that keeps actions and
 * refreshes from overlapping.
 */
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.Inbox;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class NotificationPreferencesCountsViewModel : ObservableObject
    {
        #region Settings

        /// <summary>
        /// These service objects are created for each view model instance: the API helper calls the
        /// remote inbox, and the two local stores hold the cached messages and subscriptions.
        /// </summary>
        readonly Helpers.NotificationAPIHelper _notificationsApiHelper = new NotificationAPIHelper();
        readonly InboxNotificationMessagesService _notificationLocalStore = new InboxNotificationMessagesService();
        readonly InboxSubscriptionService _subscriptionLocalStore = new InboxSubscriptionService();
        /// <summary>
        /// Set only by OnManageStorageTapped and reset to null by each action, so a later
        /// OnAppearing does not run that action again.
        /// </summary>
        NotificationManageStorageRequest _request;

        #endregion


        #region  Observables/binding Props

        /// <summary>
        /// Each count pairs the text shown (a number, "0" or "OFFLINE") with the numeric value used
        /// for the visibility checks and the bar scaling.
        /// </summary>
        KeyValuePair<string, double> unreadCount;
        public KeyValuePair<string, double> UnreadCount
        {
            get => unreadCount;
            private set => SetProperty(ref unreadCount, value);
        }
        KeyValuePair<string, double> priorityCount;
        public KeyValuePair<string, double> PriorityCount
        {
            get => priorityCount;
            private set => SetProperty(ref priorityCount, value);
        }
        KeyValuePair<string, double> deletedCount;
        public KeyValuePair<string, double> DeletedCount
        {
            get => deletedCount;
            private set => SetProperty(ref deletedCount, value);
        }
        KeyValuePair<string, double> readCount;
        public KeyValuePair<string, double> ReadCount
        {
            get => readCount;
            private set => SetProperty(ref readCount, value);
        }
        KeyValuePair<string, double> unseenCount;
        public KeyValuePair<string, double> UnseenCount
        {
            get => unseenCount;
            private set => SetProperty(ref unseenCount, value);
        }
        string totalCount;
        public string TotalCount
        {
            get => totalCount;
            set => SetProperty(ref totalCount, value);
        }
        string localTotalCount;
        public string LocalTotalCount
        {
            get => localTotalCount;
            set => SetProperty(ref localTotalCount, value);
        }
        string localUnreadCount;
        public string LocalUnReadCount
        {
            get => localUnreadCount;
            set => SetProperty(ref localUnreadCount, value);
        }
        string localReadCount;
        public string LocalReadCount
        {
            get => localReadCount;
            set => SetProperty(ref localReadCount, value);
        }
        string localModifiedCount;
        public string LocalModifiedCount
        {
            get => localModifiedCount;
            set => SetProperty(ref localModifiedCount, value);
        }
        /// <summary>
        /// The pixel width available to the bars, captured in OnAppearing; GetCountsAsync scales
        /// every bar against it.
        /// </summary>
        double chartWidth;
        double flaggedCount;
        public double FlaggedCount
        {
            get => flaggedCount;
            set => SetProperty(ref flaggedCount, value);
        }
        double unreadCountGraph;
        public double UnreadCountGraph
        {
            get => unreadCountGraph;
            set
            {
                SetProperty(ref unreadCountGraph, value);
                // The visibility change is raised from the graph setter, which GetCountsAsync
                // calls after it has set UnreadCount, so bindings re-read IsUnreadVisible with the
                // new count.
                OnPropertyChanged("IsUnreadVisible");
            }
        }
        double priorityCountGraph;
        public double PriorityCountGraph
        {
            get => priorityCountGraph;
            set
            {
                SetProperty(ref priorityCountGraph, value);
                OnPropertyChanged("IsPriorityVisible");
            }
        }
        double deletedCountGraph;
        public double DeletedCountGraph
        {
            get => deletedCountGraph;
            set
            {
                SetProperty(ref deletedCountGraph, value);
                OnPropertyChanged("IsDeletedVisible");
            }
        }
        double readCountGraph;
        public double ReadCountGraph
        {
            get => readCountGraph;
            set
            {
                SetProperty(ref readCountGraph, value);
                OnPropertyChanged("IsReadVisible");
            }
        }
        double unseenCountGraph;
        public double UnseenCountGraph
        {
            get => unseenCountGraph;
            set
            {
                SetProperty(ref unseenCountGraph, value);
                OnPropertyChanged("IsUnseenVisible");
            }
        }

        /// <summary>
        /// A row shows only for a positive count; a refresh first resets every count to 0, so the
        /// rows stay hidden until the server answers.
        /// </summary>
        public bool IsUnreadVisible => UnreadCount.Value > 0;
        public bool IsPriorityVisible => PriorityCount.Value > 0;
        public bool IsDeletedVisible => DeletedCount.Value > 0;
        public bool IsReadVisible => ReadCount.Value > 0;
        public bool IsUnseenVisible => UnseenCount.Value > 0;
        public bool IsAppConnected => App.IsConnected;
        #endregion


        #region Command Interactions

        /// <summary>
        /// Stores the chart width, then acts on the request left by the manage storage page: each
        /// named action runs its own confirmation flow, while a null request only reloads the
        /// counts.
        /// </summary>
        internal async void OnAppearing(double sizeChartWidth)
        {
            chartWidth = sizeChartWidth;
            if (_request?.ManageStorageRequest == NotificationManageStorageRequest.Request.ClearLocalCache)
            {
                OnClearCache();
            }
            else if (_request?.ManageStorageRequest == NotificationManageStorageRequest.Request.PurgeDeleted)
            {
                OnPurgeDeleted();
            }
            else if (_request?.ManageStorageRequest == NotificationManageStorageRequest.Request.RestoreDeleted)
            {
                OnRestoreDeleted();
            }
            else if (_request?.ManageStorageRequest == NotificationManageStorageRequest.Request.DownloadAll)
            {
                OnDownloadAllNotifications();
            }
            else if (_request == null)
            {
                await GetCountsAsync();
            }
            // The handler is attached on each appearance; a connectivity change updates the
            // offline state and reloads the counts.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            OnPropertyChanged(nameof(IsAppConnected));
        }

        async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            OnPropertyChanged(nameof(IsAppConnected));
            await GetCountsAsync();
        }


        internal async void OnManageStorageTapped()
        {
            // DeletedCount is truncated to an int for the pushed page; the same request instance
            // stays in _request, so the value it holds when this page reappears decides the
            // action.
            _request = new NotificationManageStorageRequest { DeletedCount = (int)DeletedCount.Value };
            await Application.Current.MainPage.Navigation.PushAsync(new NotificationPreferencesManageStoragePage(_request));
        }
        async void OnDownloadAllNotifications()
        {
            try
            {
                // Returns when a refresh or another action is already running.
                if (IsBusy) { return; }

                // Cleared before the prompt, so a later OnAppearing does not run this action
                // again.
                _request = null;
                // The number appears only when more than one active notification is known from the
                // last server refresh; with 0 or 1 the sentence leaves the number out.
                var demoMessage = $"This will download all {(_totalActiveNotificationsCount > 1 ? _totalActiveNotificationsCount.ToString() : string.Empty)} Notifications to your local cache and make them available in offline mode. Your local cache will be cleared and You may lose any modified notifications that are not yet uploaded to the server. All flagged notifications will be deleted and cannot be recovered";
                var action = await Application.Current.MainPage.DisplayActionSheet(demoMessage, "Cancel", "Continue");
                // Cancel, or dismissing the sheet, returns other text, so only the finally block
                // runs.
                if (action == "Continue")
                {
                    IsBusy = true;
                    await Application.Current.MainPage.Navigation.PushModalAsync(new NavigationPage(new NotificationsDownloadPage()));
                    // IsBusy has to be false before GetCountsAsync, which returns at once while
                    // busy.
                    IsBusy = false;
                    await GetCountsAsync();
                }
            }
            catch (Exception ex)
            {
                await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", "Error downloading all notifications to cache", "OK");
                Console.WriteLine($"Error in {nameof(OnClearCache)} {ex.Message}");
            }
            finally
            {
                IsBusy = false;
            }
        }

        internal async void OnClearCache()
        {
            try
            {
                if (IsBusy) { return; }

                _request = null;
                var demoMessage = $"This will clear all notifications saved in the local cache. You may lose any modified notifications that are not yet uploaded to the server. All flagged notifications will be deleted and cannot be recovered";
                var action = await Application.Current.MainPage.DisplayActionSheet(demoMessage, "Cancel", "Clear Cache");
                if (action == "Clear Cache")
                {
                    IsBusy = true;
                    // Subscriptions are cleared before messages; if either call throws, the error
                    // alert shows and the counts are not reloaded.
                    await _subscriptionLocalStore.ClearInboxSubscriptionCacheAsync();
                    await _notificationLocalStore.ClearNotificationMessagesCacheAsync();
                    IsBusy = false;
                    await GetCountsAsync();
                }
            }
            catch (Exception ex)
            {
                await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", "Error clearing cache", "OK");
                Console.WriteLine($"Error in {nameof(OnClearCache)} {ex.Message}");
            }
            finally
            {
                IsBusy = false;
                // This runs after a cancel or an error as well: any NotificationsPage in the
                // navigation stack is told that the cache was cleared.
                if (Application.Current.MainPage.Navigation.NavigationStack.FirstOrDefault(page => page.GetType() == typeof(NotificationsPage)) is NotificationsPage inbox)
                {
                    var vm = inbox.BindingContext as NotificationsViewModel;
                    vm.IsCacheCleared = true;
                }
            }
        }

        async void OnRestoreDeleted()
        {
            try
            {
                if (IsBusy) { return; }

                _request = null;
                // Shows "all" when the known deleted count is 0, otherwise the number in invariant
                // culture; for example, 12 gives "restore 12 deleted notifications".
                var demoMessage = $"This will restore {(DeletedCount.Value == 0 ? "all" : DeletedCount.Value.ToString(System.Globalization.CultureInfo.InvariantCulture))} deleted notifications to your remote inbox.";
                var action = await Application.Current.MainPage.DisplayActionSheet(demoMessage, "Cancel", "Restore All Deleted Items");
                if (action == "Restore All Deleted Items")
                {
                    IsBusy = true;

                    var loginUser = await App.AccountRepo.GetAsync(App.AccountId);
                    // With no stored account the server call is skipped, but the counts are still
                    // reloaded.
                    if (loginUser != null)
                    {
                        var response = await _notificationsApiHelper.RestoreAllDeletedNotifications(loginUser.EmployeeNumber);
                        // Error text from the server becomes an exception, so the catch shows the
                        // alert and the refresh is skipped.
                        if (response.error != null)
                            throw new Exception(response.error);
                    }

                    IsBusy = false;
                    await GetCountsAsync();
                }
            }
            catch (Exception ex)
            {
                await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", "Error restoring deleted notifications", "OK");
                Console.WriteLine($"Error in {nameof(OnPurgeDeleted)} {ex.Message}");
            }
            finally
            {
                IsBusy = false;
            }
        }

        internal async void OnPurgeDeleted()
        {
            try
            {
                if (IsBusy) { return; }

                _request = null;
                var demoMessage = $"This will permanently purge all deleted notifications from your remote inbox. Permanently purged notifications cannot be recovered";
                var action = await Application.Current.MainPage.DisplayActionSheet(demoMessage, "Cancel", "Purge All Deleted Items");
                if (action == "Purge All Deleted Items")
                {
                    IsBusy = true;
                    var loginUser = await App.AccountRepo.GetAsync(App.AccountId);
                    if (loginUser != null)
                    {
                        // Handled the same way as restore: no account skips the call, and error
                        // text from the server turns into the error alert.
                        var response = await _notificationsApiHelper.PurgeDeletedMessages(loginUser.EmployeeNumber);
                        if (response.error != null)
                            throw new Exception(response.error);
                    }

                    IsBusy = false;
                    await GetCountsAsync();
                }

            }
            catch (Exception ex)
            {
                await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", "Error purging remote inbox", "OK");
                Console.WriteLine($"Error in {nameof(OnPurgeDeleted)} {ex.Message}");
            }
            finally
            {
                IsBusy = false;
            }
        }

        bool isBusy;
        /// <summary>
        /// Can run only while not busy; GetCountsAsync also checks IsBusy itself.
        /// </summary>
        public Command RefreshCommand { get => new Command(async () => await GetCountsAsync(), () => !IsBusy); }
        /// <summary>
        /// First resets every label to a placeholder and every bar to zero, then fills the server
        /// counts and animates the bars when online, and last counts the local cache. Exceptions
        /// are not caught here; they reach the caller after the finally block clears IsBusy.
        /// </summary>
        async System.Threading.Tasks.Task GetCountsAsync()
        {
            try
            {
                if (IsBusy) { return; }

                IsBusy = true;
                // When offline, every server label reads OFFLINE and keeps that text, because the
                // server block below is skipped.
                UnreadCount = new KeyValuePair<string, double>(IsAppConnected ? "0" : "OFFLINE", 0);
                PriorityCount = new KeyValuePair<string, double>(IsAppConnected ? "0" : "OFFLINE", 0);
                DeletedCount = new KeyValuePair<string, double>(IsAppConnected ? "0" : "OFFLINE", 0);
                ReadCount = new KeyValuePair<string, double>(IsAppConnected ? "0" : "OFFLINE", 0);
                UnseenCount = new KeyValuePair<string, double>(IsAppConnected ? "0" : "OFFLINE", 0);
                UnreadCountGraph = 0;
                PriorityCountGraph = 0;
                DeletedCountGraph = 0;
                ReadCountGraph = 0;
                UnseenCountGraph = 0;
                TotalCount = IsAppConnected ? "_" : "OFFLINE";
                LocalUnReadCount = "-";
                LocalReadCount = "-";
                LocalModifiedCount = "-";
                LocalTotalCount = "-";

                // Get counts from Server
                if (IsAppConnected)
                {
                    NotificationMessageCount msgCounts = null;
                    var loginUser = await App.AccountRepo.GetAsync(App.AccountId);
                    if (loginUser != null)
                    {
                        msgCounts = await _notificationsApiHelper.GetNotificationCounts(loginUser.EmployeeNumber);
                    }
                    // msgCounts stays null when no account is stored, so the placeholders remain.
                    if (msgCounts != null)
                    {
                        var unReadcount = msgCounts.unreadMsgCount;
                        UnreadCount = new KeyValuePair<string, double>(unReadcount.ToString(), unReadcount);
                        // The read count is worked out here, not taken from the server: total 50,
                        // deleted 5, unread 10 and unseen 3 give 32 read, and a negative result is
                        // clamped to 0.
                        var readCountInt = msgCounts.totalMsgCount - msgCounts.deletedMsgCount - msgCounts.unreadMsgCount - msgCounts.unseenMsgCount;
                        readCountInt = readCountInt < 0 ? 0 : readCountInt;
                        ReadCount = new KeyValuePair<string, double>(readCountInt.ToString(), readCountInt);
                        PriorityCount = new KeyValuePair<string, double>(msgCounts.priorityMsgCount.ToString(), msgCounts.priorityMsgCount);
                        DeletedCount = new KeyValuePair<string, double>(msgCounts.deletedMsgCount.ToString(), msgCounts.deletedMsgCount);
                        UnseenCount = new KeyValuePair<string, double>(msgCounts.unseenMsgCount.ToString(), msgCounts.unseenMsgCount);
                        // All bars share one scale, so each bar is its count's share of total plus
                        // priority; for example, width 300, total 50 and priority 10 give 5 per
                        // message, so 10 unread make a bar 50 wide. When total plus priority is 0
                        // the factor is infinite or NaN, a zero count then gives NaN, and since
                        // NaN compares false that bar stays at 0.
                        var updateFactor = chartWidth / (msgCounts.totalMsgCount + msgCounts.priorityMsgCount);

                        // Ceiling makes each target a whole number, so the steps of 1 below land
                        // on it exactly.
                        var calcUnreadCount = Math.Ceiling(msgCounts.unreadMsgCount * updateFactor);
                        var calcPriorityCount = Math.Ceiling(msgCounts.priorityMsgCount * updateFactor);
                        var calcDeletedCount = Math.Ceiling(msgCounts.deletedMsgCount * updateFactor);
                        var calcReadCount = Math.Ceiling(ReadCount.Value * updateFactor);
                        var calcUnseenCount = Math.Ceiling(msgCounts.unseenMsgCount * updateFactor);
                        TotalCount = msgCounts.totalMsgCount.ToString();
                        // The count of non-deleted messages, used in the download-all prompt.
                        _totalActiveNotificationsCount = msgCounts.totalMsgCount - msgCounts.deletedMsgCount;
                        // Grows every bar by one unit per pass with a 1 ms delay, which animates
                        // them; each bar stops at its own target, and the loop ends when the
                        // longest bar reaches its target.
                        while (UnreadCountGraph < calcUnreadCount || ReadCountGraph < calcReadCount || PriorityCountGraph < calcPriorityCount || DeletedCountGraph < calcDeletedCount || UnseenCountGraph < calcUnseenCount)
                        {
                            UnreadCountGraph += UnreadCountGraph < calcUnreadCount ? 1U : 0U;
                            ReadCountGraph += ReadCountGraph < calcReadCount ? 1U : 0U;
                            PriorityCountGraph += PriorityCountGraph < calcPriorityCount ? 1U : 0U;
                            DeletedCountGraph += DeletedCountGraph < calcDeletedCount ? 1U : 0U;
                            UnseenCountGraph += UnseenCountGraph < calcUnseenCount ? 1U : 0U;
                            await System.Threading.Tasks.Task.Delay(1);
                        }
                    }
                }

                // Get Counts from Local Cache
                var localMessages = await _notificationLocalStore.GetAllNotificationMessageFromStorageAsync();
                // The local counts are taken whether the app is online or not.
                if (localMessages != null)
                {
                    // With debug mode on, the total includes deleted messages; otherwise they are
                    // subtracted, so 40 cached messages with 4 deleted show 36.
                    LocalTotalCount = App.InboxDebugModeEnabled ? localMessages.Count.ToString() : (localMessages.Count - localMessages.Count(x => x.IsDeleted)).ToString();
                    LocalReadCount = localMessages.Count(x => x.MessageRead && !x.IsDeleted).ToString();
                    LocalUnReadCount = localMessages.Count(x => !x.MessageRead && !x.IsDeleted).ToString();
                    // Modified messages are counted whether or not they are deleted.
                    LocalModifiedCount = localMessages.Count(x => x.IsModified).ToString();
                }
            }
            finally
            {
                IsBusy = false;
                // Raised again so the offline state on screen matches App.IsConnected after the
                // refresh.
                OnPropertyChanged(nameof(IsAppConnected));
            }
        }

        /// <summary>
        /// Being busy also disables manage storage, so no new action can start while one is
        /// running.
        /// </summary>
        public bool IsBusy { get => isBusy; set { SetProperty(ref isBusy, value); RefreshCommand.ChangeCanExecute(); IsManageStorageEnabled = !IsBusy; } }

        bool isManageStorageEnabled;
        public bool IsManageStorageEnabled { get => isManageStorageEnabled; set => SetProperty(ref isManageStorageEnabled, value); }

        #endregion
        /// <summary>
        /// Filled by GetCountsAsync from the last server counts and shown in the download-all
        /// prompt.
        /// </summary>
        int _totalActiveNotificationsCount;
    }
}
