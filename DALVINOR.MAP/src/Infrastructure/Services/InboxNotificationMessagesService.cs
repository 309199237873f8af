/*
 * Stores inbox notification messages locally through an IGenericRepository<NotificationMessage>,
 * which by default is InboxNotificationRepository.Instance. List reads return messages newest
 * first by ordering on MsgID descending. Saving is an upsert keyed on MsgID that looks the message
 * up before choosing update or insert. Null inputs short-circuit: a null list deletes nothing and
 * returns -1, and a null message is ignored.
 */
using DALVINOR.MAP.Data.Models.Inbox;
using DALVINOR.MAP.Infrastructure.Repositories;
using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using DALVINOR.MAP.Logging;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Infrastructure.Services
{
    public class InboxNotificationMessagesService : INotificationMessagesService
    {
        readonly object _objectMutex = new object();
        readonly IResiliencePolicyRegistry _resiliencePolicyRegistry;
        readonly IGenericRepository<NotificationMessage> _msgRepo;

        /// <summary>
        /// The parameterless constructor wires in the shared singletons, while the second
        /// constructor lets a caller supply other implementations.
        /// </summary>
        public InboxNotificationMessagesService() : this(ResiliencePolicyRegistry.Instance, InboxNotificationRepository.Instance) { }

        public InboxNotificationMessagesService(IResiliencePolicyRegistry resiliencePolicyInstance, IGenericRepository<NotificationMessage> msgRepo)
        {
            _resiliencePolicyRegistry = resiliencePolicyInstance;
            _msgRepo = msgRepo;
        }


        public async Task ClearNotificationMessagesCacheAsync()
        {
            await _msgRepo.DeleteAllAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns -1 for a null list so that case can be told apart. Otherwise it returns
        /// DeleteAllAsync's result for the list.
        /// </summary>
        public async Task<int> DeleteRangeNotificationMessagesFromStorageAsync(List<NotificationMessage> notificationMessagesList)
        {
            if (notificationMessagesList == null)
                return -1;

            return await _msgRepo.DeleteAllAsync(notificationMessagesList);
        }

        public async Task DeleteNotificationMessageFromStorageAsync(NotificationMessage notificationMessage)
        {
            await _msgRepo.DeleteAsync(notificationMessage);
        }

        /// <summary>
        /// Ids below 1 are treated as absent without querying, and any exception from the lookup
        /// also yields null.
        /// </summary>
        public async Task<NotificationMessage> GetNotificationMessageFromStorageAsync(long msgid)
        {
            if (msgid < 1)
                return null;
            try
            {
                return await _msgRepo.GetAsync(x => x.MsgID == msgid);
            }
            catch { return null; }
        }

        public async Task<List<NotificationMessage>> GetAllNotificationMessageFromStorageAsync()
        {
            List<NotificationMessage> AllBriefings;

            var messages = await _msgRepo.AllAsync();
            AllBriefings = messages.OrderByDescending(x => x.MsgID).ToList();

            return AllBriefings;
        }

        /// <summary>
        /// Loads every row and filters in memory, excluding msgId itself. For example, passing 10
        /// when ids 9, 11 and 12 are stored returns 12 then 11.
        /// </summary>
        public async Task<List<NotificationMessage>> GetNewerNotificationMessageFromStorageAsync(long msgId)
        {
            return (await _msgRepo.AllAsync()).Where(x => x.MsgID > msgId).OrderByDescending(x => x.MsgID).ToList();
        }

        public async Task GetUnreadMessageCountFromSync()
        {
            var dataService = new DALVINOR.MAP.Helpers.NotificationAPIHelper();
        }

        /// <summary>
        /// Returns the whole message with the highest positive MsgID, or null when no row has a
        /// positive id; the filter and ordering are applied in the query.
        /// </summary>
        public async Task<NotificationMessage> GetMaxMessageIdFromCacheAsync()
        {
            return await _msgRepo.AsQueryable().Where(t => t.MsgID > 0).OrderByDescending(t => t.MsgID).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Runs the upsert on the thread pool, updating when a row with the same MsgID is found and
        /// inserting otherwise. Because the lookup returns null for any MsgID below 1, such
        /// messages are always inserted.
        /// </summary>
        public async Task SaveNotificationMessageToStorageAsync(NotificationMessage msg)
        {
            if (msg == null)
                return;

            await Task.Run(async () =>
            {
                if (await GetNotificationMessageFromStorageAsync(msg.MsgID) != null)
                {
                    await _msgRepo.UpdateAsync(msg);
                }
                else
                {
                    await _msgRepo.InsertAsync(msg);
                }
            });
        }
    }
}
