/*
 * JSON shape of one inbox notification, mapped to Newtonsoft property names and optionally filled
 * from a NotificationDto. The converting constructor copies the message id, member, receipt and
 * display flags, subject, category and body. CategoryId and messageSent stay at 0 and false.
 */
using DALVINOR.MAP.Data.Models.Inbox;
using Newtonsoft.Json;

namespace DALVINOR.MAP.Data.Models
{
    public class InboxNotificationData
    {
        [JsonProperty("msgId")]
        public long MsgId { get; set; }

        [JsonProperty("memberID")]
        public string? MemberId { get; set; }

        [JsonProperty("category")]
        public string? Category { get; set; }

        [JsonProperty("categoryId")]
        public int CategoryId { get; set; }

        [JsonProperty("messageSent")]
        public bool messageSent { get; set; }

        [JsonProperty("mobileReceived")]
        public bool MobileReceived { get; set; }

        [JsonProperty("mobileReceivedDateTime")]
        public string? MobileReceivedDateTime { get; set; }

        /// <summary>
        /// This key is PascalCase, unlike the camelCase keys around it, so it serializes as
        /// MobilePushDisplayed.
        /// </summary>
        [JsonProperty("MobilePushDisplayed")]
        public bool MobilePushDisplayed { get; set; }

        [JsonProperty("subject")]
        public string? Subject { get; set; }

        [JsonProperty("msgBody")]
        public string? MsgBody { get; set; }

        public InboxNotificationData() { }

        /// <summary>
        /// A null argument returns at once and leaves every property at its default, the same
        /// result as the parameterless constructor.
        /// </summary>
        public InboxNotificationData(NotificationDto? notificationMessage)
        {
            if (notificationMessage == null)
            {
                return;
            }

            MsgId = notificationMessage.MsgID;
            MemberId = notificationMessage.MemberID;
            MobileReceived = notificationMessage.MobileReceived;
            MobilePushDisplayed = notificationMessage.MobilePushDisplayed;
            // The "o" round-trip format writes an ISO 8601 timestamp that keeps fractional seconds
            // and the offset or kind information.
            MobileReceivedDateTime = notificationMessage.MobileReceivedDateTime.ToString("o");
            Subject = notificationMessage.Subject;
            Category = notificationMessage.Category;
            MsgBody = notificationMessage.MsgBody;
        }
    }
}
