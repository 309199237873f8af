using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Pages;
using DALVINOR.MAP.StandInDevice;
using Microsoft.AspNetCore.Builder;
using Xamarin.Forms;
using Xunit;

namespace DALVINOR.MAP.Tests
{
    /// <summary>
    /// Trip info and the logbook, driven on the stand-in device from the app's start (first run:
    /// sign-in, PIN, flight profile, PIN check) against the stand-in server; and a second start.
    /// </summary>
    public class TripJobTests : IAsyncLifetime
    {
        WebApplication _server;
        string _deviceFolder;

        public async Task InitializeAsync()
        {
            _deviceFolder = Directory.CreateTempSubdirectory("trip").FullName;
            _server = Server.Program.Build("http://127.0.0.1:0");
            await _server.StartAsync();
        }

        public async Task DisposeAsync() => await _server.DisposeAsync();

        /// <summary>
        /// Runs the device program with the first run and these commands typed in; returns the screens.
        /// </summary>
        string OnDevice(params string[] commands) => OnDevice(_server.Urls.First(), _deviceFolder, DeviceProcess.FirstRun().Concat(commands));

        static string OnDevice(string serverUrl, string deviceFolder, IEnumerable<string> commands) => DeviceProcess.Run(serverUrl, deviceFolder, commands);

        [Fact]
        public void The_logbook_tile_downloads_the_logbook_into_the_device_and_opens_it()
        {
            var screens = OnDevice("tap Logbook");

            var logbook = Assert.Single(Directory.GetFiles(_deviceFolder, "logbook.pdf", SearchOption.AllDirectories));
            Assert.StartsWith("%PDF-", File.ReadAllText(logbook));
            Assert.Contains("opened: content://com.dalvinor.map.fileprovider/external/logbook.pdf (application/pdf)", screens);
        }

        [Fact]
        public void Trip_info_fills_each_member_s_panels_from_their_trips_and_keeps_them_in_history()
        {
            string[] tripInfo = { "tap Trip/Commuter Info", "tap Trip Info", "back", "tap Trip Info History" };
            var screens = OnDevice(tripInfo);
            var other = OnDevice(_server.Urls.First(), Directory.CreateTempSubdirectory("trip").FullName, DeviceProcess.FirstRun("654321", "Captain#2026", "decs4321").Concat(tripInfo));

            var history = screens.Substring(screens.LastIndexOf("==== Trip Info History", StringComparison.Ordinal));
            var otherHistory = other.Substring(other.LastIndexOf("==== Trip Info History", StringComparison.Ordinal));
            Assert.Contains("TRIP 3412 123456 DFW 737 CA", history);
            Assert.Contains("TRIP 5120 654321 ORD A321 FO", otherHistory);
        }

        [Fact]
        public async Task A_second_start_after_the_server_restarts_keeps_the_member_signed_in()
        {
            var serverFolder = Directory.CreateTempSubdirectory("server").FullName;
            var server = Server.Program.Build("http://127.0.0.1:0", null, serverFolder);
            await server.StartAsync();
            var url = server.Urls.First();
            OnDevice(url, _deviceFolder, DeviceProcess.FirstRun());
            await server.DisposeAsync();

            await using var restarted = Server.Program.Build(url, null, serverFolder);
            await restarted.StartAsync();
            var screens = OnDevice(url, _deviceFolder, new[] { "tap 1", "tap 2", "tap 3", "tap 4", "tap Not Now", "tap overlay", "tap Sabre" });

            Assert.Contains("web: https://tasc.crewunion.example/Sabre/Decs.aspx", screens);
            Assert.DoesNotContain("Unauthorized", screens);
        }

