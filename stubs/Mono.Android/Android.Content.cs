// Stand-in for Android.Content (Context, Intent, shared preferences, the package manager): the
// context's folders are in the device folder, activities go to the stand-in device, and an intent
// for another app (a viewer, the browser, mail, the store) is listed in DeviceRuntime.Opened.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views.InputMethods;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string NotificationService = "notification";
        public const string InputMethodService = "input_method";
        public const string PowerService = "power";

        static readonly Dictionary<string, Java.Lang.Object> Services = new Dictionary<string, Java.Lang.Object>
        {
            [AlarmService] = new AlarmManager(),
            [NotificationService] = new NotificationManager(),
            [InputMethodService] = new InputMethodManager(),
            [PowerService] = new PowerManager(),
        };

        public virtual string PackageName => "com.dalvinor.map";

        public virtual PackageManager PackageManager { get; } = new PackageManager();

        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

        public virtual Resources Resources { get; } = new Resources();

        public virtual Java.IO.File GetExternalFilesDir(string type) => new Java.IO.File(type == null ? DeviceRuntime.Folder("external") : DeviceRuntime.Folder("external", type));

        public virtual Java.Lang.Object GetSystemService(string name) => Services.TryGetValue(name, out var service) ? service : null;

        public virtual void GrantUriPermission(string toPackage, Android.Net.Uri uri, ActivityFlags modeFlags)
        {
        }

        /// <summary>An activity of the app goes to the device; an intent for another app is opened by it.</summary>
        public virtual void StartActivity(Intent intent)
        {
            if (intent.ComponentType != null && typeof(Activity).IsAssignableFrom(intent.ComponentType))
                DeviceRuntime.ActivityLauncher?.Invoke(intent);
            else if (intent.ResolveActivity(PackageManager) != null)
                DeviceRuntime.Open(intent);
            else
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
        }
    }

    public class ContextWrapper : Context
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        IncludeStoppedPackages = 0x20,
        NewTask = 0x10000000,
        NewDocument = 0x80000,
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className)
        {
            PackageName = packageName;
            ClassName = className;
        }

        public string PackageName { get; }

        public string ClassName { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";

        public Intent()
        {
        }

        public Intent(string action) => Action = action;

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type) => ComponentType = type;

        public string Action { get; set; }

        public Android.Net.Uri Data { get; private set; }

        public string DataString => Data?.ToString();

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public ClipData ClipData { get; set; }

        public Bundle Extras { get; } = new Bundle();

        public IList<string> Categories { get; } = new List<string>();

        /// <summary>The class of the app's activity, receiver or service the intent names, if any.</summary>
        public Type ComponentType { get; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            Extras.PutString(name, value);
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            Extras.PutString(name, value.ToString());
            return this;
        }

        public Intent PutExtra(string name, Java.Lang.Object value)
        {
            Extras.PutString(name, value?.ToString());
            return this;
        }

        public string GetStringExtra(string name) => Extras.GetString(name);

        /// <summary>The phone has a browser, a mail app, a viewer for every file and the store: a view or send resolves.</summary>
        public ComponentName ResolveActivity(PackageManager pm)
        {
            if (ComponentType != null)
                return new ComponentName("com.dalvinor.map", ComponentType.FullName);
            return Action == ActionView || Action == ActionSendto || Action == ActionSend || Action == "android.media.action.IMAGE_CAPTURE"
                ? new ComponentName("com.android.viewer", "Viewer")
                : null;
        }

        /// <summary>What the intent opens: its address and type, with a subject and text it carries.</summary>
        public override string ToString()
        {
            var extras = new[] { ExtraSubject, ExtraText }.Select(Extras.GetString).Where(e => !string.IsNullOrEmpty(e));
            return string.Join(" | ", new[] { Data + (Type == null ? string.Empty : " (" + Type + ")") }.Concat(extras));
        }
    }

    public class ClipData : Java.Lang.Object
    {
        readonly List<Item> _items = new List<Item>();

        public int ItemCount => _items.Count;

        public Item GetItemAt(int index) => _items[index];

        public class Item : Java.Lang.Object
        {
            public Android.Net.Uri Uri { get; set; }
        }
    }

    public class ContentValues : Java.Lang.Object
    {
    }

    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>A new entry in the media store: a file under the device's Pictures.</summary>
        public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values)
        {
            return Android.Net.Uri.FromFile(new Java.IO.File(Path.Combine(DeviceRuntime.Folder("Pictures"), Guid.NewGuid().ToString("N") + ".jpg")));
        }
    }

    public interface IDialogInterface
    {
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) => Which = which;

        public int Which { get; }
    }

    public interface ISharedPreferences : IDisposable
    {
        bool Contains(string key);

        string GetString(string key, string defValue);

        bool GetBoolean(string key, bool defValue);

        long GetLong(string key, long defValue);

        int GetInt(string key, int defValue);

        float GetFloat(string key, float defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : IDisposable
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor PutBoolean(string key, bool value);

        ISharedPreferencesEditor PutLong(string key, long value);

        ISharedPreferencesEditor PutInt(string key, int value);

        ISharedPreferencesEditor PutFloat(string key, float value);

        ISharedPreferencesEditor Remove(string key);

        ISharedPreferencesEditor Clear();

        bool Commit();
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
        MatchDefaultOnly = 0x10000,
    }

    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
        UiMode = 0x200,
        ScreenLayout = 0x100,
        SmallestScreenSize = 0x800,
    }

    public enum LaunchMode
    {
        Standard = 0,
        SingleTop = 1,
        SingleTask = 2,
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }

        public int VersionCode { get; set; }

        public long LongVersionCode { get; set; }
    }

    public class ActivityInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>The app's version, as its manifest (AndroidManifest.xml, next to the program) declares it.</summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;
            var code = (int)manifest.Attribute(android + "versionCode");
            return new PackageInfo { VersionName = (string)manifest.Attribute(android + "versionName"), VersionCode = code, LongVersionCode = code };
        }

        /// <summary>The intent that starts the app: its activity marked MainLauncher.</summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            var launcher = Launcher();
            return launcher == null ? null : new Intent(Application.Context, launcher).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
        }

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            var found = intent.ResolveActivity(this);
            return found == null ? new List<ResolveInfo>() : new List<ResolveInfo> { new ResolveInfo { ActivityInfo = new ActivityInfo { PackageName = found.PackageName } } };
        }

        static Type Launcher()
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException) { return Type.EmptyTypes; } })
                .FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}
