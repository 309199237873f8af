// Stand-in for Xamarin.Essentials (Preferences, VersionTracking, AppInfo, FileSystem): the app's
// key/value store and folders on the stand-in device. Everything lives in the device folder, named
// by the setting DALVINOR_DEVICE_DIR (default: "dalvinor-device" under the temp folder); the
// preferences are the JSON file preferences.json there, one section per store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        internal const string DefaultStore = "preferences";
        static readonly object Sync = new object();

        static string FilePath => System.IO.Path.Combine(global::Android.App.DeviceRuntime.Folder(), "preferences.json");

        public static string Get(string key, string defaultValue) => Get(key, defaultValue, DefaultStore);

        public static void Set(string key, string value) => Set(key, value, DefaultStore);

        public static void Clear() => Change(DefaultStore, store => store.Clear());

        internal static string Get(string key, string defaultValue, string storeName)
        {
            lock (Sync)
            {
                return Load().TryGetValue(storeName, out var store) && store.TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        internal static void Set(string key, string value, string storeName) => Change(storeName, store => store[key] = value);

        static void Change(string storeName, Action<Dictionary<string, string>> change)
        {
            lock (Sync)
            {
                var all = Load();
                if (!all.TryGetValue(storeName, out var store))
                    all[storeName] = store = new Dictionary<string, string>();
                change(store);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(all, Formatting.Indented));
            }
        }

        static Dictionary<string, Dictionary<string, string>> Load()
        {
            return File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, Dictionary<string, string>>()
                : new Dictionary<string, Dictionary<string, string>>();
        }
    }

    public static class VersionTracking
    {
        const string Store = "versiontracking";
        const string BuildsKey = "builds";

        public static bool IsFirstLaunchForCurrentBuild { get; private set; }

        public static string CurrentBuild => AppInfo.BuildString;

        /// <summary>Adds the running build to the build history kept in the preferences file.</summary>
        public static void Track()
        {
            var builds = Preferences.Get(BuildsKey, string.Empty, Store).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            IsFirstLaunchForCurrentBuild = !builds.Contains(CurrentBuild);
            if (IsFirstLaunchForCurrentBuild)
            {
                builds.Add(CurrentBuild);
                Preferences.Set(BuildsKey, string.Join("|", builds), Store);
            }
        }
    }

    /// <summary>The installed package is the device's program: its assembly version gives version and build.</summary>
    public static class AppInfo
    {
        static Version Version => (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName().Version;

        public static string VersionString => Version.ToString(3);

        public static string BuildString => Math.Max(Version.Revision, 0).ToString();

        public static void ShowSettingsUI() => OpenedUris.Add("package:" + global::Android.App.Application.Context.PackageName);
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => global::Android.App.DeviceRuntime.Folder("files");
    }
}
