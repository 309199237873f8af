/*
 * Supplies the three priority level names as read-only strings, one per level.
 */
namespace DALVINOR.MAP.Data.Models.Inbox
{
    public static class NotificationPriority
    {
        public static string Low => "Low";
        public static string Medium => "Medium";
        public static string High => "High";
    }
}
