// The registration services' feedback endpoint (FeedbackClient.PostAsync): stores each piece of
// feedback with the member whose registration token sent it; a GET reads it back.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace DALVINOR.MAP.Server;

public static class FeedbackRoutes
{
    /// <summary>
    /// The feedback received since the server started (or kept in its folder), in order.
    /// </summary>
    public static ConcurrentQueue<JsonObject> Received = new();

    public static void Map(WebApplication app, State state)
    {
        state.Keep("feedback", ref Received);
        app.MapGet("/DALVINOR.MAP.RegistrationServices/api/Feedback", () => Results.Json(Received));

        // FeedbackRequest {FeedbackType (1 Suggestion, 2 Problem), FeedbackContent, ClientInfo{…}}.
        app.MapPost("/DALVINOR.MAP.RegistrationServices/api/Feedback", (HttpContext ctx, JsonObject feedback) =>
        {
            if (state.Bearer(ctx) is not { } member)
                return Results.Json(new { Message = "Authorization has been denied for this request." }, statusCode: 401);

            var errors = new List<string>();
            var type = (int?)feedback["FeedbackType"];
            if (type is not (1 or 2)) errors.Add("FeedbackType must be Suggestion or Problem.");
            if (string.IsNullOrWhiteSpace((string?)feedback["FeedbackContent"])) errors.Add("FeedbackContent is required.");
            if (feedback["ClientInfo"] is not JsonObject) errors.Add("ClientInfo is required.");
            if (errors.Count > 0) return Results.Json(errors, statusCode: 400);

            var stored = (JsonObject)feedback.DeepClone();
            stored["Id"] = Received.Count + 1;
            stored["EmployeeNumber"] = member.EmployeeNumber;
            stored["Received"] = DateTime.UtcNow;
            Received.Enqueue(stored);
            return Results.Json(stored);
        });
    }
}
