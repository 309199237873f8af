// The union's web pages that the tiles and messages open (news, need to know, mobile links, hotel
// pages, compass, contract, reports, reserve, member lookup, known crewmember, Sabre/DECS, the QuickFlt
// commuter page, Flightline, Section 6, Sound Off): the data file's "Pages" name each page's path, its
// file in pages/ (read at each request) and its login: "Site" (the member site's session, else its
// sign-in), "Tasc" (the TASC session that comes with a DECS/RES token) or none. A path not listed answers 404.
using System.Text.Json.Nodes;

namespace DALVINOR.MAP.Server;

public static class PageRoutes
{
    public static void Map(WebApplication app, State state)
    {
        var folder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(state.DataFile))!, "pages");
        foreach (var page in state.Pages)
        {
            var file = Path.Combine(folder, (string)page["File"]!);
            app.MapGet((string)page["Path"]!, (HttpContext ctx) => (string?)page["Login"] switch
            {
                "Site" when state.Site(ctx) == null =>
                    Results.Redirect("/adfs/ls/?wa=wsignin1.0&wctx=" + Uri.EscapeDataString(ctx.Request.Path + ctx.Request.QueryString)),
                "Tasc" when state.Tasc(ctx) == null =>
                    Results.Content("<!DOCTYPE html><html><body><p>Sign in to TASC with your DECS account first.</p></body></html>", "text/html", statusCode: 401),
                _ => File.Exists(file) ? Results.Content(File.ReadAllText(file), "text/html") : Results.NotFound(),
            });
        }
    }
}
