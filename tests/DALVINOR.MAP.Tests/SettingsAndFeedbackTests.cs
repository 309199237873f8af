using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Pages;
using DALVINOR.MAP.Server;
using DALVINOR.MAP.StandInDevice;
using Microsoft.AspNetCore.Builder;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace DALVINOR.MAP.Tests
{
    /// <summary>
    /// The app started on the stand-in device against the stand-in server, signed in as member 123456,
    /// on its dashboard.
    /// </summary>
    public sealed class SignedInDevice : IDisposable
    {
        private readonly WebApplication _server;

        public Screen Screen => SharedDevice.Screen;

        /// <summary>The server's data file, a copy of its own beside the given one and its pages (read at each request).</summary>
        public string DataFile { get; } = Path.Combine(AppContext.BaseDirectory, "server-data.signed-in.json");

        public SignedInDevice()
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "server-data.json"), DataFile, true);
            _server = DALVINOR.MAP.Server.Program.Build("http://127.0.0.1:0", DataFile);
            _server.StartAsync().GetAwaiter().GetResult();
            SharedDevice.StartApp(_server.Urls.First());
            Do(() => Commands.Type("EmployeeNumber", "123456"));
            Do(() => Commands.Type("DalvinorPassword", "Pilot#2026"));
            Do(() => Commands.Tap("Save"));
            Do(() => Commands.Type("PinCode", "1234"));
            Do(() => Commands.Type("ConfirmPinCode", "1234"));
            Do(() => Commands.Tap("Create"));
            Do(() => Commands.Tap("Create"));
            foreach (var digit in "1234")
                Do(() => Commands.Tap(digit.ToString()));
            OnDashboard();
        }

        /// <summary>Puts away what the dashboard shows when it appears (alerts, the inbox offer).</summary>
        public void OnDashboard()
        {
            var popups = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack;
            for (var i = 0; i < 5 && !(Screen.Top is Dashboard && Screen.PageAlerts.Count == 0 && popups.Count == 0); i++)
            {
                Do(() =>
                {
                    if (Screen.PageAlerts.FirstOrDefault() is AlertArguments alert)
                    {
                        Screen.PageAlerts.Remove(alert);
                        alert.SetResult(false);
                    }
                    else if (popups.Count > 0)
                    {
                        Commands.Tap("Not Now");
                    }
                    // A page an earlier test left open (e.g. one that failed half-way).
                    else if (App.AppNavPage.Navigation.ModalStack.Count > 0)
                    {
                        App.AppNavPage.Navigation.PopModalAsync();
                    }
                    else
                    {
                        App.AppNavPage.PopToRootAsync();
                    }
                });
            }

            Assert.IsType<Dashboard>(Screen.Top);
            // The dashboard's help overlay, shown the first time, lies over the tiles.
            Do(() => Commands.Tap("overlay"));
        }

        /// <summary>Runs the step on the device's main thread and waits until the device is quiet.</summary>
        public void Do(Action work) => SharedDevice.Do(work);

        /// <summary>The oldest alert the pages wait on (waiting up to 30 s for one), answered with its accept button.</summary>
        public AlertArguments Answer()
        {
            AlertArguments alert = null;
            for (var i = 0; i < 100 && alert == null; i++)
            {
                Do(() =>
                {
                    alert = Screen.PageAlerts.OfType<AlertArguments>().FirstOrDefault();
                    if (alert == null)
                        return;
                    Screen.PageAlerts.Remove(alert);
                    alert.SetResult(true);
                });
                if (alert == null)
                    Thread.Sleep(300);
            }

            return alert;
        }

        public void Dispose()
        {
            _server.StopAsync().GetAwaiter().GetResult();
        }
    }

    [CollectionDefinition("Device")]
    public class DeviceCollection : ICollectionFixture<SignedInDevice>
    {
    }

    [Collection("Device")]
    public class SettingsAndFeedbackTests
    {
        private readonly SignedInDevice _device;

        public SettingsAndFeedbackTests(SignedInDevice device)
        {
            _device = device;
        }

        [Fact]
        public void Feedback_sent_from_the_feedback_page_reaches_the_server()
        {
            _device.OnDashboard();
            _device.Do(() => App.AppNavPage.PushAsync(new FeedbackPage()));
            _device.Do(() => Commands.Tap("Problem"));
            _device.Do(() => Commands.Type("How can we help...", "The logbook does not open."));
            _device.Do(() => Commands.Tap("Send Feedback"));

            Assert.Equal("Thank you!", _device.Answer().Title);
            var feedback = FeedbackRoutes.Received.Last();
            Assert.Equal("The logbook does not open.", (string)feedback["FeedbackContent"]);
            Assert.Equal(2, (int)feedback["FeedbackType"]);
            Assert.Equal("123456", (string)feedback["EmployeeNumber"]);
            Assert.IsType<Dashboard>(Screen.Top);
        }

        [Fact]
        public void SoundOff_on_the_feedback_page_shows_the_union_s_Sound_Off_page()
        {
            _device.OnDashboard();
            _device.Do(() => App.AppNavPage.PushAsync(new FeedbackPage()));
            _device.Do(() => Commands.Tap("SoundOff"));

            Assert.IsType<SoundOffPage>(Screen.Top);
            Assert.Contains("a board member answers each message", Screen.NativeWebView(Screen.Views(Screen.Top).OfType<WebView>().Single()).Content);
            _device.Do(() => App.AppNavPage.PopToRootAsync());
        }

        [Fact]
        public async Task The_hotel_survey_remind_me_interval_set_on_the_general_settings_popup_is_stored()
        {
            _device.OnDashboard();
            _device.Do(() => App.AppNavPage.PushAsync(new ApplicationSettingsTabbedPage()));
            _device.Do(() => Commands.Tap("Remind Me Later Minutes Interval"));
            _device.Do(() => Commands.Type("Stepper_1", "25"));
            _device.Do(() => Commands.Tap("X"));
            _device.Do(() => Commands.Tap("Save"));

            Assert.Equal("SUCCESS", _device.Answer().Title);
            Assert.Equal(25, (await DALVINOR.MAP.Infrastructure.Repositories.GeneralSettingsRepository.Instance.GetAsync()).HotelSurveyRemindLaterMinutes);
            _device.Do(() => App.AppNavPage.PopToRootAsync());
        }

        [Fact]
        public async Task Account_settings_refuse_a_wrong_DALVINOR_password()
        {
            _device.OnDashboard();
            _device.Do(() => App.AppNavPage.PushAsync(new ApplicationSettingsTabbedPage()));
            _device.Do(() => Commands.Tap("Account"));
            _device.Do(() => Commands.Type("DalvinorPassword", "Wrong#2026"));
            _device.Do(() => Commands.Tap("Save"));

            var alert = _device.Answer();
            Assert.Equal("ERROR", alert.Title);
            Assert.Contains("DALVINOR", alert.Message);
            Assert.Equal("Pilot#2026", (await App.AccountRepo.GetAsync(App.AccountId)).DalvinorPassword);
            _device.Do(() => App.AppNavPage.PopToRootAsync());
        }
    }
}
