using System;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.HotelSurvey;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Pages;
using DALVINOR.MAP.StandInDevice;
using Xunit;

namespace DALVINOR.MAP.Tests
{
    /// <summary>
    /// What the signed-in device's dashboard offers: its tiles and the list of hotel surveys put off
    /// for later.
    /// </summary>
    [Collection("Device")]
    public class DashboardJobTests
    {
        private readonly SignedInDevice _device;

        public DashboardJobTests(SignedInDevice device)
        {
            _device = device;
        }

        [Fact]
        public void The_Section_6_tile_opens_the_member_site_s_Section_6_page()
        {
            _device.OnDashboard();
            _device.Do(() => Commands.Tap("Section 6"));

            Assert.IsType<Section6Page>(Screen.Top);
            Assert.Equal("Section 6", Screen.Top.Title);
            _device.Do(() => App.AppNavPage.PopToRootAsync());
        }

        [Fact]
        public void Delete_all_in_the_survey_list_removes_the_surveys_put_off_and_their_reminders()
        {
            _device.OnDashboard();
            var survey = HotelTransportAnsweredSurvey.From(new RemoteHotelSurvey { HotelName = "Grand Hotel", HotelStation = "DFW", HotelCheckInDate = new DateTime(2026, 12, 10), NextDepartureDate = new DateTime(2026, 12, 11, 14, 0, 0), NotificationId = 57 });
            _device.Do(() => ServiceHelpers.ShowHotelSurveyPageAsync(survey));
            _device.Do(() => Commands.Tap("Remind Later"));
            _device.Answer();
            var reminders = () => DALVINOR.MAP.Droid.Implementations.SettingsImplementation_Android.Instance.GetValueOrDefault("LocalNotificationSharedPrefIndexesKey", string.Empty);
            Assert.NotEmpty(reminders());

            _device.Do(() => App.AppNavPage.PushAsync(new HotelSurveySubscriptionListPage()));
            _device.Do(() => Commands.Tap("Delete All"));

            Assert.Empty(reminders());
            Assert.Empty(App.HotelTransAnsweredSurveyRepo.AllAsync().Result);
            _device.Do(() => App.AppNavPage.PopToRootAsync());
        }
    }
}
