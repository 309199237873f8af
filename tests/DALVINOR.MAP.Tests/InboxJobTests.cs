using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.Inbox;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Handlers;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Repositories;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.StandInDevice;
using Microsoft.AspNetCore.Builder;
using Xamarin.CommunityToolkit.ObjectModel;
using Connectivity = Xamarin.Essentials.Connectivity;
using NetworkAccess = Xamarin.Essentials.NetworkAccess;
using Xamarin.Forms;
using Xunit;

// HttpClientFactory and the repositories are shared by the app, so test classes take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DALVINOR.MAP.Tests
{
    /// <summary>
    /// The inbox against the stand-in server, with the stand-in device's storage and network (as
    /// MainApplication.OnCreate sets them up).
    /// </summary>
    [Collection(SharedDevice.OwnPhone)]
    public class InboxJobTests : IAsyncLifetime
    {
        WebApplication _server;
        HttpClient _union;

        public async Task InitializeAsync()
        {
            _server = Server.Program.Build("http://127.0.0.1:0");
            await _server.StartAsync();
            SharedDevice.NewPhone(_server.Urls.First());
            _union = new HttpClient { BaseAddress = new Uri(_server.Urls.First()) };

            SharedDevice.Do(() =>
            {
                Xamarin.Forms.Device.PlatformServices = new PlatformServices(SharedDevice.MainThread);
                new DALVINOR.MAP.Droid.MainApplication(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer).OnCreate();
            });
            await AccountRepository.Instance.InsertAsync(new Account { EmployeeNumber = "123456", DalvinorPassword = "Pilot#2026" });
        }

        public async Task DisposeAsync() => await _server.DisposeAsync();

        async Task Send(string subject) =>
            (await _union.PostAsJsonAsync("/InboxNotification/SendNotification",
                new { MemberID = "123456", SubCategory = "Union News", Subject = subject, MsgBody = "Text" })).EnsureSuccessStatusCode();

        async Task<ObservableRangeCollection<NotificationMessage>> SyncAsync(NotificationAPIHelper api)
        {
            var subscriptions = (await api.GetSubscriptions("123456")).Select(s => s.ConvertToMemberSubscription()).ToList();
            var sync = await api.PostNotificationSync(-1, -1, 20, new List<string>());
            return new ObservableRangeCollection<NotificationMessage>(sync.notifications.Select(dto => new NotificationMessage(dto, subscriptions)));
        }

        [Fact]
        public async Task A_synced_message_opened_on_the_phone_is_read_on_the_server()
        {
            await Send("First");
            await Send("Second");
            var api = new NotificationAPIHelper();
            var inbox = await SyncAsync(api);
            Assert.Equal(new[] { "Second", "First" }, inbox.Select(m => m.Subject));

            new NotificationDetailViewModel(inbox, new NotificationMessageOEX { Message = inbox[1] });
            NotificationMessageCount counts = null;
            for (var i = 0; i < 50 && counts?.unreadMsgCount != 1; i++)
            {
                await Task.Delay(100);
                counts = await api.GetNotificationCounts("123456");
            }

            Assert.Equal(1, counts.unreadMsgCount);
            var onServer = await api.GetNotificationsRange("-1", 20, "123456", "Unread");
            Assert.Equal("Second", Assert.Single(onServer).Subject);

            // Stepping from the read message to the unread one offers Read at once.
            var page = new NotificationDetailViewModel(inbox, new NotificationMessageOEX { Message = inbox[1] });
            var raised = new List<string>();
            page.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
            page.NavigatePrevious.Execute(null);
            Assert.Contains(nameof(NotificationDetailViewModel.UnreadReadLabel), raised);
            Assert.Equal("Read", page.UnreadReadLabel);
        }

        [Fact]
        public async Task A_message_read_offline_waits_in_the_cache_as_modified()
        {
            await Send("Only");
            var api = new NotificationAPIHelper();
            var inbox = await SyncAsync(api);
            SharedDevice.Do(() => Connectivity.SetNetworkAccess(NetworkAccess.None));
            try
            {
                new NotificationDetailViewModel(inbox, new NotificationMessageOEX { Message = inbox[0] });
                NotificationMessage cached = null;
                for (var i = 0; i < 50 && cached?.IsModified != true; i++)
                {
                    await Task.Delay(100);
                    cached = await new InboxNotificationMessagesService().GetNotificationMessageFromStorageAsync(inbox[0].MsgID);
                }

                Assert.True(cached.IsModified);
                Assert.True(cached.MessageRead);
            }
            finally
            {
                SharedDevice.Do(() => Connectivity.SetNetworkAccess(NetworkAccess.Internet));
            }
            Assert.Equal(1, (await api.GetNotificationCounts("123456")).unreadMsgCount);
        }
    }
}
