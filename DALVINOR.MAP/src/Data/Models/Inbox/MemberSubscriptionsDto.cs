/*
 * One member's opt-in state for a notification content type, serialized as a DataContract, with
 * local icon-cache fields added.
 */
using System;
using System.Runtime.Serialization;

namespace DALVINOR.MAP.Data.Models.Inbox
{
    [DataContract]
    public class MemberSubscriptionsDto
    {
        [DataMember]
        public int Member_Notification_Subscriptions_ID { get; set; }
        [DataMember]
        public string MemberID { get; set; }
        [DataMember]
        [SQLite.PrimaryKey]
        public string NotificationContentType { get; set; }  // Category or SubCategory Name
        [DataMember]
        public bool OptIn { get; set; }
        [DataMember]
        public DateTime OptInDateTime { get; set; }
        /// <summary>
        /// Because these three lack DataMember, DataContract serialization leaves them out.
        /// </summary>
        public string ImageSourceString { get; set; } = string.Empty;
        public bool IsCached { get; set; } = true;
        /// <summary>
        /// Set at construction to local time plus 14 days; for example, an object created at 09:00
        /// expires at 09:00 fourteen days later.
        /// </summary>
        public DateTime CacheExpiresDttm { get; set; } = DateTime.Now.AddDays(14);
    }
}
