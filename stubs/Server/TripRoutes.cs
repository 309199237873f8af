// Trip info, the logbook and the member site's documents: the trip info service answers the panels
// the request's flags ask for, written from the member's trips in the data file (the leg asked for,
// else the first) and the stations' weather; the logbook and the documents are small PDF files
// written here (FileServices.GetFileAsync, DocumentDownloadViewModel).
using System.Text;
using System.Text.Json.Nodes;

namespace DALVINOR.MAP.Server;

public static class TripRoutes
{
    public static void Map(WebApplication app, State state)
    {
        // FlightService.GetTripInfoAsync: TripInfoRequest {Credentials [{System, UserId, Password}],
        // LegInfo, one flag per panel} under the service's token.
        app.MapPost("/tripinfoservices/tripinfo", (HttpContext ctx, JsonObject request) =>
        {
            if (state.Bearer(ctx) is not { } member)
                return Results.Json(new { Message = "Authorization has been denied for this request." }, statusCode: 401);

            var decs = (request["Credentials"] as JsonArray)?.OfType<JsonObject>()
                .FirstOrDefault(c => (string?)c["System"] == "DECS");
            if ((string?)decs?["UserId"] != member.EmployeeNumber || string.IsNullOrEmpty(member.DecsPassword)
                || (string?)decs?["Password"] != member.DecsPassword)
                return Results.Json(new { StatusCode = 40, StatusMessage = "DECS credentials could not validated." });

            // The leg asked for (the path of a leg link in HI3), else the first leg of the member's trips.
            var trips = member.Trips.OfType<JsonObject>().ToList();
            var legs = trips.SelectMany(t => (t["Legs"] as JsonArray ?? new()).OfType<JsonObject>()).ToList();
            var asked = (string?)request["LegInfo"];
            var leg = asked == null ? legs.FirstOrDefault() : legs.FirstOrDefault(l => Link(l) == asked);
            if (leg == null)
                return Results.Json(new { StatusCode = 20, StatusMessage = asked == null ? "No trips were found for this member." : $"No leg {asked} was found on this member's trips." });

            string F(string name) => leg[name]?.ToString() ?? "";
            string Station(string code, string report) => (string?)state.Stations[code]?[report] ?? $"NO {report.ToUpperInvariant()} FOR {code}";
            var p = member.Profile;
            var hi3 = new StringBuilder();
            foreach (var trip in trips)
            {
                hi3.Append($"HI3 TRIP {(string?)trip["Trip"]} {member.EmployeeNumber} {(string?)p["Base"]} {(string?)p["Equipment"]} {(string?)p["Position"]}\n");
                foreach (var l in (trip["Legs"] as JsonArray ?? new()).OfType<JsonObject>())
                {
                    var line = $"<a href=\"{Link(l)}\">{(string?)l["Flight"]}</a> {(string?)l["Date"]} {(string?)l["From"]} {(string?)l["Out"]} {(string?)l["To"]} {(string?)l["In"]}";
                    hi3.Append(l == leg ? $"<span class=\"active\">{line}</span>" : line).Append('\n');
                }
            }
            var flight = $"{F("Flight")} {F("Date")} {F("From")}-{F("To")}";
            var panels = new Dictionary<string, string>
            {
                ["HI3"] = hi3.ToString(),
                ["HI117"] = $"HI117 {member.EmployeeNumber} {(string?)p["FirstName"]} {(string?)p["LastName"]}\nQUALIFIED {(string?)p["Equipment"]} {(string?)p["Position"]}",
                ["FlightPlan"] = $"FLIGHT PLAN {flight} {F("Altitude")} ETD {F("Out")} ETA {F("In")}",
                ["TPS"] = $"TPS {flight} FUEL {F("Fuel")}",
                ["MEL"] = $"MEL {flight}: {F("Mel")}",
                ["WeatherDeparture"] = Station(F("From"), "Metar"),
                ["WeatherArrival"] = Station(F("To"), "Metar"),
                ["ForecastDeparture"] = Station(F("From"), "Taf"),
                ["ForecastArrival"] = Station(F("To"), "Taf"),
                ["VolcanicAsh"] = $"VOLCANIC ASH {F("From")}-{F("To")}: NONE",
                ["CrewInfo"] = $"CREW {flight}\n{F("Crew")}",
                ["StandbyListLoad"] = $"LOAD {flight} {F("Load")}",
                ["StandbyListAll"] = $"STANDBY {flight} {F("Standby")}",
                ["StandbyListSpecial"] = $"SPECIAL {flight} {F("Special")}",
                ["StandbyListArmed"] = $"ARMED {flight} {F("Armed")}",
                ["Hotel"] = leg["Hotel"] == null ? $"NO LAYOVER AFTER {flight}" : $"HOTEL {F("To")} {F("Hotel")}",
            };
            var response = new JsonObject { ["StatusCode"] = 10, ["StatusMessage"] = "Success" };
            foreach (var (flag, text) in panels)
                response[flag] = (bool?)request[flag] == true ? text : null;
            return Results.Json(response);
        });

        // FileServices: the logbook, under the trip info service's token.
        app.MapGet("/tripinfoservices/reports/logbook", (HttpContext ctx, string? format) =>
        {
            if (state.Bearer(ctx) is not { } member)
                return Results.Json(new { Message = "Authorization has been denied for this request." }, statusCode: 401);
            if (format != "pdf")
                return Results.BadRequest();
            var p = member.Profile;
            return Results.File(Pdf("Logbook", $"Member {member.EmployeeNumber} {(string?)p["FirstName"]} {(string?)p["LastName"]}",
                $"{(string?)p["Base"]} {(string?)p["Equipment"]} {(string?)p["Position"]}", $"As of {DateTime.UtcNow:yyyy-MM-dd}"),
                "application/pdf", $"Logbook {member.EmployeeNumber}.pdf");
        });

        // The member site's documents (LinkClick.aspx, /FileId/, *.pdf), for a member signed in to
        // the site; others are sent to its sign-in.
        app.MapGet("/LinkClick.aspx", (HttpContext ctx, string? fileticket) =>
            Document(state, ctx, $"Document {fileticket}.pdf"));
        app.MapGet("/FileId/{id}", (HttpContext ctx, string id) => Document(state, ctx, $"File {id}.pdf"));
        app.MapGet("/{**document:regex(\\.pdf$)}", (HttpContext ctx, string document) =>
            Document(state, ctx, Path.GetFileName(document)));
    }

