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

            Xamarin.Forms.Device.PlatformServices = new PlatformServices(SharedDevice.MainThread);
            MainActivity.OnCreateApplication();
            DependencyService.RegisterSingleton<INativeHelper>(new NativeHelper_Device());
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
        }

        [Fact]
        public async Task A_message_read_offline_waits_in_the_cache_as_modified()
        {
            await Send("Only");
            var api = new NotificationAPIHelper();
            var inbox = await SyncAsync(api);
            Connectivity.SetNetworkAccess(NetworkAccess.None);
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
                Connectivity.SetNetworkAccess(NetworkAccess.Internet);
            }
            Assert.Equal(1, (await api.GetNotificationCounts("123456")).unreadMsgCount);
        }

        [Fact]
        public async Task An_inbox_push_goes_to_the_inbox_and_not_to_the_push_message_list()
        {
            foreach (var subscription in await new NotificationAPIHelper().GetSubscriptions("123456"))
                await App.InboxSubscriptionRepo.InsertAsync(subscription);
            var sent = await (await _union.PostAsJsonAsync("/InboxNotification/SendNotification",
                new { MemberID = "123456", SubCategory = "Hotel", Subject = "Gate change", MsgBody = "Text" })).Content.ReadFromJsonAsync<JsonElement>();
            var push = new RemoteNotification
            {
                NotificationType = DALVINOR.MAP.Core.Notifications.NotificationKind.inboxCampaign.ToString(),
                Title = sent.GetProperty("title").GetString(),
                CustomData = sent.GetProperty("payload").GetString()
            };

            var handler = Assert.IsType<InboxNotificationHandler>(new NotificationHandlerFactory().CreateRemoteNotificationHandler(push));
            Assert.True(await handler.ProcessPushNotificationPayload(NotificationMessageSourceType.AndroidPushNotification));
            RemoteNotification handedOver = null;
            await handler.HandleAsync(false, push, notification => handedOver = notification);

            Assert.Same(push, handedOver);
            Assert.Equal("Gate change", handler.NotificationMessage.Subject);
            Assert.Empty(await App.RemoteNotificationRepo.AllAsync());
        }
    }
}
