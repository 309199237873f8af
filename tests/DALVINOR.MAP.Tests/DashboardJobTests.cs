using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.HotelSurvey;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Pages;
using DALVINOR.MAP.StandInDevice;
using Xunit;

namespace DALVINOR.MAP.Tests
{
    /// <summary>
    /// What the signed-in device's dashboard offers: its tiles and the list of hotel surveys put off
    /// for later.
    /// </summary>
    [Collection("Device")]
    public class DashboardJobTests
    {
        private readonly SignedInDevice _device;

        public DashboardJobTests(SignedInDevice device)
        {
            _device = device;
        }

        [Fact]
        public void The_Section_6_tile_opens_the_member_site_s_Section_6_page()
        {
            _device.OnDashboard();
            _device.Do(() => Commands.Tap("Section 6"));

            Assert.IsType<Section6Page>(Screen.Top);
            Assert.Equal("Section 6", Screen.Top.Title);
            _device.Do(() => App.AppNavPage.PopToRootAsync());
        }

        [Fact]
        public void Delete_all_in_the_survey_list_removes_the_surveys_put_off_and_their_reminders()
        {
            _device.OnDashboard();
            var survey = HotelTransportAnsweredSurvey.From(new RemoteHotelSurvey { HotelName = "Grand Hotel", HotelStation = "DFW", HotelCheckInDate = new DateTime(2026, 12, 10), NextDepartureDate = new DateTime(2026, 12, 11, 14, 0, 0), NotificationId = 57 });
            _device.Do(() => ServiceHelpers.ShowHotelSurveyPageAsync(survey));
            _device.Do(() => Commands.Tap("Remind Later"));
            _device.Answer();
            var reminders = () => DALVINOR.MAP.Droid.Implementations.SettingsImplementation_Android.Instance.GetValueOrDefault("LocalNotificationSharedPrefIndexesKey", string.Empty);
            Assert.NotEmpty(reminders());

            // The dashboard is back on top and offers the inbox again.
            _device.OnDashboard();
            _device.Do(() => App.AppNavPage.PushAsync(new HotelSurveySubscriptionListPage()));
            _device.Do(() => Commands.Tap("Delete All"));

            Assert.Empty(reminders());
            Assert.Empty(App.HotelTransAnsweredSurveyRepo.AllAsync().Result);
            _device.Do(() => App.AppNavPage.PopToRootAsync());
        }
    }

    /// <summary>
    /// The dashboard's title bar on the stand-in device, from the app's start: the bell and the ⋮ menu.
    /// </summary>
    public class DashboardMenuJobTests : IAsyncLifetime
    {
        WebApplication _server;
        string _deviceFolder;

        public async Task InitializeAsync()
        {
            _deviceFolder = Directory.CreateTempSubdirectory("dashboard").FullName;
            _server = Server.Program.Build("http://127.0.0.1:0");
            await _server.StartAsync();
        }

        public async Task DisposeAsync() => await _server.DisposeAsync();

        /// <summary>The first run up to the inbox offer, then these commands; returns the screens.</summary>
        string OnDevice(params string[] commands) =>
            DeviceProcess.Run(_server.Urls.First(), _deviceFolder, DeviceProcess.FirstRun().TakeWhile(c => c != "tap Not Now").Concat(commands));

        [Fact]
        public void The_bell_opens_the_inbox_once_the_inbox_is_activated()
        {
            var screens = OnDevice("tap Activate Inbox", "wait 5", "tap Done", "tap glyph E7F4", "wait 3");

            Assert.Contains("> tap glyph E7F4\n====  [NotificationsPage]\n  title bar: label: Notifications | [button] filter | [button] glyph E887 | [button] glyph E8B8", screens.Replace("\r\n", "\n"));
            // Its messages are synced as it appears: the welcome message is listed.
            Assert.Contains("Union messages, broadcasts and hotel surveys now arrive here.", screens.Substring(screens.LastIndexOf("> wait 3", StringComparison.Ordinal)));
        }

        [Fact]
        public void Each_entry_of_the_menu_opens_its_page()
        {
            var screens = OnDevice("tap Don't show at startup",
                "tap glyph E5D4", "answer Settings", "back",
                "tap glyph E5D4", "answer Feedback", "back",
                "tap glyph E5D4", "answer Messages & Hotel Surveys", "back",
                "tap glyph E5D4", "answer Remind Me Later Hotel Surveys");

            Assert.Contains("!! choose: Dashboard Menu [Remind Me Later Hotel Surveys] [Messages & Hotel Surveys] [Settings] [Feedback] [Cancel]", screens);
            foreach (var (entry, page) in new[]
            {
                ("Settings", "General [GeneralSettingsPage]"), ("Feedback", "Feedback [FeedbackPage]"),
                ("Messages & Hotel Surveys", "Notification List [NotificationListPage]"), ("Remind Me Later Hotel Surveys", "Survey List [HotelSurveySubscriptionListPage]"),
            })
                Assert.Contains($"> answer {entry}\n==== {page}", screens.Replace("\r\n", "\n"));
        }
    }
}
