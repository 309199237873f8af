/*
 * Receives Firebase Cloud Messaging token refreshes and push messages. A new token is compared
 * with the handle cached in the notification settings repository; if it differs, the cached handle
 * is replaced and the "ShouldRegisterForNotifications" preference is set. Each message is
 * converted into a notification object by the factory and routed by its kind. Inbox notifications
 * go through an InboxNotificationHandler, whose callback posts a local notification, caches the
 * message and inserts it into an open notifications list. Other remote notifications are handled,
 * always posted, and followed by a badge refresh. Inbox refresh notifications fetch messages and,
 * when the app is closed and nothing new arrived, add a single stock "go to inbox" entry. Failures
 * are logged and reported to App Center.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Util;
using Microsoft.AppCenter.Crashes;
using Firebase.Messaging;
using DALVINOR.MAP.Core.Notifications;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Droid.Implementations;
using DALVINOR.MAP.Handlers;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Repositories;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using Xamarin.Forms;
using DALVINOR.MAP.Pages;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Data.Models.Inbox;
using Application = Xamarin.Forms.Application;
using NotificationKind = DALVINOR.MAP.Core.Notifications.NotificationKind;

namespace DALVINOR.MAP.Droid.Services.Firebase
{
    [Service(Exported = false)] // We don't export the service to other apps because it contains internal application features.
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class DALVINORFirebaseMessagingService : FirebaseMessagingService
    {
        private const string TAG = nameof(DALVINORFirebaseMessagingService);

        // Singleton repository holding the cached push handle, which OnNewToken compares against.
        private readonly ISingletonRepository<NotificationSettings> _notifSettingsRepo;
        private readonly INotificationFactory<RemoteMessage> _notificationFactory;
        private readonly INotificationHandlerFactory _notificationHandlerFactory;
        private readonly NotificationAPIHelper _notificationApiHelper;

        public DALVINORFirebaseMessagingService()
        {
            _notifSettingsRepo = NotificationSettingsRepository.Instance;
            // The factory receives this service as its Android context and turns RemoteMessage
            // payloads into notification objects.
            _notificationFactory = new NotificationFactory_Android(this, RemoteNotificationRepository.Instance);
            _notificationHandlerFactory = new NotificationHandlerFactory();
            _notificationApiHelper = new NotificationAPIHelper();
        }
        public override void OnNewToken(string refreshedToken)
        {
            base.OnNewToken(refreshedToken);

            // Only a token that differs from the stored handle triggers the update, so repeated
            // delivery of the same token causes no writes.
            var cachedToken = _notifSettingsRepo.Get().NotificationAppHandle;
            if (refreshedToken != cachedToken)
            {
                Log.Info(TAG, "PNS token received.");
                _notifSettingsRepo.Update(s => s.NotificationAppHandle = refreshedToken);
                // The tracking call is waited on synchronously, so the callback does not return
                // until it completes.
                TrackingEventHelper.TrackActivityAsync("PNS token received.").GetAwaiter().GetResult();
                SettingsImplementation_Android.Instance.AddOrUpdateValue("ShouldRegisterForNotifications", true);
            }
        }
        public override async void OnMessageReceived(RemoteMessage message)
        {
            Log.Debug(TAG, "Message received from: " + message.From);
            // True when Forms is not initialized or has no navigation page yet, for example when
            // the process was started only to deliver this message.
            var appNotOpen = !Forms.IsInitialized || App.AppNavPage == null;
            await HandleMessageAsync(message, appNotOpen);
        }
        private async Task HandleMessageAsync(RemoteMessage message, bool appNotOpen)
        {
            try
            {
                var notification = _notificationFactory.CreateAsync(message);
                // A null result means the payload matched no known notification shape, and the
                // message is dropped.
                if (notification == null)
                {
                    Log.Info(TAG, "Notification message not recognized. Skipping.");
                    return;
                }
                // Inbox messages (NotificationFactory_Android names them InboxNotification) are
                // handled here and return early; other types go on to the branches below.
                if ((notification?.NotificationType ?? string.Empty) == NotificationKind.InboxNotification.ToString())
                {
                    if ((notification as RemoteNotification) is RemoteNotification inboxNotification)
                    {
                        await TrackingEventHelper.TrackActivityAsync($"INBOX: Entered inbox block");
                        var handler = _notificationHandlerFactory.CreateRemoteNotificationHandler(inboxNotification)
                             as InboxNotificationHandler;
                        // The payload has to be processed successfully before HandleAsync runs the
                        // callback below. The badge update after this block happens either way.
                        if (handler != null && await handler.ProcessPushNotificationPayload(NotificationMessageSourceType.AndroidPushNotification))
                        {
                            await handler.HandleAsync(appNotOpen, inboxNotification, async (RemoteNotification remoteNotif) =>
                            {
                                try
                                {
                                    // Ids above 9999 keep only their last four digits. For
                                    // example, MsgID 123456 becomes the string "123456", then
                                    // "3456", then 3456. Different messages can therefore share an
                                    // Id.
                                    if (handler.NotificationMessage.MsgID > 9999)
                                    {
                                        var tmpMsgID = handler.NotificationMessage.MsgID.ToString();
                                        remoteNotif.Id = Convert.ToInt32(tmpMsgID.Substring(tmpMsgID.Length - 4));
                                    }
                                    else
                                    {
                                        remoteNotif.Id = Convert.ToInt32(handler.NotificationMessage.MsgID);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // If conversion fails, remoteNotif keeps the Id the factory
                                    // gave it, and the local notification is still posted.
                                    await TrackingEventHelper.TrackActivityAsync($"This message Id failed to convert to int: {handler.NotificationMessage.MsgID} - {ex.Message}");
                                }

                                Log.Info(TAG, $"Creating local notification for type '{remoteNotif.NotificationType}'.");
                                _notificationFactory.CreateLocalNotification(remoteNotif);
                                if (handler.NotificationMessage != null)
                                {
                                    await _notificationApiHelper.StoreInMessageCache(handler.NotificationMessage);
                                }
                                if (!appNotOpen && handler.NotificationMessage != null)
                                {
                                    try
                                    {
                                        // Only the first NotificationsPage on the stack whose
                                        // filter is "All" gets the new message, inserted at the
                                        // top on the main thread. Pages with other filters are
                                        // left as they are.
                                        foreach (var page in Application.Current.MainPage.Navigation.NavigationStack)
                                        {
                                            if (page is NotificationsPage notificationsPage &&
                                                (notificationsPage.BindingContext as NotificationsViewModel).FilteredOption == "All")
                                            {
                                                Device.BeginInvokeOnMainThread(() => (notificationsPage.BindingContext as NotificationsViewModel).FilteredNotifications.Insert(0, handler.NotificationMessage));
                                                break;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        _ = TrackingEventHelper.TrackActivityAsync($"ERROR: UserNotificationCenterDelegate - Insert to FilteredNotifications {ex.Message}");
                                    }
                                }
                            });
                        }
                        // The badge value comes straight from the payload, whether or not the
                        // handler ran.
                        App.NotificationBadgeCount = inboxNotification.Badge;
                        return;
                    }
                }
                // Non-inbox remote notifications: the handler is optional and gets a no-op
                // callback, while the local notification is posted in every case.
                if (notification is RemoteNotification)
                {
                    var remoteNotification = notification as RemoteNotification;
                    var handler = _notificationHandlerFactory.CreateRemoteNotificationHandler(remoteNotification);
                    var isAppNotOpen = appNotOpen ? "true" : "false";
                    _ = TrackingEventHelper.TrackActivityAsync($"INFO: {TAG}  -> HandleMessageAsync - notification is {nameof(RemoteNotification)}, {nameof(appNotOpen)}: {isAppNotOpen}");
                    if (handler != null)
                    {
                        await handler.HandleAsync(appNotOpen, remoteNotification, (remoteNotif) => { });
                    }
                    
                    _notificationFactory.CreateLocalNotification(notification);
                    Log.Info(TAG, "Updating badge count.");
                    // The badge is recalculated rather than taken from the payload. It is then
                    // applied natively through the helper.
                    var badgeCount = await SharedNotificationHelper.GetBadgeCount();
                    var nativeHelper = new NativeHelper_Android(this);
                    nativeHelper.SetAppBadge(badgeCount);
                }
                else if (notification is InboxRefreshNotification)
                {
                    var InboxRepository = new GenericRepository<InboxNotificationData>();
                    var refreshNotification = notification as InboxRefreshNotification;
                    var handler = _notificationHandlerFactory.CreateInboxRefreshNotificationHandler(refreshNotification);
                    var haveMessagesFromAPI = false;
                    var haveStockMessage = false;
                    if (handler != null)
                    {
                        // The handler's result says whether the API returned messages; it stays
                        // false when no handler exists.
                        var handlerResult = await handler.HandleAsync(refreshNotification);
                        haveMessagesFromAPI = handlerResult;
                    }

                    foreach (var dbMessage in await InboxRepository.AllAsync())
                    {
                        // Detects the stock inbox entry by its exact subject and body text, so a
                        // refresh adds it at most once while it remains stored.
                        if (dbMessage.Subject == "Inbox" && dbMessage.MsgBody == "Please go to inbox to see your new messages")
                        {
                            haveStockMessage = true;
                        }
                        dbMessage.MsgBody = SharedNotificationHelper.GetBestMotificationTextElement(dbMessage.MsgBody);
                    }
                    
                    // Example: the app is closed, the handler returned false and no stock entry
                    // exists, so the notice is posted and stored. On the next such refresh the
                    // stored entry is found, and nothing more is added.
                    if (appNotOpen && !haveMessagesFromAPI && !haveStockMessage)
                    {
                        var baseNotification = new BaseNotification
                        {
                            Title = "Inbox",
                            Message = "Please go to inbox to see your new messages",
                        };
                        _notificationFactory.CreateLocalNotification(baseNotification);
                        var generalMessage = new InboxNotificationData
                        {
                            Subject = baseNotification.Title,
                            MsgBody = baseNotification.Message,
                        };

                        await InboxRepository.ExecuteSafeAsync(async () => await InboxRepository.InsertAsync(generalMessage), "HandleMessageAsync");

                        var badgeCount = await SharedNotificationHelper.GetBadgeCount();
                        var nativeHelper = new NativeHelper_Android(this);
                        nativeHelper.SetAppBadge(badgeCount);
                    }
                }

            }
            catch (Exception ex)
            {
                // Every failure while handling a message stops here, so no exception leaves the
                // async void callback.
                Log.Error(TAG, Java.Lang.Throwable.FromException(ex), "Error handling remote message.");
                Crashes.TrackError(ex);
            }
        }
    }
}