    /// <summary>
    /// A leg's link in HI3, root-relative as the trip info service writes them: the app follows it
    /// with its path as the request's LegInfo (TripInfoPage, TripInfoWebViewRenderer).
    /// </summary>
    static string Link(JsonObject leg) => $"/{(string?)leg["Flight"]}/{(string?)leg["Date"]}";

    static IResult Document(State state, HttpContext ctx, string name)
    {
        if (state.Site(ctx) is not { } member)
            return Results.Redirect("/adfs/ls/?wa=wsignin1.0&wctx=" + Uri.EscapeDataString(ctx.Request.Path + ctx.Request.QueryString));
        return Results.File(Pdf(Path.GetFileNameWithoutExtension(name), $"For member {member.EmployeeNumber}",
            $"From {ctx.Request.Path}"), "application/pdf", name);
    }

    /// <summary>
    /// A one-page PDF (1.4) showing the lines in Helvetica.
    /// </summary>
    public static byte[] Pdf(params string[] lines)
    {
        var text = new StringBuilder("BT /F1 14 Tf 50 760 Td 20 TL\n");
        foreach (var line in lines)
        {
            var escaped = new string(line.Select(c => c < 32 || c > 126 ? '?' : c).ToArray())
                .Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            text.Append('(').Append(escaped).Append(") Tj T*\n");
        }
        text.Append("ET");
        var objects = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 5 0 R >> >> /Contents 4 0 R >>",
            $"<< /Length {text.Length} >>\nstream\n{text}\nendstream",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
        };
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Length; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets)
            pdf.Append($"{offset:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }
}
