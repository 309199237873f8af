/*
 * Receives a pushed notification, keeps a local copy unless an identical one is already stored,
 * and passes it on for display. HandleAsync runs a fixed pipeline: a received hook, a gate that
 * can stop everything, a duplicate check before inserting, a forward-only timestamp update on the
 * matching registration, and finally delivery. The virtual hooks all receive the same
 * HandlerContext, so a subclass can change one step without rebuilding the pipeline. UI pages are
 * told through MessagingCenter rather than through direct references.
 */
using DALVINOR.MAP.Core.Notifications;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using DALVINOR.MAP.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace DALVINOR.MAP.Handlers
{
    public class RemoteNotificationHandler : IRemoteNotificationHandler
    {
        protected ISingletonRepository<GeneralSettings> GeneralSettingsRepo { get; }

        protected IGenericRepository<RemoteNotification> RemoteNotificationRepo { get; }

        protected ISingletonRepository<NotificationSettings> NotificationSettingsRepo { get; }

        protected ILogger Log { get; }

        public RemoteNotificationHandler(
            ISingletonRepository<GeneralSettings> generalSettingsRepo,
            IGenericRepository<RemoteNotification> remoteNotificationRepo,
            ISingletonRepository<NotificationSettings> notificationSettingsRepo,
            ILogger log)
        {
            GeneralSettingsRepo = generalSettingsRepo;
            RemoteNotificationRepo = remoteNotificationRepo;
            NotificationSettingsRepo = notificationSettingsRepo;
            Log = log;
        }

        /// <summary>
        /// Handles an incoming remote notification by persisting it and notifying the UI layer if needed.
        /// </summary>
        /// <param name="appNotOpen">Indicates whether the app was not running when the notification arrived.</param>
        /// <param name="remoteNotification">The notification payload received from Azure.</param>
        /// <param name="nativeCreateLocalNotificationDelegate">Platform specific delegate used to create a local notification.</param>
        public async Task HandleAsync(bool appNotOpen, RemoteNotification remoteNotification, Action<RemoteNotification> nativeCreateLocalNotificationDelegate)
        {
            // The tracking event is saved before any filtering, so it is recorded even for
            // notifications that are later rejected or found to be duplicates.
            await TrackingEventHelper.SaveTrackingEventAsync(
                "RemoteNotificationHandler",
                Constants.TrackingEvent.Element.ActivityTracking,
                ElementType.PageLoad,
                "In HandleAsync.");

            var context = new HandlerContext(appNotOpen, remoteNotification, nativeCreateLocalNotificationDelegate);

            // The hook runs before the gate, so subclasses see every incoming notification,
            // including ones that ShouldProcessNotificationAsync will stop.
            await OnNotificationReceivedAsync(context);

            if (!await ShouldProcessNotificationAsync(context))
            {
                return;
            }

            // Only the insert depends on this check. A duplicate still updates the registration
            // timestamp and is still delivered below.
            if (await ShouldPersistNotificationAsync(context))
            {
                await PersistNotificationAsync(context.Notification);
            }

            await UpdateLastNotificationTimeStampAsync(context.Notification);
            await ProcessNotificationAsync(context);
        }

        /// <summary>
        /// Called as soon as the notification arrives before any persistence occurs.
        /// </summary>
        protected virtual async Task OnNotificationReceivedAsync(HandlerContext context)
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Determines whether the platform specific notification should be delivered.
        /// </summary>
        protected virtual async Task<bool> ShouldCreateLocalNotificationAsync(HandlerContext context)
        {
            // By default a local notification is wanted only when the app was not open. When the
            // app is open, HandleInternalAsync sends a popup message instead.
            return await Task.FromResult(context.AppNotOpen);
        }

        /// <summary>
        /// Determines whether the notification should be processed.
        /// </summary>
        protected virtual async Task<bool> ShouldProcessNotificationAsync(HandlerContext context)
        {
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Determines whether the notification should be persisted in the local database.
        /// </summary>
        protected virtual async Task<bool> ShouldPersistNotificationAsync(HandlerContext context)
        {
            var remoteNotification = context.Notification;

            // A notification counts as a duplicate when a stored row has the same DateSent, Title
            // and Message. The two branches run the same query and differ only in the log text,
            // which depends on whether the incoming Id is zero.
            if (remoteNotification.Id != 0 &&
                await RemoteNotificationRepo.AnyAsync(notif => notif.DateSent == remoteNotification.DateSent && notif.Title == remoteNotification.Title && notif.Message == remoteNotification.Message))
            {
                // LogMessageGenerator takes a lambda, so the message string is built only when the
                // logger calls it.
                Log.Info(new LogMessageGenerator(() =>
                {
                    return $"Notification already exists. Id:{remoteNotification.Id}";
                }));
                return false;
            }

            if (remoteNotification.Id == 0 &&
                await RemoteNotificationRepo.AnyAsync(notif => notif.DateSent == remoteNotification.DateSent && notif.Title == remoteNotification.Title && notif.Message == remoteNotification.Message))
            {
                Log.Info(new LogMessageGenerator(() =>
                {
                    return $"Duplicate remote notification detected. Title: {remoteNotification.Title}, Date: {remoteNotification.FormattedDateSent}";
                }));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Offers the notification to the UI layer for a popup when the app is open.
        /// </summary>
        protected virtual async Task HandleInternalAsync(HandlerContext context)
        {
            // A popup is offered only while the app is open, which is the opposite case from the
            // default ShouldCreateLocalNotificationAsync.
            if (!context.AppNotOpen)
            {
                Xamarin.Forms.MessagingCenter.Send<BaseNotification>(context.Notification, "NotificationAvailableForPopup");
            }
            await Task.CompletedTask;
        }

        private async Task ProcessNotificationAsync(HandlerContext context)
        {
            // On Android only announcement messages go through the native delegate; other kinds
            // get no local notification here. A null notification or type is compared as an empty
            // string, so it never matches.
            if (DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android)
            {
                if ((context.Notification?.NotificationType ?? string.Empty) == Core.Notifications.NotificationKind.AnnouncementMessage.ToString())
                {
                    // The null-conditional call means a caller that passes no delegate simply
                    // skips native creation.
                    context.NativeCreateLocalNotificationDelegate?.Invoke(context.Notification);
                }
            }

            await HandleInternalAsync(context);
        }

        private async Task PersistNotificationAsync(RemoteNotification remoteNotification)
        {
            // The insert runs inside ExecuteSafeAsync, tagged with this method's name. The refresh
            // message below is sent whatever that wrapper does with a failure.
            await RemoteNotificationRepo.ExecuteSafeAsync(() =>
            {
                return RemoteNotificationRepo.InsertAsync(remoteNotification);
            }, nameof(PersistNotificationAsync));

            Console.WriteLine($"Remote notification persisted. Id: {remoteNotification.Id}");
            // The sender is an empty string. Subscribers listen for the
            // "NewNotificationMessageRefresh" key to reload their lists.
            Xamarin.Forms.MessagingCenter.Send(string.Empty, "NewNotificationMessageRefresh");
        }

        /// <summary>
        /// Update the cached timestamp for the registration that generated this notification.
        /// </summary>
        protected virtual async Task UpdateLastNotificationTimeStampAsync(RemoteNotification remoteNotification)
        {
            Console.WriteLine("Updating last notification time stamp.");
            // The registration is found by matching its RegistrationType to the notification's
            // NotificationType. If no registration matches, nothing is updated.
            var registration = await App.AzureNotificationRegistrationRepo.GetAsync(reg => reg.RegistrationType == remoteNotification.NotificationType);

            // The timestamp only moves forward. If it is stored as 10:00, a notification sent at
            // 09:00 leaves it unchanged, while one sent at 11:00 replaces it. An equal time also
            // leaves it unchanged.
            if (registration != null && registration.LastNotificationTimestamp < remoteNotification.DateSent)
            {
                registration.LastNotificationTimestamp = remoteNotification.DateSent;
                await App.AzureNotificationRegistrationRepo.ExecuteSafeAsync(async () =>
                {
                    return await App.AzureNotificationRegistrationRepo.UpdateAsync(registration);
                }, nameof(UpdateLastNotificationTimeStampAsync));
            }
        }

        /// <summary>
        /// Holds the three HandleAsync arguments in read-only properties, so every hook in one call
        /// sees the same values.
        /// </summary>
        public class HandlerContext
        {
            public HandlerContext(bool appNotOpen, RemoteNotification notification, Action<RemoteNotification> nativeCreateLocalNotificationDelegate)
            {
                AppNotOpen = appNotOpen;
                Notification = notification;
                NativeCreateLocalNotificationDelegate = nativeCreateLocalNotificationDelegate;
            }

            public bool AppNotOpen { get; }
            public RemoteNotification Notification { get; }
            public Action<RemoteNotification> NativeCreateLocalNotificationDelegate { get; }
        }
    }
}
