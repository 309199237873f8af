using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.Inbox;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using DALVINOR.MAP.Logging;
using DALVINOR.MAP.NotificationManager.Client;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Handlers
{
    /// <summary>
    /// An inbox push carries its message in CustomData. The message is kept by the caller's
    /// delegate (inbox cache, open inbox), not in the remote notification list.
    /// </summary>
    public class InboxNotificationHandler : RemoteNotificationHandler
    {
        readonly RemoteNotification _remoteNotification;

        public NotificationMessage NotificationMessage { get; private set; }

        public InboxNotificationHandler(
            RemoteNotification remoteNotification,
            ISingletonRepository<GeneralSettings> generalSettingsRepo,
            IGenericRepository<RemoteNotification> remoteNotificationRepo,
            ISingletonRepository<NotificationSettings> notificationSettingsRepo,
            ILogger log) : base(generalSettingsRepo, remoteNotificationRepo, notificationSettingsRepo, log)
        {
            _remoteNotification = remoteNotification;
        }

        /// <summary>
        /// Builds NotificationMessage from the payload; false when it cannot be read.
        /// </summary>
        public async Task<bool> ProcessPushNotificationPayload(NotificationMessageSourceType sourceType)
        {
            try
            {
                var info = JsonConvert.DeserializeObject<InboxNotificationInfo>(_remoteNotification.CustomData);
                var subscriptions = await new InboxSubscriptionService().GetAllInboxSubscriptionFromStorageAsync();
                NotificationMessage = new NotificationMessage(info, subscriptions.Select(s => s.ConvertToMemberSubscription()).ToList())
                {
                    SourceType = sourceType
                };
                return true;
            }
            catch (Exception ex)
            {
                await TrackingEventHelper.TrackActivityAsync($"INBOX: push payload not processed - {ex.Message}");
                return false;
            }
        }

        protected override Task<bool> ShouldPersistNotificationAsync(HandlerContext context) => Task.FromResult(false);

        protected override Task HandleInternalAsync(HandlerContext context)
        {
            context.NativeCreateLocalNotificationDelegate?.Invoke(context.Notification);
            return Task.CompletedTask;
        }
    }
}
