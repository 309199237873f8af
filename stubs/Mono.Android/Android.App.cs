// Stand-in for Android.App: the application and its activities (their lifecycle is driven by the
// stand-in device through Instrumentation, as Android's system does), services and receivers, alarms
// (kept while the phone runs; when one is due its intent goes to the receiver on the main thread),
// pending intents and the notification tray (NotificationManager.GetActiveNotifications).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;

        public string[] Actions { get; }
    }

    public interface IActivityLifecycleCallbacks
    {
        void OnActivityCreated(Activity activity, Bundle savedInstanceState);

        void OnActivityResumed(Activity activity);

        void OnActivityPaused(Activity activity);

        void OnActivityDestroyed(Activity activity);
    }

    public class Application : ContextWrapper
    {
        static readonly List<IActivityLifecycleCallbacks> Callbacks = new List<IActivityLifecycleCallbacks>();

        public Application()
        {
            Context = this;
        }

        public Application(IntPtr handle, JniHandleOwnership transfer) : this()
        {
        }

        /// <summary>The application's context: the application object the system made.</summary>
        public static Context Context { get; private set; }

        public virtual void OnCreate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (Callbacks)
                Callbacks.Add(callback);
        }

        internal static void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            IActivityLifecycleCallbacks[] callbacks;
            lock (Callbacks)
                callbacks = Callbacks.ToArray();
            foreach (var callback in callbacks)
                call(callback);
        }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    public class Activity : ContextWrapper
    {
        public Intent Intent { get; set; }

        public View CurrentFocus => null;

        public Application Application => Application.Context as Application;

        /// <summary>No native views are laid out here (the device shows Xamarin.Forms' views).</summary>
        public View FindViewById(int id) => null;

        protected internal virtual void OnCreate(Bundle savedInstanceState) => Application.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnRestart()
        {
        }

        protected internal virtual void OnResume() => Application.Dispatch(c => c.OnActivityResumed(this));

        protected internal virtual void OnPause() => Application.Dispatch(c => c.OnActivityPaused(this));

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnNewIntent(Intent intent)
        {
        }

        /// <summary>Another app's activity answers at once that it was cancelled (the phone has none to pick with).</summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            StartActivity(intent);
            OnActivityResult(requestCode, Result.Canceled, null);
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        /// <summary>At the activity's first page, back sends the app to the background.</summary>
        public virtual void OnBackPressed() => MoveTaskToBack(true);

        public bool MoveTaskToBack(bool nonRoot)
        {
            OnPause();
            OnStop();
            return true;
        }
    }

    /// <summary>How the system calls an activity's lifecycle (the device is the system here).</summary>
    public class Instrumentation : Java.Lang.Object
    {
        public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.OnCreate(icicle);

        public void CallActivityOnStart(Activity activity) => activity.OnStart();

        public void CallActivityOnRestart(Activity activity) => activity.OnRestart();

        public void CallActivityOnResume(Activity activity) => activity.OnResume();

        public void CallActivityOnPause(Activity activity) => activity.OnPause();

        public void CallActivityOnStop(Activity activity) => activity.OnStop();

        public void CallActivityOnNewIntent(Activity activity, Intent intent) => activity.OnNewIntent(intent);
    }

    public abstract class Service : ContextWrapper
    {
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver()
        {
        }

        protected BroadcastReceiver(IntPtr handle, JniHandleOwnership transfer)
        {
        }

        public abstract void OnReceive(Context context, Intent intent);
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x8000000,
        Immutable = 0x4000000,
    }

    /// <summary>An intent to send later: to start an activity, or to broadcast to a receiver.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent, int requestCode, bool broadcast)
        {
            Intent = intent;
            RequestCode = requestCode;
            IsBroadcast = broadcast;
        }

        internal Intent Intent { get; }

        internal int RequestCode { get; }

        internal bool IsBroadcast { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent, requestCode, false);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent, requestCode, true);

        /// <summary>A broadcast goes to its receiver on the main thread; an activity intent starts the activity.</summary>
        public void Send()
        {
            if (!IsBroadcast)
            {
                Application.Context.StartActivity(Intent);
                return;
            }

            new Handler(Looper.MainLooper).Post(() =>
            {
                var receiver = (BroadcastReceiver)Activator.CreateInstance(Intent.ComponentType);
                receiver.OnReceive(Application.Context, Intent);
            });
        }

        /// <summary>The same pending intent: same kind, request code, target and action.</summary>
        internal bool SameAs(PendingIntent other)
        {
            return other.IsBroadcast == IsBroadcast && other.RequestCode == RequestCode
                && other.Intent.ComponentType == Intent.ComponentType && other.Intent.Action == Intent.Action;
        }
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
    }

    /// <summary>Alarms are kept while the phone runs (not across a restart, as on Android); a due one is sent.</summary>
    public class AlarmManager : Java.Lang.Object
    {
        readonly List<(PendingIntent operation, Timer timer)> _alarms = new List<(PendingIntent, Timer)>();

        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) => SetAndAllowWhileIdle(type, triggerAtMillis, operation);

        public void SetWindow(AlarmType type, long windowStartMillis, long windowLengthMillis, PendingIntent operation) => SetAndAllowWhileIdle(type, windowStartMillis + windowLengthMillis, operation);

        public void SetAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            Cancel(operation);
            var due = DateTimeOffset.FromUnixTimeMilliseconds(triggerAtMillis) - DateTimeOffset.UtcNow;
            Timer timer = null;
            timer = new Timer(_ =>
            {
                lock (_alarms)
                    _alarms.RemoveAll(a => a.timer == timer);
                timer.Dispose();
                operation.Send();
            });
            lock (_alarms)
                _alarms.Add((operation, timer));
            timer.Change(due < TimeSpan.Zero ? TimeSpan.Zero : due, Timeout.InfiniteTimeSpan);
        }

        public void Cancel(PendingIntent operation)
        {
            lock (_alarms)
            {
                foreach (var alarm in _alarms.Where(a => a.operation.SameAs(operation)).ToList())
                {
                    alarm.timer.Dispose();
                    _alarms.Remove(alarm);
                }
            }
        }
    }

    public enum NotificationImportance
    {
        Default = 3,
        High = 4,
    }

    public enum NotificationVisibility
    {
        Public = 1,
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2,
    }

    public class Notification : Java.Lang.Object
    {
        public const string ExtraTitle = "android.title";
        public const string ExtraText = "android.text";

        public Bundle Extras { get; } = new Bundle();

        public PendingIntent ContentIntent { get; set; }

        public string ChannelId { get; set; }

        public bool AutoCancel { get; set; }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, Java.Lang.ICharSequence name, NotificationImportance importance) : this(id, name?.ToString(), importance)
        {
        }

        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }

        public string Name { get; }

        public NotificationImportance Importance { get; }

        public string Description { get; set; }

        public NotificationVisibility LockscreenVisibility { get; set; }

        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes)
        {
        }

        public void SetShowBadge(bool showBadge)
        {
        }
    }

    /// <summary>
    /// The phone's notification tray, one for the whole phone, and the app's channels, kept in the device
    /// folder as Android keeps them from one start to the next.
    /// </summary>
    public class NotificationManager : Java.Lang.Object
    {
        static readonly List<Android.Service.Notification.StatusBarNotification> Tray = new List<Android.Service.Notification.StatusBarNotification>();

        static string ChannelsFile => System.IO.Path.Combine(DeviceRuntime.Folder(), "notification-channels");

        static string[] Channels() => System.IO.File.Exists(ChannelsFile) ? System.IO.File.ReadAllLines(ChannelsFile) : new string[0];

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (Tray)
                if (!Channels().Contains(channel.Id))
                    System.IO.File.AppendAllLines(ChannelsFile, new[] { channel.Id });
        }

        public void Notify(int id, Notification notification) => Notify(null, id, notification);

        /// <summary>
        /// Posting with a tag and id already shown replaces that notification. As on Android 8 and later,
        /// a notification on a channel that was not created is not shown.
        /// </summary>
        public void Notify(string tag, int id, Notification notification)
        {
            lock (Tray)
            {
                if (!Channels().Contains(notification.ChannelId))
                {
                    Android.Util.Log.Error("NotificationService", "No Channel found for notification " + id + " on channel " + notification.ChannelId);
                    return;
                }
                Tray.RemoveAll(n => n.Tag == tag && n.Id == id);
                Tray.Add(new Android.Service.Notification.StatusBarNotification(tag, id, notification));
            }
        }

        public void Cancel(int id) => Cancel(null, id);

        public void Cancel(string tag, int id)
        {
            lock (Tray)
                Tray.RemoveAll(n => n.Tag == tag && n.Id == id);
        }

        public Android.Service.Notification.StatusBarNotification[] GetActiveNotifications()
        {
            lock (Tray)
                return Tray.ToArray();
        }
    }

    public class Dialog : Java.Lang.Object
    {
        public event EventHandler CancelEvent;

        public void Show()
        {
        }
    }

    public class AlertDialog : Dialog
    {
        public class Builder : Java.Lang.Object
        {
            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title) => this;

            public Builder SetMessage(string message) => this;

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) => this;

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => this;

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => this;

            public AlertDialog Create() => new AlertDialog();

            public AlertDialog Show() => Create();
        }
    }
}

namespace Android.Service.Notification
{
    public class StatusBarNotification : Java.Lang.Object
    {
        public StatusBarNotification(string tag, int id, Android.App.Notification notification)
        {
            Tag = tag;
            Id = id;
            Notification = notification;
        }

        public string Tag { get; }

        public int Id { get; }

        public Android.App.Notification Notification { get; }
    }
}
