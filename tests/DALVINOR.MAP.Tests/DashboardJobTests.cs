using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.HotelSurvey;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Pages;
using DALVINOR.MAP.StandInDevice;
using Xamarin.Forms;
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
            var shown = Screen.Views(Screen.Top).ToList();
            Assert.Contains("Hours of service and rest", Screen.NativeWebView(shown.OfType<WebView>().Single()).Content);
            Assert.DoesNotContain(shown.OfType<ActivityIndicator>(), indicator => indicator.IsRunning);
            _device.Do(() => App.AppNavPage.PopToRootAsync());
        }

        [Fact]
        public void The_Contract_page_s_PDF_link_downloads_the_contract()
        {
            _device.OnDashboard();
            _device.Do(() => Commands.Tap("Contract"));
            _device.Do(() => Commands.Link("JCBA (PDF)"));
            Assert.Equal("Do you want to download the file?", _device.Answer().Message);

            Assert.StartsWith("%PDF-", Downloaded("JCBA.pdf"));
            _device.Do(() => App.AppNavPage.PopToRootAsync());
        }

        [Fact]
        public void A_Flightline_issue_from_the_News_tile_is_downloaded_from_the_menu()
        {
            _device.OnDashboard();
            _device.Do(() => Commands.Tap("News"));
            _device.Do(() => Commands.Link("Flightline"));
            _device.Do(() => Commands.Link("March 2026"));
            _device.Do(() => Commands.Tap("Menu"));
            _device.Do(() => Commands.Answer(_device.Screen, "Download Document"));

            Assert.Equal("SUCCESS", _device.Answer().Title);
            Assert.StartsWith("%PDF-", Downloaded("FL032026.pdf"));
            _device.Do(() => App.AppNavPage.PopToRootAsync());
        }

        /// <summary>The file's text once the app has written it to the phone's external files (waiting up to 10 s).</summary>
        string Downloaded(string name)
        {
            var file = Path.Combine(Android.App.DeviceRuntime.Folder("external"), name);
            for (var i = 0; i < 50 && !File.Exists(file); i++)
            {
                Thread.Sleep(200);
                _device.Do(() => { });
            }
            return File.ReadAllText(file);
        }

        [Fact]
        public void Cancel_Download_in_the_logbook_s_menu_stops_getting_the_latest_logbook_on_a_slow_network()
        {
            _device.OnDashboard();
            _device.Do(() => Commands.Tap("Logbook"));
            // As on the run's first download, the TASC token is fetched before the logbook.
            App.TascToken = null;
            // The server answers 3 s late; the device takes a touch once a request has been on its way 1 s.
            Environment.SetEnvironmentVariable("DALVINOR_SERVER_DELAY", "3");
            SharedDevice.MainThread.WaitingTime = TimeSpan.FromSeconds(1);
            try
            {
                _device.Do(() => Commands.Tap("Menu"));
                _device.Do(() => Commands.Answer(_device.Screen, "Get Latest"));
                _device.Do(() => Commands.Tap("Menu"));
                _device.Do(() => Commands.Answer(_device.Screen, "Cancel Download"));

                Assert.Equal("The Logbook download has been canceled.", _device.Answer().Message);
            }
            finally
            {
                Environment.SetEnvironmentVariable("DALVINOR_SERVER_DELAY", null);
                SharedDevice.MainThread.WaitingTime = null;
            }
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
    public class DashboardMenuJobTests : DeviceProcessTests
    {
        /// <summary>The first run up to the inbox offer, then these commands; returns the screens.</summary>
        string OnDevice(params string[] commands) =>
            DeviceProcess.Run(_server.Urls.First(), _deviceFolder, DeviceProcess.FirstRun().TakeWhile(c => c != "tap Not Now").Concat(commands));

        [Fact]
        public void The_bell_counts_the_welcome_message_once_the_inbox_is_activated_and_after_a_restart_and_opens_the_inbox()
        {
            var screens = OnDevice("tap Activate Inbox", "wait 5", "tap Done").Replace("\r\n", "\n");
            var restarted = DeviceProcess.Run(_server.Urls.First(), _deviceFolder, new[] { "tap 1", "tap 2", "tap 3", "tap 4", "tap glyph E7F4", "wait 3" }).Replace("\r\n", "\n");

            Assert.Contains("title bar: label: Dashboard | [tap] glyph E7F4 · 1 |", screens.Substring(screens.IndexOf("> tap Done", StringComparison.Ordinal)));
            Assert.Contains("title bar: label: Dashboard | [tap] glyph E7F4 · 1 |", restarted.Substring(restarted.IndexOf("> tap 4", StringComparison.Ordinal)));
            Assert.Contains("> tap glyph E7F4\n====  [NotificationsPage]\n  title bar: label: Notifications | [button] filter | [button] glyph E887 | [button] glyph E8B8", restarted);
            // Its messages are synced as it appears: the welcome message is listed.
            Assert.Contains("Union messages, broadcasts and hotel surveys now arrive here.", restarted.Substring(restarted.LastIndexOf("> wait 3", StringComparison.Ordinal)));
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
