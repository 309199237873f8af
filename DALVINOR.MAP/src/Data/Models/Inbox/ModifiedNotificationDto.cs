/*
 * Packs a NotificationMessage's four status booleans into a bit mask, then encodes the mask
 * together with the message id as one string in flagsEnvelope.
 */
using System;

namespace DALVINOR.MAP.Data.Models.Inbox
{
    public class ModifiedNotificationDto
    {
        [Flags]
        public enum NotificationFlags
        {
            None = 0,
            MessageRead = 1 << 0,
            IsDeleted = 1 << 1,
            IsFlagged = 1 << 2,
            MobileReceived = 1 << 3,
            Future1 = 1 << 4,
            Future2 = 1 << 5
        }
        public string flagsEnvelope { get; set; } 
        public ModifiedNotificationDto(NotificationMessage msg) 
        {
            if (msg == null)
            {
                throw new Exception($"{nameof(ModifiedNotificationDto)}::{nameof(msg)} can not be null");
            }

            // Each true status adds its own distinct bit, so the sum works as an OR and reaches at
            // most 1+2+4+8 = 15.
            int flags = 0x00;
            flags += (msg.MessageRead)   ? (int)ModifiedNotificationDto.NotificationFlags.MessageRead    : 0;
            flags += (msg.IsDeleted)     ? (int)ModifiedNotificationDto.NotificationFlags.IsDeleted       : 0;
            flags += (msg.IsFlagged)     ? (int)ModifiedNotificationDto.NotificationFlags.IsFlagged       : 0;
            flags += (msg.MobileReceived)? (int)ModifiedNotificationDto.NotificationFlags.MobileReceived  : 0;

            int index = ((flags == 63) ? -1 : flags); // None = 0x00, All = 63 
            // The first character is 64 plus the mask. Read and flagged gives 1+4 = 5, which is
            // not 63, so index is 5 and the char is 'E'; with MsgID 123 the envelope is "E123",
            // and with no flags it is "@123".
            flagsEnvelope = $"{(char)( 64 + index )}{msg.MsgID}";
        }
    }
}
