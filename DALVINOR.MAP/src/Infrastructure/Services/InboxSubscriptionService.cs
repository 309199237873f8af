/*
 * Keeps inbox subscriptions in local storage through App.InboxSubscriptionRepo, keyed by
 * SubCategory. Clearing the cache sets the InboxCacheMaintenanceRequired setting to true, and so
 * does any save whose SubCategory is non-empty. Saving is an upsert in which a lookup by
 * SubCategory decides between update and insert. Listing returns subscriptions ordered by
 * SubCategory descending.
 */
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.Inbox;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Repositories;
using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using DALVINOR.MAP.Logging;
using SQLite;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DALVINOR.MAP.Infrastructure.Services
{
    public class InboxSubscriptionService : IInboxSubscriptionService
    {
        readonly object _objectMutex = new object();
        readonly IResiliencePolicyRegistry _resiliencePolicyRegistry;

        public InboxSubscriptionService() : this(ResiliencePolicyRegistry.Instance, InboxSubscriptionRepository.Instance) { }

        public InboxSubscriptionService(IResiliencePolicyRegistry resiliencePolicyInstance, IGenericRepository<MemberSubscriptionsDto> subRepo)
        {
            _resiliencePolicyRegistry = resiliencePolicyInstance;
        }

        /// <summary>
        /// The maintenance flag is set only after the delete completes, so if DeleteAllAsync
        /// throws, the flag is left as it was.
        /// </summary>
        public async Task ClearInboxSubscriptionCacheAsync()
        {
            await App.InboxSubscriptionRepo.DeleteAllAsync().ConfigureAwait(false);

            App.SettingsInstance.AddOrUpdateValue<bool>("InboxCacheMaintenanceRequired", true);
        }

        /// <summary>
        /// Returns -1 for a null list; otherwise it returns DeleteAllAsync's result for the list.
        /// </summary>
        public async Task<int> DeleteRangeInboxSubscriptionFromStorageAsync(List<SubscriptionsDto> inboxSubscriptionList)
        {
            if (inboxSubscriptionList == null)
                return -1;

            return await App.InboxSubscriptionRepo.DeleteAllAsync(inboxSubscriptionList);
        }

        /// <summary>
        /// Returns the stored subscription whose SubCategory equals the argument.
        /// SaveInboxSubscriptionToStorageAsync uses this as its existence check.
        /// </summary>
        public async Task<SubscriptionsDto> GetInboxSubscriptionFromStorageAsync(string SubCategory)
        {
            return await App.InboxSubscriptionRepo.GetAsync(x => x.SubCategory.Equals(SubCategory));
        }

        public async Task<List<SubscriptionsDto>> GetAllInboxSubscriptionFromStorageAsync()
        {
            var messages = await App.InboxSubscriptionRepo.AllAsync();
            return messages.OrderByDescending(x => x.SubCategory).ToList();
        }

        /// <summary>
        /// A null or empty SubCategory is skipped before anything is written, including the flag.
        /// msub itself must not be null, because its SubCategory is read first.
        /// </summary>
        public async Task SaveInboxSubscriptionToStorageAsync(SubscriptionsDto msub)
        {
            if (string.IsNullOrEmpty(msub.SubCategory))
                return;

            // The flag is raised before the write, so it stays set even if the insert or update
            // fails.
            App.SettingsInstance.AddOrUpdateValue<bool>("InboxCacheMaintenanceRequired", true);

            if (await GetInboxSubscriptionFromStorageAsync(msub.SubCategory) != null)
            {
                await App.InboxSubscriptionRepo.UpdateAsync(msub);
            }
            else
            {
                await App.InboxSubscriptionRepo.InsertAsync(msub);
            }
        }
    }
}
