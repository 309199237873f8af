/*
 * Lists notification kinds numbered from one, so zero, the default, names no kind.
 */
namespace DALVINOR.MAP.Core.Notifications
{
    public enum NotificationKind
    {
        Emergency = 1,
        Broadcast = 2,
        Control = 3,
        Remote = 4,
        User = 5,
        AnnouncementMessage = 6,
        InboxNotification = 7,
        inboxCampaign = 8
    }
}
