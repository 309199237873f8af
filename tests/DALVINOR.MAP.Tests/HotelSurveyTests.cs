using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace DALVINOR.MAP.Tests
{
    /// <summary>
    /// Hotel/transport surveys, each run on a stand-in device of its own from the app's start: the
    /// union sends the member a survey after a stay, and it is answered on the phone.
    /// </summary>
    public class HotelSurveyTests : DeviceProcessTests
    {
        /// <summary>The survey brought by its push, answered up to Submit: a green hotel with a comment, green transportation both ways.</summary>
        static readonly string[] Answered =
        {
            "push survey Grand Hotel | DFW", "tap GeneralHotelRectangle", "tap GreenHotelRatingRectangle", "tap HiddenHotelCommentContentView",
            "type Hotel comment = Noisy ice machine", "tap GreenTransportToCircle", "tap GreenTransportFromCircle",
        };

        string OnDevice(IEnumerable<string> commands) => DeviceProcess.Run(_server.Urls.First(), _deviceFolder, commands);

        [Fact]
        public async Task A_survey_the_union_sends_is_answered_on_the_phone_and_reaches_the_server()
        {
            var screens = OnDevice(DeviceProcess.FirstRun().Concat(Answered).Concat(new[] { "tap Submit", "answer Yes" }));

            Assert.Contains("GRAND HOTEL - DFW", screens);
            var questions = await LatestAnswersAsync();
            Assert.Equal("10", SelectedValue(questions, "Rating"));
            Assert.Equal("GREEN-Hotel is great", SelectedValue(questions, "HotelAnswers"));
            Assert.Equal("Noisy ice machine", questions.Single(q => q.GetProperty("Question").GetString() == "HotelComments").GetProperty("Text").GetString());
        }

        [Fact]
        public async Task Answers_submitted_offline_are_sent_at_the_next_start_online()
        {
            OnDevice(DeviceProcess.FirstRun().Concat(Answered).Concat(new[] { "offline", "tap Submit", "answer Yes" }));
            Assert.Null(SelectedValue(await LatestAnswersAsync(), "Rating"));

            OnDevice(new[] { "tap 1", "tap 2", "tap 3", "tap 4" });

            Assert.Equal("10", SelectedValue(await LatestAnswersAsync(), "Rating"));
        }

        [Fact]
        public async Task A_survey_left_open_and_answered_later_from_the_survey_list_does_not_come_back_at_the_next_start()
        {
            string[] pin = { "tap 1", "tap 2", "tap 3", "tap 4" };
            OnDevice(DeviceProcess.FirstRun().Append("push survey Grand Hotel | DFW"));
            OnDevice(pin.Concat(new[]
            {
                "tap Not Now", "tap overlay", "tap glyph E5D4", "answer Remind Me Later Hotel Surveys", "tap Grand Hotel", "tap GeneralHotelRectangle",
                "tap GreenHotelRatingRectangle", "tap GreenTransportToCircle", "tap GreenTransportFromCircle", "tap Submit", "answer Yes", "wait 2",
            }));

            var screens = OnDevice(pin.Append("wait 2"));

            Assert.Equal("GREEN-Hotel is great", SelectedValue(await LatestAnswersAsync(), "HotelAnswers"));
            Assert.DoesNotContain("GRAND HOTEL - DFW", screens);
        }

        static string SelectedValue(List<JsonElement> questions, string question)
        {
            var options = questions.Single(q => q.GetProperty("Question").GetString() == question).GetProperty("Options").EnumerateArray();
            return options.Where(o => o.GetProperty("Selected").GetBoolean()).Select(o => o.GetProperty("Value").GetString()).SingleOrDefault();
        }

        /// <summary>The server's latest survey for the member, with the answers it was sent, asked as the member.</summary>
        async Task<List<JsonElement>> LatestAnswersAsync()
        {
            using var client = new HttpClient { BaseAddress = new System.Uri(_server.Urls.First()) };
            var token = await client.PostAsync("/adfs/oauth2/token", new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = "123456", ["password"] = "Pilot#2026" }));
            var accessToken = (await token.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("access_token").GetString();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var latest = await client.PostAsJsonAsync("/HotelMobileDebrief/GetLatestHotelMobileDebrief", new { Id = Server.SurveyRoutes.HotelDebriefId, VersionNumber = "4" });
            var debrief = (await latest.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("Debrief");
            return debrief.GetProperty("Sections")[0].GetProperty("Questions").EnumerateArray().ToList();
        }
    }
}
