// Stand-in for the notification hub's side of push registrations: the tags a registration gets from
// what the app sent and the member's profile (as the app's own tag check reads them), and sending:
// POST /messages {NotificationType, Properties} fills each registration's template of that type with
// the properties ($(name) as JSON string text, #(name) as is) and answers what goes to each handle.
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace DALVINOR.MAP.Server;

public static class PushRoutes
{
    public record SendRequest(string NotificationType, Dictionary<string, string>? Properties);

    public static void Map(WebApplication app, State state)
    {
        app.MapPost("/messages", (SendRequest r) => Results.Json(state.Registrations.Values
            .Where(reg => string.Equals((string?)reg["NotificationType"], r.NotificationType, StringComparison.OrdinalIgnoreCase))
            .Select(reg => new { Handle = (string?)reg["Handle"], Platform = (string?)reg["Platform"], Payload = Fill((string?)reg["Template"] ?? "", r.Properties ?? new()) })
            .ToList()));
    }

    /// <summary>
    /// The registration's tags: the member's (employee id, platform, profile) and its type's.
    /// </summary>
    public static JsonArray Tags(Member member, JsonObject registration)
    {
        var p = member.Profile;
        var tags = new List<string> { "employeeid:" + member.EmployeeNumber, "platform:" + (string?)registration["Platform"] };
        tags.AddRange((p["roles"] as JsonArray ?? new()).Select(r => "role:" + Clean(Regex.Replace((string?)r?["RoleName"] ?? "", "^nc ", "", RegexOptions.IgnoreCase))));
        foreach (var name in new[] { "Equipment", "Position", "Base", "Division" })
            if ((string?)p[name] is { Length: > 0 } value)
                tags.Add(name.ToLowerInvariant() + ":" + Clean(value));

        switch ((string?)registration["NotificationType"])
        {
            case "Emergency": tags.Add("template:emergency"); break;
            case "Broadcast":
                tags.Add("template:broadcast");
                if ((bool?)registration["WebcastNotifications"] == true) tags.Add("webcast:webcaston");
                break;
            case "Remote":
                if ((bool?)registration["HotelSurveyNotifications"] == true) tags.Add("hotelsurvey:hotelsurveyon");
                break;
            case "Control": tags.Add("control:forceregistration"); tags.Add("control:tripinforefresh"); break;
        }

        if ((double?)registration["Latitude"] is { } lat && (double?)registration["Longitude"] is { } lon)
            tags.Add(FormattableString.Invariant($"geofence:{lat:F1}_{lon:F1}"));
        return new JsonArray(tags.Select(t => (JsonNode?)t).ToArray());
    }

    static string Clean(string value) => Regex.Replace(value.ToLowerInvariant(), @"[^\w_\@\#\-\.\:\-]", "");

    static string Fill(string template, Dictionary<string, string> properties) =>
        Regex.Replace(template, @"([$#])\((\w+)\)", m =>
        {
            var value = properties.GetValueOrDefault(m.Groups[2].Value, "");
            return m.Groups[1].Value == "#" ? value : JsonEncodedText.Encode(value).ToString();
        });
}
