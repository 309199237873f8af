using System.Linq;
using DALVINOR.MAP.Pages;
using DALVINOR.MAP.StandInDevice;
using Xunit;

namespace DALVINOR.MAP.Tests
{
    /// <summary>
    /// The app's start on the stand-in device, through 003's MainApplication and MainActivity.
    /// </summary>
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
    }
}
