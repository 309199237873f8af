/*
 * Service calls for notifications: message counts, categories, and subcategory and subscription
 * data per member. It also covers fetching message ranges, syncing, setting message flags, and
 * purging or restoring deleted messages.
 */
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.Inbox;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Helpers
{
    public interface INotificationAPI
    {
        Task<NotificationMessageCount> GetNotificationCounts(string memberid);

        Task<List<NotificationCategoryDto>> GetCategoryList();

        Task CreateLocalNotifications(
            List<InboxNotificationData> notificationList,
            string userID
            );

        /// <summary>
        /// Sync takes the highest message id held and the last updated message id as longs, plus a
        /// quantity and flag strings; PostPeekSyncNotifications takes the same arguments.
        /// </summary>
        Task<NotificationSync> PostNotificationSync(long maxMessageId, long lastUpdatedMessageId,
            int quantity, List<string> messageFlags);

        Task<NotificationSync> PostPeekSyncNotifications(long maxMessageId, long lastUpdatedMessageId, int quantity, List<string> messageFlags);

        Task<List<NotificationDto>> GetNotificationsRange(string messageid, int quantity, string memberid, string filter);

        Task<ResponseBool> SetMessageFlags(NotificationDto notif);

        Task<List<SubscriptionsDto>> GetSubscriptions(string memberid);

        Task<bool> SetSubscription(string userId, int subscriptionId, bool optIn);

        Task<Dictionary<string, CategoryDictionary>> GetSubcategoryDictionary(string memberid);

        Task<ResponseBool> PurgeDeletedMessages(string userId);

        Task<ResponseBool> RestoreAllDeletedNotifications(string userId);


    }
}
