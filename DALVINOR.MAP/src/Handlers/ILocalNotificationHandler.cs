/*
 * Handles a BaseNotification asynchronously without returning a result.
 */
using DALVINOR.MAP.Data.Models;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Handlers
{
    public interface ILocalNotificationHandler
    {
        Task HandleAsync(BaseNotification notification);
    }
}
