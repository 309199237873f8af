// The hotel/transport survey routes (HotelTransSurveyServices): the latest version of the hotel
// debrief, with the options the member last sent marked as selected; the answers the member sends;
// the survey notifications the member cancels. The member is the caller of the member-site session.
// The union sends a member a survey after a stay (SendHotelSurvey, the stand-in for its survey tool;
// it answers with the push message's data fields that NotificationFactory_Android reads).
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace DALVINOR.MAP.Server;

public static class SurveyRoutes
{
    public static readonly Guid HotelDebriefId = Guid.Parse("695c1e9a-d4e5-4773-b954-222d794223d9");
    public const int LatestVersion = 4;

    public record DebriefRequest(Guid Id, string? VersionNumber);
    public record QuestionAnswer(string Key, string? Value);
    public record AnswerRoot(Guid DebriefId, string? VersionNumber, string? DebriefName, List<QuestionAnswer>? QuestionAnswerDict, int? NotificationId);
    public record SendRequest(string MemberID, string HotelStation, string HotelName, DateTime HotelCheckInDate, DateTime NextDepartureDate);

    class SurveyState
    {
        /// <summary>The last answers each member sent, by employee number.</summary>
        public ConcurrentDictionary<string, AnswerRoot> LatestAnswers = new();
        /// <summary>Cancelled survey notifications and who cancelled them.</summary>
        public ConcurrentDictionary<int, string> CanceledNotifications = new();
        /// <summary>The surveys sent, by notification id.</summary>
        public int LastNotificationId;
        public ConcurrentDictionary<int, SendRequest> Sent = new();
    }

    static readonly string[] Rating = { "10 – Best hotel. Please keep", "9 – Great hotel. Please keep", "8 – Very nice", "7 – Nice", "6 – Above average", "5 – Average hotel", "4 – Below average", "3 – Issues/problems", "2 – Unsuitable", "1 – Worst/unsuitable hotel" };
    static readonly string[] HotelAnswers = { "GREEN-Hotel is great", "YELLOW-Noise – Interior", "YELLOW-Noise – Exterior", "YELLOW-Climate/temp issue", "YELLOW-Room worn out", "YELLOW-Room wait/not available", "YELLOW-Food options issue", "YELLOW-Location issue", "YELLOW-Safety/security", "YELLOW-Housekeeping noise", "YELLOW-Housekeeping disturbance", "YELLOW-Insect issue", "YELLOW-General/other – Add comment", "RED-Called in fatigued - Add comments", "RED-Possible fatigue - Add comments", "RED-Unsafe hotel/security concern", "RED-Other issue with hotel - Add comments" };
    static readonly string[] TransToAnswers = { "GREEN-Transportation was great", "YELLOW-Waited 15 minutes or more", "YELLOW-Waited 30 minutes or more", "YELLOW-Had to take a cab/taxi", "YELLOW-No show for transportation", "YELLOW-General/other – Add comment", "RED-Unsafe/dangerous – Add comment", "RED-General/other - Add comment" };
    static readonly string[] TransFromAnswers = { "GREEN-Transportation was great", "YELLOW-Waited 5 minutes or more", "YELLOW-Waited 15 minutes or more", "YELLOW-Had to take a cab/taxi", "YELLOW-No show for transportation", "YELLOW-Arrived airport too early", "YELLOW-Arrived airport too late", "YELLOW-General/other – Add comment", "RED-Unsafe/dangerous – Add comment", "RED-General/other - Add comment" };

    /// <summary>The debrief's questions: name and options (value, display); none for a text answer.</summary>
    static readonly (string Name, (string Value, string Display)[] Options)[] Questions =
    {
        ("HotelName", Array.Empty<(string, string)>()),
        ("CityCode", Array.Empty<(string, string)>()),
        ("LayoverDate", Array.Empty<(string, string)>()),
        ("Rating", Rating.Select(r => (r.Split(' ')[0], r)).ToArray()),
        ("Hotel", new[] { "GREEN", "WHITE", "YELLOW", "RED" }.Select(c => (c, c)).ToArray()),
        ("HotelAnswers", HotelAnswers.Select(a => (a, a.Substring(a.IndexOf('-') + 1))).ToArray()),
        ("HotelComments", Array.Empty<(string, string)>()),
        ("TransToHotel", new[] { "GREEN", "YELLOW", "RED" }.Select(c => (c, c)).ToArray()),
        ("TransToHotelAnswers", TransToAnswers.Select(a => (a, a.Substring(a.IndexOf('-') + 1))).ToArray()),
        ("TransToHotelComments", Array.Empty<(string, string)>()),
        ("TransFromHotel", new[] { "GREEN", "YELLOW", "RED" }.Select(c => (c, c)).ToArray()),
        ("TransFromHotelAnswers", TransFromAnswers.Select(a => (a, a.Substring(a.IndexOf('-') + 1))).ToArray()),
        ("TransFromHotelComments", Array.Empty<(string, string)>()),
    };

