/*
 * Declares local storage of inbox subscriptions: saving one, reading one by its notification type
 * or reading all of them, deleting a given list, and clearing the cache.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models.Inbox;

namespace DALVINOR.MAP.Interfaces.Service_Interfaces
{
    public interface IInboxSubscriptionService
    {
        Task ClearInboxSubscriptionCacheAsync();

        Task<int> DeleteRangeInboxSubscriptionFromStorageAsync(List<SubscriptionsDto> inboxSubscriptionList);

        Task<List<SubscriptionsDto>> GetAllInboxSubscriptionFromStorageAsync();

        Task<SubscriptionsDto> GetInboxSubscriptionFromStorageAsync(string subNotifType);

        Task SaveInboxSubscriptionToStorageAsync(SubscriptionsDto msub);
    }
}
