using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using DALVINOR.MAP.Data.Models.Inbox;

namespace DALVINOR.MAP.Infrastructure.Repositories
{
    public class InboxNotificationRepository : GenericRepository<NotificationMessage>
    {
        /// <summary>
        /// Retrieves an instance of an InboxNotificationRepository assumes that the Init method has been called.
        /// </summary>
        public static IGenericRepository<NotificationMessage> Instance { get; set; }

        /// <summary>
        /// Singleton Initialization method for instance of InboxNotificationRepository
        /// </summary>
        public static void Init()
        {
            Instance = new InboxNotificationRepository();
        }
    }
}
