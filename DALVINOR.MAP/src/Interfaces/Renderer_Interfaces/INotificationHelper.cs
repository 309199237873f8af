using System;

namespace DALVINOR.MAP.Interfaces.Renderer_Interfaces
{
    /// <summary>
    /// Notification helper to integrate native push notification.
    /// </summary>
    public interface INotificationHelper
    {
        /// <summary>
        /// Registers for native push notification.
        /// </summary>
        /// <returns><c>true</c>, if for push notifications was natived, <c>false</c> otherwise.</returns>
        bool NativeRegisterForPushNotifications();

        /// <summary>
        /// Schedules a local notification.
        /// </summary>
        /// <returns>The registration id.</returns>
        /// <param name="notificationType">Notification type.</param>
        /// <param name="notificationId">Notification identifier.</param>
        /// <param name="utcScheduledDateTime">UTC scheduled date time.</param>
        /// <param name="title">Title.</param>
        /// <param name="message">Message.</param>
        /// <param name="status">Status.</param>
        string ScheduleLocalNotification(string notificationType, int notificationId, DateTime utcScheduledDateTime, string title, string message, string status);

        /// <summary>
        /// Cancels the scheduled notification.
        /// </summary>
        /// <param name="notificationType">Notification type.</param>
        /// <param name="notificationId">Notification identifier.</param>
        void CancelScheduledNotification(string notificationType, int notificationId);

        /// <summary>
        /// Increases the notification badge.
        /// </summary>
        /// <param name="increaseAmount">Increase amount.</param>
        void IncreaseNotificationBadge(int increaseAmount);
    }
}
