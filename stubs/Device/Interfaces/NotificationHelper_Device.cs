// Stand-in for NotificationHelper_Android and AlarmService (003) and Android's AlarmManager: a local
// notification is kept in the settings (LocalNotificationKey{n}, indexes under
// LocalNotificationSharedPrefIndexesKey) and a timer is set for it. When it is due, its copy is removed
// and, with the app in front, the app is told (NewHotelNotification) and shows the survey the status
// names; otherwise it goes to the tray.
// The device's start sets the timers again for the notifications kept (what the boot broadcast does).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.HotelSurvey;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace DALVINOR.MAP.StandInDevice
{
    public class NotificationHelper_Device : INotificationHelper
    {
        const string ItemKey = "LocalNotificationKey";
        const string IndexesKey = "LocalNotificationSharedPrefIndexesKey";

        static readonly Dictionary<int, Timer> Alarms = new Dictionary<int, Timer>();

        static SettingsImplementation_Device Settings => SettingsImplementation_Device.Instance;

        public bool NativeRegisterForPushNotifications() => true;

        public string ScheduleLocalNotification(string notificationType, int notificationId, DateTime utcScheduledDateTime, string title, string message, string status)
        {
            var notification = new LocalNotification
            {
                Id = notificationId,
                Message = message,
                Title = title,
                NotificationType = notificationType,
                Status = status,
                UtcScheduledDateTime = utcScheduledDateTime
            };
            SetAlarm(notification);

            var indexes = Indexes();
            var index = indexes.Count > 0 ? indexes.Max() + 1 : 0;
            Settings.AddOrUpdateValue(ItemKey + index, JsonConvert.SerializeObject(notification));
            indexes.Add(index);
            Settings.AddOrUpdateValue(IndexesKey, string.Join(",", indexes));
            return null;
        }

        public void CancelScheduledNotification(string notificationType, int notificationId)
        {
            lock (Alarms)
            {
                if (Alarms.TryGetValue(notificationId, out var alarm))
                    alarm.Dispose();
                Alarms.Remove(notificationId);
            }

            NotificationManager_Device.Cancel(notificationType, notificationId);
            DeleteSaved(notificationId);
        }

        public void IncreaseNotificationBadge(int increaseAmount)
        {
        }

        /// <summary>Sets the timers again for the notifications kept in the settings.</summary>
        public static void SetSavedAlarms()
        {
            foreach (var index in Indexes())
            {
                var json = Settings.GetValueOrDefault(ItemKey + index, string.Empty);
                if (json.Length > 0)
                    SetAlarm(JsonConvert.DeserializeObject<LocalNotification>(json));
            }
        }

        static void SetAlarm(LocalNotification notification)
        {
            var due = notification.UtcScheduledDateTime - DateTime.UtcNow;
            var alarm = new Timer(_ => MainThread.Instance.Post(() => OnDue(notification)), null, due < TimeSpan.Zero ? TimeSpan.Zero : due, Timeout.InfiniteTimeSpan);
            lock (Alarms)
            {
                if (Alarms.TryGetValue(notification.Id, out var earlier))
                    earlier.Dispose();
                Alarms[notification.Id] = alarm;
            }
        }

        static async void OnDue(LocalNotification notification)
        {
            lock (Alarms)
                Alarms.Remove(notification.Id);
            DeleteSaved(notification.Id);

            if (Application.Current == null || MainActivity.IsMinimized)
            {
                NotificationManager_Device.Post(notification.NotificationType, notification.Id, notification.Title, notification.Message);
                return;
            }

            MessagingCenter.Send<string>("nothing", "NewHotelNotification");
            switch (Enum.Parse<HotelTransportAnsweredSurvey.HotelTransSurveyStatus>(notification.Status))
            {
                case HotelTransportAnsweredSurvey.HotelTransSurveyStatus.Prefilled:
                    await ServiceHelpers.ShowPrefilledHotelSurveyAsync(true);
                    break;
                case HotelTransportAnsweredSurvey.HotelTransSurveyStatus.RemindLater:
                    await ServiceHelpers.ShowRemindLaterHotelSurveyAsync(true);
                    break;
            }
        }

        static void DeleteSaved(int notificationId)
        {
            var indexes = Indexes();
            foreach (var index in indexes.ToList())
            {
                var json = Settings.GetValueOrDefault(ItemKey + index, string.Empty);
                if (json.Length > 0 && JsonConvert.DeserializeObject<LocalNotification>(json)?.Id == notificationId)
                {
                    Settings.Remove(ItemKey + index);
                    indexes.Remove(index);
                }
            }

            Settings.AddOrUpdateValue(IndexesKey, string.Join(",", indexes));
        }

        static List<int> Indexes()
        {
            return Settings.GetValueOrDefault(IndexesKey, string.Empty)
                .Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(int.Parse)
                .ToList();
        }
    }
}
