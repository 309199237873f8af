/*
 * Holds one notification message as plain properties, either left at type defaults by the
 * parameterless constructor or filled from a NotificationMessage by the copying constructor, which
 * takes most values straight across and sets LastUpdated itself.
 */
using System;

namespace DALVINOR.MAP.Data.Models.Inbox
{
    /// <summary>
    /// The local form of a notification message.
    /// </summary>
    public class NotificationDto
    {
        public long MsgID { get; set; }
        public string MemberID { get; set; }
        public DateTime CreateDateTime { get; set; }
        public bool MobileReceived { get; set; }
        /// <summary>
        /// Not nullable, so a message that was never received still carries a date here,
        /// DateTime.MinValue by default.
        /// </summary>
        public DateTime MobileReceivedDateTime { get; set; }
        public bool MessageRead { get; set; }
        public bool MobilePushDisplayed { get; set; }
        /// <summary>
        /// Nullable, unlike the other timestamps, so it can stay null when no push was shown; the
        /// copying constructor always leaves it null.
        /// </summary>
        public DateTime? MobilePushDisplayedDateTime { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsFlagged { get; set; }
        public string MsgFrom { get; set; }
        public string Subject { get; set; }
        public string MsgBody { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public DateTime LastUpdated { get; set; }
        /// <summary>
        /// Kept as the string the message carries, with no parsing or check.
        /// </summary>
        public string Priority { get; set; }

        /// <summary>
        /// Leaves strings null, flags false and non-nullable dates at DateTime.MinValue.
        /// </summary>
        public NotificationDto() { }
        /// <summary>
        /// A null argument yields defaults. Category, MobilePushDisplayed and
        /// MobilePushDisplayedDateTime are not copied.
        /// </summary>
        public NotificationDto(NotificationMessage notificationMessage) {
            if(notificationMessage == null)
            {
                return;
            }

            // Properties are assigned one by one, so a property added to either class is not
            // carried over unless a line is added here.
            MsgID                       = notificationMessage.MsgID;
            MsgFrom                     = notificationMessage.MsgFrom;
            MemberID                    = notificationMessage.MemberID;
            CreateDateTime              = notificationMessage.CreateDateTime;
            MobileReceived              = notificationMessage.MobileReceived;
            MessageRead                 = notificationMessage.MessageRead;
            MobileReceivedDateTime      = notificationMessage.MobileReceivedDateTime;
            IsDeleted                   = notificationMessage.IsDeleted;
            IsFlagged                   = notificationMessage.IsFlagged;
            MsgFrom                     = notificationMessage.MsgFrom;
            Subject                     = notificationMessage.Subject;
            MsgBody                     = notificationMessage.MsgBody;
            SubCategory                 = notificationMessage.SubCategory;
            // LastUpdated is set to DateTime.MinValue, not to the current time.
            LastUpdated                 = new DateTime();
            Priority                    = notificationMessage.Priority;
        }
    }
}
