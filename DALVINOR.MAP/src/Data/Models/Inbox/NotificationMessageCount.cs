/*
 * Inbox counters for unseen, unread, total, deleted and priority messages, carried in
 * NotificationSync.counts.
 */
namespace DALVINOR.MAP.Data.Models.Inbox
{
    public class NotificationMessageCount
    {
        public int unseenMsgCount { get; set; }
        public int unreadMsgCount { get; set; }
        public int totalMsgCount { get; set; }
        public int deletedMsgCount { get; set; }
        public int priorityMsgCount { get; set; }
    }
}
