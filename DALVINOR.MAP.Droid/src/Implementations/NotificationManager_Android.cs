/*
 * Posts immediate notifications on a single channel and passes received notification data on to
 * subscribers. On its first call, ScheduleNotification creates the channel and caches the system
 * NotificationManager. It then posts a notification whose tap opens MainActivity, carrying the id,
 * title and message as extras. ReceiveNotification wraps title and message in
 * NotificationEventArgs and raises NotificationReceived.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Java.Lang;
using AndroidX.Core.App;
using System;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using DALVINOR.MAP.Data.Models;
using AndroidApp = global::Android.App.Application;


namespace DALVINOR.MAP.Droid.Implementations
{
    internal class NotificationManager_Android : INotificationManager
    {
        public event EventHandler NotificationReceived;
        public const string channelId = "trc";
        public const string channelName = "trc";
        const string channelDescription = "The default channel for notifications.";
        public const string MsgIdKey = "msgid";
        public const string TitleKey = "title";
        public const string MessageKey = "message";

        bool channelInitialized = false;
        /// <summary>
        /// Set only by CreateNotificationChannel; ScheduleNotification calls that first, so Notify
        /// never runs while this is still null.
        /// </summary>
        global::Android.App.NotificationManager manager;

        int messageId = -1;

        public void Initialize()
        {
        }

        public int ScheduleNotification(int msgID, string title, string message, string type)
        {
            if(!channelInitialized)
            {
                CreateNotificationChannel();
            }

            messageId++;
            
            var intent = new Intent(AndroidApp.Context, typeof(MainActivity));
            intent.PutExtra(MsgIdKey, msgID.ToString());
            intent.PutExtra(TitleKey, title);
            intent.PutExtra(MessageKey, message);

            // Request code msgID gives each id its own PendingIntent, and UpdateCurrent refreshes
            // the extras when an id is reused.
            var pendingIntent = global::Android.App.PendingIntent.GetActivity(AndroidApp.Context, msgID, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            Notification notification = new NotificationCompat.Builder(AndroidApp.Context, channelId)
                .SetContentIntent(pendingIntent)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetSmallIcon(Resource.Drawable.notification_action_background)
                .SetDefaults((int)NotificationDefaults.Sound | (int)NotificationDefaults.Vibrate)
                .Build();

            // Posting again with the same msgID replaces the notification already shown.
            manager.Notify(msgID ,notification);

            return msgID;
        }

        public void ReceiveNotification(string title, string message)
        {
            var args = new NotificationEventArgs()
            {
                Title = title,
                Message = message,
            };

            // Raised with a null sender.
            NotificationReceived?.Invoke(null, args);
        }

        void CreateNotificationChannel()
        {
            manager = (global::Android.App.NotificationManager)AndroidApp.Context.GetSystemService(AndroidApp.NotificationService);
            
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                // The id string also serves as the channel's visible name.
                var javaId = new Java.Lang.String(channelId);
                var channel = new NotificationChannel(channelId, javaId, NotificationImportance.Default)
                {
                    Description = channelDescription
                };

                manager.CreateNotificationChannel(channel);
            }

            // Set on every API level, so the manager lookup happens only once.
            channelInitialized = true;
        }
    }
}
