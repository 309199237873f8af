/*
 * A subtype of BaseNotification that adds no members of its own.
 */
namespace DALVINOR.MAP.Data.Models
{
    public class InboxRefreshNotification : BaseNotification
    {
    }
}
