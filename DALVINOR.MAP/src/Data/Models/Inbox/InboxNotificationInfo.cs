using System;

namespace DALVINOR.MAP.NotificationManager.Client
{
    /// <summary>
    /// An inbox message as carried in a push notification's payload.
    /// </summary>
    public class InboxNotificationInfo
    {
        public long MsgID { get; set; }
        public string MemberId { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public DateTime CreateDateTime { get; set; }
        public string MsgFrom { get; set; }
        public string Subject { get; set; }
        public string MsgBody { get; set; }
        public string Priority { get; set; }
    }
}
