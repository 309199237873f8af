// Stand-in for NativeHelper_Android (003): the phone's mail app, keyboard, launcher badge, build and
// OS version, animation scale and store. The phone has no other apps, so a mail draft or the store
// page is written down in PlatformServices.OpenedUris; pictures added to the gallery are copied to
// the device folder's "Pictures".
using System;
using System.IO;
using System.Threading.Tasks;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using Xamarin.Essentials;

namespace DALVINOR.MAP.StandInDevice
{
    public class NativeHelper_Device : INativeHelper
    {
        const string PackageName = "com.dalvinor.map";

        /// <summary>The number on the launcher icon.</summary>
        public static int LauncherBadge { get; private set; }

        public bool ShowEmailDraft(string subject, string body, bool html, string to)
        {
            if (!string.IsNullOrEmpty(to) && !to.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
                to = "mailto:" + to;
            else if (string.IsNullOrEmpty(to))
                to = "mailto:";

            var draft = to + "?subject=" + Uri.EscapeDataString(subject ?? string.Empty) + "&body=" + Uri.EscapeDataString(body ?? string.Empty);
            lock (PlatformServices.OpenedUris)
                PlatformServices.OpenedUris.Add(draft);
            return true;
        }

        public Task<bool> DismissKeyboardAsync() => Task.FromResult(false);

        public void SetAppBadge(int newAppBadgeNumber) => LauncherBadge = newAppBadgeNumber;

        public int GetAppBadge() => App.NotificationBadgeCount;

        public string GetBuildNumber() => $"{AppInfo.VersionString}-{AppInfo.BuildString}";

        public string GetOsVersion() => DeviceInfo.VersionString;

        public string GetBuildOsString()
        {
            var appBuild = "DALVINOR Mobile Version: " + GetBuildNumber().Replace("Beta ", string.Empty);
            return appBuild + "\n" + "Android Version: " + GetOsVersion() + "\n\n";
        }

        /// <summary>The developer setting "animator duration scale" at its default.</summary>
        public float GetSystemAnimationDuration() => 1f;

        public bool OpenAppStorePage()
        {
            lock (PlatformServices.OpenedUris)
                PlatformServices.OpenedUris.Add("market://details?id=" + PackageName);
            return true;
        }

        public Task RunAsBackgroundTaskAsync(Task task) => task;

        public Task<T> RunAsBackgroundTaskAsync<T>(Task<T> task) => task;

        public bool AddPhotoGalleryImageAsync(string filePath)
        {
            try
            {
                File.Copy(filePath, Path.Combine(DeviceFolder.Sub("Pictures"), Path.GetFileName(filePath)), true);
                return true;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("NativeHelper_Device.AddPhotoGalleryImageAsync: " + ex.Message);
                return false;
            }
        }

        public void DeleteAllCookies() => new WebHelper_Device().DeleteAllCookies();
    }
}
