using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models.Inbox;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Pages;
using DALVINOR.MAP.StandInDevice;
using Xamarin.Forms;
using Xunit;

namespace DALVINOR.MAP.Tests
{
    /// <summary>
    /// The inbox's pages on the signed-in device: the list, a message's page, help, storage counts and
    /// download all, as the member taps them.
    /// </summary>
    [Collection("Device")]
    public class InboxPagesJobTests
    {
        private readonly SignedInDevice _device;
        private readonly HttpClient _union = new HttpClient { BaseAddress = Android.App.DeviceRuntime.ServerUrl };

        public InboxPagesJobTests(SignedInDevice device)
        {
            _device = device;
        }

        NotificationsViewModel OpenInbox()
        {
            _device.OnDashboard();
            var inbox = new NotificationsPage("123456");
            _device.Do(() => App.AppNavPage.PushAsync(inbox));
            return (NotificationsViewModel)inbox.BindingContext;
        }

        async Task SendAsync(string subject, string body) =>
            (await _union.PostAsJsonAsync("/InboxNotification/SendNotification", new { MemberID = "123456", SubCategory = "Union News", Subject = subject, MsgBody = body })).EnsureSuccessStatusCode();

        /// <summary>Lets timers and late answers run on the device for a while.</summary>
        void Settle(int milliseconds)
        {
            Thread.Sleep(milliseconds);
            _device.Do(() => { });
        }

        [Fact]
        public void Help_from_the_inbox_shows_the_server_s_help()
        {
            OpenInbox();
            _device.Do(() => Commands.Tap("glyph E887"));

            var help = (NotificationHelpViewModel)Assert.IsType<NotificationHelpPage>(Screen.Top).BindingContext;
            Settle(500);
            Assert.Contains(help.Elements, e => e.display?.StartsWith("Pull down to fetch new messages") == true);
            _device.Do(() => App.AppNavPage.PopToRootAsync());
        }

        [Fact]
        public async Task Storage_shows_the_server_s_unread_count_by_name()
        {
            await SendAsync("Counted", "Counted body");
            OpenInbox();
            var page = new NotificationPreferencesCountsPage();
            _device.Do(() => App.AppNavPage.PushAsync(page));
            Settle(1500);

            var counts = await new NotificationAPIHelper().GetNotificationCounts("123456");
            var storage = (NotificationPreferencesCountsViewModel)page.BindingContext;
            Assert.Contains($"Unread: {counts.unreadMsgCount}", Screen.Views(page).OfType<Label>().Select(l => l.Text));
            Assert.True(storage.IsUnreadVisible);
            Assert.True(storage.UnreadCountGraph > 0);
            _device.Do(() => App.AppNavPage.PopToRootAsync());
        }

        [Fact]
        public void A_message_s_only_link_opens_in_the_app_only_when_its_host_is_in_the_union_s_domain()
        {
            var inbox = OpenInbox();
            NotificationMessage Linking(string href) => new NotificationMessage { MsgBody = $"<p>See <a href=\"{href}\">the notice</a></p>" };

            _device.Do(() => inbox.HyperlinkButtonTapped.Execute(Linking("https://www.members.example/notice")));
            var inApp = Screen.Top;
            _device.Do(() => App.AppNavPage.PopAsync());
            _device.Do(() => inbox.HyperlinkButtonTapped.Execute(Linking("https://login.example/members.example/notice")));

            Assert.IsType<HyperlinkWebViewPage>(inApp);
            Assert.Equal("You are now leaving the DALVINOR application.", _device.Answer()?.Message);
            _device.Do(() => App.AppNavPage.PopToRootAsync());
        }

        [Fact]
        public async Task Cache_upkeep_keeps_a_message_whose_category_is_shorter_than_its_three_letter_mark()
        {
            var shortCategory = new NotificationMessage { MsgID = 990001, MemberID = "123456", Category = "HR", Subject = "Short category", MsgBody = "Short category body", CreateDateTime = DateTime.Now };
            await new InboxNotificationMessagesService().SaveNotificationMessageToStorageAsync(shortCategory);
            App.SettingsInstance.AddOrUpdateValue("InboxCacheMaintenanceRequired", true);

            OpenInbox();
            Settle(1500);

            var kept = await new InboxNotificationMessagesService().GetNotificationMessageFromStorageAsync(990001);
            Assert.Equal("HR", kept?.AvatarFirstCharacter);
            Assert.False(App.SettingsInstance.GetValueOrDefault("InboxCacheMaintenanceRequired", true));
            await new InboxNotificationMessagesService().DeleteNotificationMessageFromStorageAsync(shortCategory);
            _device.Do(() => App.AppNavPage.PopToRootAsync());
        }

