// Stand-in for Firebase bringing a push message to the phone: the command has the union send one to
// this device, and what the phone receives goes to the app's messaging service (Phone.Deliver):
//   push inbox SUBCATEGORY | SUBJECT | BODY   (the inbox campaign tool: POST /InboxNotification/SendNotification)
//   push emergency TITLE | MESSAGE
//   push broadcast TITLE | MESSAGE
//   push survey HOTEL | STATION               (the union's survey after a stay: POST /HotelMobileDebrief/SendHotelSurvey)
// The hub stand-in (POST /messages) fills the template this device registered for that type; its
// "data" is what the phone receives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using DALVINOR.MAP.Helpers;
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
                    case "survey" when parts.Length == 2:
                        var surveyed = (await App.AccountRepo.GetAsync(App.AccountId))?.EmployeeNumber;
                        var survey = await Post("/HotelMobileDebrief/SendHotelSurvey", new { MemberID = surveyed, HotelName = parts[0], HotelStation = parts[1], HotelCheckInDate = DateTime.UtcNow.AddHours(-20), NextDepartureDate = DateTime.UtcNow.AddHours(2) });
                        type = "Remote";
                        properties = new[] { "remoteTags", "remoteTitle", "remoteMessage", "remoteSentOn" }.ToDictionary(k => k, k => survey.GetProperty(k).GetString());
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
                    default:
                        Console.WriteLine("?? push inbox SUBCATEGORY | SUBJECT | BODY, push emergency|broadcast TITLE | MESSAGE, push survey HOTEL | STATION");
                        return;
                }

                var handle = Phone.Token;
                var messages = await Post("/messages", new { NotificationType = type, Properties = properties });
                var mine = messages.EnumerateArray().FirstOrDefault(m => m.GetProperty("Handle").GetString() == handle);
                if (mine.ValueKind == JsonValueKind.Undefined)
                {
                    Console.WriteLine($"?? this device is not registered for {type} messages");
                    return;
                }

                var data = JsonDocument.Parse(mine.GetProperty("Payload").GetString()).RootElement.GetProperty("data");
                Phone.Deliver(data.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.GetString()));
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
            using (var response = await Union.PostAsJsonAsync(new Uri(Android.App.DeviceRuntime.ServerUrl, path), body))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadFromJsonAsync<JsonElement>();
            }
        }
    }
}
