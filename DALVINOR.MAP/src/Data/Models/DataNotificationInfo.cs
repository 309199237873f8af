/*
 * Carries a notification's kind and data as strings, plus the DateTime it was sent on.
 */
using System;
namespace DALVINOR.MAP.Data.Models
{
    public class DataNotificationInfo
    {
        public string NotificationKind { get; set; }

        public string NotificationData { get; set; }

        public DateTime SentOnDateUtc { get; set; }

        public DataNotificationInfo() { }
    }
}
