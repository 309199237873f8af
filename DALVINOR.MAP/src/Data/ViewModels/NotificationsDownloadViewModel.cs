/*
 * Drives a modal screen that copies a member's inbox notifications from the server into local
 * storage, and reports count, percentage and progress-bar width through bound properties.
 * OnAppearing starts DownloadNotifications, which loads the account and server counts, fetches
 * subscriptions, clears both local caches and then pages through messages 50 at a time, saving
 * each non-deleted one. Leaving the screen sets IsDownloadPaused, which parks the loop on a
 * CancellationTokenSource wait handle. Reappearing runs DownloadNotifications again; that call
 * sees the pause and sets the Downloading status, which cancels the token and releases the parked
 * loop. CancelCommand sets a flag that the loop checks between pages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.Inbox;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Services;
using Newtonsoft.Json;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class NotificationsDownloadViewModel : ObservableObject

    {
        private readonly NotificationAPIHelper _notificationsApiHelper = new NotificationAPIHelper();
        private readonly InboxNotificationMessagesService _notificationLocalStore = new InboxNotificationMessagesService();
        private readonly InboxSubscriptionService _subscriptionLocalStore = new InboxSubscriptionService();
        /// <summary>
        /// Set only by CancelCommand and checked once per page, so it never interrupts a page in
        /// progress.
        /// </summary>
        private bool _isDownloadCanceled;
        /// <summary>
        /// Starts at 1 so the percentage and count display do not divide by zero before the server
        /// counts arrive.
        /// </summary>
        private int _totalCount = 1;
        private double _downloadedCount;
        private string _downloadStatusMessage;
        private double _progressScale;
        private double _progressWidth;
        private Account _account;
        private List<MemberSubscription> _subscriptions;
        private bool _isDownloadCompleted;
        private bool _isDownloadPaused;
        private bool _isDownloadInProgress;
        private int _localUnReadCount;
        private int _localReadCount;
        private int _localTotalCount;
        /// <summary>
        /// Used only as a wait handle for pausing; cancelling it releases a parked loop.
        /// </summary>
        private CancellationTokenSource _dwonloadToken;

        public NotificationsDownloadViewModel()
        { }

        /// <summary>
        /// A new Command is built on every read of the property. While downloading, a confirmed
        /// cancel only sets the flag and the Canceling status; the loop stops after its current
        /// page and closes the modal itself. Taps after that return at once.
        /// </summary>
        public Command CancelCommand =>
            new Command(async () =>
            {
                if (_isDownloadCanceled)
                {
                    return;
                }

                if (IsDownloadCompleted)
                {
                    await Application.Current.MainPage.Navigation.PopModalAsync();
                }
                else
                {
                    var result = await App.AppNavPage.CurrentPage.DisplayAlert(
                        "Cancel Download",
                        "Are you sure you want to cancel the download?",
                        "Yes",
                        "No"
                    );
                    if (result)
                    {
                        _isDownloadCanceled = true;
                        DownloadStatusMessage = StatusMessage.Canceling;
                    }
                }
            });

        internal void OnAppearing(double progressWidth)
        {
            _progressWidth = progressWidth;
            DownloadNotifications();
        }

        public void OnDisappearing()
        {
            // Pauses only when a download loop is running; the setter also cancels any current
            // token.
            IsDownloadPaused = _isDownloadInProgress;
        }

        public bool IsDownloadCompleted
        {
            get => _isDownloadCompleted;
            // Any assignment, true or false, sets the completed status, clears the in-progress
            // flag and refreshes the button text.
            set
            {
                DownloadStatusMessage = StatusMessage.DownloadCompleted;
                _isDownloadInProgress = false;
                SetProperty(ref _isDownloadCompleted, value);
                OnPropertyChanged(nameof(NavigationButtonText));
            }
        }

        public bool IsDownloadPaused
        {
            get => _isDownloadPaused;
            set
            {
                SetProperty(ref _isDownloadPaused, value);

                // Cancel is the release signal for a paused loop, not a stop. The loop waits on
                // this token's wait handle, so assigning either true or false frees any waiter;
                // with no token yet, nothing happens.
                _dwonloadToken?.Cancel();
            }
        }

        public string NavigationButtonText => IsDownloadCompleted ? "Back" : "Abort";

        public int LocalUnReadCount
        {
            get { return _localUnReadCount; }
            set
            {
                SetProperty(ref _localUnReadCount, value);
            }
        }
        public int LocalReadCount
        {
            get { return _localReadCount; }
            set
            {
                SetProperty(ref _localReadCount, value);
            }
        }

        public int LocalTotalCount
        {
            get { return _localTotalCount; }
            set
            {
                SetProperty(ref _localTotalCount, value);
            }
        }

        public string DownloadStatusMessage
        {
            get => _downloadStatusMessage;
            set
            {
                SetProperty(ref _downloadStatusMessage, value);
                OnPropertyChanged(nameof(IsPreparing));

                // Entering the Downloading status marks a run as active and clears the pause,
                // which through the IsDownloadPaused setter releases a parked loop. A resumed
                // DownloadNotifications call relies on this to wake the first call.
                if (DownloadStatusMessage == StatusMessage.Downloading)
                {
                    _isDownloadInProgress = true;
                    IsDownloadPaused = false;
                }
            }
        }

        public string DownloadedCountDisplay => $"{_downloadedCount}/{_totalCount}";

        public bool IsPreparing => DownloadStatusMessage == StatusMessage.PreparingDownload || DownloadStatusMessage == StatusMessage.Canceling;

        /// <summary>
        /// This is floating-point division because _downloadedCount is a double: 25 of 200 gives
        /// 0.125, shown as 12%.
        /// </summary>
        public string DownloadPercentage => $"{(int) ((_downloadedCount / _totalCount) * 100d)}%";

        /// <summary>
        /// Bar width in the view's units: with a width of 300 and 150 messages the scale is 2, so
        /// 50 downloaded draws 100.
        /// </summary>
        public double DownloadProgress => _downloadedCount * _progressScale;


        /// <summary>
        /// Loads the account into _account and, when it is found, asks the server for counts. If no
        /// counts come back, _totalCount keeps its previous value (initially 1) and the scale is
        /// not recomputed.
        /// </summary>
        private async Task GetCountsAsync()
        {
            NotificationMessageCount msgCounts = null;

             _account = await App.AccountRepo.GetAsync(App.AccountId).ConfigureAwait(false);

            if (_account != null)
            {
                msgCounts = await _notificationsApiHelper.GetNotificationCounts(_account.EmployeeNumber).ConfigureAwait(false);
            }

            if (msgCounts == null)
            {
                return;
            }

            // Deleted messages are excluded because the loop skips them: a total of 120 with 20
            // deleted expects 100.
            _totalCount =  msgCounts.totalMsgCount - msgCounts.deletedMsgCount; 

            OnPropertyChanged(nameof(DownloadedCountDisplay));
            _progressScale = _progressWidth / _totalCount;
        }

        private async void DownloadNotifications()
        {
            if (IsDownloadCompleted)
            {
                return;
            }

            // A paused state here means the screen is being returned to rather than opened for the
            // first time.
            DownloadStatusMessage = IsDownloadPaused ? StatusMessage.ResumingDownload : StatusMessage.PreparingDownload;

            // Get total counts
            await GetCountsAsync();

            if (_totalCount < 1)
            {
                DownloadStatusMessage = StatusMessage.NothingToDownload;
                return;
            }

            if (_account == null)
            {
                DownloadStatusMessage = StatusMessage.NoAccountInfo;
                return;
            }

            //check active subscriptions
            await CheckActiveSubscriptions();

            if (_subscriptions == null)
            {
                DownloadStatusMessage = StatusMessage.NoSubscriptions;
                return;
            }

            // A second run on resume stops here. Setting Downloading clears the pause and releases
            // the first run's loop, which still holds the page cursor and counters.
            if (IsDownloadPaused)
            {
                DownloadStatusMessage = StatusMessage.Downloading;
                return;
            }

            //clear...
            await _subscriptionLocalStore.ClearInboxSubscriptionCacheAsync();
            // Both caches are emptied before the first page, so the local store is refilled from
            // this download alone.
            await _notificationLocalStore.ClearNotificationMessagesCacheAsync();

            //Parse subscriptions
            var subscriptions = _subscriptions.Where(x => x?.Category != null)
                .GroupBy(x => x.Category, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(x => x.Key,  y => y.First(), StringComparer.OrdinalIgnoreCase);

            // A value of -1 asks the server for the first page; afterwards this holds the last
            // MsgID of the previous page as the paging cursor.
            long lastMsgId = - 1;
            List<NotificationDto> tmp = null;

            DownloadStatusMessage = StatusMessage.Downloading;

            do
            {
                if (IsDownloadPaused)
                {
                    // A fresh token is needed because a cancelled one cannot be reset and its wait
                    // handle would no longer block.
                    if (_dwonloadToken == null || _dwonloadToken.IsCancellationRequested) _dwonloadToken = new CancellationTokenSource();

                    // Blocks a thread-pool thread rather than the UI until the next
                    // IsDownloadPaused assignment cancels the token.
                    await Task.Run(() => WaitHandle.WaitAny(new[] {_dwonloadToken.Token.WaitHandle}));
                }

                //get multiple
                tmp = await _notificationsApiHelper.GetNotificationsRange(lastMsgId.ToString(), 50, _account.EmployeeNumber, "All");

                // An empty or null page sets -1, which ends the loop, as does a non-positive last
                // id.
                lastMsgId = tmp?.Count > 0 ? tmp.LastOrDefault().MsgID : -1;

                var notificationsToSave = new List<NotificationMessage>();
                //parse
                foreach (var notif in tmp ?? new List<NotificationDto>())
                {
                    // Deleted messages are left out of storage and out of the counters, matching
                    // the total computed from the counts.
                    if (notif.IsDeleted) continue;

                    await SharedNotificationHelper.GetCategoryColor(notif.Category);

                    NotificationMessage m = new NotificationMessage(notif, _subscriptions);

                    notificationsToSave.Add(m);
                }

                //save to local
                foreach (var msg in notificationsToSave)
                {
                    await _notificationLocalStore.SaveNotificationMessageToStorageAsync(msg);
                }

                // Counters accumulate across pages and, after a resume, continue from the paused
                // run's values.
                _downloadedCount += notificationsToSave.Count;
                LocalTotalCount = (int) _downloadedCount;
                LocalUnReadCount += notificationsToSave.Count(x => !x.MessageRead);
                LocalReadCount += notificationsToSave.Count(x => x.MessageRead);


                OnPropertyChanged(nameof(DownloadedCountDisplay));
                OnPropertyChanged(nameof(DownloadPercentage));
                OnPropertyChanged(nameof(DownloadProgress));
            } while (lastMsgId > 0 && !_isDownloadCanceled);

            // Cancellation is seen only after a whole page is saved; the status is shown for one
            // second before the modal closes.
            if (_isDownloadCanceled)
            {
                DownloadStatusMessage = StatusMessage.DownloadCanceled;
                await Task.Delay(1000);
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
            else
            {
                IsDownloadCompleted = true;
            }
        }

        private class StatusMessage
        {
            public static string Canceling => "Canceling...";
            public static string PreparingDownload => "Preparing to download";
            public static string Downloading => "Downloading from server";
            public static string NothingToDownload => "Nothing to download";
            public static string NoAccountInfo => "No Account info";
            public static string NoSubscriptions => "No Subscriptions";
            public static string DownloadCanceled => "Download Canceled";
            public static string DownloadCompleted => "Download Completed";
            public static string ResumingDownload => "Resuming download";
        }
        private async Task<bool> CheckActiveSubscriptions()

        {

            // API failures fall to the outer catch and return false, leaving _subscriptions as it
            // was. Mapping failures are logged and shown to the user, and the method still returns
            // whether any entry is opted in.
            try
            {
                var tmpList = await _notificationsApiHelper.GetSubscriptions(_account.EmployeeNumber);
                var countSubs = tmpList.Count(x => x.OptIn);
                try
                {
                    _subscriptions = GetSubscriptionIcons(tmpList);
                }
                catch (Exception ex)
                {
                    TrackingEventHelper.TrackActivityAsync("ERROR: Inbox Notification Subscriptions CheckActiveSubscriptions" + ex.Message);

                    await Application.Current.MainPage.DisplayAlert("ERROR", ex.Message, "OK");
                }


                return countSubs > 0;
            }
            catch
            {
            }

            return false;

        }
        /// <summary>
        /// Returns the display text of the first paragraph or label element in a JSON message body.
        /// Text that fails to parse, or any exception such as a missing msgbody, returns the input
        /// unchanged; JSON with no matching element returns an empty string.
        /// </summary>
        private string ResolveMessageBodyFirstLine(string msgBody)

        {
            try
            {
                //parse the json
                var wrapper = JsonConvert.DeserializeObject<MsgBodyWrapper>(msgBody);
                var el = wrapper?.msgbody.elements.Find(item => item.type.Equals(Constants.MsgBodyElements.paragraph) || item.type.Equals(Constants.MsgBodyElements.label));
                if (el != null)
                    return el.display;
            }
            catch
            {
                //must of been a string so just return it as is
                return msgBody;
            }

            return string.Empty;
        }

        /// <summary>
        /// Wraps each DTO in a MemberSubscription and adds it only when an account is loaded. An
        /// exception ends the loop and is logged, and the entries built so far are returned.
        /// </summary>
        private List<MemberSubscription> GetSubscriptionIcons(List<SubscriptionsDto> tmpList)
        {
            var subscriptionList = new List<MemberSubscription>();

            try
            {
                foreach (var sub in tmpList)
                {
                    var item = new MemberSubscription(sub);

                    // Category icon
                    if (item != null && _account != null)
                    {
                        var tmp = new SubscriptionsDto
                        {
                            memberId = _account.EmployeeNumber,
                            SubscriptionsId = item.SubscriptionsId,
                            Category = item.Category,
                            CategoryIcon = item.CategoryIcon,
                            SubCategory = item.SubCategory,
                            CategoryColor = item.CategoryColor,
                            SubCategoryColor = item.SubCategoryColor,
                            SubCategoryIcon = item.SubCategoryIcon,
                            OptIn = item.OptIn,
                            OptInDateTime = item.OptInDateTime,
                            ImageSourceString = string.Empty
                        };


                        subscriptionList.Add(item);

                    }
                }
            }

            catch (Exception ex)
            {
                TrackingEventHelper.TrackActivityAsync("ERROR: Inbox Notification Subscriptions GetSubscriptionIcons" + ex.Message);

            }
            return subscriptionList;
        }
    }
}
