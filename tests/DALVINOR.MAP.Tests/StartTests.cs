using System;
using DALVINOR.MAP.Pages;
using DALVINOR.MAP.StandInDevice;
using Xunit;

namespace DALVINOR.MAP.Tests
{
    /// <summary>
    /// The app's start on the stand-in device, as MainApplication and MainActivity do it.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void A_device_without_an_account_starts_on_account_setup()
        {
            SharedDevice.StartApp(Environment.GetEnvironmentVariable("DALVINOR_SERVER_URL"));

            Assert.IsType<AccountSetupPage>(Screen.Top);
            Assert.Same(App.AppNavPage, Xamarin.Forms.Application.Current.MainPage);
            Assert.Equal(-1, App.AccountId);
        }
    }
}
