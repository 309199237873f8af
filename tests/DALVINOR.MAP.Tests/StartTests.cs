using System;
using System.IO;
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
            Environment.SetEnvironmentVariable("DALVINOR_DEVICE_DIR", Directory.CreateTempSubdirectory("start").FullName);
            // App's repositories live as long as the process: earlier tests may have stored an account there.
            App.GenericAccountRepo.DeleteAllAsync().Wait();
            var mainThread = new MainThread();

            mainThread.Post(() =>
            {
                MainActivity.OnCreateApplication();
                MainActivity.OnCreate(mainThread);
            });
            mainThread.RunUntilQuiet();

            Assert.IsType<AccountSetupPage>(Screen.Top);
            Assert.Same(App.AppNavPage, Xamarin.Forms.Application.Current.MainPage);
            Assert.Equal(-1, App.AccountId);
        }
    }
}
