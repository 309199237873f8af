// Stand-in for NotificationManager_Android (003) and the phone's notification tray: a notification
// is posted at once, replacing one with the same id; the screen shows the tray.
using System;
using System.Collections.Generic;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Interfaces.Service_Interfaces;

namespace DALVINOR.MAP.StandInDevice
{
    public class NotificationManager_Device : INotificationManager
    {
        /// <summary>The tray: posted notifications by tag and id, as "title: message".</summary>
        public static SortedDictionary<string, string> Tray { get; } = new SortedDictionary<string, string>();

        public event EventHandler NotificationReceived;

        public void Initialize()
        {
        }

        public int ScheduleNotification(int msgid, string title, string message, string type)
        {
            Post("trc", msgid, title, message);
            return msgid;
        }

        public void ReceiveNotification(string title, string message)
        {
            NotificationReceived?.Invoke(null, new NotificationEventArgs { Title = title, Message = message });
        }

        public static void Post(string tag, int id, string title, string message)
        {
            lock (Tray)
                Tray[tag + "/" + id] = title + ": " + message;
        }

        public static void Cancel(string tag, int id)
        {
            lock (Tray)
                Tray.Remove(tag + "/" + id);
        }
    }
}
