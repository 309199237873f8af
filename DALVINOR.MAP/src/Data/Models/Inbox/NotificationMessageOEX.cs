/*
 * Wraps a single NotificationMessage in a public field, not a property.
 */
namespace DALVINOR.MAP.Data.Models.Inbox
{
    public class NotificationMessageOEX
    {
        public NotificationMessage Message;
    }
}
