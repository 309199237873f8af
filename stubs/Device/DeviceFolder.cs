// Stand-in for the phone's storage: everything the app keeps lives in one folder, named by the
// setting DALVINOR_DEVICE_DIR (default: "dalvinor-device" under the temp folder, as the
// Xamarin.Essentials stand-in uses).
using System;
using System.IO;

namespace DALVINOR.MAP.StandInDevice
{
    public static class DeviceFolder
    {
        public static string Path
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("DALVINOR_DEVICE_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dalvinor-device");
                return Directory.CreateDirectory(dir).FullName;
            }
        }

        /// <summary>A folder inside the device folder, made if missing.</summary>
        public static string Sub(params string[] names)
        {
            return Directory.CreateDirectory(System.IO.Path.Combine(Path, System.IO.Path.Combine(names))).FullName;
        }
    }
}
