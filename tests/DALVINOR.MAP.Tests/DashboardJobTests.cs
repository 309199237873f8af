using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace DALVINOR.MAP.Tests
{
    /// <summary>
    /// The dashboard's title bar on the stand-in device, from the app's start: the bell and the ⋮ menu.
    /// </summary>
    public class DashboardJobTests : IAsyncLifetime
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
            var screens = OnDevice("tap Activate Inbox", "wait 5", "tap Done", "tap glyph E7F4");

            Assert.Contains("> tap glyph E7F4\n====  [NotificationsPage]\n  title bar: label: Notifications | [button] filter | [button] glyph E887 | [button] glyph E8B8", screens.Replace("\r\n", "\n"));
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
