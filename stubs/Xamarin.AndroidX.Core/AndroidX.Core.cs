// Stand-in for AndroidX.Core: NotificationCompat builds a notification (title and text in its
// extras, the intent a tap sends), NotificationManagerCompat posts it to the phone's tray, and
// FileProvider gives a file of the app a content address that other apps may open.
using System;
using System.IO;
using Android.App;
using Android.Content;

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public const int PriorityMax = 2;

        public class Style : Java.Lang.Object
        {
        }

        public class BigTextStyle : Style
        {
            public BigTextStyle BigText(string cs) => this;
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification _notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder(Context context, string channelId) => _notification.ChannelId = channelId;

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                _notification.Extras.PutString(Notification.ExtraTitle, title);
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Extras.PutString(Notification.ExtraText, text);
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                _notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetSmallIcon(int icon) => this;

            public Builder SetDefaults(int defaults) => this;

            public Builder SetStyle(Style style) => this;

            public Builder SetPriority(int pri) => this;

            public Notification Build() => _notification;
        }
    }

    public sealed class NotificationManagerCompat : Java.Lang.Object
    {
        readonly NotificationManager _manager;

        NotificationManagerCompat(Context context) => _manager = (NotificationManager)context.GetSystemService(Context.NotificationService);

        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat(context);

        public void Notify(int id, Notification notification) => _manager.Notify(id, notification);

        public void Notify(string tag, int id, Notification notification) => _manager.Notify(tag, id, notification);

        public void Cancel(string tag, int id) => _manager.Cancel(tag, id);
    }
}

namespace AndroidX.Core.Content
{
    public class FileProvider : Java.Lang.Object
    {
        /// <summary>content://AUTHORITY/PATH, the path within the device folder.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var path = file.AbsolutePath.Substring(DeviceRuntime.Folder().Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
            return Android.Net.Uri.Parse($"content://{authority}/{Uri.EscapeUriString(path)}");
        }
    }
}
