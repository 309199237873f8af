using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Infrastructure.Repositories;
using DALVINOR.MAP.Logging;
using NotificationKind = DALVINOR.MAP.Core.Notifications.NotificationKind;

namespace DALVINOR.MAP.Handlers
{
    /// <summary>
    /// Inbox pushes get the inbox handler, other remote messages the remote handler. No local or
    /// inbox-refresh handler exists, so those come back null and callers skip them.
    /// </summary>
    public class NotificationHandlerFactory : INotificationHandlerFactory
    {
        public IRemoteNotificationHandler CreateRemoteNotificationHandler(BaseNotification notification)
        {
            if (notification.NotificationType == NotificationKind.inboxCampaign.ToString()
                || notification.NotificationType == NotificationKind.InboxNotification.ToString())
            {
                return new InboxNotificationHandler(notification as RemoteNotification, GeneralSettingsRepository.Instance,
                    RemoteNotificationRepository.Instance, NotificationSettingsRepository.Instance, Logger.Instance);
            }

            return new RemoteNotificationHandler(GeneralSettingsRepository.Instance, RemoteNotificationRepository.Instance,
                NotificationSettingsRepository.Instance, Logger.Instance);
        }

        public ILocalNotificationHandler CreateLocalHandler(BaseNotification notification) => null;

        public IInboxRefreshNotificationHandler CreateInboxRefreshNotificationHandler(InboxRefreshNotification notification) => null;
    }
}
