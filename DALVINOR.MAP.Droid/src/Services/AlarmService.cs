/*
 * Handles two kinds of broadcast around scheduled local notifications. On device boot it reads the
 * saved notification list from shared preferences and schedules each entry again, holding a
 * partial wake lock until that pass ends. Any other intent is treated as a fired alarm: it
 * deserializes the LocalNotification in the intent, deletes its saved copy, and then either opens
 * a hotel survey inside the running app or posts a system notification that relaunches the app.
 * The shared-preferences list links the two paths: the boot pass reads it, and each fired alarm
 * removes its own entry.
 */
using System;

using Android.Content;
using Android.OS;
using Android.App;
using Android.Runtime;
using Android.Util;
using Newtonsoft.Json;
using Xamarin.Forms;
using AndroidX.Core.App;
using Microsoft.AppCenter.Crashes;

using DALVINOR.MAP.Droid.Implementations;
using System.Collections.Generic;
using static DALVINOR.MAP.Data.Models.HotelSurvey.HotelTransportAnsweredSurvey;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Droid.Helpers;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Pages;
using Application = Android.App.Application;

namespace DALVINOR.MAP.Droid.Services
{
    /// <summary>
    /// The filter declares only the boot action, so every other intent that reaches OnReceive is
    /// handled as a fired alarm.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = false, Label = "DALVINOR Mobile Schedule Notifications Broadcast Receiver")]
    [IntentFilter(new string[] { "android.intent.action.BOOT_COMPLETED" })]
    public class AlarmService : BroadcastReceiver
    {
        private const string TAG = "AlarmService";

        public AlarmService() { }
        // Constructor the Xamarin runtime uses when it wraps an existing Java receiver instance.
        public AlarmService(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

        // Because this is async void, the system gets control back at the first await, so a survey
        // shown in the open-app branch finishes after the broadcast has already returned.
        public override async void OnReceive(Context context, Intent intent)
        {
            if (intent == null)
            {
                Log.Info(TAG, "\nIn OnReceive() - Intent is null\n");
                return;
            }

            NotificationHelper_Android notificationHelper = new NotificationHelper_Android();
            intent.AddFlags(ActivityFlags.IncludeStoppedPackages);
            string intentAction = intent.Action;
            Log.Info(TAG, "\nIn OnReceive() - Action: " + intentAction + "\n");

            // Any action other than boot falls through to the alarm path below, which expects a
            // "LocalNotificationKey" extra.
            if (intentAction.Equals("android.intent.action.BOOT_COMPLETED"))
            {
                // The partial wake lock keeps the CPU running while the list is rescheduled. The
                // finally block releases it on every exit, including the early return when reading
                // fails.
                using (PowerManager pm = PowerManager.FromContext(context))
                using (PowerManager.WakeLock wl = pm.NewWakeLock(WakeLockFlags.Partial, "DALVINOR Mobile Schedule Notifications Wake Lock"))
                {
                    wl.Acquire();

                    try
                    {
                        Log.Info(TAG, "\nIn OnReceive() - Process Shared Preferences Notifications\n");

                        List<LocalNotification> scheduledLocalNotificationsList = null;

                        try
                        {
                            // Entries are stored under "LocalNotificationKey", with their indexes
                            // tracked under "LocalNotificationSharedPrefIndexesKey", so the keys
                            // do not have to be sequential.
                            scheduledLocalNotificationsList = SettingsImplementation_Android.Instance.ExtractNonSequentialKeyedSharedPreferencesItems<LocalNotification>("LocalNotificationKey", "LocalNotificationSharedPrefIndexesKey", true);
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);

                            Log.Info(TAG, "\nIn OnReceive() - Exception getting saved scheduled notifications: " + ex.GetInnerExceptionsForDebugOrQa() + "\n");

                            // If the read fails, nothing is rescheduled on this boot. The error is
                            // still reported to App Center before returning.
                            return;
                        }

                        if (scheduledLocalNotificationsList.IsNotNullOrEmpty())
                        {
                            Log.Info(TAG, $"\nIn OnReceive() - {scheduledLocalNotificationsList.Count} Notifications extracted\n");

                            foreach (LocalNotification localNotificationItem in scheduledLocalNotificationsList)
                            {
                                // Each entry is scheduled again with its stored UTC time and
                                // status. A non-empty return string means that entry failed; it is
                                // logged and the loop moves on to the rest.
                                string returnMessage = notificationHelper.ScheduleLocalNotification(localNotificationItem.NotificationType, localNotificationItem.Id, localNotificationItem.UtcScheduledDateTime, localNotificationItem.Title, localNotificationItem.Message, localNotificationItem.Status);

                                if (!string.IsNullOrEmpty(returnMessage))
                                {
                                    Log.Info(TAG, "\nIn OnReceive() - Error scheduling notification: " + returnMessage + "\n");
                                }
                            }
                        }
                    }
                    finally
                    {
                        wl.Release();
                    }
                }

                return;
            }

            // The extra must hold a LocalNotification serialized as JSON.
            var notification = JsonConvert.DeserializeObject<LocalNotification>(intent.GetStringExtra("LocalNotificationKey"));

            Log.Info(TAG, "\nIn OnReceive() - Remove the notification in Shared Preferences\n");
            // Deleting the saved copy by Id means a later boot will not schedule this alarm again.
            notificationHelper.DeleteSavedLocalNotificationSharedPreference(notification.Id);

            // When the app is open
            if (Forms.IsInitialized && !MainActivity.IsMinimized)
            {
                MessagingCenter.Send<string>("nothing", "NewHotelNotification");

                // The status string must match a HotelTransSurveyStatus name. Only Default and
                // RemindLater open a survey; any other status does nothing after the message
                // above.
                switch(Enum.Parse<HotelTransSurveyStatus>(notification.Status))
                {
                    case HotelTransSurveyStatus.Default:
                        await ServiceHelpers.ShowPrefilledHotelSurveyAsync(showErrors: true);
                        break;

                    case HotelTransSurveyStatus.RemindLater:
                        await ServiceHelpers.ShowRemindLaterHotelSurveyAsync(showErrors: true);
                        break;
                }
            }
            else
            {
                Log.Info(TAG, "Creating local notification. Notification Status: " + notification.Status);

                // When the user taps the notification, the app is launched with these extras
                var resultIntent = Application.Context.PackageManager.GetLaunchIntentForPackage(Application.Context.PackageName);
                // These two extras travel on the launch intent, so startup code can tell which
                // notification the user tapped.
                resultIntent.PutExtra("notificationTypeString", notification.NotificationType);
                resultIntent.PutExtra("notificationIdString", notification.Id.ToString());

                using var builder = NotificationHelpers.CreateNotificationBuilder(
                    Application.Context,
                    startupIntent: resultIntent,
                    channelType: NotificationTypes.Alarm,
                    notificationId: notification.Id,
                    title: notification.Title,
                    text: notification.Message);

                using var notificationManagerCompat = NotificationManagerCompat.From(Application.Context);
                // The notification's type is used as the tag, together with its Id. A later
                // notification with the same tag and Id replaces this one instead of adding a
                // second.
                notificationManagerCompat.Notify(notification.NotificationType, notification.Id, builder.Build());
            }
        }
    }
}
