// Stand-in for Android.OS, Android.Util, Android.Net, Android.Media, Android.Provider and
// Android.Preferences: a phone on Android 13 (API 33); the main looper is the device's main thread;
// the default shared preferences are kept in a file in the device folder; Log writes to standard error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        JellyBean = 16,
        JellyBeanMr2 = 18,
        Kitkat = 19,
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Tiramisu = 33,
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;

            public static string Release => "13";
        }
    }

    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public void PutString(string key, string value) => _values[key] = value;

        public string GetString(string key) => _values.TryGetValue(key, out var value) ? value : null;

        public ICollection<string> KeySet() => _values.Keys.ToList();
    }

    /// <summary>The main thread's looper: the thread that called PrepareMainLooper, through its synchronization context.</summary>
    public sealed class Looper : Java.Lang.Object
    {
        readonly SynchronizationContext _context;

        Looper(SynchronizationContext context) => _context = context;

        public static Looper MainLooper { get; private set; }

        public static void PrepareMainLooper() => MainLooper = new Looper(SynchronizationContext.Current);

        internal void Post(Action action) => _context.Post(_ => action(), null);
    }

    public class Handler : Java.Lang.Object
    {
        readonly Looper _looper;

        public Handler(Looper looper) => _looper = looper;

        public bool Post(Action action)
        {
            _looper.Post(action);
            return true;
        }
    }

    [Flags]
    public enum WakeLockFlags
    {
        Partial = 1,
    }

    public sealed class PowerManager : Java.Lang.Object
    {
        public static PowerManager FromContext(Context context) => (PowerManager)context.GetSystemService(Context.PowerService);

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

        public sealed class WakeLock : Java.Lang.Object
        {
            public void Acquire()
            {
            }

            public void Release()
            {
            }
        }
    }

    public static class Environment
    {
        public const string MediaMounted = "mounted";

        public static string DirectoryDownloads => "Download";

        public static string DirectoryDocuments => "Documents";

        public static string ExternalStorageState => MediaMounted;

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(DeviceRuntime.Folder("sdcard", type));
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Info(string tag, string msg) => Write("I", tag, msg);

        public static int Debug(string tag, string msg) => Write("D", tag, msg);

        public static int Error(string tag, string format, params object[] args) => Write("E", tag, args.Length == 0 ? format : format + string.Join(" ", args));

        public static int Error(string tag, Java.Lang.Throwable tr, string msg) => Write("E", tag, msg + " " + tr);

        static int Write(string level, string tag, string msg)
        {
            Console.Error.WriteLine($"{level}/{tag}: {msg}");
            return 0;
        }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density => 3f;
    }
}

namespace Android.Net
{
    /// <summary>An address; content, file, http, mailto, tel and the other schemes alike.</summary>
    public class Uri : Java.Lang.Object
    {
        readonly string _text;

        Uri(string text) => _text = text;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);

        System.Uri Parsed => System.Uri.TryCreate(_text, UriKind.Absolute, out var uri) ? uri : null;

        public string Scheme => Parsed?.Scheme ?? _text.Split(':')[0];

        public string Host => Parsed?.Host ?? string.Empty;

        public string Path => Parsed == null ? null : System.Uri.UnescapeDataString(Parsed.AbsolutePath);

        /// <summary>What follows the scheme's colon, decoded (a tel: address's number).</summary>
        public string SchemeSpecificPart => System.Uri.UnescapeDataString(_text.Substring(_text.IndexOf(':') + 1).Split('#')[0]);

        public override string ToString() => _text;
    }
}

namespace Android.Net.Http
{
    public enum SslErrorType
    {
        Notyetvalid = 0,
        Expired = 1,
        Idmismatch = 2,
        Untrusted = 3,
        DateInvalid = 4,
        Invalid = 5,
    }

    public class SslError : Java.Lang.Object
    {
        public SslErrorType PrimaryError { get; set; }
    }
}

namespace Android.Media
{
    public enum AudioContentType
    {
        Sonification = 4,
    }

    public enum AudioUsageKind
    {
        Notification = 5,
    }

    public class AudioAttributes : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetContentType(AudioContentType contentType) => this;

            public Builder SetUsage(AudioUsageKind usage) => this;

            public AudioAttributes Build() => new AudioAttributes();
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class System
        {
            public const string AnimatorDurationScale = "animator_duration_scale";

            public static Android.Net.Uri DefaultNotificationUri => Android.Net.Uri.Parse("content://settings/system/notification_sound");

            public static float GetFloat(ContentResolver cr, string name, float def) => 1f;
        }

        /// <summary>The developer options at their defaults: animations at scale 1.</summary>
        public static class Global
        {
            public const string AnimatorDurationScale = "animator_duration_scale";

            public static float GetFloat(ContentResolver cr, string name, float def) => 1f;
        }
    }

    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";

        public static class Images
        {
            public static class Media
            {
                /// <summary>Copies the image into the phone's Pictures; gives its address.</summary>
                public static string InsertImage(ContentResolver cr, string imagePath, string name, string description)
                {
                    var copy = Path.Combine(DeviceRuntime.Folder("Pictures"), name);
                    File.Copy(imagePath, copy, true);
                    return Android.Net.Uri.FromFile(new Java.IO.File(copy)).ToString();
                }

                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media");

                public static Android.Net.Uri InternalContentUri => Android.Net.Uri.Parse("content://media/internal/images/media");
            }
        }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => new SharedPreferences(context.PackageName + "_preferences");

        /// <summary>
        /// A preferences file: each value with its type, so reading one as another type throws
        /// ClassCastException as on Android. Commit writes the file.
        /// </summary>
        sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
        {
            static readonly object FileLock = new object();
            readonly string _file;
            JObject _values;

            public SharedPreferences(string name)
            {
                _file = Path.Combine(DeviceRuntime.Folder("shared_prefs"), name + ".json");
                lock (FileLock)
                    _values = File.Exists(_file) ? JObject.Parse(File.ReadAllText(_file)) : new JObject();
            }

            public bool Contains(string key) => _values.ContainsKey(key);

            public string GetString(string key, string defValue) => Get(key, "string", defValue);

            public bool GetBoolean(string key, bool defValue) => Get(key, "boolean", defValue);

            public long GetLong(string key, long defValue) => Get(key, "long", defValue);

            public int GetInt(string key, int defValue) => Get(key, "int", defValue);

            public float GetFloat(string key, float defValue) => Get(key, "float", defValue);

            T Get<T>(string key, string type, T defValue)
            {
                if (!(_values[key] is JObject entry))
                    return defValue;
                if ((string)entry["type"] != type)
                    throw new Java.Lang.ClassCastException($"{key} is a {entry["type"]}, not a {type}");
                return entry["value"].ToObject<T>();
            }

            public ISharedPreferencesEditor Edit() => this;

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, "string", value);

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, "boolean", value);

            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, "long", value);

            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, "int", value);

            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, "float", value);

            ISharedPreferencesEditor Put(string key, string type, object value)
            {
                _values[key] = new JObject { ["type"] = type, ["value"] = value == null ? JValue.CreateNull() : JToken.FromObject(value) };
                return this;
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                _values.Remove(key);
                return this;
            }

            public ISharedPreferencesEditor Clear()
            {
                _values = new JObject();
                return this;
            }

            public bool Commit()
            {
                lock (FileLock)
                    File.WriteAllText(_file, _values.ToString(Formatting.Indented));
                return true;
            }
        }
    }
}