        [Fact]
        public async Task Purge_behind_the_PIN_empties_the_deleted_items_and_only_five_wrong_PINs_lock_reopened_keypads()
        {
            var inbox = OpenInbox();
            async Task DeleteOneAndPurge(string subject)
            {
                await SendAsync(subject, subject + " body");
                _device.Do(() => inbox.PullToRefreshCommand.Execute(null));
                Settle(1000);
                _device.Do(() => Commands.Hold(subject + " body"));
                _device.Do(() => Commands.Tap("Delete"));
                _device.Do(() => inbox.PullToRefreshCommand.Execute(null));
                Settle(1000);
                _device.Do(() => App.AppNavPage.PushAsync(new NotificationPreferencesCountsPage()));
                Settle(1500);
                _device.Do(() => Commands.Tap("Manage Storage"));
                _device.Do(() => Commands.Tap("Purge All Deleted Items"));
            }
            void Enter(string pin)
            {
                foreach (var digit in pin)
                    _device.Do(() => Commands.Tap(digit.ToString()));
                Settle(500);
            }
            bool ReopenedLocked()
            {
                _device.Do(() => Commands.Tap("Abort"));
                _device.Do(() => Commands.Tap("Purge All Deleted Items"));
                return ((PasscodeEntryViewModel)Screen.Top.BindingContext).IsKeypadLocked;
            }

            await DeleteOneAndPurge("Purged");
            Enter("9999");
            Assert.False(ReopenedLocked());
            Enter("1234");
            _device.Do(() => Commands.Answer(_device.Screen, "Purge All Deleted Items"));
            Settle(1000);
            Assert.Equal(0, (await new NotificationAPIHelper().GetNotificationCounts("123456")).deletedMsgCount);

            _device.Do(() => App.AppNavPage.PopAsync());
            await DeleteOneAndPurge("Locked out");
            for (var i = 0; i < 5; i++)
                Enter("9999");
            Assert.True(ReopenedLocked());
            _device.Do(() => Commands.Tap("Abort"));

            // A restore of the one left deleted whose request fails (the network gone once it was asked for) says so.
            _device.Do(() => Commands.Tap("Restore All Deleted Items"));
            _device.Do(() => Xamarin.Essentials.Connectivity.SetNetworkAccess(Xamarin.Essentials.NetworkAccess.None));
            Android.App.DeviceRuntime.Online = false;
            try
            {
                _device.Do(() => Commands.Answer(_device.Screen, "Restore All Deleted Items"));
                Assert.Equal("Error restoring deleted notifications", _device.Answer()?.Message);
            }
            finally
            {
                Android.App.DeviceRuntime.Online = true;
                _device.Do(() => Xamarin.Essentials.Connectivity.SetNetworkAccess(Xamarin.Essentials.NetworkAccess.Internet));
            }
            _device.Do(() => App.AppNavPage.PopToRootAsync());
        }

        [Fact]
        public async Task Messages_flagged_in_the_list_and_on_their_page_are_flagged_on_the_server_after_the_sync()
        {
            var inbox = OpenInbox();
            _device.Do(() => Push.Run("inbox Union News | Flag in list | Flagged from the list"));
            _device.Do(() => Push.Run("inbox Union News | Flag on page | Flagged from its page"));

            _device.Do(() => Commands.Hold("Flagged from the list"));
            _device.Do(() => Commands.Tap("Flag"));
            _device.Do(() => Commands.Tap("Flagged from its page"));
            Settle(1500);
            var readLabel = Screen.Views(Screen.Top).OfType<Label>().Select(l => l.Text).Intersect(new[] { "Read", "Unread" });
            _device.Do(() => Commands.Tap("Flag"));
            _device.Do(Phone.Back);
            _device.Do(() => inbox.PullToRefreshCommand.Execute(null));
            Settle(1500);

            Assert.Equal("Unread", Assert.Single(readLabel));
            var flagged = await new NotificationAPIHelper().GetNotificationsRange("-1", 20, "123456", "Flagged");
            Assert.Contains(flagged, m => m.Subject == "Flag in list");
            Assert.Contains(flagged, m => m.Subject == "Flag on page");
            Assert.All(inbox.FilteredNotifications.Where(m => m.Subject.StartsWith("Flag ")), m => Assert.True(m.IsFlagged));
            _device.Do(() => App.AppNavPage.PopToRootAsync());
        }

        [Fact]
        public async Task Download_all_from_select_all_leaves_every_message_selected_once()
        {
            // Before the inbox has the server's counts, Select All selects what is shown.
            var waiting = (NotificationsViewModel)new NotificationsPage("123456").BindingContext;
            _device.Do(() =>
            {
                waiting.FilteredNotifications.Add(new NotificationMessage { MsgID = 990002, Subject = "Shown" });
                waiting.SelectAllCommand.Execute(null);
            });
            Assert.Equal("1 Selected", waiting.SelectionNumber);

            var inbox = OpenInbox();
            for (var i = 1; i <= 25; i++)
                await SendAsync("Bulk " + i, "Bulk message " + i);
            _device.Do(() => inbox.PullToRefreshCommand.Execute(null));
            Settle(1000);

            _device.Do(() => Commands.Hold("Bulk message 25"));
            _device.Do(() => Commands.Tap("Select All"));
            Assert.Contains("would you like to download them?", _device.Answer().Message);
            for (var i = 0; i < 50 && !Screen.Views(Screen.Top).OfType<Label>().Any(l => l.Text == "Download Completed"); i++)
                Settle(200);
            _device.Do(() => Commands.Tap("Back"));
            Settle(1500);

            Assert.True(inbox.FilteredNotifications.Count >= 25, inbox.FilteredNotifications.Count + " shown");
            Assert.Equal($"{inbox.FilteredNotifications.Count} Selected", inbox.SelectionNumber);
            Assert.Equal("Unselect All", inbox.SelectAllLabel);
            _device.Do(() => inbox.UnselectSelectedNotifications.Execute(null));
            _device.Do(() => App.AppNavPage.PopToRootAsync());
        }
    }
}
