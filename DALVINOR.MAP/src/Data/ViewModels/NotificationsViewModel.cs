/*
 * Runs the notifications inbox screen. It keeps a working list of messages (AllNotifications) and
 * the list bound to the screen (FilteredNotifications), and moves messages between a local store,
 * the server API and the view. SyncNotifications sends local flag, read, delete and undelete
 * changes and merges the page the server returns. GetNotificationsRange pages in more messages as
 * the list scrolls, gated by ListItemsThreshold. OnAppearing loads the cache, handles a tapped
 * push notification and can switch to a priority view while undismissed high-priority messages
 * exist. Selection commands change the selected messages, mark them modified and save them so the
 * next sync reports them; IsBusy keeps these async actions from overlapping.
 */
using DALVINOR.MAP.Pages;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.Inbox;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Collections.Specialized;
using Element = DALVINOR.MAP.Data.Models.Inbox.Element;

namespace DALVINOR.MAP.Data.ViewModels
{
    /// <summary>
    /// Every property setter goes through SetProperty, which raises PropertyChanged only when the
    /// new value differs from the stored one. Auto-properties such as Title and FilteredOption have
    /// no notification, so the code raises OnPropertyChanged for them by hand after changing them.
    /// </summary>
    public class NotificationsViewModel : ObservableObject
    {
        #region Variables and Properties
        /// <summary>
        /// Resolved through DependencyService in the constructor. It is used only to set the app
        /// icon badge after a sync returns message counts.
        /// </summary>
        readonly INativeHelper _nativeHelper;
        /// <summary>
        /// Shared helper for the sync, paging and subscription calls. RefreshNotificationServer
        /// creates its own separate instance for the count request.
        /// </summary>
        readonly NotificationAPIHelper _notificationsAPIHelper;
        /// <summary>
        /// Local message cache. Most reads take a fresh full list from storage, and changed
        /// messages are saved back one at a time, so the in-memory lists and the cache can differ
        /// until the next save or reload.
        /// </summary>
        readonly InboxNotificationMessagesService _notificationLocalStore;
        /// <summary>
        /// Cached subscription list read by CheckActiveSubscriptions before it decides whether to
        /// fetch from the server.
        /// </summary>
        readonly InboxSubscriptionService _subscriptionLocalStore;
        readonly ImageService _imgSrv;

        /// <summary>
        /// Member subscriptions converted from the DTOs in CheckActiveSubscriptions; null until
        /// that method first succeeds. Every NotificationMessage built from a server DTO gets this
        /// list, and while it is null, sync and paging skip the server results entirely.
        /// </summary>
        List<MemberSubscription> _subscriptions;
        /// <summary>
        /// Server message counts stored by RefreshNotificationServer and read only by
        /// OnSelectAllCommand. It stays null until the count request has completed.
        /// </summary>
        NotificationMessageCount msgCounts;
        /// <summary>
        /// _isPaging is exposed as IsPaging and stops GetNotificationsRange from starting a second
        /// page request while one is marked as running.
        /// </summary>
        bool _isBusy, _isRefreshing, _isListEmpty, _isPaging;
        /// <summary>
        /// _showDeletedItems is true only while the Deleted filter is active. It decides which
        /// deleted state of message is shown, paged and merged throughout the class.
        /// </summary>
        bool _showDeletedItems = false, _isNotDeletedFilter = true;
        /// <summary>
        /// Employee number given to the constructor and passed to the subscription and range API
        /// calls and to the preferences page.
        /// </summary>
        readonly string _employeeId;
        /// <summary>
        /// Set after the first range response, so only the first GetNotificationsRange call after
        /// construction skips the IsPaging = true branch.
        /// </summary>
        bool _isPageInStack = false;
        /// <summary>
        /// _isInitializationRequired is true after construction and after a tapped push
        /// notification opens its message, which makes the next OnAppearing take its full load
        /// path. _isNotificationDetailViewVisited records whether the detail page was on top after
        /// navigation, so OnAppearing copies changes back.
        /// </summary>
        bool _isInitializationRequired = false, _isNotificationDetailViewVisited = false;
        /// <summary>
        /// Shared holder handed to NotificationDetailPage. Its Message is read back in OnAppearing
        /// to carry changes made on the detail page into AllNotifications and the bound list.
        /// </summary>
        readonly NotificationMessageOEX _viewedMsg = new NotificationMessageOEX();
        /// <summary>
        /// Set from outside this class. While it is true and the bound list is empty,
        /// GetNotificationsRange does nothing and the empty view shows the cache-cleared text; the
        /// empty-view button then refreshes instead of clearing a filter.
        /// </summary>
        public bool IsCacheCleared { get; set; } = false;

        ListThreshold _listItemsThreshold;
        /// <summary>
        /// Bound to the list's remaining-items threshold. Sync turns it off while it runs, and an
        /// empty page from GetNotificationsRange turns it off until a sync, a filter change or
        /// leaving the priority view enables it again.
        /// </summary>
        public ListThreshold ListItemsThreshold
        {
            get => _listItemsThreshold;
            set => SetProperty(ref _listItemsThreshold, value);
        }
        /// <summary>
        /// True while the screen lists only undismissed high-priority messages. FilterNotifications
        /// leaves the bound list alone while it is set, and pull-to-refresh is ignored.
        /// </summary>
        public bool ShouldDisplayPriorityView
        {
            get => _shouldDisplayPriorityView;
            set => SetProperty(ref _shouldDisplayPriorityView, value);
        }
        /// <summary>
        /// Starts true. In the Deleted branch of SetFilterOptions it is set to false only after any
        /// pending deletions have been synced.
        /// </summary>
        public bool IsNotDeletedFilter
        {
            get => _isNotDeletedFilter;
            set => SetProperty(ref _isNotDeletedFilter, value);
        }
        /// <summary>
        /// True only while the Priority filter option is chosen. SetFilterOptions raises its change
        /// by hand because this auto-property does not notify.
        /// </summary>
        public bool IsPriorityFilter { get; set; } = false;

        /// <summary>
        /// Starts true so the empty state stays hidden until GetNotificationsRange or OnAppearing
        /// sets IsListEmpty.
        /// </summary>
        private bool _isListNotEmpty = true;

        /// <summary>
        /// Empty-view texts. EmptyViewLabelAndButtonTextHandler rewrites both on every change to
        /// FilteredNotifications, so these first values are shown only until the first change.
        /// </summary>
        string _msgListText = "Your inbox is empty...";
        string _msgListButtonText = "Refresh Now";
        /// <summary>
        /// Bottom-toolbar labels. OnSetActionText replaces the three action labels with
        /// InboxActionText values on each selection, and OnDisappearing puts the read label back to
        /// its first value.
        /// </summary>
        string _markUnreadReadLabel = "Mark Read",
                _selectionNumber = "",
                _emptyFilteredListText = "",
                _markFlaggedLabel = "Mark Flagged",
                _markDeletedLabel = "Mark Deleted",
                _selectAllLabel = "Select All";

        /// <summary>
        /// Also serves as the select-all state: OnSelectAllCommand compares it with the UnselectAll
        /// text to choose between selecting and unselecting.
        /// </summary>
        public string SelectAllLabel
        {
            get => _selectAllLabel;
            set => SetProperty(ref _selectAllLabel, value);
        }

        public string MarkFlaggedLabel
        {
            get => _markFlaggedLabel;
            set => SetProperty(ref _markFlaggedLabel, value);
        }

        public string MarkDeletedLabel
        {
            get => _markDeletedLabel;
            set => SetProperty(ref _markDeletedLabel, value);
        }

        public string EmptyFilteredListText
        {
            get => _emptyFilteredListText;
            set => SetProperty(ref _emptyFilteredListText, value);
        }

        bool _titleIsVisible = true, _hasBackButton = true;

        /// <summary>
        /// These two derived flags have no backing field, so the DisplayBottomToolbar setter raises
        /// their change notifications itself.
        /// </summary>
        public bool DisplayAIWithBottomToolbar => DisplayBottomToolbar;
        public bool DisplayAIWithoutToolbar => !DisplayBottomToolbar;

        int _hasHyperlinks = 0;

        /// <summary>
        /// Starts with the five fixed filter names, and CheckActiveSubscriptions appends each
        /// subscription category not yet present. Choosing a category shows messages whose Category
        /// equals it.
        /// </summary>
        ObservableCollection<string> _filteringOptions;
        public ObservableCollection<string> FilteringOptions
        {
            get => _filteringOptions;
            set => SetProperty(ref _filteringOptions, value);
        }
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }
        /// <summary>
        /// Most async actions return early while this is true, and the finally blocks reset it.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // After the value is stored, RefreshCanExecute re-evaluates
                // GoToFilteringOptionsCommand, GetNotificationsRangeCommand and
                // SnoozeNotificationCommand, whose CanExecute is !IsBusy.
                SetProperty(ref _isBusy, value);

