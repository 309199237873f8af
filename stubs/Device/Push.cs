// Stand-in for Firebase bringing a push message to the phone, and for 003's
// DALVINORFirebaseMessagingService.OnMessageReceived and NotificationFactory_Android (Create,
// CreateLocalNotification) that take it. The command has the union send one to this device:
//   push inbox SUBCATEGORY | SUBJECT | BODY   (the inbox campaign tool: POST /InboxNotification/SendNotification)
//   push emergency TITLE | MESSAGE
//   push broadcast TITLE | MESSAGE
//   push survey HOTEL | STATION | CHECK-IN | NEXT DEPARTURE | NOTIFICATION ID   (a hotel survey, "Remote")
// The hub stand-in (POST /messages) fills the template this device registered for that type; its
// "data" is what the phone receives. A local notification goes to the tray.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.HotelSurvey;
using DALVINOR.MAP.Data.Models.Inbox;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Handlers;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Repositories;
using DALVINOR.MAP.NotificationManager.Client;
using DALVINOR.MAP.Pages;
using Newtonsoft.Json;
using Xamarin.Forms;
using NotificationKind = DALVINOR.MAP.Core.Notifications.NotificationKind;

namespace DALVINOR.MAP.StandInDevice
{
    public static class Push
    {
        static readonly HttpClient Union = new HttpClient();

        /// <summary>The command: has the union send the push, then delivers what this device gets.</summary>
        public static async void Run(string rest)
        {
            MainThread.Instance.RequestStarted();
            try
            {
                var space = rest.IndexOf(' ');
                var kind = space < 0 ? rest : rest.Substring(0, space);
                var parts = (space < 0 ? string.Empty : rest.Substring(space + 1)).Split('|').Select(p => p.Trim()).ToArray();
                var sentOn = DateTime.UtcNow.ToString("o");
                Dictionary<string, string> properties;
                string type;
                switch (kind)
                {
                    case "inbox" when parts.Length == 3:
                        var member = (await App.AccountRepo.GetAsync(App.AccountId))?.EmployeeNumber;
                        var sent = await Post("/InboxNotification/SendNotification", new { MemberID = member, SubCategory = parts[0], Subject = parts[1], MsgBody = parts[2] });
                        if (!sent.GetProperty("sent").GetBoolean())
                        {
                            Console.WriteLine("?? the member is not subscribed to " + parts[0]);
                            return;
                        }
                        type = NotificationKind.User.ToString();
                        properties = new[] { "payloadType", "payload", "title", "message", "badge" }.ToDictionary(k => k, k => sent.GetProperty(k).ToString());
                        break;
                    case "emergency" when parts.Length == 2:
                    case "broadcast" when parts.Length == 2:
                        type = kind == "emergency" ? "Emergency" : "Broadcast";
                        properties = new Dictionary<string, string>
                        {
                            [kind + "Title"] = parts[0],
                            [kind + "Message"] = parts[1],
                            [kind + "SentOn"] = sentOn,
                            [kind + "Tags"] = ConstantNotifications.TemplateTagSubject + kind
                        };
                        break;
                    case "survey" when parts.Length == 5:
                        type = "Remote";
                        properties = new Dictionary<string, string>
                        {
                            ["remoteTitle"] = ConstantHotelTransportSurveyValues.NotificationTitle,
                            ["remoteMessage"] = ConstantHotelTransportSurveyValues.NotificationMessage,
                            ["remoteSentOn"] = JsonConvert.SerializeObject(new RemoteHotelSurvey { SentOn = DateTime.UtcNow, HotelName = parts[0], HotelStation = parts[1], HotelCheckInDate = DateTime.Parse(parts[2]), NextDepartureDate = DateTime.Parse(parts[3]), NotificationId = int.Parse(parts[4]) }),
                            ["remoteTags"] = ConstantNotifications.HotelSurveyTemplateTag
                        };
                        break;
                    default:
                        Console.WriteLine("?? push inbox SUBCATEGORY | SUBJECT | BODY, push emergency|broadcast TITLE | MESSAGE, push survey HOTEL | STATION | CHECK-IN | NEXT DEPARTURE | NOTIFICATION ID");
                        return;
                }

                var handle = NotificationSettingsRepository.Instance.Get().NotificationAppHandle;
                var messages = await Post("/messages", new { NotificationType = type, Properties = properties });
                var mine = messages.EnumerateArray().FirstOrDefault(m => m.GetProperty("Handle").GetString() == handle);
                if (mine.ValueKind == JsonValueKind.Undefined)
                {
                    Console.WriteLine($"?? this device is not registered for {type} messages");
                    return;
                }

                var data = JsonDocument.Parse(mine.GetProperty("Payload").GetString()).RootElement.GetProperty("data");
                await OnMessageReceivedAsync(data.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.GetString()));
            }
            catch (Exception ex)
            {
                Console.WriteLine("?? push: " + ex.Message);
            }
            finally
            {
                MainThread.Instance.RequestEnded();
            }
        }

