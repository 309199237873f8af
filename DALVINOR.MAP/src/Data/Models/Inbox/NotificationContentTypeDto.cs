/*
 * Pairs a notification content type's numeric id with its name.
 */
namespace DALVINOR.MAP.Data.Models.Inbox
{
    public class NotificationContentTypeDto
    {
        public int NotificationContentTypeID { get; set; }
        public string NotificationContentType { get; set; }
    }
}
