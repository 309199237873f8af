/*
 * Backs the inbox debug options screen. IsDebugMode and ShowMessageID read and write app-wide
 * flags directly and hold no state of their own, and three informational values are loaded once
 * from the app settings when the view model is built.
 */
using Xamarin.CommunityToolkit.ObjectModel;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class NotificationPreferencesDebugOptionsViewModel : ObservableObject
    {
        #region Observables 

        public bool IsDebugMode
        {
            get => App.InboxDebugModeEnabled; set
            {
                App.InboxDebugModeEnabled = value;
                // Turning debug mode off also turns message IDs off, which is why both properties
                // are announced.
                if (App.InboxDebugModeEnabled == false)
                {
                    App.InboxDebugShowMessageId = false;
                }
                OnPropertyChanged(nameof(IsDebugMode));
                OnPropertyChanged(nameof(ShowMessageID));
            }
        }

        public bool ShowMessageID
        {
            get => App.InboxDebugShowMessageId; set
            {
                App.InboxDebugShowMessageId = value;
                OnPropertyChanged(nameof(ShowMessageID));
            }
        }

        string lastUpdatedMessageId;
        public string LastUpdatedMessageId
        {
            get => lastUpdatedMessageId;
            set => SetProperty(ref lastUpdatedMessageId, value);
        }

        string lastUpdatedMessageTicks;
        public string LastUpdatedMessageTicks
        {
            get => lastUpdatedMessageTicks;
            set => SetProperty(ref lastUpdatedMessageTicks, value);
        }

        string referenceDeletedRecordId;
        public string ReferenceDeletedRecordId
        {
            get => referenceDeletedRecordId;
            set => SetProperty(ref referenceDeletedRecordId, value);
        }

        #endregion

        public NotificationPreferencesDebugOptionsViewModel()
        {
            // Each value is read only here, so later changes to the settings need a new instance
            // to show; a missing key shows the text NULL.
            LastUpdatedMessageId = App.SettingsInstance.GetValueOrDefault(nameof(LastUpdatedMessageId), "NULL");
            LastUpdatedMessageTicks = App.SettingsInstance.GetValueOrDefault(nameof(LastUpdatedMessageTicks), "NULL");
            ReferenceDeletedRecordId = App.SettingsInstance.GetValueOrDefault(nameof(ReferenceDeletedRecordId), "NULL");
        }

    }


}