        [Fact]
        public void After_a_reset_the_default_profile_switched_off_or_deleted_stays_current_for_trip_info()
        {
            OnDevice();
            var screens = OnDevice(_server.Urls.First(), _deviceFolder, new[] { "tap Reset", "answer Confirm Reset" }.Concat(DeviceProcess.FirstRun()).Concat(new[]
            {
                "tap glyph E5D4", "answer Settings", "tap Profiles", "tap Default Profile", "tap CurrentProfileSwitch", "tap Save",
                "tap Default Profile", "tap Delete", "back", "tap Not Now", "tap Trip/Commuter Info", "tap Trip Info",
            }));

            var deleted = screens.Substring(screens.LastIndexOf("> tap Delete", StringComparison.Ordinal));
            Assert.Contains("row: Default Profile", deleted.Substring(0, deleted.IndexOf("> back", StringComparison.Ordinal)));
            var tripInfo = screens.Substring(screens.LastIndexOf("> tap Trip Info", StringComparison.Ordinal));
            Assert.Contains("==== Trip Info [TripInfoPage]", tripInfo);
            Assert.Contains("[tap] HI3", tripInfo);
            Assert.DoesNotContain("Exception", screens);
        }

        [Fact]
        public void The_logbook_remembers_the_get_latest_answer_and_its_menu_turns_it_off()
        {
            var screens = OnDevice("tap Logbook", "back", "tap Not Now", "tap Logbook", "tap Remember my answer", "tap Yes", "tap Menu");

            Assert.Contains("switch \"Remember my answer\": on", screens);
            Assert.Contains("!! choose: Logbook Menu [Get Latest] [Turn the Get Latest Setting Off] [Cancel]", screens);
        }

        [Fact]
        public void A_download_is_filed_by_the_page_visited_before_it()
        {
            Assert.Equal(FileType.Flightline, DownloadHelper.GetFileType("https://www.union-portal.example/Portals/0/Publications/Flightline/2019/03/index.html"));
            Assert.Equal(FileType.ContractFile, DownloadHelper.GetFileType("https://www.member-portal.example/ContractResources"));
            Assert.Equal(FileType.SeniorityIntegration, DownloadHelper.GetFileType("https://www.union-portal.example/Indexes/Seniority-Integration"));
            Assert.Equal(FileType.Other, DownloadHelper.GetFileType("https://www.members.example/MobileNews"));
        }
    }

    /// <summary>
    /// Trip info's leg links on the signed-in device: a leg's link in HI3, as the trip info web view
    /// reports its tap, brings that leg, and Reset Trip the whole trip again.
    /// </summary>
    [Collection("Device")]
    public class TripLegJobTests
    {
        private readonly SignedInDevice _device;

        public TripLegJobTests(SignedInDevice device)
        {
            _device = device;
        }

        [Fact]
        public void A_leg_link_in_HI3_brings_that_leg_and_Reset_Trip_the_first_again()
        {
            _device.OnDashboard();
            var decPassword = SetDecPassword("decs1234");
            var page = new TripInfoPage();
            var trip = (TripInfoViewModel)page.BindingContext;
            _device.Do(() => App.AppNavPage.PushAsync(page));

            var link = Regex.Match(trip.HI3, "<a href=\"(/[^\"]+)\">1235<").Groups[1].Value;
            _device.Do(() => MessagingCenter.Send(new RenderMessage { Command = "RefreshPage", Param = link }, "RefreshTripInfo"));
            var leg = trip.FlightPlan;
            _device.Do(() => Commands.Tap("Reset Trip"));
            _device.Do(() => App.AppNavPage.PopToRootAsync());
            SetDecPassword(decPassword);

            Assert.Contains("1235 16MAR LAX-DFW", leg);
            Assert.Contains("1234 15MAR DFW-LAX", trip.FlightPlan);
            Assert.DoesNotContain(page.ToolbarItems, item => item.Text == "Reset Trip");
        }

        /// <summary>Gives the device's account this DEC password (UpdateAsync encrypts the row it is given); returns the one it had.</summary>
        static string SetDecPassword(string password)
        {
            var account = App.AccountRepo.GetAsync(App.AccountId).Result;
            var had = account.DecPassword;
            account.DecPassword = password;
            App.AccountRepo.UpdateAsync(account).Wait();
            return had;
        }
    }
}
