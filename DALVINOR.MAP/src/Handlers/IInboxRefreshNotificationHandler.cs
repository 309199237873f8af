/*
 * Handles an inbox refresh notification asynchronously and yields a bool result.
 */
using DALVINOR.MAP.Data.Models;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Handlers
{
    public interface IInboxRefreshNotificationHandler
    {
        Task<bool> HandleAsync(InboxRefreshNotification notification);
    }
}
