using Android.Content;
using Android.Preferences;
using Android.App;
using Java.Lang;
using System;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

using AndroidAppSettings = global::Android.App.Application;

namespace DALVINOR.MAP.Droid.Implementations
{
	/// <summary>
	/// This is the Settings implementation for Android
	/// </summary>
	public class SettingsImplementation_Android : ISettingsImplementation
	{
        /// <summary>
        /// A single lock guards every read and write. Remove and AddOrUpdateValue take it again
        /// while GetValueOrDefaultCore already holds it, which is allowed because lock is reentrant
        /// on the same thread.
        /// </summary>
        readonly object _locker = new object();

		/// <summary>
		/// The helper methods below always go through Instance, so they share its lock.
		/// </summary>
		public static readonly SettingsImplementation_Android Instance = new SettingsImplementation_Android();

        public ISettingsImplementation GetInstance()
        {
            return SettingsImplementation_Android.Instance;
        }

        // Settings that the app reads and writes under these names.
        public bool ShouldRegisterForNotifications => GetValueOrDefault(nameof(ShouldRegisterForNotifications), false);

        public string LastSavedVersionAndBuild => GetValueOrDefault(nameof(LastSavedVersionAndBuild), string.Empty);

        public bool ShowOnboardingPagePage => GetValueOrDefault(nameof(ShowOnboardingPagePage), true);

        public bool DontShowOnboardingAtStartup => GetValueOrDefault(nameof(DontShowOnboardingAtStartup), false);

        public bool FirstTimeLoading => GetValueOrDefault(nameof(FirstTimeLoading), true);

        public bool FirstTimeOpeningDashboardPage => GetValueOrDefault(nameof(FirstTimeOpeningDashboardPage), true);

        /// <summary>
        /// Checks whether a key exists in settings
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool CheckForKey(string key)
        {
            lock (_locker)
            {
                using (var preferences = PreferenceManager.GetDefaultSharedPreferences(AndroidAppSettings.Context))
                {
                    return preferences.Contains(key);
                }
            }
        }

        /// <summary>
        /// Gets the current value or the default that you specify.
        /// </summary>
        /// <typeparam name="T">Vaue of t (bool, int, float, long, string)</typeparam>
        /// <param name="key">Key for settings</param>
        /// <param name="defaultValue">default value if not set</param>
        /// <returns>Value or default</returns>
        public T GetValueOrDefault<T>(string key, T defaultValue = default(T))
        {
            lock (_locker)
            {
                using (var sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(AndroidAppSettings.Context))
                {
                    return GetValueOrDefaultCore(sharedPreferences, key, defaultValue);
                }
            }
        }

