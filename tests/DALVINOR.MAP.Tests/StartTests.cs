using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Pages;
using DALVINOR.MAP.StandInDevice;
using Xamarin.Forms.Internals;
using Xunit;

namespace DALVINOR.MAP.Tests
{
    /// <summary>
    /// The app's start on the stand-in device, through DALVINOR.MAP.Droid's MainApplication and MainActivity.
    /// </summary>
    [Collection(SharedDevice.OwnPhone)]
    public class StartTests
    {
        [Fact]
        public void A_device_without_an_account_starts_on_account_setup()
        {
            using var server = Server.Program.Build("http://127.0.0.1:0");
            server.StartAsync().GetAwaiter().GetResult();
            SharedDevice.StartApp(server.Urls.First());

            Assert.IsType<AccountSetupPage>(Screen.Top);
            Assert.Same(App.AppNavPage, Xamarin.Forms.Application.Current.MainPage);
            Assert.Equal(-1, App.AccountId);
            server.StopAsync().GetAwaiter().GetResult();
        }

        [Fact]
        public async Task The_setup_page_s_version_row_opens_the_release_notes()
        {
            await using var server = Server.Program.Build("http://127.0.0.1:0");
            await server.StartAsync();
            SharedDevice.StartApp(server.Urls.First());

            SharedDevice.Do(() => Commands.Tap("Version:"));

            var notes = (VersionInformationViewModel)Assert.IsType<VersionInformation>(Screen.Top).BindingContext;
            for (var i = 0; i < 50 && string.IsNullOrEmpty(notes.MdText); i++)
                await Task.Delay(100);
            Assert.StartsWith("First release on the stand-in device.", notes.MdText);
        }

        [Fact]
        public async Task An_out_of_date_app_offers_the_store_at_start_and_opens_it()
        {
            var data = Path.Combine(Directory.CreateTempSubdirectory("server").FullName, "server-data.json");
            File.WriteAllText(data, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "server-data.json"))
                .Replace("\"AppVersion\": \"1-0-0\", \"AppPlatform\": \"Android\"", "\"AppVersion\": \"999-0-0\", \"AppPlatform\": \"Android\""));
            await using var server = Server.Program.Build("http://127.0.0.1:0", data);
            await server.StartAsync();
            SharedDevice.StartApp(server.Urls.First());
            await App.AccountRepo.InsertAsync(new Account { EmployeeNumber = "123456", DalvinorPassword = "Pilot#2026" });
            App.AppVersionCheckTimestamp = DateTime.MinValue;
            var opened = Android.App.DeviceRuntime.Opened.Count;

            SharedDevice.Do(() => Phone.Start(SharedDevice.MainThread));
            AlertArguments alert = null;
            for (var i = 0; i < 100 && alert == null; i++)
            {
                Thread.Sleep(100);
                SharedDevice.Do(() => alert = SharedDevice.Screen.PageAlerts.OfType<AlertArguments>().FirstOrDefault(a => a.Accept == "To Google Play Store"));
            }
            SharedDevice.Do(() => Commands.Answer(SharedDevice.Screen, "To Google Play Store"));

            Assert.Equal("The DALVINOR Mobile app is out of date. Please update this app.", alert.Message);
            lock (Android.App.DeviceRuntime.Opened)
                Assert.StartsWith("market://details?id=", Assert.Single(Android.App.DeviceRuntime.Opened.Skip(opened)).DataString);
        }
    }
}
