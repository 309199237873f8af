// Trip info, the logbook and the member site's documents: the trip info service answers the panels
// the request's flags ask for, written from the member's own data; the logbook and the documents are
// small PDF files written here (FileServices.GetFileAsync, DocumentDownloadViewModel).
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

            bool Asked(string flag) => (bool?)request[flag] == true;
            var p = member.Profile;
            var station = (string?)p["Base"] ?? "DFW";
            var leg = (string?)request["LegInfo"];
            var trip = $"{member.EmployeeNumber} {station} {(string?)p["Equipment"]} {(string?)p["Position"]}";
            var panels = new Dictionary<string, string>
            {
                ["HI3"] = $"<div class=\"hi3\">HI3 {DateTime.UtcNow:ddMMM} TRIP {trip}{(leg == null ? "" : " LEG " + leg)}</div>",
                ["HI117"] = $"<pre>HI117 {trip}\nQUALIFIED {(string?)p["Equipment"]}</pre>",
                ["FlightPlan"] = $"<pre>FLIGHT PLAN {station}-LAX FL350</pre>",
                ["TPS"] = $"<pre>TPS {station}-LAX FUEL 24500</pre>",
                ["MEL"] = "<pre>MEL NONE</pre>",
                ["WeatherDeparture"] = $"<pre>METAR K{station} 10008KT 10SM FEW250 24/12 A3001</pre>",
                ["WeatherArrival"] = "<pre>METAR KLAX 25010KT 10SM SKC 21/14 A2998</pre>",
                ["ForecastDeparture"] = $"<pre>TAF K{station} 10010KT P6SM SCT250</pre>",
                ["ForecastArrival"] = "<pre>TAF KLAX 25012KT P6SM SKC</pre>",
                ["VolcanicAsh"] = "<pre>VOLCANIC ASH NONE</pre>",
                ["CrewInfo"] = $"<pre>CA {(string?)p["FirstName"]} {(string?)p["LastName"]} {(string?)p["Cell"]}</pre>",
                ["StandbyListLoad"] = "<pre>LOAD 150/160</pre>",
                ["StandbyListAll"] = "<pre>STANDBY 4</pre>",
                ["StandbyListSpecial"] = "<pre>SPECIAL 0</pre>",
                ["StandbyListArmed"] = "<pre>ARMED 1</pre>",
                ["Hotel"] = "<pre>HOTEL LAX AIRPORT INN 310-555-0199</pre>",
            };
            var response = new JsonObject { ["StatusCode"] = 10, ["StatusMessage"] = "Success" };
            foreach (var (flag, text) in panels)
                response[flag] = Asked(flag) ? text : null;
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