        static async Task<JsonElement> Post(string path, object body)
        {
            using (var response = await Union.PostAsJsonAsync(new Uri(NativeHttpMessageHandlerFactory_Device.ServerUrl, path), body))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadFromJsonAsync<JsonElement>();
            }
        }

        /// <summary>DALVINORFirebaseMessagingService.OnMessageReceived / HandleMessageAsync.</summary>
        public static async Task OnMessageReceivedAsync(IDictionary<string, string> message)
        {
            var appNotOpen = App.AppNavPage == null;
            var notification = Create(message);
            if (notification == null)
                return;

            var handlerFactory = new NotificationHandlerFactory();
            if (notification.NotificationType == NotificationKind.InboxNotification.ToString() && notification is RemoteNotification inboxNotification)
            {
                var handler = handlerFactory.CreateRemoteNotificationHandler(inboxNotification) as InboxNotificationHandler;
                if (handler != null && await handler.ProcessPushNotificationPayload(NotificationMessageSourceType.AndroidPushNotification))
                {
                    await handler.HandleAsync(appNotOpen, inboxNotification, async remoteNotif =>
                    {
                        // Local notification ids are ints: ids above 9999 keep their last four digits.
                        var msgId = handler.NotificationMessage.MsgID.ToString();
                        remoteNotif.Id = Convert.ToInt32(msgId.Length > 4 ? msgId.Substring(msgId.Length - 4) : msgId);
                        CreateLocalNotification(remoteNotif);
                        await new NotificationAPIHelper().StoreInMessageCache(handler.NotificationMessage);
                        if (!appNotOpen)
                        {
                            foreach (var page in Application.Current.MainPage.Navigation.NavigationStack)
                            {
                                if (page is NotificationsPage notificationsPage && (notificationsPage.BindingContext as NotificationsViewModel).FilteredOption == "All")
                                {
                                    Device.BeginInvokeOnMainThread(() => (notificationsPage.BindingContext as NotificationsViewModel).FilteredNotifications.Insert(0, handler.NotificationMessage));
                                    break;
                                }
                            }
                        }
                    });
                }

                App.NotificationBadgeCount = inboxNotification.Badge;
                return;
            }

            if (notification is RemoteNotification remoteNotification)
            {
                var handler = handlerFactory.CreateRemoteNotificationHandler(remoteNotification);
                if (handler != null)
                    await handler.HandleAsync(appNotOpen, remoteNotification, remoteNotif => { });

                CreateLocalNotification(notification);
                new NativeHelper_Device().SetAppBadge(await SharedNotificationHelper.GetBadgeCount());
            }
        }

        /// <summary>NotificationFactory_Android.Create, for the keys the registered templates carry.</summary>
        static BaseNotification Create(IDictionary<string, string> message)
        {
            string Get(string key) => message.TryGetValue(key, out var value) ? value : null;
            try
            {
                if ((Get("payloadType") ?? string.Empty).IndexOf(ConstantNotifications.NotificationPayloadInboxType, StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    var customData = Get("payload");
                    var info = JsonConvert.DeserializeObject<InboxNotificationInfo>(customData);
                    return new RemoteNotification
                    {
                        NotificationType = NotificationKind.InboxNotification.ToString(),
                        Title = Get("title"),
                        Message = Get("message"),
                        Badge = Convert.ToInt32(Get("badge")),
                        DateSent = info.CreateDateTime,
                        CustomData = customData,
                        New = true
                    };
                }

                if ((Get("remoteTags") ?? string.Empty).IndexOf("hotelsurvey", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    return new RemoteNotification
                    {
                        NotificationType = "Remote",
                        Title = Get("remoteTitle"),
                        Message = Get("remoteMessage"),
                        DateSent = RemoteHotelSurvey.FromJson(Get("remoteSentOn")).SentOn.ToUniversalTime(),
                        Tags = Get("remoteTags"),
                        CustomData = Get("remoteSentOn"),
                        New = true
                    };
                }

                foreach (var kind in new[] { "emergency", "broadcast" })
                {
                    if ((Get(kind + "Tags") ?? string.Empty).IndexOf(ConstantNotifications.TemplateTagSubject + kind, StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        return new RemoteNotification
                        {
                            NotificationType = kind == "emergency" ? "Emergency" : "Broadcast",
                            Title = Get(kind + "Title"),
                            Message = Get(kind + "Message"),
                            DateSent = DateTime.Parse(Get(kind + "SentOn")).ToUniversalTime(),
                            Tags = Get(kind + "Tags"),
                            CustomData = string.Empty,
                            New = true
                        };
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Could not create local notification: " + e.Message);
            }

            return null;
        }

        /// <summary>NotificationFactory_Android.CreateLocalNotification: the tray entry, links shown as their text.</summary>
        static void CreateLocalNotification(BaseNotification notification)
        {
            var text = NotificationType.IsBlastNotification(notification.NotificationType)
                ? Regex.Replace(notification.Message, @"<a [^>]+>(.*?)<\/a>", "$1")
                : notification.Message;
            NotificationManager_Device.Post(notification.NotificationType, notification.Id, notification.Title, text);
        }
    }
}
