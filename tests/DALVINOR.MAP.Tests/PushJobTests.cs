using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Repositories;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Pages;
using DALVINOR.MAP.StandInDevice;
using Xunit;

namespace DALVINOR.MAP.Tests
{
    /// <summary>
    /// Push registration and incoming push messages on the signed-in device (its dashboard
    /// registered it when it first appeared).
    /// </summary>
    [Collection("Device")]
    public class PushJobTests
    {
        private readonly SignedInDevice _device;
        private readonly HttpClient _hub = new HttpClient { BaseAddress = Android.App.DeviceRuntime.ServerUrl };

        public PushJobTests(SignedInDevice device)
        {
            _device = device;
        }

        /// <summary>The phone's tray (or what it shows on one channel), as "title: text".</summary>
        static string[] Tray(string channel = null)
        {
            var tray = (Android.App.NotificationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.NotificationService);
            return tray.GetActiveNotifications().Where(n => channel == null || n.Notification.ChannelId == channel).Select(n => string.Join(": ", Phone.Texts(n.Notification))).ToArray();
        }

        async Task<string[]> TagsOnServerAsync(string type)
        {
            var stored = await App.AzureNotificationRegistrationRepo.GetAsync(r => r.RegistrationType == type);
            var registration = await _hub.GetFromJsonAsync<JsonElement>("/registrations/" + stored.RegistrationId);
            return registration.GetProperty("Tags").EnumerateArray().Select(t => t.GetString()).ToArray();
        }

        [Fact]
        public async Task Saving_general_settings_registers_the_device_with_the_tags_they_imply()
        {
            _device.OnDashboard();
            var hotelSurveys = (await App.GeneralSettingsRepo.GetAsync()).EnableHotelTransportSurveys;
            _device.Do(() => App.AppNavPage.PushAsync(new ApplicationSettingsTabbedPage()));
            _device.Do(() => Commands.Tap("Switch_5"));
            _device.Do(() => Commands.Tap("Save"));
            _device.Answer();

            var remoteTags = await TagsOnServerAsync("Remote");
            Assert.Equal(!hotelSurveys, remoteTags.Contains("hotelsurvey:hotelsurveyon"));
            Assert.Contains("employeeid:123456", remoteTags);
            Assert.Contains("template:emergency", await TagsOnServerAsync("Emergency"));
            _device.Do(() => App.AppNavPage.PopToRootAsync());
        }

        [Fact]
        public async Task A_registration_the_hub_no_longer_has_is_made_again_by_the_start_check()
        {
            _device.OnDashboard();
            var emergency = await App.AzureNotificationRegistrationRepo.GetAsync(r => r.RegistrationType == "Emergency");
            _device.Do(() => new NotificationServices().UnregisterNotificationInstallAsync(new[] { emergency.RegistrationId }, null, CancellationToken.None));
            Assert.Equal(HttpStatusCode.NotFound, (await _hub.GetAsync("/registrations/" + emergency.RegistrationId)).StatusCode);

            _device.Do(() => ServiceHelpers.IsDeviceRegisteredForNotifications());

            var status = HttpStatusCode.NotFound;
            for (var i = 0; i < 50 && status == HttpStatusCode.NotFound; i++)
            {
                await Task.Delay(100);
                status = (await _hub.GetAsync("/registrations/" + emergency.RegistrationId)).StatusCode;
            }
            Assert.Equal(HttpStatusCode.OK, status);
        }

        [Fact]
        public async Task An_inbox_push_goes_into_the_open_inbox_the_cache_the_tray_and_the_bell()
        {
            _device.OnDashboard();
            var inbox = new NotificationsPage("123456");
            _device.Do(() => App.AppNavPage.PushAsync(inbox));
            _device.Do(() => Push.Run("inbox Union News | Gate change | Gate B12"));

            Assert.Equal("Gate change", ((NotificationsViewModel)inbox.BindingContext).FilteredNotifications.First().Subject);
            var cached = (await InboxNotificationRepository.Instance.AllAsync()).Single(m => m.Subject == "Gate change");
            var counts = await new NotificationAPIHelper().GetNotificationCounts("123456");
            Assert.Equal(counts.unseenMsgCount, App.NotificationBadgeCount);
            Assert.Contains(Tray(), t => t.StartsWith("Gate change"));
            Assert.Equal("Gate B12", cached.MsgBody);
            _device.Do(() => App.AppNavPage.PopToRootAsync());
        }

