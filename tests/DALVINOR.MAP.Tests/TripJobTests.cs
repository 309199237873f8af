using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Droid.Renderer;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Views.WebViews;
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
    public class TripJobTests : DeviceProcessTests
    {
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
        public async Task A_second_start_after_the_server_restarts_keeps_the_member_signed_in_and_runs_no_update_steps_again()
        {
            var serverFolder = Directory.CreateTempSubdirectory("server").FullName;
            var server = Server.Program.Build("http://127.0.0.1:0", null, serverFolder);
            await server.StartAsync();
            var url = server.Urls.First();
            OnDevice(url, _deviceFolder, DeviceProcess.FirstRun());
            await server.DisposeAsync();

            await using var restarted = Server.Program.Build(url, null, serverFolder);
            await restarted.StartAsync();
            var screens = OnDevice(url, _deviceFolder, new[] { "tap 1", "tap 2", "tap 3", "tap 4", "tap Not Now", "tap Sabre" });
            var sent = await new HttpClient().GetFromJsonAsync<JsonElement>(url + "/DALVINOR.MAP.AnalyticsServices/api/AnalyticsReceiving");
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;
            var version = manifest.Attribute(android + "versionName").Value + "-" + manifest.Attribute(android + "versionCode").Value;

            Assert.Contains("web: https://tasc.crewunion.example/Sabre/Decs.aspx", screens);
            Assert.DoesNotContain("Unauthorized", screens);
            Assert.All(sent.EnumerateArray(), batch => Assert.Equal(version, batch.GetProperty("AppVersion").GetString()));
            Assert.Single(sent.EnumerateArray().SelectMany(b => b.GetProperty("Events").EnumerateArray()), e => e.GetProperty("Custom").GetString() == "App updated to version " + version);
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
    }

    /// <summary>
    /// Trip info's links on the signed-in device, followed in the panels' web views: a phone number
    /// dials it, a leg's link in HI3 brings that leg, and Reset Trip the whole trip again.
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
        public void A_phone_number_dials_it_a_leg_link_in_HI3_brings_that_leg_and_Reset_Trip_the_first_again()
        {
            _device.OnDashboard();
            var decPassword = SetDecPassword("decs1234");
            var page = new TripInfoPage();
            var trip = (TripInfoViewModel)page.BindingContext;
            _device.Do(() => App.AppNavPage.PushAsync(page));

            _device.Do(() => Commands.Link("310-555-0199"));
            Android.Content.Intent dialed;
            lock (Android.App.DeviceRuntime.Opened)
                dialed = Android.App.DeviceRuntime.Opened.LastOrDefault();
            _device.Do(() => Commands.Link("1235"));
            var leg = trip.FlightPlan;
            _device.Do(() => Commands.Tap("Reset Trip"));
            _device.Do(() => App.AppNavPage.PopToRootAsync());
            SetDecPassword(decPassword);

            Assert.Equal("tel:310-555-0199", dialed?.DataString);
            Assert.Contains("1235 16MAR LAX-DFW", leg);
            Assert.Contains("1234 15MAR DFW-LAX", trip.FlightPlan);
            Assert.DoesNotContain(page.ToolbarItems, item => item.Text == "Reset Trip");
        }

        /// <summary>
        /// Gives the device's account this DEC password (UpdateAsync encrypts the row it is given), taken as
        /// valid as the sign-in's check of it leaves it; returns the one it had.
        /// </summary>
        internal static string SetDecPassword(string password)
        {
            var account = App.AccountRepo.GetAsync(App.AccountId).Result;
            var had = account.DecPassword;
            account.DecPassword = password;
            App.AccountRepo.UpdateAsync(account).Wait();
            App.SettingsInstance.AddOrUpdateValue(ConstantKeys.IsSabrePassowrdValid, true);
            return had;
        }
    }

    /// <summary>
    /// Commuter Info on the signed-in device: a search on QuickFlt (its answer is QuickFlt again) is
    /// saved by the renderer as a copy, listed in Commuter Info History; the copy's web links open in the browser.
    /// </summary>
    [Collection("Device")]
    public class CommuterJobTests
    {
        private readonly SignedInDevice _device;

        public CommuterJobTests(SignedInDevice device)
        {
            _device = device;
        }

        [Fact]
        public void A_QuickFlt_search_is_saved_and_listed_in_Commuter_Info_History()
        {
            _device.OnDashboard();
            var decPassword = TripLegJobTests.SetDecPassword("decs1234");
            var page = new CommuterInfoPage();
            var asked = false;
            MessagingCenter.Subscribe<string>(this, "StartStopActivityIndicator", s => asked |= s == "start");
            _device.Do(() => App.AppNavPage.PushAsync(page));
            var view = Screen.Views(page).OfType<CommuterWebView>().Single();
            var quickFlt = Screen.NativeWebView(view);
            for (var i = 0; i < 50 && quickFlt.Content == null; i++)
                _device.Do(() => Thread.Sleep(100));
            var first = quickFlt.Url;

            _device.Do(() => quickFlt.LoadUrl(first));
            // The renderer then runs the page's script, which alerts the search's inputs and the page;
            // the stand-in web view runs no script, so its alert is given to the renderer's chrome client here.
            if (asked)
                _device.Do(() => new CommuterWebViewRenderer.CommuterWebChromeClient((CommuterWebViewRenderer)Xamarin.Forms.Platform.Android.Platform.GetRenderer(view))
                    .OnJsAlert(quickFlt, quickFlt.Url, "DALVINOR.MAP.InputValues=+=1234_03/15/2026_DFW_LAX=+=DALVINOR.MAP.HtmlContent=+=" + quickFlt.Content, new Android.Webkit.JsResult()));
            MessagingCenter.Unsubscribe<string>(this, "StartStopActivityIndicator");
            for (var i = 0; i < 50 && App.CommuterInfoFileRepo.AllAsync().Result.Count == 0; i++)
                Thread.Sleep(100);
            _device.Do(Phone.Back);
            _device.Do(() => App.AppNavPage.PushAsync(new CommuterInfoHistoryListPage()));
            var history = Screen.Views(Screen.Top).OfType<TextCell>().Select(c => c.Text).ToList();
            // The saved copy's web link opens in the phone's browser.
            _device.Do(() => App.AppNavPage.PushAsync(new CommuterInfoHistoryDetailsPage(App.CommuterInfoFileRepo.AllAsync().Result.Last())));
            _device.Do(() => Commands.Link("Airport status"));
            Android.Content.Intent opened;
            lock (Android.App.DeviceRuntime.Opened)
                opened = Android.App.DeviceRuntime.Opened.LastOrDefault();
            _device.Do(() => App.AppNavPage.PopToRootAsync());
            TripLegJobTests.SetDecPassword(decPassword);

            Assert.Equal("https://tasc.crewunion.example/Sabre/QuickFltMobile.aspx", first);
            Assert.Contains("1234 | 03/15/2026 | DFW | LAX", history);
            Assert.Contains("QuickFlt Commuter", File.ReadAllText(App.CommuterInfoFileRepo.AllAsync().Result.Last().FullPath));
            Assert.Equal("https://www.faa.example/status", opened?.DataString);
        }
    }
}
