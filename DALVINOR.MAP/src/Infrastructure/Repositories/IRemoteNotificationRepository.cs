using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Interfaces.Repository_Interfaces;

namespace DALVINOR.MAP.Infrastructure.Repositories
{
    /// <summary>
    /// Stored remote notifications, read back by id when a tapped notification is opened.
    /// </summary>
    public interface IRemoteNotificationRepository : IGenericRepository<RemoteNotification>
    {
    }
}