                // Set the command CanExecute to false / true
                RefreshCanExecute();
            }
        }
        /// <summary>
        /// Set while a range request is counted as running; GetNotificationsRange clears it again
        /// in its finally block.
        /// </summary>
        public bool IsPaging
        {
            get => _isPaging;
            set => SetProperty(ref _isPaging, value);
        }
        public bool IsListEmpty
        {
            get => _isListEmpty;
            set => SetProperty(ref _isListEmpty, value);
        }
        public bool IsListNotEmpty
        {
            get => _isListNotEmpty;
            set => SetProperty(ref _isListNotEmpty, value);
        }
        public int HasHyperlinks
        {
            get => _hasHyperlinks;
            set => SetProperty(ref _hasHyperlinks, value);
        }
        public string Title { get; set; }
        /// <summary>
        /// The working list that filtering, paging and merging read from. It is swapped for a new
        /// List instance in several places, so code holding an earlier reference sees an outdated
        /// list.
        /// </summary>
        public List<NotificationMessage> AllNotifications { get; set; }
        /// <summary>
        /// The bound list. Most changes are marshalled to the main thread, and the
        /// CollectionChanged handler added in the constructor recomputes the empty-view text after
        /// each change. AddRange with Reset raises a single notification for the whole batch.
        /// </summary>
        public ObservableRangeCollection<NotificationMessage> FilteredNotifications { get; } = new ObservableRangeCollection<NotificationMessage>();
        public List<MemberSubscription> Subscriptions = new List<MemberSubscription>();
        /// <summary>
        /// One of the FilteringOptions values, "All" by default. SetFilterOptions changes it, and
        /// OnAppearing resets it to All when the cache turns out empty.
        /// </summary>
        public string FilteredOption { get; set; } = "All";

        bool _displayBottomToolbar;
        /// <summary>
        /// Shown while at least one message is selected; OnNotificationSelected sets it from the
        /// selection count and SetSelectionInfo clears it.
        /// </summary>
        public bool DisplayBottomToolbar
        {
            get => _displayBottomToolbar;
            set
            {
                SetProperty(ref _displayBottomToolbar, value);
                OnPropertyChanged(nameof(DisplayAIWithBottomToolbar));
                OnPropertyChanged(nameof(DisplayAIWithoutToolbar));
            }
        }
        /// <summary>
        /// OnSetActionText sets it to "Read" or "Unread" depending on the selection.
        /// </summary>
        public string MarkReadUnreadLabel
        {
            get => _markUnreadReadLabel;
            set => SetProperty(ref _markUnreadReadLabel, value);
        }

        bool _canSnooze = false, _inSelectionMode = false, _selectionNumberIsVisible = false;

        public bool CanSnooze
        {
            get => _canSnooze;
            set => SetProperty(ref _canSnooze, value);
        }
        public string MsgListButtonText
        {
            get => _msgListButtonText;
            set => SetProperty(ref _msgListButtonText, value);
        }
        public string MsgListText
        {
            get => _msgListText;
            set => SetProperty(ref _msgListText, value);
        }
        /// <summary>
        /// While true, a tap on a message toggles its selection instead of opening the detail page.
        /// </summary>
        public bool InSelectionMode
        {
            get => _inSelectionMode;
            set => SetProperty(ref _inSelectionMode, value);
        }
        /// <summary>
        /// Text such as "3 Selected", written by OnSetActionText and cleared by SetSelectionInfo.
        /// </summary>
        public string SelectionNumber
        {
            get => _selectionNumber;
            set => SetProperty(ref _selectionNumber, value);
        }
        public bool TitleIsVisible
        {
            get => _titleIsVisible;
            set => SetProperty(ref _titleIsVisible, value);
        }
        public bool SelectionNumberIsVisible
        {
            get => _selectionNumberIsVisible;
            set => SetProperty(ref _selectionNumberIsVisible, value);
        }
        public bool HasBackButton
        {
            get => _hasBackButton;
            set => SetProperty(ref _hasBackButton, value);
        }

        /// <summary>
        /// The page assigns these. The snooze flow calls them without a null check, so both must be
        /// set before the snooze command runs.
        /// </summary>
        public Action DatePickerFocusAction { get; set; }
        public Action TimePickerFocusAction { get; set; }
        /// <summary>
        /// Replaced by a new source each time the snooze flow waits for a picker. The page is
        /// expected to cancel the current instance to release that wait.
        /// </summary>
        public CancellationTokenSource CancelationToken { get; set; }

        /// <summary>
        /// Messages currently selected. OnNotificationSelected and select-all fill it,
        /// SetSelectionInfo clears it, and the flag, read and delete actions work through it.
        /// </summary>
        readonly List<NotificationMessage> _selectedNotifications = new List<NotificationMessage>();
        /// <summary>
        /// Messages deleted during this session. AppendListViewCollection drops any downloaded
        /// message whose MsgID is in this list.
        /// </summary>
        readonly List<NotificationMessage> _deletedNotifications = new List<NotificationMessage>();

        /// <summary>
        /// The getter reads App.IsConnected again on every access, so a value stored through the
        /// setter lasts only until the next read. Callers raise OnPropertyChanged to make the view
        /// read it again.
        /// </summary>
        bool _isAppDisconnected = !App.IsConnected;
        public bool IsAppDisconnected
        {
            get
            {
                _isAppDisconnected = !App.IsConnected;
                return _isAppDisconnected;
            }
            set
            {
                _ = SetProperty(ref _isAppDisconnected, value);
            }
        }

        /// <summary>
        /// Read from App on every access. OnAppearing raises its change so the view picks up the
        /// current value.
        /// </summary>
        public bool ShowMessageId => App.InboxDebugShowMessageId;

        /// <summary>
        /// Shared instance; its font factor is refreshed on the first appearance.
        /// </summary>
        public NotificationThemeManager ThemeManager { get; }

        bool _isRefreshEnabled;
        /// <summary>
        /// Pull-to-refresh is allowed only in the All view with nothing selected. Sync turns it off
        /// when it switches to the priority view.
        /// </summary>
        public bool IsRefreshEnabled
        {
            get => _isRefreshEnabled;
            set => SetProperty(ref _isRefreshEnabled, value);
        }

        bool _emptyViewEnabled;
        /// <summary>
        /// False at construction. It is turned on at the end of OnAppearing and by the empty-view
        /// handler once the list holds items, and turned off while the Deleted view loads.
        /// </summary>
        public bool EmptyViewEnabled
        {
            get => _emptyViewEnabled;
            set => SetProperty(ref _emptyViewEnabled, value);
        }

        bool _shouldDisplayPriorityView;
        #endregion

        #region Commands
        /// <summary>
        /// Each command is created in the constructor. Only GoToFilteringOptionsCommand,
        /// GetNotificationsRangeCommand and SnoozeNotificationCommand have a CanExecute, tied to
        /// IsBusy; the other handlers check IsBusy themselves where they need to.
        /// </summary>
        public Command FlagNotificationsCommand { get; }

        /// <summary>
        /// Toggles one message's selection and updates the toolbar state.
        /// </summary>
        public Command<NotificationMessage> NotificationSelected { get; }

        public Command PullToRefreshCommand { get; }

        public Command GetNotificationsRangeCommand { get; }

        public Command GoToNotificationPreferences { get; }

        /// <summary>
        /// Selects the message in selection mode and opens its detail page otherwise.
        /// </summary>
        public Command<NotificationMessage> NotificationTapped { get; }

        public Command<NotificationMessage> HyperlinkButtonTapped { get; }

        /// <summary>
        /// Deletes the selected messages in normal views and undeletes them in the Deleted view.
        /// </summary>
        public Command DeleteMultipleNotifications { get; }

        public Command MarkReadUnreadNotifications { get; }

        public Command UnselectSelectedNotifications { get; }

        /// <summary>
        /// Runs the same handler as GoToNotificationPreferences.
        /// </summary>
        public Command GoToSettingsCommand { get; }

        public Command SnoozeNotificationCommand { get; }

        public Command GoToFilteringOptionsCommand { get; }

        public Command SelectAllCommand { get; }

        public Command ExitHighPriorityView { get; }

        public Command EmptyViewButtonTapped { get; }

        public Command GoToNotificationHelpCommand { get; }

        #endregion

        #region Filter Constants
        /// <summary>
        /// The names listed first in FilteringOptions and compared with FilteredOption by string
        /// equality. FilterNotifications also compares each message Category with FilteredOption
        /// before testing these names.
        /// </summary>
        private static class InboxNotificationFilterNames
        {
            internal static string All => "All";
            internal static string Flagged => "Flagged";
            internal static string Unread => "Unread";

            internal static string Deleted => "Deleted";

            internal static string Priority => "Priority";
        }
        #endregion

        #region Action Button Label Constant
        /// <summary>
        /// Labels for the selection toolbar. OnSelectAllCommand compares SelectAllLabel with
        /// UnselectAll to choose its action, so these strings double as state.
        /// </summary>
        private static class InboxActionText
        {
            internal static string SelectAll => "Select All";
            internal static string UnselectAll => "Unselect All";
            internal static string Delete => "Delete";
            internal static string Undelete => "Undelete";
            internal static string Flag => "Flag";
            internal static string Unflag => "Unflag";
            internal static string Read => "Read";
            internal static string Unread => "Unread";
        }
        #endregion

        /// <summary>
        /// The values are used as the list's remaining-items threshold. -1 turns incremental paging
        /// off, and 10 asks for more when ten items remain.
        /// </summary>
        public enum ListThreshold
        {
            Disable = -1,
            Enable = 10
        }

        /// <summary>
        /// Builds the stores, filter list and commands without any I/O; loading starts in
        /// OnAppearing. Paging starts disabled so the list cannot request a page before the cache
        /// has been loaded.
        /// </summary>
        public NotificationsViewModel(string employeeNumber)
        {
            Title = "Notifications";
            _nativeHelper = DependencyService.Get<INativeHelper>();
            ListItemsThreshold = ListThreshold.Disable;
            // FilteredOption still holds its default "All" here, so refresh starts enabled.
            IsRefreshEnabled = FilteredOption == InboxNotificationFilterNames.All;

            _employeeId = employeeNumber;
            ThemeManager = NotificationThemeManager.Instance;
            AllNotifications = new List<NotificationMessage>() { };
            // Makes the first OnAppearing take the full initialisation path.
            _isInitializationRequired = true;
            _notificationLocalStore = new InboxNotificationMessagesService();
            CancelationToken = new CancellationTokenSource();
            _notificationsAPIHelper = new NotificationAPIHelper();
            FilteringOptions = new ObservableCollection<string>()
            {
                InboxNotificationFilterNames.All,
                InboxNotificationFilterNames.Unread,
                InboxNotificationFilterNames.Flagged,
                InboxNotificationFilterNames.Deleted,
                InboxNotificationFilterNames.Priority
            };
            _imgSrv = new ImageService();
            _subscriptionLocalStore = new InboxSubscriptionService();
            IsPriorityFilter = false;
            ShouldDisplayPriorityView = false;
            EmptyViewEnabled = false;
            // Every later change to the bound list recomputes the empty-view label and button
            // text.
            FilteredNotifications.CollectionChanged += FilteredNotifications_CollectionChanged;

            ExitHighPriorityView = new Command(OnExitHighPriorityView);
            FlagNotificationsCommand = new Command(OnFlagNotificationsCommand);
            // No CanExecute here: ExecutePullToRefresh and SyncNotifications check the view, busy
            // and connection state themselves.
            PullToRefreshCommand = new Command(() => ExecutePullToRefresh());
            GoToFilteringOptionsCommand = new Command(OnSetFilterOptions, CanExecuteCommand);
            GoToNotificationPreferences = new Command(OnNotificationsPreferences);
            // Gated by !IsBusy through CanExecuteCommand; errors are caught inside
            // GetNotificationsRange.
            GetNotificationsRangeCommand = new Command(async () => await GetNotificationsRange(), CanExecuteCommand);
            NotificationSelected = new Command<NotificationMessage>(OnNotificationSelected);
            NotificationTapped = new Command<NotificationMessage>(OnNotificationTapped);
            HyperlinkButtonTapped = new Command<NotificationMessage>(OnHyperlinkButtonTappedAsync);
            DeleteMultipleNotifications = new Command(OnNotificationsDeleted);
            MarkReadUnreadNotifications = new Command(OnNotificationsMarkedReadUnread);
            UnselectSelectedNotifications = new Command(OnUnselectSelectedNotifications);
            GoToSettingsCommand = new Command(OnNotificationsPreferences);
            SnoozeNotificationCommand = new Command(async () => await OnSnoozeNotificationAsync(), CanExecuteCommand);
            SelectAllCommand = new Command(OnSelectAllCommand);
            // In the All view, or after the cache was cleared, the empty-view button refreshes. In
            // any other filter it resets the filter to All through SetFilterOptions(true) without
            // showing the action sheet.
            EmptyViewButtonTapped = new Command(() =>
            {
                if (IsCacheCleared || FilteredOption == InboxNotificationFilterNames.All)
                {
                    ExecutePullToRefresh();
                    return;
                }
                SetFilterOptions(true);
            });
            GoToNotificationHelpCommand = new Command(async () => await Application.Current.MainPage.Navigation.PushAsync(new NotificationHelpPage()));
        }

        /// <summary>
        /// Recomputes the empty-view text after every change to the bound list.
        /// </summary>
        private void FilteredNotifications_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => EmptyViewLabelAndButtonTextHandler();

        /// <summary>
        /// Leaves the priority view. It restores the title and paging, rebuilds the list for the
        /// current filter, then reloads live messages from the cache and marks the high-priority
        /// ones dismissed so the priority view does not come back for them.
        /// </summary>
        private async void OnExitHighPriorityView()
        {
            Title = "Notifications";
            ShouldDisplayPriorityView = false;
            ListItemsThreshold = ListThreshold.Enable;
            // Selection marks are cleared first so the rebuilt list shows no checked items.
            _selectedNotifications.ForEach(msg => msg.IsSelected = false);

            // The Deleted view is paged in again from the server, starting from an empty working
            // list; other views are refiltered from AllNotifications.
            if (FilteredOption == InboxNotificationFilterNames.Deleted)
            {
                AllNotifications.Clear();
                await GetNotificationsRange();
            }
            else
            {
                SetSelectionInfo();
                FilterNotifications();
            }
            // Title is an auto-property without notification, so its change is raised by hand
            // here.
            OnPropertyChanged(nameof(ShouldDisplayPriorityView));
            OnPropertyChanged(nameof(Title));

            // The reload happens after the view is rebuilt, so AllNotifications ends up holding
            // the live messages from storage.
            var tmpThreadSafeListItems = await _notificationLocalStore.GetAllNotificationMessageFromStorageAsync();
            AllNotifications = new List<NotificationMessage>(tmpThreadSafeListItems.Where(x => !x.IsDeleted));

            // Leaving the priority view dismisses every high-priority message. Every live message
            // is saved again whether or not it changed.
            if (AllNotifications.Any(msg => msg.Priority == NotificationPriority.High && !msg.IsDismissed))
            {
                AllNotifications.ForEach(async msg =>
                {
                    // Dismissed and marked received, so OnAppearing and SyncNotifications no
                    // longer count these messages as undismissed high priority.
                    if (msg.Priority == NotificationPriority.High)
                    {
                        msg.IsDismissed = true;
                        msg.MobileReceived = true;
                    }

                    await _notificationLocalStore.SaveNotificationMessageToStorageAsync(msg);
                });
            }

        }

        /// <summary>
        /// Keeps showing the snooze action sheet until a choice ends it. Cancel and Snooze leave at
        /// once; the date and time choices focus a picker, wait for the page to cancel the token,
        /// and then show the sheet again. The method itself records no snooze time.
        /// </summary>
        private async Task OnSnoozeNotificationAsync()
        {
            // An empty choice at the end of a round shows the action sheet again.
            string choice = string.Empty;
            do
            {
                choice = await Application.Current.MainPage.DisplayActionSheet("Snooze this Notification", "Cancel", "Snooze", "Choose date", "Choose time");

                // Cancel and Snooze end the loop because the choice is not empty.
                if (choice is "Cancel" or "Snooze")
                    continue;

                if (choice.StartsWith("Choose date"))
                {
                    // The picker's handler is expected to cancel CancelationToken; until then this
                    // waits on a worker thread. Clearing choice afterwards shows the action sheet
                    // again.
                    DatePickerFocusAction();
                    CancelationToken = new CancellationTokenSource();

                    await Task.Run(() => {

                        // WaitAny on one handle blocks the worker thread until the token is
                        // cancelled; Task.Run keeps that blocking off the UI thread.
                        WaitHandle.WaitAny(new WaitHandle[] { CancelationToken.Token.WaitHandle });
                    });

                    choice = string.Empty;
                    // Each wait gets its own source, and the used one is disposed once the wait
                    // ends.
                    CancelationToken.Dispose();
                    
                }

                else if (choice.StartsWith("Choose time"))
                {
                    TimePickerFocusAction();
                    CancelationToken = new CancellationTokenSource();

                    await Task.Run(() => {

                        WaitHandle.WaitAny(new WaitHandle[] { CancelationToken.Token.WaitHandle });
                    });

                    choice = string.Empty;
                    CancelationToken.Dispose();                    
                }

                else
                {
                    // Reached for any reply that is not one of the four listed buttons.
                    await Application.Current.MainPage.DisplayAlert("ERROR", "Un handled selection type passed to the Notification Snooze function", "Dismiss");
                    // A non-empty value ends the loop after the error is shown.
                    choice = "Dismiss";
                }
            }
            while (string.IsNullOrEmpty(choice));
        }
        /// <summary>
        /// Stops the spinner or runs a sync; selection marks are cleared before a sync so the
        /// merged list shows none.
        /// </summary>
        private async void ExecutePullToRefresh()
        {
            // A pull-to-refresh only syncs in the plain All view, outside the priority and Deleted
            // views. Otherwise the spinner is simply stopped.
            if (_showDeletedItems == true || !FilteredOption.Equals(InboxNotificationFilterNames.All) || ShouldDisplayPriorityView)
            {
                IsRefreshing = false;
                return;
            }

            // Only the IsSelected flags are reset here; the selection list itself is cleared
            // elsewhere, by SetSelectionInfo.
            if (_selectedNotifications.IsNotNullOrEmpty()) _selectedNotifications.ForEach(msg => msg.IsSelected = false);

            await SyncNotifications(IsPullToRefresh: true);
        }

        /// <summary>
        /// Merges one downloaded page into AllNotifications and the bound list. When
        /// AllNotifications is null or empty the page becomes the whole list; otherwise it is
        /// appended. Example: with 20 messages held and a page of 20, AllNotifications ends with 40
        /// and the bound list gets the 20 new ones appended.
        /// </summary>
        private void AppendListViewCollection(List<NotificationMessage> tmpThreadSafeList)
        {
            bool clearFilteredNotificationsList = false;
            // Messages deleted locally in this session are dropped from a downloaded page, so
            // paging cannot bring them back.
            tmpThreadSafeList.RemoveAll(x => _deletedNotifications.Exists(y => y.MsgID == x.MsgID));
            if ((AllNotifications?.Count ?? 0) == 0)
            {
                AllNotifications = new List<NotificationMessage>(tmpThreadSafeList);
                clearFilteredNotificationsList = true;
            }
            else
            {
                AllNotifications.AddRange(tmpThreadSafeList);
            }

            // Duplicate MsgIDs are only logged; they are not removed.
            int count1 = AllNotifications.Select(x => x.MsgID).Distinct().Count();
            int count2 = AllNotifications.Count;
            if (count1 != count2)
            {
                TrackingEventHelper.TrackActivityAsync($"DUPLICATE: Inbox Notifications AppendListViewCollection ");
            }

            // Bound-list and empty-view changes are marshalled to the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // An empty page leaves EmptyViewEnabled as it was and puts back the inbox-empty
                // text.
                if (tmpThreadSafeList.Count > 0)
                    EmptyViewEnabled = false;
                else
                    MsgListText = "Your inbox is empty...";

                // The replace path runs only when the working list was empty before this page and
                // the bound list still shows items from earlier; in every other case the page is
                // appended.
                if (clearFilteredNotificationsList && FilteredNotifications.Count > 0)
                {
                    if (tmpThreadSafeList.Count > 0)
                    {
                        // ReplaceRange swaps the shown items for the page in one operation.
                        FilteredNotifications.ReplaceRange(tmpThreadSafeList);
                    }
                    else
                    {
                        // Replace followed by Clear empties the list in two change notifications
                        // rather than a single Reset.
                        FilteredNotifications.Replace(new NotificationMessage());
                        FilteredNotifications.Clear();
                    }
                }
                else
                {
                    // Appends the page with a single Reset notification.
                    FilteredNotifications.AddRange(tmpThreadSafeList, NotifyCollectionChangedAction.Reset);
                }
            });
        }

        /// <summary>
        /// Picks the messages of AllNotifications that match FilteredOption and, outside the
        /// priority view, loads them into the bound list; returns how many matched. A category
        /// match is tested first, then All, Unread, Flagged, Deleted and Priority. Example: with
        /// "Unread", an unread live message is kept and an unread deleted one is dropped.
        /// </summary>
        int FilterNotifications()
        {
            var filteredNotifs = AllNotifications.Where(msg =>
            {
                if (msg.Category == FilteredOption && !msg.IsDeleted)
                    return true;
                else
                {
                    if (FilteredOption == InboxNotificationFilterNames.All && !msg.IsDeleted)
                        return true;
                    else
                    {
                        if (FilteredOption == InboxNotificationFilterNames.Unread && !msg.MessageRead && !msg.IsDeleted)
                            return true;
                        else
                        {
                            if (FilteredOption == InboxNotificationFilterNames.Flagged && msg.IsFlagged && !msg.IsDeleted)
                                return true;
                            else
                            {
                                if (FilteredOption == InboxNotificationFilterNames.Deleted && msg.IsDeleted)
                                    return true;
                                else
                                {
                                    // The Priority test has no IsDeleted check, so it matches
                                    // every high-priority message in AllNotifications, deleted or
                                    // not.
                                    if (FilteredOption == InboxNotificationFilterNames.Priority && msg.Priority == NotificationPriority.High)
                                        return true;
                                }
                            }
                        }
                    }
                }
                return false;
            }).ToList();

            // In the priority view the bound list keeps its high-priority items, but the count is
            // still returned.
            if (!ShouldDisplayPriorityView)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    FilteredNotifications.Clear();
                    FilteredNotifications.AddRange(filteredNotifs, NotifyCollectionChangedAction.Reset);
                });
            }

            return filteredNotifs.Count;
        }

        private void OnSetFilterOptions()
        {
            SetFilterOptions(false);
        }

        /// <summary>
        /// Applies a new filter. With clearFilter it goes straight to All; otherwise it asks
        /// through an action sheet and returns on Cancel or no reply. The Deleted view fetches
        /// deleted messages from the server after reporting pending deletions, while every other
        /// view filters AllNotifications locally, first filling it when it is empty.
        /// </summary>
        private async void SetFilterOptions(bool clearFilter)
        {
            // Paging is turned on before the sheet appears, so it stays on even when the user
            // cancels.
            ListItemsThreshold = ListThreshold.Enable; 

            string choice;
            if (!clearFilter)
            {
                // The option names come straight from FilteringOptions, so subscription categories
                // show up as choices too.
                choice = await Application.Current.MainPage.DisplayActionSheet("Filtering Options", "Cancel", null, FilteringOptions.ToArray());
                if (choice == "Cancel" || choice.IsNullOrEmpty())
                {
                    return;
                }
            }
            else
            {
                choice = InboxNotificationFilterNames.All;
            }
            // This runs while FilteredOption still holds the previous choice; the
            // CollectionChanged handler computes the texts again once the list changes.
            EmptyViewLabelAndButtonTextHandler();
            // When the Deleted view is being left, its deleted items are cleared from the list
            // before the new filter is applied.
            if (_showDeletedItems == true)
            {
                // _showDeletedItems still describes the view being left at this point.
                AllNotifications.Clear();
            }
            
            FilteredOption = choice;
            IsRefreshEnabled = FilteredOption == InboxNotificationFilterNames.All;
            OnPropertyChanged(nameof(FilteredOption));

            // From here on, every guard and merge in the class works with the deleted state of the
            // new view.
            _showDeletedItems = FilteredOption == InboxNotificationFilterNames.Deleted;

            IsNotDeletedFilter = true;
            if (_showDeletedItems == true)
            {
                EmptyViewEnabled = false;
                // The bound list is emptied first so the Deleted view does not show live messages
                // while it loads.
                Device.BeginInvokeOnMainThread(() =>
                {
                    FilteredNotifications.Clear();
                });

                var items = await _notificationLocalStore.GetAllNotificationMessageFromStorageAsync();

                // Deletions not yet reported are sent to the server first, so the Deleted view
                // pages in an up-to-date list.
                if (items.Any(msg => msg.IsDeleted && msg.IsModified))
                {
                    // ForceSyncInDeleteView lets SyncNotifications pass its Deleted-view guard,
                    // which would otherwise return at once because _showDeletedItems is already
                    // true.
                    await SyncNotifications(IsPullToRefresh: false, ForceSyncInDeleteView: true);
                }

                IsNotDeletedFilter = false;
                // AllNotifications is emptied so GetNotificationsRange finds no deleted MsgID and
                // asks the server from -1.
                if (!ShouldDisplayPriorityView)
                {
                    AllNotifications.Clear();
                    await GetNotificationsRange();
                }
            }
            else
            {
                // An empty list is filled from the cache when offline, and from a sync when
                // online.
                if (AllNotifications.Count == 0)
                {
                    if (IsAppDisconnected)
                    {
                        List<NotificationMessage> tmpThreadSafeNotifications = await _notificationLocalStore.GetAllNotificationMessageFromStorageAsync();
                        // Offline, the whole cache is used, deleted messages included;
                        // FilterNotifications then drops the deleted ones for every filter except
                        // Deleted.
                        AllNotifications = tmpThreadSafeNotifications;
                    }
                    else
                    {
                        await SyncNotifications(IsPullToRefresh: true);
                    }
                }
            }

            // The Deleted view is filled by GetNotificationsRange through
            // AppendListViewCollection, so local filtering is skipped there.
            if (_showDeletedItems == false)
            {
                _ = FilterNotifications();
            }

            // IsPriorityFilter is an auto-property, so its change is raised by hand.
            IsPriorityFilter = FilteredOption == InboxNotificationFilterNames.Priority;
            OnPropertyChanged(nameof(IsPriorityFilter));

        }

        /// <summary>
        /// Runs one sync round. It reads the cache, builds the parameters (reference deleted-record
        /// id, last-updated ticks, modification envelopes), posts them, saves and merges the
        /// returned messages, purges the ids named by the newest deleted record, clears modified
        /// flags and may switch to the priority view. It returns early when offline, when a sync is
        /// already running, or in the Deleted view unless forced.
        /// </summary>
        public async Task SyncNotifications(bool IsPullToRefresh, bool ForceSyncInDeleteView = false)
        {
            if (IsAppDisconnected)
            {
                OnPropertyChanged(nameof(IsAppDisconnected));
                // The chained assignment sets IsRefreshing first and then IsBusy, both to false.
                IsBusy = IsRefreshing = false;
                return;
            }
            // A sync already running absorbs this call. Only a call that is not a pull-to-refresh
            // clears the refresh spinner.
            if (IsBusy)
            {
                if(!IsPullToRefresh)
                    IsRefreshing = false;
                return;
            }
            // While the Deleted view is open, a sync runs only when forced, which happens when
            // local deletions still have to be reported.
            if (_showDeletedItems == true && ForceSyncInDeleteView == false)
            {
                IsBusy = IsRefreshing = false;
                return;
            }

            // From here until the finally block, IsBusy keeps the three CanExecute commands
            // disabled and makes GetNotificationsRange return at once.
            IsBusy = true;

            // The spinner is shown only for a pull-to-refresh.
            IsRefreshing = IsPullToRefresh;

            List<NotificationMessage> tmpThreadSafeList = await _notificationLocalStore.GetAllNotificationMessageFromStorageAsync();

            try
            {
                // Paging stays off for the whole round; the finally block turns it back on.
                ListItemsThreshold = ListThreshold.Disable;

                // Cache maintenance runs once per settings flag. Every cached message gets its
                // avatar colour and icon again from the subscriptions, then the flag is reset to
                // false.
                if (tmpThreadSafeList?.Count > 0 && App.SettingsInstance.GetValueOrDefault("InboxCacheMaintenanceRequired", false))
                {
                    // Refreshes _subscriptions so the avatar fields are computed from current
                    // categories.
                    _ = await CheckActiveSubscriptions();
                    if (_subscriptions?.Count > 0)
                    {
                        // Duplicate categories keep their first subscription, so ToDictionary
                        // cannot fail on a repeated key.
                        var subscriptionsMap = _subscriptions.GroupBy(o => o.Category).Select(o => o.First()).ToDictionary(s => s.Category, s => s);

                        // The cache is emptied, then each message is saved again with its
                        // recomputed avatar fields.
                        await _notificationLocalStore.ClearNotificationMessagesCacheAsync();
                        foreach (var o in tmpThreadSafeList)
                        {
                            // Example: category "Payroll" with no matching subscription gets the
                            // fallback colour and "Pay"; an empty category gets the fallback
                            // colour and "ERR".
                            o.AvatarViewColor = string.IsNullOrEmpty(o.Category) || !subscriptionsMap.ContainsKey(o.Category) ? "#273783" : subscriptionsMap[o.Category].CategoryColor;
                            // A category with no matching subscription shows its first three
                            // characters, or all of a shorter one.
                            o.AvatarFirstCharacter = string.IsNullOrEmpty(o.Category) ? "ERR" : (!subscriptionsMap.ContainsKey(o.Category) ? o.Category.Substring(0, Math.Min(3, o.Category.Length)) : subscriptionsMap[o.Category].CategoryIcon);
                            await _notificationLocalStore.SaveNotificationMessageToStorageAsync(o);
                        }
                        // Read again so the rest of the round works on the rewritten cache.
                        tmpThreadSafeList = await _notificationLocalStore.GetAllNotificationMessageFromStorageAsync();

                        List<NotificationMessage> tmpDisplayList = null;
                        // In the Deleted view tmpDisplayList stays null, so the bound list and
                        // AllNotifications are left as they were.
                        if (FilteredOption != InboxNotificationFilterNames.Deleted)
                        {
                            tmpDisplayList = tmpThreadSafeList.FindAll(x => !x.IsDeleted);
                        }

                        if (tmpDisplayList?.Count > 0)
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                FilteredNotifications.Clear();
                                FilteredNotifications.AddRange(tmpDisplayList, NotifyCollectionChangedAction.Add);
                                // Paging is re-enabled on the main thread, after the reloaded list
                                // is in place.
                                ListItemsThreshold = ListThreshold.Enable;
                            });
                            AllNotifications = new List<NotificationMessage>(tmpDisplayList);
                        }
                    }

                    // The flag is reset once the maintenance branch has run, even when no
                    // subscriptions were found.
                    App.SettingsInstance.AddOrUpdateValue("InboxCacheMaintenanceRequired", false);
                }

                // An empty list is sent when nothing was modified locally.
                List<string> modifiedNotificationsList = new List<string>();
                long lastUpdatedMessageTicks = -1;
                NotificationMessage lastUpdatedMessage = null;
                // Asks the server for at most 20 messages in this round.
                int pageSize = 20;
                //begin: update data verbs

                int deletionCheck = tmpThreadSafeList.Where(x => x.IsDeleted && x.IsModified == false).Count();

                long maxsValue = -1;
                if (deletionCheck < 2)
                {
                    // FirstOrDefault returns null when no "RDR" record is cached, and an empty
                    // message stands in so the Subject test below yields -1.
                    NotificationMessage tempMsg = tmpThreadSafeList.Where(x => x.Subject == "RDR").FirstOrDefault();
                    if (tempMsg == null)
                        tempMsg = new NotificationMessage();
                    // maxsValue is sent as the reference id for deleted records. It is -1 when no
                    // "RDR" record is cached.
                    maxsValue = tempMsg.Subject == "RDR" ? tempMsg.MsgID : -1;
                }
                else if (deletionCheck > 1)
                {
                    maxsValue = -1;
                    // Every deleted and already reported message is removed from the cache, the
                    // "RDR" record included, which is why the reference id is -1 in this branch;
                    // the cache is then read again.
                    _ = await _notificationLocalStore.DeleteRangeNotificationMessagesFromStorageAsync(tmpThreadSafeList.Where(x => x.IsDeleted && !x.IsModified).ToList());
                    tmpThreadSafeList = await _notificationLocalStore.GetAllNotificationMessageFromStorageAsync();
                }

                // The sync point is taken only when there is at least one live or locally modified
                // message. Otherwise the ticks stay -1 and no modifications are sent.
                if (tmpThreadSafeList?.Where(x => !x.IsDeleted || x.IsModified)?.Count() > 0)
                {
                    // The "RDR" record and messages waiting to be undeleted are excluded, so
                    // neither can move the LastUpdated sync point.
                    lastUpdatedMessage = tmpThreadSafeList
                        .Where(x => !x.PendingUndeletion && x.Subject != "RDR").MaxBy(t => t.LastUpdated);
                    // -1 when no message qualifies.
                    lastUpdatedMessageTicks = lastUpdatedMessage?.LastUpdated.Ticks ?? -1;

                    // Each modified message contributes one envelope string built by
                    // ModifiedNotificationDto.
                    var derMsg = tmpThreadSafeList?.FindAll(x => x.IsModified == true);
                    modifiedNotificationsList = derMsg.Select(x => new ModifiedNotificationDto(x).flagsEnvelope).ToList();
                }

                // An undelete replaces any earlier envelope for the same message. Substring(1)
                // assumes the envelope is one leading character followed by the MsgID.
                List<NotificationMessage> pendingUndeletion = tmpThreadSafeList.Where(msg => msg.PendingUndeletion).ToList();
                if (pendingUndeletion.Count > 0)
                {
                    foreach (NotificationMessage msg in pendingUndeletion)
                    {
                        // IsDeleted is cleared on the in-memory message before its envelope is
                        // built, so the envelope describes the undeletion.
                        msg.IsDeleted = false;
                        int index = modifiedNotificationsList.FindIndex(msgToRemove => msgToRemove.Substring(1) == msg.MsgID.ToString());
                        if (index != -1)
                        {
                            modifiedNotificationsList.RemoveAt(index);
                        }
                        // The undelete envelope is added whether or not an earlier one was found.
                        modifiedNotificationsList.Add(new ModifiedNotificationDto(msg).flagsEnvelope);
                    }
                }
                //end: update data verbs

                try
                {
                    // These three values are stored in settings before the request; the empty
                    // catch keeps a settings failure from stopping the sync.
                    App.SettingsInstance.AddOrUpdateValue("LastUpdatedMessageId", lastUpdatedMessage?.MsgID.ToString() ?? "-1");
                    App.SettingsInstance.AddOrUpdateValue("LastUpdatedMessageTicks", lastUpdatedMessageTicks.ToString());
                    App.SettingsInstance.AddOrUpdateValue("ReferenceDeletedRecordId", maxsValue.ToString());
                    if (App.InboxDebugModeEnabled)
                    {
                        await TrackingEventHelper.TrackActivityAsync(string.Format("INFO: Inbox PostNotificationSync parameters: RDRID={0}, LUID={1}, LUTicks={2}", maxsValue, lastUpdatedMessage?.MsgID.ToString() ?? "lastUpdatedMessage was null", lastUpdatedMessageTicks));
                    }
                }
                catch
                {
                }

                //begin: report modifications
                var notificationSync = await _notificationsAPIHelper.PostNotificationSync(maxsValue, lastUpdatedMessageTicks, pageSize, modifiedNotificationsList);
                //end: report modifications

                if (notificationSync == null)
                {
                    // A null response is replaced by an empty one, so the rest of the round runs
                    // with no messages and no counts.
                    notificationSync = new NotificationSync();
                    _ = TrackingEventHelper.TrackActivityAsync("ERROR: Inbox Notifications SyncNotifications: notificationSync is null!");
                }

                if (notificationSync.counts == null)
                {
                    // When the server sends no counts, the badge is left unchanged.
                    notificationSync.counts = new NotificationMessageCount();
                }
                else
                {
                    // Example: an unseen count of 4 sets the app badge to 4.
                    App.NotificationBadgeCount = notificationSync?.counts?.unseenMsgCount ?? 0;
                    _nativeHelper.SetAppBadge(App.NotificationBadgeCount);
                }

                if (notificationSync.notifications == null)
                {
                    // An empty list makes the merge loop below do nothing.
                    notificationSync.notifications = new List<NotificationDto>();
                }

                // Without an "OK" key, the status messages are checked for an out-of-range error
                // so the message it names can be taken out of the cache.
                const string OK = "OK";
                var containsOK = notificationSync?.statusMessages?.ContainsKey(OK) ?? false;
                if (!containsOK)
                {
                    // Fix the problem.
                    var notificationsStatus = notificationSync.statusMessages.ContainsKey("notifications") ? notificationSync.statusMessages["notifications"] : null;
                    if (!string.IsNullOrEmpty(notificationsStatus) && notificationsStatus.Contains("Specified argument was out of the range of valid values"))
                    {
                        // -404 stands for "no id found". Note that an error naming
                        // LastUpdatedMessageId is looked up by the ticks value, not by a message
                        // id.
                        long errorFindMessageId = -404;
                        // Example: a status text naming MaxMessageId while maxsValue is 500 looks
                        // up cached message 500; a text naming neither keeps -404.
                        if (notificationsStatus.Contains("LastUpdatedMessageId"))
                            errorFindMessageId = lastUpdatedMessageTicks;
                        else if (notificationsStatus.Contains("MaxMessageId"))
                            errorFindMessageId = maxsValue;

                        // Nothing is deleted when no cached message has that id.
                        NotificationMessage errMsg = await _notificationLocalStore.GetNotificationMessageFromStorageAsync(errorFindMessageId);
                        if (errMsg != null)
                        {
                            await TrackingEventHelper.TrackActivityAsync($"ERROR: {nameof(NotificationsViewModel)}.{nameof(SyncNotifications)} - A bad message was received - MsgId = {errorFindMessageId}, MemberId = {errMsg.MemberID}, SourceType = {errMsg.SourceType}");
                            await _notificationLocalStore.DeleteNotificationMessageFromStorageAsync(errMsg);
                            if (App.InboxDebugModeEnabled)
                            {
                                await Application.Current.MainPage.DisplayAlert("Attention", $"Corruption in your cache has been detected. The system attempted a fix; please try to sync your notifications again and if the problem persist then clearing your cache is recommended.\r\nMsgId: {errorFindMessageId}", "OK");
                            }
                        }
                    }

                    // Only the text before the first ':' of each status message is used as the log
                    // prefix. An empty prefix is not logged.
                    foreach (var statusKey in notificationSync?.statusMessages?.Keys)
                    {
                        // Split returns at least one element, so index 0 exists even when there is
                        // no ':'. Example: "ERROR: bad id" gives the prefix "ERROR".
                        string itemInCache = notificationSync.statusMessages[statusKey].Split(new char[] { ':' })[0] ?? string.Empty;
                        if (!itemInCache.IsNullOrEmpty())
                        {
                            _ = TrackingEventHelper.TrackActivityAsync($"{itemInCache}: SyncNotifications: notificationSync {statusKey}-exception: {notificationSync.statusMessages[statusKey]}");
                        }
                    }
                }

                if (App.InboxDebugModeEnabled)
                {
                    await TrackingEventHelper.TrackActivityAsync($"INFO: Inbox Notifications {nameof(SyncNotifications)}: {notificationSync.notifications.Count} items downsynced.");
                }

                // Subscriptions are refreshed before the returned DTOs are turned into messages.
                _ = await CheckActiveSubscriptions();

                var downstreamList = new List<NotificationMessage>();
                NotificationMessage biggestGrant = null;
                // The sync only runs while a subscription list is loaded; with none, nothing from
                // the server is saved, merged or shown.
                if (_subscriptions != null)
                {
                    // The server page is walked from the last entry back to the first, so the
                    // entries near the top of the page are inserted at index 0 last and end up
                    // first in AllNotifications.
                    for (int i = notificationSync.notifications.Count - 1; i >= 0; i--)
                    {
                        // The subscriptions supply the category data used by the
                        // NotificationMessage constructor.
                        NotificationMessage msg = new NotificationMessage(notificationSync.notifications[i], _subscriptions)
                        {
                            SourceType = NotificationMessageSourceType.Sync
                        };

                        if (!msg.IsDeleted)
                        {
                            // IsDismissed follows the server's MobileReceived flag, so a
                            // high-priority message already received on a device does not bring
                            // back the priority view.
                            msg.IsDismissed = msg.MobileReceived;
                            await _notificationLocalStore.SaveNotificationMessageToStorageAsync(msg);
                        }
                        else
                        {
                            if (!_showDeletedItems)
                            {
                                // Among server messages marked deleted, the one with the latest
                                // LastUpdated is kept. Its MsgBody is read below as a
                                // comma-separated list of message ids to purge, and the message is
                                // later saved as the "RDR" reference record.
                                biggestGrant = (biggestGrant?.LastUpdated ?? new DateTime()) < msg.LastUpdated ? msg : biggestGrant;
                                // In the normal views, a message the server reports as deleted is
                                // removed from the cache here.
                                await _notificationLocalStore.DeleteNotificationMessageFromStorageAsync(msg);
                            }
                        }
                        // A message joins the shown lists only when its deleted state matches the
                        // current view: deleted messages in the Deleted view, live ones everywhere
                        // else.
                        if (_showDeletedItems == msg.IsDeleted)
                        {
                            downstreamList.Add(msg);
                            // Set after the save above, so this flag lives only in memory until
                            // the message is saved again.
                            msg.MobileReceived = true;

                            // An existing entry is replaced in place; a new one is put at the
                            // front.
                            if (AllNotifications.Exists(x => x.MsgID == msg.MsgID))
                            {
                                AllNotifications[AllNotifications.FindIndex(x => x.MsgID == msg.MsgID)] = msg;
                            }
                            else
                            {
                                AllNotifications.Insert(0, msg);
                            }
                        }
                        else if (!_showDeletedItems && msg.IsDeleted)
                        {
                            // Deleted messages still go to downstreamList so
                            // UpdateFilteredNotification can take them off the bound list.
                            downstreamList.Add(msg);
                            if (AllNotifications.Exists(x => x.MsgID == msg.MsgID))
                            {
                                AllNotifications.Remove(msg);
                            }
                        }
                    }
                }

                List<long> deletedMsgList = new List<long>();

                if (biggestGrant != null && biggestGrant.MsgBody.IsNotNullOrEmpty())
                {
                    // Each entry that parses as a long is removed from the cache and from both
                    // lists. Entries that do not parse are skipped. For example, "12,abc,15"
                    // removes ids 12 and 15.
                    foreach (string msgIdAsString in biggestGrant.MsgBody.Split(',').ToList())
                    {
                        long result;
                        if (long.TryParse(msgIdAsString, out result))
                        {
                            deletedMsgList.Add(result);
                            // A bare message with only MsgID set is enough for the store to delete
                            // by id.
                            await _notificationLocalStore.DeleteNotificationMessageFromStorageAsync(new NotificationMessage() { MsgID = result });
                            NotificationMessage msgToRemove = AllNotifications.FirstOrDefault(msg => msg.MsgID == result);
                            if (msgToRemove != null)
                            {
                                _ = AllNotifications.Remove(msgToRemove);
                            }

                            msgToRemove = FilteredNotifications.FirstOrDefault(msg => msg.MsgID == result);
                            if (msgToRemove != null)
                            {
                                // The removal is queued on the main thread, so it can run after
                                // later steps of this method.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    _ = FilteredNotifications.Remove(msgToRemove);
                                });
                            }
                        }
                    }
                }

                // On the main thread, each returned message is replaced, removed or inserted in
                // the bound list by UpdateFilteredNotification.
                Device.BeginInvokeOnMainThread(() =>
                {
                    downstreamList.ForEach(UpdateFilteredNotification);
                });

                // The spinner stops here, before the cache cleanup.
                IsRefreshing = false;

                List<NotificationMessage> cleanupPendingUndeletion = new List<NotificationMessage>();

                // After the server has accepted the changes, every modified, pending or deleted
                // cached message is settled: live ones are saved with their flags cleared, and
                // deleted ones are gathered and purged together.
                List<NotificationMessage> tmpThreadSafeList2 = await _notificationLocalStore.GetAllNotificationMessageFromStorageAsync();
                // Picks every cached message that was modified, waiting for undeletion or deleted,
                // all of which the server has now been told about.
                List<NotificationMessage> lastUpdatedMessages = (from msg in tmpThreadSafeList2
                                                                 where msg.IsModified || msg.PendingUndeletion || msg.IsDeleted
                                                                 select msg).ToList();

                if (lastUpdatedMessages.Count > 0)
                {
                    foreach (var msg in lastUpdatedMessages)
                    {
                        msg.ClearModifiedFlag();
                        msg.PendingUndeletion = false;
                        // The bound list may hold a different instance with the same id, so its
                        // flags are cleared as well.
                        if (FilteredNotifications.Any(x => x.MsgID == msg.MsgID))
                        {
                            var messages = FilteredNotifications.Where(x => x.MsgID == msg.MsgID);
                            var message = messages.FirstOrDefault();
                            message.IsModified = false;
                            message.PendingUndeletion = false;

                            if (msg.IsDeleted)
                            {
                                _ = FilteredNotifications.Remove(msg);
                            }
                        }
                        if (msg.IsDeleted)
                        {
                            // A deleted "RDR" record that is already cached can still win as the
                            // reference record if it is newer than the one chosen above.
                            if (msg.Subject == "RDR")
                            {
                                biggestGrant = (biggestGrant?.LastUpdated ?? new DateTime()) < msg.LastUpdated ? msg : biggestGrant;
                            }
                            // Deleted messages are gathered so they can be purged with one range
                            // delete below.
                            cleanupPendingUndeletion.Add(msg);
                        }
                        else
                        {
                            // Live messages are saved with their modified and pending flags
                            // cleared.
                            await _notificationLocalStore.SaveNotificationMessageToStorageAsync(msg);
                        }
                    }
                }

                if (cleanupPendingUndeletion?.Count > 0)
                {
                    _ = await _notificationLocalStore.DeleteRangeNotificationMessagesFromStorageAsync(cleanupPendingUndeletion);
                }

                // The chosen record is stored again as the deleted "RDR" marker. A later sync
                // reads it to pick the reference id.
                if (biggestGrant != null)
                {
                    // Example: on the next sync, with this record as the only deleted and reported
                    // message, deletionCheck is 1 and its MsgID is sent as the reference id.
                    biggestGrant.Subject = "RDR";
                    biggestGrant.IsDeleted = true;
                    biggestGrant.IsModified = false;
                    biggestGrant.IsSelected = false;
                    biggestGrant.PendingUndeletion = false;
                    await _notificationLocalStore.SaveNotificationMessageToStorageAsync(biggestGrant);
                }

                // Makes the view read the connection state again.
                this.OnPropertyChanged(nameof(IsAppDisconnected));
                lastUpdatedMessages = await _notificationLocalStore.GetAllNotificationMessageFromStorageAsync();
                // AllNotifications is rebuilt from the cache without deleted messages, in every
                // view.
                AllNotifications = new List<NotificationMessage>(lastUpdatedMessages.Where(x => !x.IsDeleted));

                // Any high-priority message not yet dismissed switches the screen to the priority
                // view. Paging and refresh stay off until the user leaves that view.
                List<NotificationMessage> highPriorityList = AllNotifications
                    .Where(msg => msg.Priority == NotificationPriority.High && !msg.IsDismissed).ToList();

                if (highPriorityList.Count > 0)
                {
                    // Paging and refresh stay off while the priority view is shown;
                    // OnExitHighPriorityView turns paging back on.
                    ListItemsThreshold = ListThreshold.Disable;
                    IsRefreshEnabled = false;
                    Title = "Priority Notifications";
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ShouldDisplayPriorityView = true;
                        FilteredNotifications.Clear();
                        FilteredNotifications.AddRange(highPriorityList, NotifyCollectionChangedAction.Add);
                    });

                    OnPropertyChanged(nameof(Title));
                }

                modifiedNotificationsList = null;
                lastUpdatedMessage = null;
                notificationSync = null;
                biggestGrant = null;
                deletedMsgList = null;
                cleanupPendingUndeletion = null;
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; the finally block still resets the busy state.
                _ = TrackingEventHelper.TrackActivityAsync("ERROR: Inbox Notifications SyncNotifications" + ex.Message);
            }
            finally
            {
                IsBusy = false;
                IsRefreshing = false;

                // The threshold is turned back on one second after the work ends, which keeps the
                // list from asking for another page in the middle of the refresh it just finished.
                await Task.Delay(1000);
                ListItemsThreshold = ListThreshold.Enable;
            }
        }

        /// <summary>
        /// Applies one message from the server to the bound list. An id already shown is replaced
        /// in place, and removed if deleted; a new one whose deleted state matches the view is
        /// inserted so ids stay in descending order. Example: for shown ids [30, 20, 10], id 25
        /// goes in at index 1 and id 5 goes at the end.
        /// </summary>
        private void UpdateFilteredNotification(NotificationMessage msg)
        {
            if (FilteredNotifications.Any(x => x.MsgID == msg.MsgID))
            {
                // The slot is replaced first and then removed when deleted. Remove finds the same
                // instance just assigned.
                int index = FilteredNotifications.ToList().FindIndex(x => x.MsgID == msg.MsgID);
                FilteredNotifications[index] = msg;
                if (msg.IsDeleted)
                {
                    FilteredNotifications.Remove(msg);
                }
            }
            else if (_showDeletedItems == msg.IsDeleted)
            {
                // New messages go in front of the first shown message with a smaller MsgID, which
                // keeps the list in descending id order. If none is smaller, the message goes at
                // the end.
                int insertIndex = FilteredNotifications.Count;
                for (int i = 0; i < FilteredNotifications.Count; i++)
                {
                    if (msg.MsgID > FilteredNotifications[i].MsgID)
                    {
                        insertIndex = i;
                        break;
                    }
                }
                // The insertIndex > 0 check never changes the result, because the index is never
                // negative.
                FilteredNotifications.Insert(insertIndex > 0 ? insertIndex : 0, msg);
            }
        }

        /// <summary>
        /// Hides the toolbar and resets the read label; the selected messages are left as they are.
        /// </summary>
        internal void OnDisappearing()
        {
            DisplayBottomToolbar = false;
            MarkReadUnreadLabel = "Mark Read";
        }

        /// <summary>
        /// Runs on every appearance. It applies the saved theme and reads the cache. On the first
        /// run, or after a tapped push was opened, it loads the cached messages into both lists and
        /// handles the tapped push; on later runs it resets to All when the cache is empty or looks
        /// for the tapped push with a reload. It then asks for server counts and merges changes
        /// made on the detail page.
        /// </summary>
        internal async void OnAppearing()
        {
            try
            {
                NotificationPreferences prefs = await App.NotificationPreferencesRepo.GetAsync();
                // The Light theme is used when no preferences are stored.
                Application.Current.UserAppTheme = prefs?.AppTheme ?? OSAppTheme.Light;

                List<NotificationMessage> tmpThreadSafeList = await _notificationLocalStore.GetAllNotificationMessageFromStorageAsync();

                // High-priority messages not yet dismissed take precedence: when there are any,
                // only they are loaded into the view.
                int unreadHighPriorMessageCount = tmpThreadSafeList.FindAll(x => x.Priority == NotificationPriority.High && !x.IsDismissed).Count();
                if (unreadHighPriorMessageCount > 0)
                {
                    tmpThreadSafeList = tmpThreadSafeList.FindAll(x => x.Priority == NotificationPriority.High && !x.IsDismissed);
                }

                if (_isInitializationRequired == true)
                {
                    _isInitializationRequired = false;
                    // Runs only on the initialisation path, before subscriptions are loaded.
                    await ThemeManager.Fontsizes.RefreshFactorAsync();
                    _ = await CheckActiveSubscriptions();

                    // Done once per install: if every cached message has an Unknown source, they
                    // are all marked Unrecorded.
                    if (tmpThreadSafeList?.Count > 0 && !App.SettingsInstance.GetValueOrDefault("NotificationSourceInitialized", false))
                    {
                        if (tmpThreadSafeList.All(x => x.SourceType == NotificationMessageSourceType.Unknown))
                        {
                            foreach (var msg in tmpThreadSafeList)
                            {
                                msg.SourceType = NotificationMessageSourceType.Unrecorded;
                                await _notificationLocalStore.SaveNotificationMessageToStorageAsync(msg);
                            }
                            App.SettingsInstance.AddOrUpdateValue("NotificationSourceInitialized", true);
                        }
                    }
                    // Outside the Deleted view, deleted messages are left out of the initial load.
                    if (FilteredOption != InboxNotificationFilterNames.Deleted)
                    {
                        tmpThreadSafeList = tmpThreadSafeList.FindAll(x => !x.IsDeleted);
                    }
                    if (tmpThreadSafeList?.Count > 0)
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            FilteredNotifications.Clear();
                            FilteredNotifications.AddRange(tmpThreadSafeList, NotifyCollectionChangedAction.Reset);
                            // Paging is enabled only after the bound list has been filled.
                            ListItemsThreshold = ListThreshold.Enable;
                        });
                        AllNotifications = new List<NotificationMessage>(tmpThreadSafeList);
                    }
                    else
                        ListItemsThreshold = ListThreshold.Enable;

                    // The lists were just loaded, so the tapped push is matched without another
                    // reload.
                    await ProcessTappedPushNotificationAsync(needReload: false);
                }
                else
                {
                    // An empty cache resets the screen to the All view with nothing selected for
                    // deletion display.
                    if ((tmpThreadSafeList?.Count ?? 0) < 1)
                    {
                        AllNotifications.Clear();
                        FilteredOption = InboxNotificationFilterNames.All;
                        IsRefreshEnabled = true;
                        _showDeletedItems = false;
                        IsNotDeletedFilter = true;
                        OnPropertyChanged(nameof(FilteredOption));
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            FilteredNotifications.Clear();
                            IsListEmpty = true;
                            IsListNotEmpty = !IsListEmpty;
                        });
                    }
                    else { await ProcessTappedPushNotificationAsync(needReload: true); }
                }

                // Runs without being awaited; msgCounts is filled whenever the request completes.
                RefreshNotificationServer();
                // Changes made on the detail page are copied back into the cached list entry. A
                // message whose deleted state no longer matches the view is removed instead.
                if (_isNotificationDetailViewVisited)
                {
                    int messageIndex = -1;
                    messageIndex = AllNotifications?.FindIndex(x => x.MsgID == _viewedMsg.Message.MsgID) ?? -1;

                    if (messageIndex >= 0)
                    {
                        if (_viewedMsg.Message.IsDeleted != _showDeletedItems)
                        {
                            AllNotifications.RemoveAt(messageIndex);
                        }
                        else
                        {
                            // Only these fields are copied back from the detail page's message.
                            AllNotifications[messageIndex].IsFlagged = _viewedMsg.Message.IsFlagged;
                            AllNotifications[messageIndex].IsModified = _viewedMsg.Message.IsModified;
                            AllNotifications[messageIndex].IsSelected = _viewedMsg.Message.IsSelected;
                            AllNotifications[messageIndex].MessageRead = _viewedMsg.Message.MessageRead;
                            AllNotifications[messageIndex].MobileReceived = _viewedMsg.Message.MobileReceived;
                            AllNotifications[messageIndex].Future1 = _viewedMsg.Message.Future1;
                            AllNotifications[messageIndex].Future2 = _viewedMsg.Message.Future2;
                        }
                    }

                    if (_viewedMsg.Message.IsDeleted != _showDeletedItems)
                    {
                        // Contains compares with the same instance that was handed to the detail
                        // page.
                        if (FilteredNotifications?.Contains(_viewedMsg.Message) ?? false)
                        {
                            Device.BeginInvokeOnMainThread(() => { FilteredNotifications.Remove(_viewedMsg.Message); });
                        }
                    }
                }
            }
            finally
            {
                OnPropertyChanged(nameof(ShowMessageId));
                // The screen is marked idle and the empty view enabled whether or not the load
                // succeeded.
                IsBusy = IsRefreshing = false;
                EmptyViewEnabled = true;
            }
        }

        /// <summary>
        /// Handles a push notification the user tapped. When none is pending, or the inbox has
        /// already handled it, it syncs unless a selection exists. When the message is in the bound
        /// list its detail page opens; when it is not, the list is reloaded once from the cache and
        /// the lookup repeated, and then a not-found alert is shown and a sync runs.
        /// </summary>
        private async Task ProcessTappedPushNotificationAsync(bool needReload)
        {
            // With an empty list there is nothing to match the tap against, so a sync runs
            // instead.
            if (FilteredNotifications.Count < 1)
            {
                await SyncNotifications(false);
                return;
            }

            TappedNotification tappedNotif = SharedNotificationHelper.GetTappedNotification();
            // No pending tap, a non-positive id, or one the inbox has already handled all lead to
            // the normal sync.
            if (TappedNotification.IsNullOrEmpty(tappedNotif) || tappedNotif.NotificationId < 1 || tappedNotif.IsProcessedBy(TappedNotification.ApplicationPage.NotificationsInbox))
            {
                if (_selectedNotifications.IsNullOrEmpty())
                {
                    await SyncNotifications(false);
                }
                return;
            }

            // The inbox marks the tapped notification as handled before opening it, so it is not
            // processed twice.
            tappedNotif.ProcessingPagesList.Add(TappedNotification.ApplicationPage.NotificationsInbox);
            if (!tappedNotif.IsProcessedBy(TappedNotification.ApplicationPage.NotificationsInbox)) { tappedNotif.ProcessingPagesList.Add(TappedNotification.ApplicationPage.Dashboard); }

            // The search is by MsgID in the shown list only.
            int indexOfTappedNotif = FilteredNotifications.ToList().FindIndex(x => x.MsgID == tappedNotif.NotificationId);
            if (indexOfTappedNotif < 0)
            {
                if (needReload)
                {
                    var tears = await _notificationLocalStore.GetAllNotificationMessageFromStorageAsync();
                    List<NotificationMessage> tmpList = tears;
                    if (FilteredOption != InboxNotificationFilterNames.Deleted)
                    {
                        tmpList = tmpList.FindAll(x => !x.IsDeleted);
                    }
                    if (tmpList?.Count > 0)
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            if (FilteredNotifications?.Count > 0)
                            {
                                // Replace followed by Clear empties the list the same way
                                // AppendListViewCollection does before the reloaded messages are
                                // added.
                                FilteredNotifications.Replace(new NotificationMessage());
                                FilteredNotifications.Clear();
                            }
                            FilteredNotifications.AddRange(tmpList, NotifyCollectionChangedAction.Reset);
                        });
                        AllNotifications = new List<NotificationMessage>(tmpList);
                    }

                    // The mark is removed so the retry can process it. After the reload it tries
                    // again without reloading, so the recursion goes at most one level deep.
                    tappedNotif.ProcessingPagesList.Remove(TappedNotification.ApplicationPage.NotificationsInbox);

                    await ProcessTappedPushNotificationAsync(needReload: false);
                }
                else
                {
                    //No message that matches the tapped push notification
                    await Application.Current.MainPage.DisplayAlert("Not Found", $"Tapped message not found in cache, MsgId={tappedNotif.NotificationId}", "OK");
                    // A sync follows the alert in case the message has not been downloaded yet.
                    await SyncNotifications(false);
                }
            }
            else
            {
                // Setting the flag again makes the next OnAppearing take the initialisation path
                // when it comes back from the detail page.
                _isInitializationRequired = true; //flip the init flag so the new high priority flow goes thru the right logic
                // Opened without animation.
                OnNotificationDetail(FilteredNotifications[indexOfTappedNotif], animated: false);
            }
        }

        /// <summary>
        /// Opens a message's link directly when exactly one is found. Links come from the
        /// structured message body; when that yields no elements, the raw links found by
        /// ExtractHyperLinks are used. IsBusy blocks repeated taps, and every error is swallowed.
        /// </summary>
        private async void OnHyperlinkButtonTappedAsync(NotificationMessage msg)
        {
            if (IsBusy) { return; }
            if (msg == null) { return; }

            IsBusy = true;
            try
            {
                List<HyperLink> hList = SharedNotificationHelper.ExtractHyperLinks(msg.MsgBody);
                IEnumerable<Element> elements = SharedNotificationHelper.BuildMessageBody(msg.MsgBody);
                // A body with no structured elements falls back to the raw hyperlinks.
                if (elements.Count() == 0)
                {
                    if (hList.Count > 0)
                    {
                        elements = hList.Select(x => new Element() { type = Constants.MsgBodyElements.hyperlink, display = x.display, href = x.href }).ToList();
                    }
                }
                else
                {
                    // From a structured body only the hyperlink elements are kept.
                    elements = elements.Where(x => x.type == Constants.MsgBodyElements.hyperlink);
                }

                // Exactly one hyperlink opens straight away. Zero or several open the detail page
                // instead.
                if (elements.Count() == 1)
                {
                    // A link is opened in the app when its host is the domain after the first
                    // label of this host, or under it. Any other link asks first, then opens the
                    // system browser.
                    const string inboxHostName = "inbox.members.example";
                    // Drops everything up to and including the first dot. Example: for "a.b.c" the
                    // domain is "b.c".
                    var inboxDomain = inboxHostName.Substring(inboxHostName.IndexOf('.') + 1).TrimEnd('/');
                    var href = elements.FirstOrDefault().href;
                    if (NotificationDetailViewModel.IsUrlInDomain(href, inboxDomain))
                    {
                        // Links in the domain whose path contains this page path open SabrePage;
                        // other links in the domain open in the web view page.
                        if (href.Contains("/Sabre/Decs.aspx"))
                        {
                            SabrePage sabrePage = new SabrePage(href) { IsBackButtonVisible = false };
                            await Application.Current.MainPage.Navigation.PushAsync(sabrePage);
                        }
                        else
                        {
                            HyperlinkWebViewPage hyperlinkWebviewPage = new HyperlinkWebViewPage(href);
                            await Application.Current.MainPage.Navigation.PushAsync(hyperlinkWebviewPage);
                        }
                    }
                    else
                    {
                        // Links outside the domain go through a confirmation dialog before the
                        // system browser opens.
                        ShowExitDialog("Notice", "You are now leaving the DALVINOR application.", href);
                    }
                }
                else
                {
                    OnNotificationDetail(msg, animated: true);
                }
            }
            catch
            {
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// PushAsync completes once the page is pushed, so SetSelectionInfo runs then and leaves
        /// selection mode.
        /// </summary>
        private async void OnNotificationsPreferences()
        {
            await Application.Current.MainPage.Navigation.PushAsync(new NotificationPreferencesPage(_employeeId));
            SetSelectionInfo();
        }

        /// <summary>
        /// Stores the message in the shared holder and opens the detail page with the bound list.
        /// The finally block records whether the detail page ended on top of the stack, which
        /// decides whether OnAppearing merges changes back.
        /// </summary>
        private async void OnNotificationDetail(NotificationMessage msg, bool animated)
        {
            if (msg == null)
            {
                return;
            }

            try
            {
                _viewedMsg.Message = msg;
                int position = FilteredNotifications.IndexOf(msg);
                NotificationDetailPage notificationDetailPage = new NotificationDetailPage(FilteredNotifications, _viewedMsg);

                await Application.Current.MainPage.Navigation.PushAsync(notificationDetailPage, animated);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is ArgumentNullException) { throw; }
            finally
            {
                _isNotificationDetailViewVisited = Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault().GetType() == typeof(NotificationDetailPage);
            }
        }

        /// <summary>
        /// Flags or unflags the whole selection, marks each message modified and saves it. Example:
        /// with three selected and two flagged, all three are flagged. The bound list is not
        /// refiltered, so in the Flagged view an unflagged message stays shown until the list is
        /// filtered again.
        /// </summary>
        private async void OnFlagNotificationsCommand()
        {
            if (IsBusy)
            {
                return;
            }

            if (_selectedNotifications?.Count == 0)
            {
                return;
            }

            IsBusy = true;

            try
            {
                // When any selected message is not flagged, they are all flagged. Only when all
                // are already flagged are they all unflagged.
                bool isFlaggedValue = _selectedNotifications.Any(x => x.IsFlagged == false);
                foreach (NotificationMessage msg in _selectedNotifications)
                {
                    msg.IsFlagged = isFlaggedValue;
                    // IsModified makes the next sync send an envelope for this message.
                    msg.IsModified = true;
                    msg.IsSelected = false;
                    await _notificationLocalStore.SaveNotificationMessageToStorageAsync(msg);
                }

                // Clears the selection and leaves selection mode.
                SetSelectionInfo();
            }
            catch
            {
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Deletes the selection, or in the Deleted view undeletes it, and updates the shown list
        /// at once. Deleted messages are marked modified, saved, removed from both lists and
        /// remembered in _deletedNotifications.
        /// </summary>
        private async void OnNotificationsDeleted()
        {
            if (IsBusy)
            {
                return;
            }


            if (_selectedNotifications?.Count == 0)
            {
                return;
            }

            try
            {
                // In the Deleted view this action undeletes. The messages are marked
                // PendingUndeletion so the next sync tells the server, and they are taken off the
                // view at once.
                if (_showDeletedItems == true)
                {
                    // Copies are taken so the selection and the bound list are not changed while
                    // the display list is built.
                    List<NotificationMessage> undeleteItems = new List<NotificationMessage>(_selectedNotifications);
                    List<NotificationMessage> displayNotifications = new List<NotificationMessage>(FilteredNotifications);
                    foreach (NotificationMessage msg in undeleteItems)
                    {
                        //To keep the view consistent, remove the undelete notifcations from list
                        displayNotifications.RemoveAll(msgToDelete => msgToDelete.MsgID == msg.MsgID);
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        FilteredNotifications.Clear();
                        FilteredNotifications.AddRange(displayNotifications, NotifyCollectionChangedAction.Add);
                    });

                    _selectedNotifications.ForEach(async msg =>
                    {
                        //We have to tell the server to forgot these deletion
                        msg.PendingUndeletion = true;
                        msg.IsDeleted = msg.IsSelected = msg.IsModified = false;
                        await _notificationLocalStore.SaveNotificationMessageToStorageAsync(msg);
                    });
                }
                else
                {
                    IsBusy = true;
                    // Counts unread messages among those deleted so the badge can be lowered by
                    // that amount.
                    int unreadCounter = 0;

                    List<NotificationMessage> displayNotifications = new List<NotificationMessage>(FilteredNotifications);
                    foreach (NotificationMessage msg in _selectedNotifications)
                    {
                        msg.IsDeleted = true;
                        msg.IsModified = true;
                        msg.IsSelected = false;
                        if (!msg.MessageRead)
                            unreadCounter++;
                        await _notificationLocalStore.SaveNotificationMessageToStorageAsync(msg);
                        AllNotifications.RemoveAll(msgToDelete => msgToDelete.MsgID == msg.MsgID);
                        displayNotifications.RemoveAll(msgToDelete => msgToDelete.MsgID == msg.MsgID);
                    }

                    // These ids are remembered so later paged results cannot show them again.
                    _deletedNotifications.AddRange(_selectedNotifications);

                    if (App.BadgeCountOptionSelected == BadgeCountOption.Unread)
                    {
                        App.IsNotificationCountInSync = false;
                        // The local badge is lowered by the unread count and marked out of sync
                        // until the server counts arrive.
                        App.NotificationBadgeCount -= unreadCounter;
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        FilteredNotifications.Clear();
                        FilteredNotifications.AddRange(displayNotifications, NotifyCollectionChangedAction.Add);
                    });

                    ExecutePullToRefresh();
                }

                // Clears the selection and leaves selection mode.
                SetSelectionInfo();
            }
            catch (Exception ex)
            {
                await TrackingEventHelper.TrackActivityAsync("Exception: NotificationsViewModel.OnNotificationsDeleted: " + ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Marks the selection read, or unread when every selected message is already read, saves
        /// each one and adjusts the badge under the Unread badge option. Example: three selected,
        /// all read, badge 4 leads to three messages marked unread and a badge of 7.
        /// </summary>
        private async void OnNotificationsMarkedReadUnread()
        {
            if (IsBusy)
            {
                return;
            }

            // Stays true only when every selected message is read; in that case the messages are
            // set to unread below.
            bool markRead = true;

            if (_selectedNotifications?.Count == 0)
            {
                return;
            }

            IsBusy = true;

            try
            {
                foreach (NotificationMessage msg in _selectedNotifications)
                {
                    if (!msg.MessageRead)
                    {
                        // Any unread message in the selection turns the action into "mark all
                        // read". Only a selection that is all read gets marked unread.
                        markRead = false;
                        break;
                    }
                }
                if (App.BadgeCountOptionSelected == BadgeCountOption.Unread)
                {
                    // The local badge is marked out of step with the server until new counts
                    // arrive.
                    App.IsNotificationCountInSync = false;
                }

                if (markRead)
                {
                    foreach (NotificationMessage msg in _selectedNotifications)
                    {
                        msg.MessageRead = false;
                        msg.IsModified = true;
                        msg.IsSelected = false;
                        msg.MobileReceived = true;
                        await _notificationLocalStore.SaveNotificationMessageToStorageAsync(msg);
                    }
                    if (App.BadgeCountOptionSelected == BadgeCountOption.Unread)
                    {
                        App.NotificationBadgeCount += _selectedNotifications.Count;
                    }
                }
                else
                {
                    foreach (NotificationMessage msg in _selectedNotifications)
                    {
                        msg.MessageRead = true;
                        msg.IsModified = true;
                        msg.IsSelected = false;
                        msg.MobileReceived = true;
                        await _notificationLocalStore.SaveNotificationMessageToStorageAsync(msg);
                    }
                    if (App.BadgeCountOptionSelected == BadgeCountOption.Unread)
                    {
                        App.NotificationBadgeCount -= _selectedNotifications.Count;
                    }
                }

                SetSelectionInfo();
            }
            catch (Exception ex)
            {
                await TrackingEventHelper.TrackActivityAsync("Exception: NotificationsViewModel.OnNotificationsMarkedReadUnread: " + ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Asks before leaving the app and opens the link in the system browser on "Okay". A
        /// failure to open it is shown to the user and logged.
        /// </summary>
        private async void ShowExitDialog(string title, string message, string url)
        {
            IsBusy = true;
            try
            {
                bool result = await Application.Current.MainPage.DisplayAlert(title, message, "Okay", "Cancel");
                if (result)
                {
                    await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Warning", "Could not navigate to external page at this time.", "Ok");
                await TrackingEventHelper.TrackActivityAsync("Exception: NotificationsViewModel.ShowExitDialog: " + ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private string ResolveMessageBodyFirstLine(string msgBody)
        {
            string firstLineOfMessasgeBody = string.Empty;
            try
            {
                MsgBodyWrapper wrapper = JsonConvert.DeserializeObject<MsgBodyWrapper>(msgBody);
                Element es = wrapper.msgbody.elements.Find(item => item.type.Equals(Constants.MsgBodyElements.paragraph) || item.type.Equals(Constants.MsgBodyElements.label));
                if (es != null) { firstLineOfMessasgeBody = es.display; }
            }
            catch
            {
                firstLineOfMessasgeBody = msgBody;
            }

            return firstLineOfMessasgeBody;
        }

        /// <summary>
        /// Clears each selection mark, then SetSelectionInfo empties the list and leaves selection
        /// mode.
        /// </summary>
        private void OnUnselectSelectedNotifications()
        {
            _selectedNotifications.ForEach(notif => notif.IsSelected = false);
            SetSelectionInfo();
        }

        /// <summary>
        /// A null message is ignored.
        /// </summary>
        private void OnNotificationTapped(NotificationMessage msg)
        {
            if (msg == null)
            {
                return;
            }

            if (InSelectionMode)
            {
                OnNotificationSelected(msg);
            }
            else
            {
                OnNotificationDetail(msg, animated: true);
            }

        }

        /// <summary>
        /// Toggles one message's selection and updates labels and toolbar visibility. Example: with
        /// five messages shown, selecting the fifth turns the label to "Unselect All"; deselecting
        /// the last one hides the toolbar and ends selection mode.
        /// </summary>
        private void OnNotificationSelected(NotificationMessage obj)
        {
            obj.IsSelected = !obj.IsSelected;
            if (obj.IsSelected)
            {
                _selectedNotifications.Add(obj);
            }
            else
            {
                _selectedNotifications.Remove(obj);
            }

            // The label changes to "Unselect All" only when every shown message is selected.
            SelectAllLabel = (_selectedNotifications.Count != FilteredNotifications.Count) ? InboxActionText.SelectAll : InboxActionText.UnselectAll;
            OnSetActionText();

            // Toolbar, title, back button and refresh all follow whether anything is still
            // selected.
            bool hasSelectedItems = _selectedNotifications.Count > 0;

            DisplayBottomToolbar = hasSelectedItems;
            InSelectionMode = hasSelectedItems;
            TitleIsVisible = !hasSelectedItems;
            SelectionNumberIsVisible = hasSelectedItems;
            HasBackButton = !hasSelectedItems;
            IsRefreshEnabled = !hasSelectedItems;
        }

        /// <summary>
        /// Unselects everything, or selects every shown message. Before selecting, it may offer
        /// once to download all server messages when the local count differs from the server's.
        /// </summary>
        private async void OnSelectAllCommand()
        {
            if (SelectAllLabel == InboxActionText.UnselectAll)
            {
                OnUnselectSelectedNotifications();
            }
            else
            {
                SelectAllLabel = InboxActionText.UnselectAll;

                int allNotifCount = 0;

                // msgCounts comes from RefreshNotificationServer, which sets it asynchronously;
                // until it has been set, the local count stands in and no download is offered.
                allNotifCount = msgCounts?.totalMsgCount - msgCounts?.deletedMsgCount ?? AllNotifications.Count();

                // The download offer is shown at most once, through the App flag, and only when
                // the local count differs from the server's live count.
                if (AllNotifications.Count() != allNotifCount && !App.DownloadNotificationsQuestion)
                {
                    // Example: totalMsgCount 120 and deletedMsgCount 20 give 100; with 40 held
                    // locally, the question is asked. The flag is set before asking, so a "No"
                    // answer also uses up the offer.
                    App.DownloadNotificationsQuestion = true;

                    bool answer = await Application.Current.MainPage.DisplayAlert("Question", "You have " + allNotifCount.ToString() + " notifications on the server, would you like to download them?", "Yes", "No");
                    if (answer)
                    {
                        NavigationPage downloadPopup = new NavigationPage(new NotificationsDownloadPage());

                        // After the download page closes, a sync runs and every shown message is
                        // selected through OnNotificationSelected, which toggles, so each
                        // IsSelected flag is reset first.
                        downloadPopup.Disappearing += async (sender, e) =>
                        {
                            await SyncNotifications(IsPullToRefresh: true);

                            // Each message is selected through OnNotificationSelected, which
                            // also updates the toolbar and label state for the selection.
                            _selectedNotifications.Clear();
                            foreach (var c in FilteredNotifications)
                            {
                                c.IsSelected = false;
                                OnNotificationSelected(c);
                            }
                            OnSetActionText();
                        };
                        await Application.Current.MainPage.Navigation.PushModalAsync(downloadPopup);  //this will call OnNotificationSelected and OnSetActionText
                    }
                    else
                    {
                        // On "No", only the messages already shown are selected.
                        _selectedNotifications.Clear();
                        foreach (var c in FilteredNotifications)
                        {
                            c.IsSelected = true;
                            _selectedNotifications.Add(c);
                        }
                        OnSetActionText();
                    }
                }
                else
                {
                    _selectedNotifications.Clear();
                    foreach (var c in FilteredNotifications)
                    {
                        c.IsSelected = true;
                        _selectedNotifications.Add(c);
                    }
                    OnSetActionText();
                }

            }
        }

        /// <summary>
        /// Loads the subscriptions from the cache, or from the server when the cache is empty or
        /// any entry has expired, and adds each new category to the filter options. Returns true
        /// when any subscription is opted in and false on error; after an error _subscriptions
        /// keeps its earlier value.
        /// </summary>
        private async Task<bool> CheckActiveSubscriptions()
        {
            List<SubscriptionsDto> subscriptionsList = null;
            try
            {
                subscriptionsList = await _subscriptionLocalStore.GetAllInboxSubscriptionFromStorageAsync();
                // The subscriptions are fetched from the server again when the cache is empty or
                // any cached subscription has expired. Each category is added to the filter
                // options once.
                if (subscriptionsList == null || subscriptionsList.Count < 1 || subscriptionsList.Any(item => item.IsExpired))
                {
                    subscriptionsList = await _notificationsAPIHelper.GetSubscriptions(_employeeId);
                    if (subscriptionsList?.Count > 0)
                    {
                        foreach (var subscriptionDto in subscriptionsList)
                        {
                            // Each subscription from the server is saved to the cache one by one.
                            await _subscriptionLocalStore.SaveInboxSubscriptionToStorageAsync(subscriptionDto);
                            if (!FilteringOptions.Contains(subscriptionDto.Category))
                            {
                                FilteringOptions.Add(subscriptionDto.Category);
                            }
                        }
                    }
                }
                else
                {
                    foreach (SubscriptionsDto s in subscriptionsList.Where(sub => !FilteringOptions.Contains(sub.Category)))
                    {
                        FilteringOptions.Add(s.Category);
                    }
                }
                // Replaces _subscriptions with the converted list.
                _subscriptions = subscriptionsList.ConvertAll(a => a.ConvertToMemberSubscription());

                return _subscriptions.Any(x => x.OptIn);
            }
            catch (Exception ex)
            {
                await TrackingEventHelper.TrackActivityAsync("Exception: NotificationsViewModel.CheckActiveSubscriptions: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Makes the bound controls ask again whether these three commands can run.
        /// </summary>
        void RefreshCanExecute()
        {
            GoToFilteringOptionsCommand.ChangeCanExecute();
            GetNotificationsRangeCommand.ChangeCanExecute();
            SnoozeNotificationCommand.ChangeCanExecute();
        }

        bool CanExecuteCommand(NotificationMessage notif)
        {
            return !IsBusy;
        }

        /// <summary>
        /// The overload used by the three gated commands; each is enabled only while IsBusy is
        /// false.
        /// </summary>
        bool CanExecuteCommand()
        {
            return !IsBusy;
        }

        bool CanExecuteCommand(bool arg)
        {
            return !IsBusy;
        }

        /// <summary>
        /// Leaves selection mode on the main thread and empties the selection list. The messages'
        /// IsSelected flags are not touched here, so callers clear them first.
        /// </summary>
        private void SetSelectionInfo()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                SelectionNumber = "";
                HasBackButton = true;
                TitleIsVisible = true;
                SelectionNumberIsVisible = false;
                _selectedNotifications.Clear();
                IsRefreshEnabled = FilteredOption == InboxNotificationFilterNames.All;
                InSelectionMode = false;
                DisplayBottomToolbar = false;
            });
        }

        /// <summary>
        /// Sets the empty-view label and button for the current filter. Example: with "Flagged" it
        /// shows "No Flagged Notifications..." with "Clear Filter"; a cleared cache overrides both
        /// texts.
        /// </summary>
        async private void EmptyViewLabelAndButtonTextHandler()
        {
            if (FilteredOption != InboxNotificationFilterNames.All)
            {
                IsCacheCleared = false;
                MsgListText = "No " + FilteredOption + " Notifications...";
                MsgListButtonText = "Clear Filter";
            }
            else
            {
                MsgListText = "Your inbox is empty...";
                MsgListButtonText = "Refresh Now";
            }
            if (IsCacheCleared)
            {
                MsgListText = "Cache is cleared. Pull down to refresh!";
                MsgListButtonText = "Refresh Now";
                // The "cache cleared" text stays only while the list is empty; the first item
                // resets the flag.
                IsCacheCleared = FilteredNotifications.Count == 0;
            }
            // Turns the empty view on once the list holds items, if it was off.
            if (!EmptyViewEnabled && FilteredNotifications.Count > 0)
            {
                // Turning the empty view on is put off until after the collection change has been
                // handled.
                await Task.Delay(1);
                EmptyViewEnabled = true;
            }
        }

        /// <summary>
        /// Sets the selection count and each toolbar label from the selected messages. Example: two
        /// selected, one read and one unread, give "Read"; both flagged give "Unflag".
        /// </summary>
        private void OnSetActionText()
        {
            var markReadEnabled = true;
            var markFlaggedEnabled = true;
            var markDeletedEnabled = true;

            // A label switches to its reverse action only when every selected message already has
            // that state. An empty selection therefore gets Unread, Unflag and Undelete.
            foreach (NotificationMessage msg in _selectedNotifications)
            {
                if (!msg.MessageRead)
                    markReadEnabled = false;

                if (!msg.IsFlagged)
                    markFlaggedEnabled = false;

                if (!msg.IsDeleted)
                    markDeletedEnabled = false;
            }

            SelectionNumber = $"{_selectedNotifications.Count} Selected";

            if (markReadEnabled)
            {
                MarkReadUnreadLabel = InboxActionText.Unread;
            }
            else
            {
                MarkReadUnreadLabel = InboxActionText.Read;
            }

            if (markFlaggedEnabled)
            {
                MarkFlaggedLabel = InboxActionText.Unflag;
            }
            else
            {
                MarkFlaggedLabel = InboxActionText.Flag;
            }

            if (markDeletedEnabled)
            {
                MarkDeletedLabel = InboxActionText.Undelete;
            }
            else
            {
                MarkDeletedLabel = InboxActionText.Delete;
            }
        }

        /// <summary>
        /// Fetches the message counts for the signed-in account and stores them in msgCounts.
        /// Nothing happens when no account is found.
        /// </summary>
        async void RefreshNotificationServer()
        {
            NotificationAPIHelper _notificationsApiHelper = new NotificationAPIHelper();

            Account acct = await App.AccountRepo.GetAsync(App.AccountId).ConfigureAwait(false);
            if (acct != null)
            {
                // ConfigureAwait(false) lets the assignment run off the UI thread; msgCounts is a
                // plain field and raises no change notification.
                var temp = await _notificationsApiHelper.GetNotificationCounts(acct.EmployeeNumber).ConfigureAwait(false);
                msgCounts = temp;
            }
        }

        /// <summary>
        /// Downloads the next page of 20 messages for the current filter and appends it. It returns
        /// early when offline, already paging, busy, or when the cache was cleared and nothing is
        /// shown. Messages whose deleted state does not match the view are dropped; the rest go
        /// through AppendListViewCollection and are saved.
        /// </summary>
        private async Task GetNotificationsRange()
        {

            if (IsAppDisconnected)
            {
                IsRefreshing = false;
                IsPaging = false;
                return;
            }

            if (IsPaging == true)
            {
                IsRefreshing = false;
                return;
            }

            if (IsBusy == true)
            {
                return;
            }

            if (IsCacheCleared && FilteredNotifications.Count == 0)
            {
                return;
            }

            IsBusy = true;

            try
            {
                // The next page starts after the last cached MsgID, or after the last deleted one
                // in the Deleted view; -1 when there is none.
                long lastCachedItemIdx = AllNotifications?.LastOrDefault()?.MsgID ?? -1;

                if (_showDeletedItems == true)
                {
                    // Example: in the Deleted view with deleted ids 90 and 70 held in that order,
                    // the next page starts after 70.
                    lastCachedItemIdx = AllNotifications.Any(x => x.IsDeleted) ? AllNotifications.LastOrDefault(x => x.IsDeleted).MsgID : -1;
                }

                // The filter name is sent too, so the server pages within the chosen filter.
                List<NotificationDto> rangeNotifs = await _notificationsAPIHelper.GetNotificationsRange(messageid: lastCachedItemIdx.ToString(), quantity: 20, _employeeId, FilteredOption);

                // rangeNotifs is used here before its null check below, so a null result throws at
                // this line and is caught by the handler at the end of the method.
                int notifsCount = rangeNotifs.Count(x => x.IsDeleted);

                if (rangeNotifs == null)
                {
                    IsPaging = false;
                    _isPageInStack = true;
                }
                else if (_isPageInStack == false)
                {
                    IsPaging = false;
                    _isPageInStack = true;
                }
                else
                {
                    IsPaging = true;
                }

                // A null or empty page switches the threshold off, so scrolling stops asking for
                // more until something turns it back on.
                if (rangeNotifs.IsNullOrEmpty())
                {
                    ListItemsThreshold = ListThreshold.Disable;
                    IsPaging = false;
                    return;
                }
                // Paging is kept on after a non-empty page so the list can ask for the next one.
                ListItemsThreshold = ListThreshold.Enable;

                _ = TrackingEventHelper.TrackActivityAsync($"INFO: Inbox Notifications Get Range: {rangeNotifs.Count} items downloaded.");
                _ = await CheckActiveSubscriptions();

                // Without subscriptions nothing is merged and the empty state is shown instead.
                if (_subscriptions != null)
                {
                    List<NotificationMessage> tmpThreadSafeList = new List<NotificationMessage>();
                    foreach (var notif in rangeNotifs)
                    {
                        _ = await SharedNotificationHelper.GetCategoryColor(notif.Category);
                        NotificationMessage parsed = new NotificationMessage(notif, _subscriptions)
                        {
                            SourceType = Data.Models.NotificationMessageSourceType.GetRange
                        };
                        // Messages whose deleted state does not match the current view are dropped
                        // from the page.
                        if (_showDeletedItems == parsed.IsDeleted)
                        {
                            tmpThreadSafeList.Add(parsed);
                        }
                    }

                    // Adds the page to AllNotifications and the bound list on the main thread.
                    AppendListViewCollection(tmpThreadSafeList);

                    IsPaging = false;

                    // Marking a message dismissed from MobileReceived is skipped in the Deleted
                    // view.
                    if (_showDeletedItems == false) //don't set to read if viewing the delete collection
                    {
                        tmpThreadSafeList.ForEach(async msg =>
                        {
                            msg.IsDismissed = msg.MobileReceived;
                            await _notificationLocalStore.SaveNotificationMessageToStorageAsync(msg);
                        });
                    }

                    if (_isInitializationRequired == true)
                    {
                        AllNotifications.AddRange(tmpThreadSafeList);
                    }

                    // A non-empty page hides the empty state.
                    MsgListText = string.Empty;
                    IsListEmpty = false;
                    IsListNotEmpty = !IsListEmpty;
                }
                else
                {
                    // Shown when no subscription list could be loaded.
                    MsgListText = "You have no active subscriptions.";
                    IsListEmpty = true;
                    IsListNotEmpty = !IsListEmpty;
                }

                // Makes the view read the priority view state again after a page.
                OnPropertyChanged(nameof(ShouldDisplayPriorityView));
            }
            catch (Exception ex)
            {
                // Errors whose message contains "Sequence contains no elements" are not logged.
                if (!ex.Message.Contains("Sequence contains no elements")) { _ = TrackingEventHelper.TrackActivityAsync("ERROR: Inbox Get Notifications Range " + ex.Message); }
            }
            finally
            {
                // Busy, paging and refresh flags are all reset on every exit path after the
                // guards.
                IsBusy = false;
                IsPaging = false;
                IsRefreshing = false;
            }
        }
    }
}