    /// <summary>A question's id in the latest version, the same on every run.</summary>
    public static Guid QuestionId(string name) =>
        new(MD5.HashData(Encoding.UTF8.GetBytes($"{HotelDebriefId}/{LatestVersion}/{name}")));

    public static void Map(WebApplication app, State state)
    {
        var surveys = new SurveyState();
        state.Keep("surveys", ref surveys);
        var group = app.MapGroup("/HotelMobileDebrief");

        group.MapPost("/GetLatestHotelMobileDebrief", (HttpContext ctx, DebriefRequest request) =>
        {
            if (state.Caller(ctx) is not { } member) return Denied();
            if (request.Id != HotelDebriefId)
                return Results.Json(new { DebriefId = request.Id, Found = false, ErrorMessage = $"No debrief {request.Id} was found.", ResponseType = "ErrorResponse" });

            surveys.LatestAnswers.TryGetValue(member.EmployeeNumber, out var latest);
            string? Answer(string name) => latest?.QuestionAnswerDict?.FirstOrDefault(a => a.Key == QuestionId(name).ToString())?.Value;
            var questions = Questions.Select((q, i) => new
            {
                Question = q.Name,
                Text = q.Options.Length == 0 ? Answer(q.Name) : null,
                QuestionType = q.Options.Length == 0 ? "Text" : "Select",
                QuestionId = QuestionId(q.Name),
                OrderingHint = i,
                Options = q.Options.Select(o => new { o.Display, o.Value, Selected = o.Value == Answer(q.Name) }).ToList(),
            }).ToList();
            return Results.Json(new
            {
                DebriefId = HotelDebriefId,
                Found = true,
                ResponseType = "DebriefResponse",
                Debrief = new
                {
                    DebriefId = HotelDebriefId,
                    VersionNumber = LatestVersion,
                    Name = "Hotel Mobile Debrief",
                    Title = "Hotel and Transportation",
                    Sections = new[] { new { Title = "Hotel", OrderingHint = 0, Questions = questions } },
                },
            });
        });

        group.MapPut("/SyncHotelMobileDebrief", (HttpContext ctx, AnswerRoot answers) =>
        {
            if (state.Caller(ctx) is not { } member) return Denied();
            if (answers.DebriefId != HotelDebriefId || answers.QuestionAnswerDict is not { Count: > 0 })
                return Results.Json($"No answers to debrief {answers.DebriefId} were found in the request.", statusCode: 400);

            surveys.LatestAnswers[member.EmployeeNumber] = answers;
            return Results.Json($"{answers.QuestionAnswerDict.Count} answers saved.");
        });

        group.MapPost("/CancelHotelMobileDebriefNotification/{notificationId:int}", (HttpContext ctx, int notificationId) =>
        {
            if (state.Caller(ctx) is not { } member) return Denied();
            surveys.CanceledNotifications[notificationId] = member.EmployeeNumber;
            return Results.Ok();
        });
        group.MapGet("/CancelHotelMobileDebriefNotification", () => Results.Json(surveys.CanceledNotifications));

        // The push's data fields: remoteTags (the hub's hotel survey tag), remoteTitle, remoteMessage
        // and remoteSentOn, which holds the survey (RemoteHotelSurvey) as JSON.
        group.MapPost("/SendHotelSurvey", (SendRequest r) =>
        {
            if (state.Find(r.MemberID) == null) return Results.NotFound();
            var id = Interlocked.Increment(ref surveys.LastNotificationId);
            surveys.Sent[id] = r;
            var survey = new { SentOn = DateTime.UtcNow, r.HotelCheckInDate, r.NextDepartureDate, r.HotelStation, r.HotelName, NotificationId = id };
            return Results.Json(new
            {
                sent = true, remoteTags = "hotelsurvey:hotelsurveyon", remoteTitle = "Hotel Survey",
                remoteMessage = $"How was your stay at {r.HotelName} ({r.HotelStation})?", remoteSentOn = JsonSerializer.Serialize(survey)
            });
        });
    }

    static IResult Denied() =>
        Results.Json(new { Message = "Authorization has been denied for this request." }, statusCode: 401);
}
