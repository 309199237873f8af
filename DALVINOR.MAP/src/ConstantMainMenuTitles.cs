/*
 * Fixed display titles for main menu entries; the notification list has a second, shorter title
 * for use when hotel surveys are disabled.
 */
namespace DALVINOR.MAP
{
    public static class ConstantMainMenuTitles
    {
        public const string RemindMeLaterHotelSurveys = "Remind Me Later Hotel Surveys";
        public const string RemoteNotificationList = "Messages & Hotel Surveys";
        public const string RemoteNotificationListHotelSurveysDISABLED = "Notification Messages";
        public const string Settings = "Settings";
        public const string Feedback = "Feedback";
    }
}
