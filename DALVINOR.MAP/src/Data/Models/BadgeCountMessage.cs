/*
 * Immutable message carrying one badge count, fixed at construction.
 */
namespace DALVINOR.MAP.Data.Models
{
    public class BadgeCountMessage
    {
        public int BadgeCount { get; }

        public BadgeCountMessage(int badgeCount)
        {
            BadgeCount = badgeCount;
        }
    }
}
