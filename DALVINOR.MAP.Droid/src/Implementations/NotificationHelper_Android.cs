/*
 * Schedules, cancels and records local notifications on Android. ScheduleLocalNotification turns a
 * LocalNotification into JSON and attaches it to a broadcast Intent aimed at AlarmService. It then
 * sets an RTC wake-up alarm for the scheduled UTC time and stores the same JSON in shared
 * preferences, through SettingsImplementation_Android, under an indexed key.
 * CancelScheduledNotification rebuilds the same Intent to cancel that alarm and removes any
 * notification already shown. DeleteSavedLocalNotificationSharedPreference then drops the stored
 * copy by matching its Id. NativeRegisterForPushNotifications logs whether Play Services is
 * available and creates the notification channels.
 */
using Android.App;
using Android.Content;
using Android.OS;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Droid.Helpers;
using DALVINOR.MAP.Droid.Services;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.CurrentActivity;
using System;
using System.Linq;

using Context = Android.Content.Context;

namespace DALVINOR.MAP.Droid.Implementations
{
    internal class NotificationHelper_Android : INotificationHelper
    {
        private const string TAG = "NotificationHelper_Android";
        /// <summary>
        /// Used only for the Play Services check and for channel creation; alarms, intents and
        /// cancellation use the application context instead.
        /// </summary>
        private readonly Context _context;

        /// <summary>
        /// Takes the activity that is current at construction time, so that activity becomes the
        /// context for channel creation.
        /// </summary>
        public NotificationHelper_Android() : this(CrossCurrentActivity.Current.Activity)
        {
        }

        public NotificationHelper_Android(Context context)
        {
            this._context = context;
        }

        public bool NativeRegisterForPushNotifications()
        {
            // The availability result is only logged; channels are still created and true is
            // returned whatever the check finds.
            this.IsPlayServicesAvailable();
            this.CreateNotificationChannels();

            return true;
        }

        public string ScheduleLocalNotification(
            string notificationType,
            int notificationId,
            DateTime utcScheduledDateTime,
            string title,
            string text,
            string status)
        {
            // The action string carries the id, so each notification id gets its own PendingIntent
            // even though every one uses request code 0; cancelling depends on rebuilding this
            // same action.
            Intent intent = CreateIntent(notificationId);

            // The same JSON rides on the alarm intent and is also persisted, so the stored copy
            // can later be found again by its Id.
            string localNotificationString = JsonConvert.SerializeObject(new LocalNotification
            {
                Id = notificationId,
                Message = text,
                Title = title,
                NotificationType = notificationType,
                Status = status,
                UtcScheduledDateTime= utcScheduledDateTime
            });

            intent.PutExtra("LocalNotificationKey", localNotificationString);

            try
            {
                long notifyTimeInMilliseconds = NotifyTimeInMilliseconds(utcScheduledDateTime);

                // CancelCurrent replaces any pending intent for the same id, so rescheduling an id
                // overrides its earlier alarm instead of adding a second one.
                var pendingIntent = PendingIntent.GetBroadcast(global::Android.App.Application.Context, 0, intent, PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent);

                var alarmManager = GetAlarmManager();

                // From API 23 the alarm is allowed to fire even while the device is idle.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    alarmManager.SetAndAllowWhileIdle(AlarmType.RtcWakeup, notifyTimeInMilliseconds, pendingIntent);
                }
                else if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                {
                    // The window opens 900000 ms (15 minutes) before the target and lasts 15
                    // minutes, so a 15:00 target fires somewhere between 14:45 and 15:00.
                    alarmManager.SetWindow(AlarmType.RtcWakeup, notifyTimeInMilliseconds - 900000L, 900000L, pendingIntent);
                }
                else
                {
                    alarmManager.Set(AlarmType.RtcWakeup, notifyTimeInMilliseconds, pendingIntent);
                }


                // Runs only after the alarm is set, so nothing is stored if an earlier step
                // throws. The key is LocalNotificationKey plus the highest saved index + 1, or 0
                // when none are saved; saved indexes 0 and 5 give LocalNotificationKey6.
                SettingsImplementation_Android.Instance.SaveNonSequentialKeyedSharedPreferencesItem("LocalNotificationKey", localNotificationString, "LocalNotificationSharedPrefIndexesKey");

                // Null means success; the catch block returns a user-facing error message instead.
                return null;
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);

                Console.WriteLine($"\nIn NotificationHelper_Android.ScheduleLocalNotification() - Exception:\n{exc}\n");

