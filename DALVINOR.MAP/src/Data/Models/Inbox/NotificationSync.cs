/*
 * One sync payload: a list of notifications, the inbox counts, and status messages keyed by
 * string.
 */
using System.Collections.Generic;

namespace DALVINOR.MAP.Data.Models.Inbox
{
    public class NotificationSync
    {
        public List<NotificationDto> notifications { get; set; }
        public NotificationMessageCount counts { get; set; }
        public Dictionary<string, string> statusMessages { get; set; }
    }
}
