// Stand-in for SettingsImplementation_Android (003) and Android's default SharedPreferences: the
// settings are the JSON file settings.json in the device folder, each value kept as text.
// Decimal and double are invariant text, DateTime is negated UTC ticks, Guid its text; other
// types than these and the primitive ones are refused on writing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using Newtonsoft.Json;

namespace DALVINOR.MAP.StandInDevice
{
    public class SettingsImplementation_Device : ISettingsImplementation
    {
        readonly object _locker = new object();

        public static readonly SettingsImplementation_Device Instance = new SettingsImplementation_Device();

        static string FilePath => Path.Combine(DeviceFolder.Path, "settings.json");

        public ISettingsImplementation GetInstance() => Instance;

        public bool ShouldRegisterForNotifications => GetValueOrDefault(nameof(ShouldRegisterForNotifications), false);

        public string LastSavedVersionAndBuild => GetValueOrDefault(nameof(LastSavedVersionAndBuild), string.Empty);

        public bool ShowOnboardingPagePage => GetValueOrDefault(nameof(ShowOnboardingPagePage), true);

        public bool DontShowOnboardingAtStartup => GetValueOrDefault(nameof(DontShowOnboardingAtStartup), false);

        public bool FirstTimeLoading => GetValueOrDefault(nameof(FirstTimeLoading), true);

        public bool FirstTimeOpeningDashboardPage => GetValueOrDefault(nameof(FirstTimeOpeningDashboardPage), true);

        public bool CheckForKey(string key)
        {
            lock (_locker)
                return Load().ContainsKey(key);
        }

        public T GetValueOrDefault<T>(string key, T defaultValue = default)
        {
            lock (_locker)
            {
                if (!Load().TryGetValue(key, out var text))
                    return defaultValue;

                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.DateTime:
                        var ticks = long.Parse(text, CultureInfo.InvariantCulture);
                        return (T)(object)(ticks >= 0 ? new DateTime(ticks) : new DateTime(-ticks, DateTimeKind.Utc));
                    case TypeCode.Object:
                        return defaultValue is Guid ? (T)(object)(Guid.TryParse(text, out var guid) ? guid : Guid.Empty) : defaultValue;
                    default:
                        return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                }
            }
        }

        public bool AddOrUpdateValue<T>(string key, T value)
        {
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            string text;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.DateTime:
                    text = (-Convert.ToDateTime(value).ToUniversalTime().Ticks).ToString(CultureInfo.InvariantCulture);
                    break;
                case TypeCode.Object:
                    if (!(value is Guid guid))
                        throw new ArgumentException($"Value of type {type.Name} is not supported.");
                    text = guid.ToString();
                    break;
                default:
                    text = Convert.ToString(value, CultureInfo.InvariantCulture);
                    break;
            }

            Change(all => all[key] = text);
            return true;
        }

        public void Remove(string key) => Change(all => all.Remove(key));

        public void RemoveAll() => Change(all => all.Clear());

        void Change(Action<Dictionary<string, string>> change)
        {
            lock (_locker)
            {
                var all = Load();
                change(all);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(all, Formatting.Indented));
            }
        }

        static Dictionary<string, string> Load()
        {
            return File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }
    }
}
