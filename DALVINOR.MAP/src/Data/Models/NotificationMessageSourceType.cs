/*
 * Origin of a notification message: iOS or Android push, sync, range fetch, unknown or unrecorded.
 */
namespace DALVINOR.MAP.Data.Models
{
    public enum NotificationMessageSourceType
    {
        Unknown,
        iOSTappedPushNotification,
        iOSForegroundPushNotification,
        AndroidPushNotification,
        Sync,
        GetRange,
        Unrecorded
    }
}
