/*
 * Supplies a handler for a notification, with one method each for remote, local and inbox refresh
 * handling; the last takes an InboxRefreshNotification.
 */
using DALVINOR.MAP.Data.Models;

namespace DALVINOR.MAP.Handlers
{
    public interface INotificationHandlerFactory
    {
        IRemoteNotificationHandler CreateRemoteNotificationHandler(BaseNotification notification);
        ILocalNotificationHandler CreateLocalHandler(BaseNotification notification);
        IInboxRefreshNotificationHandler CreateInboxRefreshNotificationHandler(InboxRefreshNotification notification);
    }

}
