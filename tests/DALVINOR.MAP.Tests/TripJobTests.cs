using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace DALVINOR.MAP.Tests
{
    /// <summary>
    /// Trip info and the logbook, driven on the stand-in device from the app's start (first run:
    /// sign-in, PIN, flight profile, PIN check) against the stand-in server.
    /// </summary>
    public class TripJobTests : IAsyncLifetime
    {
        static readonly string[] FirstRun =
        {
            "type EmployeeNumber = 123456", "type DalvinorPassword = Pilot#2026", "type DecPassword = decs1234", "tap Save",
            "type PinCode = 1234", "type ConfirmPinCode = 1234", "tap Create", "tap Create",
            "tap 1", "tap 2", "tap 3", "tap 4", "answer OK", "tap Not Now",
        };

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
        string OnDevice(params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                StandardOutputEncoding = Encoding.UTF8,
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "DALVINOR.MAP.Device.dll"));
            start.Environment["DALVINOR_SERVER_URL"] = _server.Urls.First();
            start.Environment["DALVINOR_DEVICE_DIR"] = _deviceFolder;
            using var device = Process.Start(start);
            var errors = device.StandardError.ReadToEndAsync();
            foreach (var command in FirstRun.Concat(commands).Append("quit"))
                device.StandardInput.WriteLine(command);
            var screens = device.StandardOutput.ReadToEnd();
            device.WaitForExit();
            return screens;
        }

        [Fact]
        public void The_logbook_tile_downloads_the_logbook_into_the_device_and_opens_it()
        {
            var screens = OnDevice("tap Logbook");

            var logbook = Assert.Single(Directory.GetFiles(_deviceFolder, "logbook.pdf", SearchOption.AllDirectories));
            Assert.StartsWith("%PDF-", File.ReadAllText(logbook));
            Assert.Contains("opened: file://" + logbook, screens);
        }

        [Fact]
        public void Trip_info_fills_the_profile_s_panels_from_the_server_and_keeps_them_in_history()
        {
            var screens = OnDevice("tap Trip/Commuter Info", "tap Trip Info", "back", "tap Trip Info History");

            var history = screens.Substring(screens.LastIndexOf("==== Trip Info History", StringComparison.Ordinal));
            Assert.Contains("TRIP 123456 DFW 737 CA", history);
        }

        [Fact]
        public void The_default_profile_switched_off_as_current_stays_current_for_trip_info()
        {
            var screens = OnDevice("tap icon E5D4", "answer Settings", "tap Profiles", "tap Default Profile", "tap CurrentProfileSwitch", "tap Save",
                "back", "tap Not Now", "tap Trip/Commuter Info", "tap Trip Info");

            var tripInfo = screens.Substring(screens.LastIndexOf("> tap Trip Info", StringComparison.Ordinal));
            Assert.Contains("==== Trip Info [TripInfoPage]", tripInfo);
            Assert.Contains("label: HI3", tripInfo);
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
}