                return exc.GetInnerExceptionsForDebugOrQa("An exception occurred while attempt to schedule the notification.", "Contact the IT Help Desk if the problem persists.");
            }
        }

        public void CancelScheduledNotification(
            string notificationType,
            int notificationId)
        {
            Intent intent = CreateIntent(notificationId);

            var pendingIntent = PendingIntent.GetBroadcast(global::Android.App.Application.Context, 0, intent, PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent);

            // Failures here are logged and swallowed, and the stored copy is still deleted after
            // this block either way.
            try
            {
                GetAlarmManager().Cancel(pendingIntent);

                // Also removes a notification already on screen, matched by tag notificationType
                // and id notificationId.
                global::AndroidX.Core.App.NotificationManagerCompat.From(global::Android.App.Application.Context).Cancel(notificationType, notificationId);
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);

                Console.WriteLine($"\nIn NotificationHelper_Android.CancelScheduledNotification() - Exception attempting to cancel notification:\n{exc}\n");
            }

            //Delete from SharedPreferences
            this.DeleteSavedLocalNotificationSharedPreference(notificationId);
        }

        public void IncreaseNotificationBadge(int increaseAmount)
        {
        }

        public void DeleteSavedLocalNotificationSharedPreference(int notificationId)
        {
            try
            {
                Console.WriteLine("\nIn NotificationHelper_Android.DeleteSavedLocalNotificationSharedPreference() - Remove the notification from Shared Preferences\n");

                var notificationSharedPrefIndexes = SettingsImplementation_Android.Instance.GetNonSequentialSharedPrefIndexes("LocalNotificationSharedPrefIndexesKey");

                // GetNonSequentialSharedPrefIndexes returns null both when nothing is saved and
                // when no index parses, so both cases stop here.
                if (notificationSharedPrefIndexes.IsNullOrEmpty())
                {
                    return;
                }

                foreach (var prefIndex in notificationSharedPrefIndexes.ToList()) //Use .ToList() as we will be manipulating wrapped enumeration in the loop.
                {
                    // Entries whose stored string is empty are skipped without being deserialized.
                    var localNotificationString = SettingsImplementation_Android.Instance.GetValueOrDefault("LocalNotificationKey" + prefIndex, DroidConstants.NotificationSettingDefault);

                    if (localNotificationString.Length > 0)
                    {
                        Console.WriteLine("\nIn NotificationHelper_Android.DeleteSavedLocalNotificationSharedPreference() - Finding latest index. Currently at index: {0}\n", prefIndex);

                        var localNotification = JsonConvert.DeserializeObject<LocalNotification>(localNotificationString);

                        //Remove the saved local notification
                        if (localNotification?.Id == notificationId)
                        {
                            Console.WriteLine("\nIn NotificationHelper_Android.DeleteSavedLocalNotificationSharedPreference() - Notification with Id " + notificationId + " found at index " + prefIndex + "\n");
                            SettingsImplementation_Android.Instance.Remove("LocalNotificationKey" + prefIndex);
                            // Every entry with a matching Id is removed, not just the first. With
                            // indexes 0,2,5 and the match at 2, LocalNotificationKey2 is deleted
                            // and "0,5" is saved back; an emptied list is saved as an empty
                            // string, which later reads back as null.
                            notificationSharedPrefIndexes.Remove(prefIndex);
                        }
                    }
                }

                //Save updated indexes for local notifications
                SettingsImplementation_Android.Instance.SaveNonSequentialSharedPrefPreferenceIndexes("LocalNotificationSharedPrefIndexesKey", notificationSharedPrefIndexes);
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);

                Console.WriteLine($"\nIn NotificationHelper_Android.DeleteSavedLocalNotificationSharedPreference() - Exception attempting to delete notification from Shared Preferences:\n{exc}\n");
            }
        }

        private static Intent CreateIntent(int id)
        {
            return new Intent(global::Android.App.Application.Context, typeof(AlarmService))
                .SetAction("LocalNotifierIntent" + id);
        }

        private static AlarmManager GetAlarmManager()
        {
            return global::Android.App.Application.Context.GetSystemService(Context.AlarmService) as AlarmManager;  
        }

        /// <summary>
        /// Produces milliseconds since 1970-01-01, which RTC alarms expect. epochSeconds is the
        /// span from DateTime.MinValue to 1970, so subtracting it moves the tick origin to the
        /// epoch; 1970-01-01 00:00:01 gives 1000. The DateTime's Kind is not checked, so the value
        /// is taken as UTC as given.
        /// </summary>
        private static long NotifyTimeInMilliseconds(DateTime utcNotifyTime)
        {
            var epochSeconds = (new DateTime(1970, 1, 1) - DateTime.MinValue).TotalSeconds;
            long triggerTime = utcNotifyTime.AddSeconds(-epochSeconds).Ticks / TimeSpan.TicksPerMillisecond;

            return triggerTime;
        }

        /// <summary>
        /// Returns false and logs either the resolvable error text or a generic message; returns
        /// true only on Success.
        /// </summary>
        bool IsPlayServicesAvailable()
        {
            int resultCode = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(_context);
            
            if (resultCode != Android.Gms.Common.ConnectionResult.Success)
            {
                if (Android.Gms.Common.GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    Android.Util.Log.Debug(TAG, Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorString(resultCode));
                else
                {
                    Android.Util.Log.Debug(TAG, "This device is not supported");
                }
                return false;
            }
            else
            {
                Android.Util.Log.Debug(TAG, "Google Play Services is available.");
                return true;
            }
        }

        /// <summary>
        /// Channels exist only from API 26. One channel is created for each channel type of
        /// NotificationTypes (Emergency to User); its other members name kinds of notification.
        /// </summary>
        public void CreateNotificationChannels()
        {
            if ((int)Build.VERSION.SdkInt < 26)
            {
                Android.Util.Log.Info(TAG, $"Skipping create notification channels. SDK version does not support it: {Build.VERSION.SdkInt}");

                return;
            }

            // The manager comes from _context, not from the application context.
            var notificationManager = (global::Android.App.NotificationManager)this._context.GetSystemService(Context.NotificationService);

            foreach (var notificationType in new[] { NotificationTypes.EMERGENCY, NotificationTypes.BROADCAST, NotificationTypes.REMOTE, NotificationTypes.OTHER, NotificationTypes.USER })
            {
                NotificationHelpers.CreateNotificationChannel(notificationManager, notificationType);
            }
        }
    }
}
