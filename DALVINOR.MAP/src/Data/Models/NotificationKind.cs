/*
 * Notification categories: unspecified, or a request to refresh the inbox.
 */
namespace DALVINOR.MAP.Data.Models
{
    public enum NotificationKind
    {
        Unspecified,
        InboxRefresh
    }
}
