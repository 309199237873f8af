namespace DALVINOR.MAP
{
    /// <summary>
    /// Keys for stored settings and message names; changing a value strands data already saved
    /// under the old key.
    /// </summary>
    public static class ConstantKeys
    {
        public const string NewHotelNotification = "NewHotelNotification";
        public const string FirstTimeLoading = "FirstTimeLoading";
        public const string GetLatestLogbookAnswer = "GetLatestLogbookAnswer";
        public const string FirstTimeOpeningDashboardPage = "FirstTimeOpeningDashboardPage";
        public const string TrackingEventLastSentDateTime = "TrackingEventLastSentDateTime"; //Key for the stored value of Tracking Evenet to delay Sending them to the Server
        public const string LastSavedVersionAndBuild = "LastSavedVersionAndBuild";
        /// <summary>
        /// Shares the same string as LastSavedVersionAndBuild, so both constants read and write one
        /// stored value.
        /// </summary>
        public const string LastSavedSettingVersionAndBuild = "LastSavedVersionAndBuild";
        public const string HotelTransportSurveyQuesAnswerTimeoutKey = "HotelTransportSurveyQuesAnswerTimeoutKey";
        public const string HotelTransportSurveyHardcodedVersionKey = "HotelTransportSurveyHardcodedVersionKey";
        public const string ShouldRegisterForNotifications = "ShouldRegisterForNotifications";
        /// <summary>
        /// The stored value differs from the constant's name; keep it as is so saved flags still
        /// match.
        /// </summary>
        public const string ShowOnboardingPage = "ShowOnboardingPagePage";
        public const string DontShowOnboardingAtStartup = "DontShowOnboardingAtStartup";
        /// <summary>
        /// The spelling is part of the stored key; correcting it would lose the saved value.
        /// </summary>
        public const string IsSabrePassowrdValid = "IsSabrePassowrdValid";
        public const string LastUpdatedMessageId = "LastUpdatedMessageId"; // key for NotificationSync
        /// <summary>
        /// Stored together with LastUpdatedMessageId as the sync position.
        /// </summary>
        public const string LastUpdatedMessageTicks = "LastUpdatedMessageTicks"; // key for NotificationSync
        public const string ReferenceDeletedRecordId = "ReferenceDeletedRecordId";
        public const string NotificationSourceInitialized = "NotificationSourceInitialized"; // key for NotificationSync
        public const string PinPadSize = "PinPadSize"; // key for Dynamically Retrieving Display Density
        public const string DashboardIconSize = "DashboardIconSize"; // key for Dynamically Retrieving Display Density
        public const string InboxCacheMaintenanceRequired = "InboxCacheMaintenanceRequired"; // Flag used to call sync early if there is a local data issue; will have the same effect as hitting Get More Messages manually
        /// <summary>
        /// The keys from here down are used as message names, not as stored settings.
        /// </summary>
        public const string NewNotificationMessageRefresh = "NewNotificationMessageRefresh";
        public const string ModalGetAnswerAndDismiss = "ModalGetAnswerAndDismiss";
        public const string ModalCancelAll = "ModalCancelAll";
        public const string RefreshTripInfo = "RefreshTripInfo";
        public const string TabbedPageSwitch = "TabbedPageSwitch";
        public const string DashboardIconSorting = "DashboardIconSorting";
        public const string WebViewAlert = "WebViewAlert";
        public const string WebViewDownloadAlert = "WebViewDownloadAlert";
        public const string StartStopActivityIndicator = "StartStopActivityIndicator";
        /// <summary>
        /// The value drops the "Message" suffix used in the constant's name.
        /// </summary>
        public const string BadgeCountUpdatedMessage = "BadgeCountUpdated";
        public const string NotificationSeenMessage = "NotificationSeen";
        public const string NotificationAvailableForPopup = "NotificationAvailableForPopup";
    }
}
