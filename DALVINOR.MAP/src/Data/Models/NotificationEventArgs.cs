/*
 * Event data carrying a notification's title and message text to subscribers.
 */
using System;

namespace DALVINOR.MAP.Data.Models
{
    public class NotificationEventArgs : EventArgs
    {
        public string Title { get; set; }
        public string Message { get; set; }

        public NotificationEventArgs() { }
    }
}
