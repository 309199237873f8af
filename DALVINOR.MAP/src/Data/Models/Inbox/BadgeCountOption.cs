/*
 * What a badge count reflects: nothing, unseen messages or unread messages.
 */
namespace DALVINOR.MAP.Data.Models.Inbox
{
    public enum BadgeCountOption
    {
        None,
        Unseen,
        Unread
    }
}
