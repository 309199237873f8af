// Stand-in only (no such class in Android): what Android's system does around the app, handed to the
// stand-in device (stubs/Device), which is that system here. The device's folder (DALVINOR_DEVICE_DIR)
// holds the phone's storage; the device starts activities and is told of intents for other apps,
// of requests on their way, and whether the phone is online.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;

namespace Android.App
{
    public static class DeviceRuntime
    {
        /// <summary>The phone's storage: DALVINOR_DEVICE_DIR, default "dalvinor-device" in the temp folder.</summary>
        public static string Folder(params string[] names)
        {
            var dir = Environment.GetEnvironmentVariable("DALVINOR_DEVICE_DIR");
            if (string.IsNullOrEmpty(dir))
                dir = Path.Combine(Path.GetTempPath(), "dalvinor-device");
            return Directory.CreateDirectory(Path.Combine(dir, Path.Combine(names))).FullName;
        }

        /// <summary>Where every request goes, keeping its path and query: DALVINOR_SERVER_URL.</summary>
        public static Uri ServerUrl
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("DALVINOR_SERVER_URL");
                return new Uri(string.IsNullOrEmpty(url) ? "http://127.0.0.1:5080" : url);
            }
        }

        /// <summary>Starts an activity of the app for the intent, or brings it the intent (set by the device).</summary>
        public static Action<Intent> ActivityLauncher { get; set; }

        /// <summary>Intents that other apps took (a viewer, the browser, the mail app, the store), oldest first.</summary>
        public static List<Intent> Opened { get; } = new List<Intent>();

        public static bool Online { get; set; } = true;

        /// <summary>Told when a request leaves and when its answer is back.</summary>
        public static event Action RequestStarted, RequestEnded;

        internal static void OnRequestStarted() => RequestStarted?.Invoke();

        internal static void OnRequestEnded() => RequestEnded?.Invoke();

        internal static void Open(Intent intent)
        {
            lock (Opened)
                Opened.Add(intent);
        }
    }
}
