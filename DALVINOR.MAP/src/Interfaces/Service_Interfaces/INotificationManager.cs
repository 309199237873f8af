/*
 * Declares notification setup, scheduling by message id, receiving a title and message, and an
 * event raised on receipt.
 */
using System;

namespace DALVINOR.MAP.Interfaces.Service_Interfaces
{
    public interface INotificationManager
    {
        event EventHandler NotificationReceived;

        void Initialize();

        int ScheduleNotification(int msgid, string title, string message, string type);

        void ReceiveNotification(string title, string message);
    }
}