        [Fact]
        public async Task A_tapped_inbox_push_the_open_inbox_does_not_list_is_opened_from_the_cache_when_it_shows_again()
        {
            _device.OnDashboard();
            var inbox = new NotificationsPage("123456");
            _device.Do(() => App.AppNavPage.PushAsync(inbox));
            _device.Do(() => Push.Run("inbox Union News | Listed | Listed body"));
            var tapped = new Data.Models.Inbox.NotificationMessage { MsgID = 990003, MemberID = "123456", Subject = "Tapped later", MsgBody = "Tapped later body", CreateDateTime = DateTime.Now };
            await new InboxNotificationMessagesService().SaveNotificationMessageToStorageAsync(tapped);
            App.TappedNotificationData = new Data.Models.Inbox.TappedNotification { NotificationId = tapped.MsgID };

            _device.Do(() => Commands.Tap("glyph E887"));
            _device.Do(Phone.Back);

            var shown = Screen.Top;
            await new InboxNotificationMessagesService().DeleteNotificationMessageFromStorageAsync(tapped);
            _device.Do(() => App.AppNavPage.PopToRootAsync());
            Assert.Equal("Tapped later", ((NotificationDetailViewModel)Assert.IsType<NotificationDetailPage>(shown).BindingContext).Subject);
        }

        [Fact]
        public async Task A_survey_put_off_comes_back_when_its_reminder_fires_through_the_alarm_service()
        {
            _device.OnDashboard();
            _device.Do(() => Push.Run("survey LAX Airport Inn | LAX"));
            Assert.IsType<HotelSurveyPage>(Screen.Top);
            var minutes = (await GeneralSettingsRepository.Instance.GetAsync()).HotelSurveyRemindLaterMinutes;
            await GeneralSettingsRepository.Instance.UpdateAsync(s => s.HotelSurveyRemindLaterMinutes = 0);

            _device.Do(() => Commands.Tap("Remind Later"));
            _device.Answer();
            for (var i = 0; i < 50 && !(Screen.Top is HotelSurveyPage); i++)
                _device.Do(() => Thread.Sleep(100));

            await GeneralSettingsRepository.Instance.UpdateAsync(s => s.HotelSurveyRemindLaterMinutes = minutes);
            Assert.IsType<HotelSurveyPage>(Screen.Top);
            Assert.Contains(await App.HotelTransAnsweredSurveyRepo.AllAsync(), s => s.HotelNameAnswer == "LAX Airport Inn" && s.Status == Data.Models.HotelSurvey.HotelTransportAnsweredSurvey.HotelTransSurveyStatus.RemindLater);
            Assert.Empty(DALVINOR.MAP.Droid.Implementations.SettingsImplementation_Android.Instance.GetValueOrDefault("LocalNotificationSharedPrefIndexesKey", string.Empty));
            _device.Do(async () => { while (App.AppNavPage.Navigation.ModalStack.Count > 0) await App.AppNavPage.Navigation.PopModalAsync(); });
        }

        [Fact]
        public async Task Pushes_handled_while_the_member_taps_around_are_each_kept_under_their_own_id()
        {
            _device.OnDashboard();
            var pushes = Enumerable.Range(1, 40).Select(i => new Data.Models.RemoteNotification { NotificationType = "Broadcast", Title = "Crew bus " + i, Message = "Bay " + i, DateSent = DateTime.UtcNow }).ToList();
            var taps = Task.Run(async () =>
            {
                for (var i = 0; i < 40; i++)
                    await TrackingEventHelper.SaveTrackingEventAsync("Dashboard", "Tile", ElementType.Button);
            });

            // As DALVINOR.MAP.Droid's messaging service hands each push to the app's handler, beside the taps' tracking events.
            foreach (var push in pushes)
                await new Handlers.NotificationHandlerFactory().CreateRemoteNotificationHandler(push).HandleAsync(true, push, null);
            await taps;

            foreach (var push in pushes)
                Assert.Equal(push.Title, (await App.RemoteNotificationRepo.GetAsync(push.Id))?.Title);
            await App.RemoteNotificationRepo.DeleteAllAsync(pushes);
        }

        [Fact]
        public async Task An_emergency_push_is_kept_in_the_push_list_shown_on_its_channel_and_counted_on_the_launcher()
        {
            _device.OnDashboard();
            _device.Do(() => Push.Run("emergency Ramp closed | Lightning <a href=\"https://x.example\">nearby</a>"));

            var kept = (await App.RemoteNotificationRepo.AllAsync()).Single(n => n.Title == "Ramp closed");
            Assert.Equal("Emergency", kept.NotificationType);
            Assert.IsType<NotificationDetailsPage>(Screen.Top);
            Assert.Contains("Ramp closed: Lightning nearby", Tray(App.Notifications_EmergencyChannelId));
            Assert.Equal(App.NotificationBadgeCount + App.HotelBadgeCount, Plugin.Badge.CrossBadge.Current.Count);
            _device.Do(() => App.AppNavPage.PopToRootAsync());
        }
    }
}
