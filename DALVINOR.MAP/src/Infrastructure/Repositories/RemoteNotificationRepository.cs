using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using DALVINOR.MAP.Data.Models;

namespace DALVINOR.MAP.Infrastructure.Repositories
{
    public class RemoteNotificationRepository : GenericRepository<RemoteNotification>, IRemoteNotificationRepository
    {
        /// <summary>
        /// Retrieves an instance of an RemoteNotificationRepository assumes that the Init method has been called.
        /// </summary>
        public static IRemoteNotificationRepository Instance { get; set; }

        /// <summary>
        /// Singleton Initialization method for instance of RemoteNotificationRepository
        /// </summary>
        public static void Init()
        {
            Instance = new RemoteNotificationRepository();
        }
    }
}
