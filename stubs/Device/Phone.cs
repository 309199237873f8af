// Stand-in for Android's system on the phone: it boots the phone and starts the app as Android does
// (DALVINOR.MAP.Droid's MainApplication, the boot broadcast to the app's receivers, a new installation's Firebase
// token to the app's messaging service, then the launcher activity, DALVINOR.MAP.Droid's MainActivity), drives the
// activity's lifecycle (sleep, resume, back), brings it the intents meant for it (a tapped
// notification), and hands the app's messaging service the push messages Firebase brings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using DALVINOR.MAP.Droid;
using DALVINOR.MAP.Droid.Services.Firebase;
using Firebase.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DALVINOR.MAP.StandInDevice
{
    public static class Phone
    {
        static readonly Instrumentation Instrumentation = new Instrumentation();

        public static Activity Activity { get; private set; }

        /// <summary>Boots the phone and starts the app; runs on the main thread.</summary>
        public static void Start(MainThread mainThread)
        {
            Looper.PrepareMainLooper();
            DeviceRuntime.RequestStarted -= mainThread.RequestStarted;
            DeviceRuntime.RequestEnded -= mainThread.RequestEnded;
            DeviceRuntime.RequestStarted += mainThread.RequestStarted;
            DeviceRuntime.RequestEnded += mainThread.RequestEnded;
            DeviceRuntime.ActivityLauncher = Launch;

            // The phone's locale: the app writes and reads amounts with "$".
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            Xamarin.Forms.Device.PlatformServices = new PlatformServices(mainThread);
            Xamarin.Forms.Device.SetIdiom(TargetIdiom.Phone);
            Xamarin.Forms.Device.Info = new PhoneInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();

            var application = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            application.OnCreate();
            Broadcast(new Intent(Intent.ActionBootCompleted));
            TokenOfANewInstallation();

            Activity = null;
            Launch(application.PackageManager.GetLaunchIntentForPackage(application.PackageName));
        }

        /// <summary>An intent for an activity of the app: the first starts it, later ones go to it (it is single-top).</summary>
        static void Launch(Intent intent)
        {
            if (Activity == null)
            {
                Activity = (Activity)Activator.CreateInstance(intent.ComponentType);
                Activity.Intent = intent;
                Instrumentation.CallActivityOnCreate(Activity, null);
                Instrumentation.CallActivityOnStart(Activity);
                Instrumentation.CallActivityOnResume(Activity);
                return;
            }

            Instrumentation.CallActivityOnNewIntent(Activity, intent);
            Resume();
        }

        public static void Sleep()
        {
            if (MainActivity.IsMinimized)
                return;
            Instrumentation.CallActivityOnPause(Activity);
            Instrumentation.CallActivityOnStop(Activity);
        }

        public static void Resume()
        {
            if (!MainActivity.IsMinimized)
                return;
            Instrumentation.CallActivityOnRestart(Activity);
            Instrumentation.CallActivityOnStart(Activity);
            Instrumentation.CallActivityOnResume(Activity);
        }

        public static void Back() => Activity.OnBackPressed();

        /// <summary>What Firebase does with a message for this phone: the app's messaging service takes it.</summary>
        public static void Deliver(IDictionary<string, string> data)
        {
            var message = new RemoteMessage.Builder(Token);
            foreach (var pair in data)
                message.AddData(pair.Key, pair.Value);
            System.Threading.Tasks.Task.Run(() => new DALVINORFirebaseMessagingService().OnMessageReceived(message.Build())).Wait();
        }

        /// <summary>A tap on the tray notification whose title or text holds the text: it goes, and its intent is sent.</summary>
        public static bool TapNotification(string text)
        {
            var manager = (Android.App.NotificationManager)Android.App.Application.Context.GetSystemService(Context.NotificationService);
            var tapped = manager.GetActiveNotifications().FirstOrDefault(n => Texts(n.Notification).Any(t => t != null && t.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0));
            if (tapped == null)
                return false;
            if (tapped.Notification.AutoCancel)
                manager.Cancel(tapped.Tag, tapped.Id);
            tapped.Notification.ContentIntent?.Send();
            return true;
        }

        public static IEnumerable<string> Texts(Notification notification)
        {
            yield return notification.Extras.GetString(Notification.ExtraTitle);
            yield return notification.Extras.GetString(Notification.ExtraText);
        }

        /// <summary>The phone's Firebase token, made on the first start and kept in the device folder.</summary>
        public static string Token => File.ReadAllText(Path.Combine(DeviceRuntime.Folder(), "firebase-token"));

        static void TokenOfANewInstallation()
        {
            var file = Path.Combine(DeviceRuntime.Folder(), "firebase-token");
            if (File.Exists(file))
                return;
            File.WriteAllText(file, "device-" + Guid.NewGuid().ToString("N"));
            // Firebase calls its service on a worker thread of its own.
            System.Threading.Tasks.Task.Run(() => new DALVINORFirebaseMessagingService().OnNewToken(Token)).Wait();
        }

        /// <summary>A system broadcast goes to each receiver of the app whose intent filter names its action.</summary>
        static void Broadcast(Intent intent)
        {
            var receivers = typeof(MainApplication).Assembly.GetTypes()
                .Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
            foreach (var receiver in receivers)
                ((BroadcastReceiver)Activator.CreateInstance(receiver)).OnReceive(Android.App.Application.Context, intent);
        }

        /// <summary>A phone of 1080 × 1920 pixels at density 3, in portrait.</summary>
        class PhoneInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 3;
        }
    }
}
