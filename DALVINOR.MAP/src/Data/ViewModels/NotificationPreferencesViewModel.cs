/*
 * Backs the preferences menu page. It turns stored notification preferences and App-wide settings
 * into display labels for theme, font size, badge option and debug status. OnAppearing rebuilds
 * these labels from storage, so choices made on the pages this view model pushes show up when the
 * user returns. The commands navigate to those pages, or, after a confirmation, clear the cached
 * subscriptions, cached messages and the platform preferences store. IsBusy keeps a second cache
 * clear from starting while one runs.
 */
using DALVINOR.MAP.Data.Models.Inbox;
using DALVINOR.MAP.Infrastructure.Repositories;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using DALVINOR.MAP.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class NotificationPreferencesViewModel : ObservableObject
    {
        #region Properties & Commands

        private bool isBusy;
        private string employeeId;
        private List<MemberSubscriptionsDto> lstSubscriptions;
        private ImageService imgSrv;

        ObservableCollection<MemberSubscription> subscriptions;

        readonly InboxSubscriptionService _subscriptionLocalStore;
        readonly InboxNotificationMessagesService _notificationLocalStore;
        readonly ISingletonRepository<NotificationPreferences> notificationPrefsLocalStore = InboxNotificationPreferencesRepository.Instance;

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                // Raises the change event only when the value actually changes.
                if (isBusy != value)
                {
                    isBusy = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Set from App.IsConnected at construction. The getter below overwrites it on every read,
        /// so a value passed to the setter lasts only until the next read.
        /// </summary>
        private bool _isAppDisconnected = !App.IsConnected;

        public bool IsAppDisconnected
        {
            get
            {
                _isAppDisconnected = !App.IsConnected;
                return _isAppDisconnected;
            }
            set => SetProperty(ref _isAppDisconnected, value);
        }
        /// <summary>
        /// Returns the same as IsAppDisconnected, so it checks App.IsConnected afresh on each read.
        /// </summary>
        public bool ShowOfflineLabel
        {
            get
            {
                if (IsAppDisconnected)
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// Enum.GetName gives the member name of App.BadgeCountOptionSelected, or null if that
        /// value isn't a named member. It is refreshed in OnAppearing.
        /// </summary>
        private string badgeOptionLabel = Enum.GetName(typeof(BadgeCountOption), App.BadgeCountOptionSelected);
        public string BadgeOptionLabel
        {
            get => badgeOptionLabel;
            set => SetProperty(ref badgeOptionLabel, value);
        }

        private string fontSizeOptionLabel;
        public string FontSizeOptionLabel
        {
            get => fontSizeOptionLabel;
            set => SetProperty(ref fontSizeOptionLabel, value);
        }
       
        private string appThemeModeLabel;
        public string AppThemeModeLabel
        {
            get => appThemeModeLabel;
            set => SetProperty(ref appThemeModeLabel, value);
        }
        /// <summary>
        /// Reloaded from the repository in the constructor and again in OnAppearing.
        /// </summary>
        NotificationPreferences prefs;

        public bool ShowDebugOptions
        {
            get
            {
                return App.ShowInboxDebugOptions;
            }
        }

        /// <summary>
        /// Computed from App.InboxDebugModeEnabled and has no setter, so OnAppearing raises its
        /// change event by hand.
        /// </summary>
        public string DebugModeStatusLabel
        {
            get
            {
                return (App.InboxDebugModeEnabled) ? "ON" : "OFF";
            }
        }


        public string Title { get; set; }
        public Command ClearLocalCacheCommand { get; }
        public Command GoToSubscriptionsCommand { get; }
        public Command GoToBadgeOptionsCommand { get; }
        public Command GoToFontSizeCommand { get; }
        #endregion // Properties & Commands

        public NotificationPreferencesViewModel(string employeeNumber)
        {
            Title = "Preferences";
            employeeId = employeeNumber;
            //Need the actual file and reads the uesr preferences...
            prefs = App.NotificationPreferencesRepo.Get();

            // Unspecified shows as "Auto"; any other theme shows its enum name, e.g.
            // OSAppTheme.Dark gives "Dark".
            AppThemeModeLabel = (prefs.AppTheme == OSAppTheme.Unspecified) ? "Auto" : Enum.GetName(typeof(OSAppTheme), prefs.AppTheme);

            // FontSizeFactor must equal one of the three NotificationFontSizes factors exactly;
            // any other value gives an empty label.
            if (prefs.FontSizeFactor == NotificationFontSizes.SmallFactor)
            {
                FontSizeOptionLabel = "Small";
            }
            else if (prefs.FontSizeFactor == NotificationFontSizes.DefaultFactor)
            {
                FontSizeOptionLabel = "Default";
            }
            else if (prefs.FontSizeFactor == NotificationFontSizes.LargeFactor)
            {
                FontSizeOptionLabel = "Large";
            }
            else
            {
                FontSizeOptionLabel = "";
            }
            // Only this command is given a can-execute check, tied to IsBusy.
            ClearLocalCacheCommand = new Command(async () => await OnClearLocalCacheTapped(), CanExecuteCommand);
            //Order Matters here
            GoToSubscriptionsCommand = new Command(async () => await App.Current.MainPage.Navigation.PushModalAsync(new NotificationPreferencesSubscriptionsAccordionViewPage(employeeNumber)));

            // The badge, font size, theme, debug and counts pages are pushed with PushAsync onto
            // the navigation stack, while subscriptions open modally.
            GoToBadgeOptionsCommand = new Command(async() => await App.Current.MainPage.Navigation.PushAsync(new NotificationPreferencesBadgeOptionViewPage()));

            GoToFontSizeCommand = new Command(async () => await App.Current.MainPage.Navigation.PushAsync(new NotificationPreferencesFontSizePage()));

            _subscriptionLocalStore = new InboxSubscriptionService();

            _notificationLocalStore = new InboxNotificationMessagesService();

        }
        #region Methods

        private bool CanExecuteCommand()
        {
            return !IsBusy;
        }
        /// <summary>
        /// On tapping Save Changes - clear the notification and subscription caches to ensure that we refresh the caches when we go back
        /// </summary>
        private async Task OnClearLocalCacheTapped()
        {
            try
            {
                // The busy check sits inside the try, so an early return still runs the finally
                // block.
                if (IsBusy)
                    return;
                IsBusy = true;

                var ans = await Application.Current.MainPage.DisplayAlert("Warning", "Are you sure you want to clear your cache?", "Yes", "No");

                // Answering No leaves every cache as it is.
                if (ans)
                {
                    #region Clear all local data - can't clear local preferences
                   //since these are read into the file at the start - we just have to delete content
                    await _subscriptionLocalStore.ClearInboxSubscriptionCacheAsync();
                    await _notificationLocalStore.ClearNotificationMessagesCacheAsync();
                    // The stores are cleared in order; if one throws, the later ones are skipped
                    // and the error alert is shown.
                    Preferences.Clear();
                    #endregion
                }
              
               

            }
            catch (Exception ex)
            {
                // Not awaited, so the finally block resets IsBusy before the alert closes.
                PostMessageToDevice("ERROR", "Error clearing cache", "OK");
                System.Console.WriteLine($"Error in {nameof(OnClearLocalCacheTapped)}" + ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Create visual alert to user
        /// </summary>
        private async void PostMessageToDevice(string title, string message, string okBtn)
        {
            try
            {
                // Shows the alert on App.AppNavPage.CurrentPage rather than MainPage. Any failure
                // to show it is swallowed silently.
                await App.AppNavPage.CurrentPage.DisplayAlert(title, message, okBtn);
            }
            catch (Exception)
            {
                //Do Nothing
            }
        }

       

        /// <summary>
        /// Reload most up to date preferences
        /// </summary>
        internal void OnAppearing()
        {
            // Rereads stored preferences so changes saved elsewhere appear here. For example,
            // after the theme page saves Dark, the label becomes "Dark".
            prefs = App.NotificationPreferencesRepo.Get();
            //Update choice on appearing
            BadgeOptionLabel = Enum.GetName(typeof(BadgeCountOption), App.BadgeCountOptionSelected);

            AppThemeModeLabel = (prefs.AppTheme == OSAppTheme.Unspecified) ? "Auto" : Enum.GetName(typeof(OSAppTheme), prefs.AppTheme);

            OnPropertyChanged(nameof(DebugModeStatusLabel));

            // Same font size mapping as the constructor.
            if (prefs.FontSizeFactor == NotificationFontSizes.SmallFactor)
            {
                FontSizeOptionLabel = "Small";
            }
            else if (prefs.FontSizeFactor == NotificationFontSizes.DefaultFactor)
            {
                FontSizeOptionLabel = "Default";
            }
            else if (prefs.FontSizeFactor == NotificationFontSizes.LargeFactor)
            {
                FontSizeOptionLabel = "Large";
            }
            else
            {
                FontSizeOptionLabel = "";
            }
        }
       
        #endregion

        public Command OnThemeModeCommand
        {
            // Each read of these properties creates a new Command that pushes a fresh page.
            get => new Command(async () => await App.Current.MainPage.Navigation.PushAsync(new NotificationPreferencesThemeModePage()));
        }

        public Command OnDebugModeCommand
        {
            get => new Command(async () => await App.Current.MainPage.Navigation.PushAsync(new NotificationPreferencesDebugOptionsPage()));
        }

        public Command OnCountsCommand
        {
            get => new Command(async () => await App.Current.MainPage.Navigation.PushAsync(new NotificationPreferencesCountsPage()));
        }
    }
}
