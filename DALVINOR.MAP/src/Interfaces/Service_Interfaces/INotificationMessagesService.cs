/*
 * Declares local storage of notification messages: saving one, reading one by its long message id
 * or reading all of them, and clearing the cache.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models.Inbox;

namespace DALVINOR.MAP.Interfaces.Service_Interfaces
{
    public interface INotificationMessagesService
    {
        Task ClearNotificationMessagesCacheAsync();

        Task<List<NotificationMessage>> GetAllNotificationMessageFromStorageAsync();

        Task<NotificationMessage> GetNotificationMessageFromStorageAsync(long msgid);

        Task SaveNotificationMessageToStorageAsync(NotificationMessage msg);
    }
}