        /// <summary>
        /// Storage rules: bool, int, long and float are stored natively. Decimal and double are
        /// stored as invariant-culture strings, DateTime as a long of ticks, and Guid as a string.
        /// A Nullable type is read as its underlying type, and any other type returns defaultValue.
        /// </summary>
        T GetValueOrDefaultCore<T>(ISharedPreferences sharedPreferences, string key, T defaultValue)
        {
            var typeOfT = typeof(T);

            //If it is nullable we want the underlying type
            if (typeOfT.IsGenericType && typeOfT.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                typeOfT = Nullable.GetUnderlyingType(typeOfT);
            }
            
            object value = null;
            var typeCode = Type.GetTypeCode(typeOfT);
            var resetValue = false;
            switch (typeCode)
            {
                case TypeCode.Decimal:
                    // Decimal is stored as a string, we need to parse
                    string inDecimal = string.Empty;

                    try
                    {
                        // A value saved earlier as a long throws ClassCastException here. It is
                        // then read as a long, removed, and saved again as a string, so a stored
                        // long 5 becomes "5" and then 5m. If the long read also fails, the default
                        // is used and saved.
                        inDecimal = sharedPreferences.GetString(key, string.Empty);
                    }
                    catch (ClassCastException e)
                    {
                        Console.WriteLine($"\n In SettingsImplementation_Android.GetValueOrDefaultCore() - Settings 1.5 change, have to remove key.\n");

                        try
                        {
                            Console.WriteLine($"\n In SettingsImplementation_Android.GetValueOrDefaultCore() - Attempting to get old value.\n");

                            var prevValue = sharedPreferences.GetLong(key, (long)Convert.ToDecimal(defaultValue, CultureInfo.InvariantCulture));

                            inDecimal = prevValue.ToString();
                            Console.WriteLine($"\n In SettingsImplementation_Android.GetValueOrDefaultCore() - Old value has been parsed and will be updated and saved.\n");
                        }
                        catch (ClassCastException e2)
                        {
                            Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                            Console.WriteLine($"\n In SettingsImplementation_Android.GetValueOrDefaultCore() - Could not parse old value, will be lost.\n");
                        }

                        Remove(key);
                        resetValue = true;//Reset with default/current value after leaving the catch block.
                    }

                    if (string.IsNullOrWhiteSpace(inDecimal))
                    {
                        // Convert.ToDecimal(null) gives 0, so a decimal? with a null default reads
                        // as 0, not null.
                        value = Convert.ToDecimal(defaultValue, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        value = Convert.ToDecimal(inDecimal, CultureInfo.InvariantCulture);
                    }

                    if (resetValue)
                    {
                        AddOrUpdateValue(key, value, typeCode);
                    }
                    break;
                case TypeCode.Boolean:
                    value = sharedPreferences.GetBoolean(key, Convert.ToBoolean(defaultValue));
                    break;
                case TypeCode.Int64:
                    value = sharedPreferences.GetLong(key, Convert.ToInt64(defaultValue, CultureInfo.InvariantCulture));
                    break;
                case TypeCode.String:
                    value = sharedPreferences.GetString(key, Convert.ToString(defaultValue));
                    break;
                case TypeCode.Double:
                    // Double is stored as a string, we need to parse
                    string inDouble = string.Empty;

                    try
                    {
                        // Same migration as the decimal case: an old long value is rewritten as a
                        // string.
                        inDouble = sharedPreferences.GetString(key, string.Empty);
                    }
                    catch (ClassCastException e)
                    {
                        Console.WriteLine($"\n In SettingsImplementation_Android.GetValueOrDefaultCore() - Settings 1.5  change, have to remove key.\n");

                        try
                        {
                            Console.WriteLine($"\n In SettingsImplementation_Android.GetValueOrDefaultCore() - Attempting to get old value.\n");

                            var prevValue = sharedPreferences.GetLong(key, (long)Convert.ToDouble(defaultValue, CultureInfo.InvariantCulture));

                            inDouble = prevValue.ToString();
                            Console.WriteLine($"\n In SettingsImplementation_Android.GetValueOrDefaultCore() - Old value has been parsed and will be updated and saved.\n");
                        }
                        catch (ClassCastException e2)
                        {
                            Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                            Console.WriteLine($"\n In SettingsImplementation_Android.GetValueOrDefaultCore() - Could not parse old value, will be lost.\n");
                        }

                        Remove(key);
                        resetValue = true;//Reset with default/current value after leaving the catch block.
                    }

                    if (string.IsNullOrWhiteSpace(inDouble))
                    {
                        value = Convert.ToDouble(defaultValue, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        value = Convert.ToDouble(inDouble, CultureInfo.InvariantCulture);
                    }

                    if (resetValue)
                    {
                        AddOrUpdateValue(key, value, typeCode);
                    }
                    break;
                case TypeCode.Int32:
                    value = sharedPreferences.GetInt(key, Convert.ToInt32(defaultValue, CultureInfo.InvariantCulture));
                    break;
                case TypeCode.Single:
                    value = sharedPreferences.GetFloat(key, Convert.ToSingle(defaultValue, CultureInfo.InvariantCulture));
                    break;
                case TypeCode.DateTime:
                    // A missing key returns defaultValue as given, with no conversion.
                    if (sharedPreferences.Contains(key))
                    {
                        long longResult = sharedPreferences.GetLong(key, 0);

                        // The sign records the kind. Values written by AddOrUpdateValue are
                        // negated UTC ticks, so a stored -100 reads as 100 ticks with Kind Utc,
                        // while non-negative values come back with Kind Unspecified. Ticks of 0
                        // are stored as 0, so they read back as Unspecified.
                        if (longResult >= 0)
                            value = new DateTime(longResult);
                        else
                            value = new DateTime(-longResult, DateTimeKind.Utc);
                    }
                    else
                        return defaultValue;

                    break;
                default:
                    // Only matched when defaultValue is a Guid. A missing or unparsable string
                    // gives Guid.Empty, not defaultValue.
                    if (defaultValue is Guid)
                    {
                        Guid outGuid = Guid.Empty;
                        Guid.TryParse(sharedPreferences.GetString(key, Guid.Empty.ToString()), out outGuid);
                        value = outGuid;
                    }

                    break;
            }

            // The unboxing cast also works for Nullable T, because value holds a boxed underlying
            // type.
            return (null == value) ? defaultValue : (T)value;
        }

        /// <summary>
        /// Adds or updates the value
        /// </summary>
        /// <typeparam name="T">Value of t (bool, int, float, long, string)</typeparam>
        /// <param name="key">Key for settiongs</param>
        /// <param name="value">Value to set</param>
        /// <returns>True if added or update and you need to save</returns>
        public bool AddOrUpdateValue<T>(string key, T value)
        {    
            // Nullable types are stored as their underlying type, so int? is stored like int.
            var typeOfT = typeof(T);
            if (typeOfT.IsGenericType && typeOfT.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                typeOfT = Nullable.GetUnderlyingType(typeOfT);
            }
            var typeCode = Type.GetTypeCode(typeOfT);
            return AddOrUpdateValue(key, value, typeCode);
        }

        bool AddOrUpdateValue(string key, object value, TypeCode typeCode)
        {
            lock (_locker)
            {
                using (var sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(AndroidAppSettings.Context))
                using (var editor = sharedPreferences.Edit())
                {
                    switch (typeCode)
                    {
                        case TypeCode.Decimal:
                            //Decimal not supported must save as a string and cast
                            editor.PutString(key, Convert.ToString(value, CultureInfo.InvariantCulture));
                            break;
                        case TypeCode.Boolean:
                            editor.PutBoolean(key, Convert.ToBoolean(value));
                            break;
                        case TypeCode.Int64:
                            editor.PutLong(key, Convert.ToInt64(value, CultureInfo.InvariantCulture));
                            break;
                        case TypeCode.String:
                            // Convert.ToString of a null object gives an empty string, which later
                            // reads count as not set.
                            editor.PutString(key, Convert.ToString(value));
                            break;
                        case TypeCode.Double:
                            //Double not supported must save as a string and cast
                            editor.PutString(key, Convert.ToString(value, CultureInfo.InvariantCulture));
                            break;
                        case TypeCode.Int32:
                            editor.PutInt(key, Convert.ToInt32(value, CultureInfo.InvariantCulture));
                            break;
                        case TypeCode.Single:
                            editor.PutFloat(key, Convert.ToSingle(value, CultureInfo.InvariantCulture));
                            break;
                        case TypeCode.DateTime:
                            // Negating the UTC ticks marks the value as UTC for
                            // GetValueOrDefaultCore; ticks 100 are stored as -100.
                            editor.PutLong(key, -(Convert.ToDateTime(value).ToUniversalTime().Ticks));
                            break;
                        default:
                            if (value is Guid)
                            {
                                editor.PutString(key, ((Guid)value).ToString());
                                break;
                            }
                            // Thrown before Commit, so nothing is written for an unsupported type.
                            throw new ArgumentException($"\n In SettingsImplementation_Android.AddOrUpdateValue() - Value of type {value.GetType().Name} is not supported.\n");
                    }

                    // Commit writes synchronously, so a later read through a new SharedPreferences
                    // instance sees the value.
                    editor.Commit();
                }
            }

            return true;
        }

        /// <summary>
        /// Removes Value
        /// </summary>
        /// <param name="key">Key to delete</param>
        public void Remove(string key)
        {
            lock (_locker)
            {
                using (var sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(AndroidAppSettings.Context))
                using (var editor = sharedPreferences.Edit())
                {
                    editor.Remove(key);
                    editor.Commit();
                }
            }
        }

        public void RemoveAll()
        {
            lock (_locker)
            {
                using (var sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(AndroidAppSettings.Context))
                using (var editor = sharedPreferences.Edit())
                {
                    editor.Clear();
                    editor.Commit();
                }
            }
        }

        /// <summary>
        /// N - th + 1 index will always overwrite the nth settings. Therefore, a set of settings of size n must be all overwritten if a new setting is added.
        /// </summary>
        /// <param name="settingKey"></param>
        /// <param name="serializedObject"></param>
        public void SaveSharedPreferencesItems(string settingKey, string serializedObject)
        {
            // Keys run without gaps from settingKey0, and the new item goes to the first empty
            // index. With items at 0, 1 and 2, the scan reads 0 to 3, ends with count 4, and
            // writes index 3. An item after a gap is never reached.
            var valueToCheckIfExists = Instance.GetValueOrDefault(settingKey + 0, string.Empty);

            if(valueToCheckIfExists.Length > 0)
            {
                var count = 0;
                while(valueToCheckIfExists.Length > 0)
                {
                    valueToCheckIfExists = Instance.GetValueOrDefault(settingKey + count, string.Empty);
                    count++;
                }

                Instance.AddOrUpdateValue(settingKey + (count - 1), serializedObject);
            }
            else
                Instance.AddOrUpdateValue(settingKey + 0, serializedObject);
        }

        public void SaveSharedPreferencesString(string settingKey, string settingValue)
        {
            Instance.AddOrUpdateValue(settingKey, settingValue);
        }

        /// <summary>
        /// The new index is the largest saved index plus 1, or 0 when none exist, so indexes are
        /// not reused; [0, 3, 5] gives 6. The item is written before the index list.
        /// </summary>
        public void SaveNonSequentialKeyedSharedPreferencesItem(string settingKey, string serializedObject, string indexesKey)
        {
            int newIndex = 0;
            var indexes = Instance.GetNonSequentialSharedPrefIndexes(indexesKey);
            if (indexes.IsNotNullOrEmpty())
            {
                newIndex = indexes.OrderByDescending(x => x).First();
                newIndex++;
            }
            else
            {
                indexes = new List<int>();
            }

            //Save the setting
            Instance.AddOrUpdateValue(settingKey + newIndex, serializedObject);

            indexes.Add(newIndex);

            //Save the new list of indexes
            Instance.SaveNonSequentialSharedPrefPreferenceIndexes(indexesKey, indexes);
        }

        /// <summary>
        /// Retrieves a list of preferences from SharedPreferences
        /// </summary>
        /// <param name="settingKey"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public List<T> ExtractSharedPreferencesItems<T>(string settingKey)
        {
            // Reads keys from settingKey0 upward and removes each one, so a second call returns an
            // empty list. The scan stops at the first empty index, leaving later items stored.
            // Entries that deserialize to null are removed but not returned.
            var items = new List<T>();

            var next = Instance.GetValueOrDefault(settingKey + 0, string.Empty);
            if(!string.IsNullOrEmpty(next))
            {
                var count = 0;

                //Keep checking the next index until no setting key exists
                while (next.Length > 0)
                {
                    next = Instance.GetValueOrDefault(settingKey + count, string.Empty);

                    if (next.Length > 0)
                    {
                        var item = JsonConvert.DeserializeObject<T>(next);
                        if (item is not null)
                        {
                            items.Add(item);
                        }

                        //Delete the key
                        Instance.Remove(settingKey + count);
                        count++;
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Gets a value from shared preferences.
        /// </summary>
        /// <param name="settingKey"></param>
        /// <returns></returns>
        public string ExtractSharedPreferencesItems(string settingKey)
        {
            return Instance.GetValueOrDefault(settingKey, string.Empty);
        }

        /// <summary>
        /// This should only be used when you have saved a series of items within SharedPreference that DO NOT use sequential keys. The indexes (aka keys) to the stored items must be also saved to Shared Preferences.
        /// Additionally, the stored indexes
        /// </summary>
        /// <param name="settingKey"></param>
        /// <param name="indexesKey"></param>
        /// <param name="deleteNonSequentialIndex"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public List<T> ExtractNonSequentialKeyedSharedPreferencesItems<T>(string settingKey, string indexesKey, bool deleteNonSequentialIndex)
        {
            var items = new List<T>();

            var indexes = this.GetNonSequentialSharedPrefIndexes(indexesKey);
            if (indexes.IsNullOrEmpty())
            {
                return items;
            }

            // Each key is removed whether or not it held a value. The index list is kept unless
            // deleteNonSequentialIndex is true.
            foreach (var index in indexes)
            {
                var setting = Instance.GetValueOrDefault(settingKey + index, string.Empty);

                if (!string.IsNullOrEmpty(setting))
                {
                    var item = JsonConvert.DeserializeObject<T>(setting);
                    if (item is not null)
                    {
                        items.Add(item);
                    }
                }
                //Delete the key
                Instance.Remove(settingKey + index);
            }

            if (deleteNonSequentialIndex)
            {
                Instance.Remove(indexesKey);
            }

            return items;
        }

        /// <summary>
        /// Gets a list of all saved Shared Preference indexes and returns them.
        /// </summary>
        /// <param name="indexesKey"></param>
        /// <returns></returns>
        public List<int> GetNonSequentialSharedPrefIndexes(string indexesKey)
        {
            // Returns null rather than an empty list when nothing is stored or no entry parses, so
            // callers test with IsNullOrEmpty. Non-numeric entries are dropped, so "0,x,2" gives
            // [0, 2].
            var indexesList = new List<int>();
            var indexesString = Instance.GetValueOrDefault(indexesKey, string.Empty);

            //Check if there are any saved 
            if (indexesString.Length < 1)
            {
                return null;
            }

            //Separate the indexes into an array
            var indexes = indexesString.Split(',');
            if (indexes.IsNullOrEmpty())
            {
                return null;
            }

            foreach (var index in indexes)
            {
                if (int.TryParse(index, out var parsedInt))
                {
                    indexesList.Add(parsedInt);
                }
            }

            if (!indexesList.IsNullOrEmpty())
            {
                return indexesList;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// This separates the list of keys out so that we may fetch stored preferences that do NOT use sequential keys.
        /// </summary>
        /// <param name="indexesKey"></param>
        /// <param name="indexes"></param>
        public void SaveNonSequentialSharedPrefPreferenceIndexes(string indexesKey, IEnumerable<int> indexes)
        {
            // [0, 2, 5] is saved as "0,2,5". An empty sequence is saved as an empty string, which
            // reads back as null.
            string indexesString = string.Join(",", indexes);

            //Save the list of indexes to Shared Preferences to be used later when fetching from Shared Preferences upon foregrounding the application
            Instance.AddOrUpdateValue(indexesKey, indexesString);
        }
    }
}
