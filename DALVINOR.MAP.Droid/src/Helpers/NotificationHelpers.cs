/*
 * Builds Android notifications and registers the notification channels they are posted to, one per
 * NotificationTypes value. CreateNotificationBuilder wraps the startup intent in a PendingIntent,
 * picks a channel ID from App on Android O and later, and sets title, text, icon and expanded
 * style; the caller still has to post it. CreateNotificationChannel is a NotificationManager
 * extension that registers the channel for a type with its importance, lock-screen visibility and
 * default sound. On O and later a notification only appears once a channel with its ID exists, so
 * channels need to be created before notifying.
 */
using System;

using Android;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Util;

using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Helpers;

using AndroidX.Core.App;

using Xamarin.Essentials;

namespace DALVINOR.MAP.Droid.Helpers;

/// <summary>
/// Helpers for Notification storage, creation, channel notifications, etc.
/// </summary>
public static class NotificationHelpers
{
    /// <summary>
    /// Log tag for the channel-created message at the end of CreateNotificationChannel.
    /// </summary>
    private const string TAG = nameof(NotificationHelpers);

    /// <summary>
    /// Creates a notification pseudo-ready-to-send (just need to call 'notify').
    /// </summary>
    /// <param name="context">Activity context.</param>
    /// <param name="startupIntent">Intent that will start the app (for PendingIntent).</param>
    /// <param name="notificationId">An ID, mainly used for identifying the notification later.</param>
    /// <param name="title">Title of the notification.</param>
    /// <param name="text">Text of the notification.</param>
    /// <returns>A ready-to-send notification.</returns>
    public static NotificationCompat.Builder CreateNotificationBuilder(Context context, Intent startupIntent, NotificationTypes channelType, int notificationId, string title, string text)
    {
        // Big text style lets the whole text show when the notification is expanded, instead of a
        // single truncated line.
        NotificationCompat.BigTextStyle bigTextStyle = new NotificationCompat.BigTextStyle();
        bigTextStyle.BigText(text);

        // notificationId doubles as the request code, so each ID gets its own PendingIntent;
        // UpdateCurrent replaces the extras of an existing one with the same ID, and OneShot lets
        // it fire only once.
        PendingIntent pendingIntent = PendingIntent.GetActivity(context, notificationId,
            startupIntent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable)!;

        NotificationCompat.Builder builder;
        // Channels exist only from API 26 (O); older versions build without a channel ID.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
        {
            string channelId;
            switch (channelType)
            {
                case NotificationTypes.EMERGENCY:
                    channelId = App.Notifications_EmergencyChannelId;
                    break;
                case NotificationTypes.BROADCAST:
                    channelId = App.Notifications_BroadcastChannelId;
                    break;
                case NotificationTypes.REMOTE:
                    channelId = App.Notifications_RemoteChannelId;
                    break;
                case NotificationTypes.USER:
                    channelId = App.Notifications_UserChannelId;
                    break;
                default:
                    // Any type not matched above, including OTHER, is recorded as a tracking event
                    // and routed to the Other channel; the call is not awaited, so building
                    // continues at once.
                    TrackingEventHelper.TrackActivityAsync($"Exception: {nameof(NotificationHelpers)}.{nameof(CreateNotificationBuilder)}: Notification has come through the User notification channel!");
                    channelId = App.Notifications_OtherChannelId;
                    break;
            }

            builder = new NotificationCompat.Builder(context, channelId!);
        }
        else
        {
            builder = new NotificationCompat.Builder(context);
        }

        // An empty or null title falls back to a fixed app title; AutoCancel dismisses the
        // notification when tapped.
        builder.SetContentIntent(pendingIntent)
               .SetContentTitle(string.IsNullOrEmpty(title) ? "DALVINOR Mobile Notification" : title)
               .SetContentText(text)
               .SetSmallIcon(Resource.Mipmap.appicon)
               .SetAutoCancel(true)
               .SetStyle(bigTextStyle);

        // DEPRECATED in SDK 26.
        if (!(Build.VERSION.SdkInt >= BuildVersionCodes.O))
        {
            // Before O the sound is set per notification; from O on the channel's sound set in
            // CreateNotificationChannel applies instead.
            builder.SetDefaults((int)NotificationDefaults.Sound);
        }

        // Priority only matters on API 21 to 25; from O on the channel importance (High for
        // EMERGENCY) takes its place.
        if (channelType == NotificationTypes.EMERGENCY
            && Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop
            && !(Build.VERSION.SdkInt >= BuildVersionCodes.O))
        {
            builder.SetPriority(NotificationCompat.PriorityMax);
        }

        return builder;
    }

    /// <summary>
    /// Creates the appropriate notification channel, based on the specified channel type.
    /// </summary>
    /// <param name="notificationManager">Notification Manager.</param>
    /// <param name="channelType">Channel Type to create.</param>
    public static void CreateNotificationChannel(this global::Android.App.NotificationManager notificationManager, NotificationTypes channelType)
    {
        string channelId;
        string channelName;
        NotificationImportance importance;
        // Each of the five known types maps to its App channel ID, its enum name as the channel
        // name, and an importance; only EMERGENCY gets High.
        switch (channelType)
        {
            case NotificationTypes.EMERGENCY:
                channelId = App.Notifications_EmergencyChannelId;
                // The channel name is what the user sees in the system's notification settings.
                channelName = NotificationTypes.EMERGENCY.ToString();
                importance = NotificationImportance.High;
                break;
            case NotificationTypes.BROADCAST:
                channelId = App.Notifications_BroadcastChannelId;
                channelName = NotificationTypes.BROADCAST.ToString();
                importance = NotificationImportance.Default;
                break;
            case NotificationTypes.REMOTE:
                channelId = App.Notifications_RemoteChannelId;
                channelName = NotificationTypes.REMOTE.ToString();
                importance = NotificationImportance.Default;
                break;
            case NotificationTypes.OTHER:
                channelId = App.Notifications_OtherChannelId;
                channelName = NotificationTypes.OTHER.ToString();
                importance = NotificationImportance.Default;
                break;
            case NotificationTypes.USER:
                channelId = App.Notifications_UserChannelId;
                channelName = NotificationTypes.USER.ToString();
                importance = NotificationImportance.Default;
                break;
            default:
                // Values outside the five listed types are rejected rather than given a channel.
                throw new ArgumentException($"\nIn {nameof(NotificationHelpers)}.{nameof(CreateNotificationChannel)}() - Invalid {nameof(NotificationTypes)} passed in.\n", nameof(channelType));
        }

        using NotificationChannel notificationChannel = new NotificationChannel(channelId, channelName, importance);
        // Public visibility shows the full notification content on the lock screen.
        notificationChannel.LockscreenVisibility = NotificationVisibility.Public;

        using AudioAttributes.Builder notificationSoundAttributesBuilder = new AudioAttributes.Builder()
                                                              .SetContentType(AudioContentType.Sonification)
                                                              .SetUsage(AudioUsageKind.Notification)!;
        using AudioAttributes notificationSoundAttributes = notificationSoundAttributesBuilder.Build()!;

        // Every channel uses the system default notification sound, tagged as a notification sound
        // so it plays on that audio stream.
        notificationChannel.SetSound(Settings.System.DefaultNotificationUri, notificationSoundAttributes);
        notificationChannel.SetShowBadge(true);

        // Creating a channel whose ID already exists does not fail; Android keeps the existing
        // importance and sound, so later changes to those here do not reach installed channels.
        notificationManager.CreateNotificationChannel(notificationChannel);

        Log.Info(TAG, "Notification channel created: " + notificationChannel.Id);
    }
}
