// Stand-in for the union's back-end services: the ADFS password grant, the TASC DECS/RES tokens, the
// member site's login, the registration and analytics services' tokens and calls, and the user info.
// It routes on path only (every host is accepted) and keeps its state in memory, seeded from
// server-data.json; given a folder (setting DALVINOR_SERVER_DIR), it keeps there what it issued and
// was sent, one JSON file each, written after every request that may change it, so a restart goes on.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Mvc;

namespace DALVINOR.MAP.Server;

public static class Program
{
    public const string SiteCookie = ".APADNNID";
    public const string AdfsCookie = "MSISAuth";
    public const string TascCookie = "TascAuth";

    public static void Main(string[] args)
    {
        var i = Array.IndexOf(args, "--urls");
        var url = i >= 0 && i + 1 < args.Length ? args[i + 1]
            : Environment.GetEnvironmentVariable("DALVINOR_SERVER_URL") ?? "http://127.0.0.1:5080";
        Build(url, Environment.GetEnvironmentVariable("DALVINOR_SERVER_DATA"), Environment.GetEnvironmentVariable("DALVINOR_SERVER_DIR")).Run();
    }

    /// <summary>
    /// Builds the server on the given URL (port 0 picks a free port; read app.Urls after StartAsync),
    /// keeping its state in the folder if one is given.
    /// </summary>
    public static WebApplication Build(string url, string? dataFile = null, string? folder = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.UseUrls(url);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();
        var state = State.Load(dataFile ?? Path.Combine(AppContext.BaseDirectory, "server-data.json"));
        // A slow network: each answer comes the seconds of DALVINOR_SERVER_DELAY late (read at each request),
        // so what the app offers while a request is on its way can be tried.
        app.Use(async (ctx, next) =>
        {
            if (double.TryParse(Environment.GetEnvironmentVariable("DALVINOR_SERVER_DELAY"), out var delay))
                await Task.Delay(TimeSpan.FromSeconds(delay));
            await next();
        });
        if (folder != null)
        {
            state.Folder = Directory.CreateDirectory(folder).FullName;
            // One request that may change the state at a time, written out once it is done.
            var saving = new SemaphoreSlim(1);
            app.Use(async (ctx, next) =>
            {
                if (HttpMethods.IsGet(ctx.Request.Method)) { await next(); return; }
                await saving.WaitAsync();
                try { await next(); state.Save(); }
                finally { saving.Release(); }
            });
        }
        state.Keep("tokens", ref state.Tokens);
        state.Keep("adfs-sessions", ref state.AdfsSessions);
        state.Keep("site-sessions", ref state.SiteSessions);
        state.Keep("tasc-sessions", ref state.TascSessions);
        state.Keep("registrations", ref state.Registrations);
        state.Keep("analytics", ref state.Analytics);

        // ADFS: OAuth2 resource-owner password grant (TokenService).
        app.MapPost("/adfs/oauth2/token", async (HttpRequest req) =>
        {
            var f = await Form(req);
            if (f["grant_type"] != "password") return Error("unsupported_grant_type", "Only the password grant is supported.");
            var member = state.SignIn(f["username"], f["password"]);
            return member == null ? Error("invalid_grant", "Invalid username or password.") : state.Issue(member);
        });

        // TASC self-issued tokens: a password grant for the DECS or RES account, authorized by the
        // member's primary token; the TASC site's session cookie comes with it (TascSabrePage).
        foreach (var (path, system) in new[] { ("/tokenDecs", "DECS"), ("/tokenRes", "RES") })
        {
            app.MapPost(path, async (HttpContext ctx) =>
            {
                var primary = state.Bearer(ctx);
                if (primary == null) return Denied();
                var f = await Form(ctx.Request);
                var member = state.Find(f["username"]);
                var password = system == "DECS" ? member?.DecsPassword : member?.ResPassword;
                if (member != primary || string.IsNullOrEmpty(password) || password != f["password"])
                    return Error("invalid_grant", $"{system} credentials could not validated.");
                var session = NewId();
                state.TascSessions[session] = member;
                ctx.Response.Cookies.Append(TascCookie, session);
                return state.Issue(member);
            });
        }

        // A service's own token (…/DALVINOR.MAP.RegistrationServices/token, …/AnalyticsServices/token,
        // /tripinfoservices/token, …): a password grant, or else the caller's site session or token.
        app.MapPost("/{service}/token", async (HttpContext ctx) =>
        {
            var f = await Form(ctx.Request);
            var member = f["grant_type"] == "password" ? state.SignIn(f["username"], f["password"]) : state.Caller(ctx);
            return member == null ? Error("invalid_grant", "The user name or password is incorrect.") : state.Issue(member);
        });

        // Member site (DnnSiteAuthenticator): MemberHome sends strangers to the ADFS form, which
        // answers with the hidden form that carries the sign-in back to the site.
        app.MapGet("/MemberHome", (HttpContext ctx) => state.Site(ctx) is { } m
            ? Html($"<h1>Member Home</h1><p>Welcome, {m.EmployeeNumber}</p>")
            : Results.Redirect("/adfs/ls/?wa=wsignin1.0&wctx=%2FMemberHome"));
        app.MapGet("/adfs/ls", (HttpContext ctx) =>
            ctx.Request.Cookies.TryGetValue(AdfsCookie, out var c) && state.AdfsSessions.TryGetValue(c, out var m)
                ? HiddenForm(state, m, ctx) : LoginForm(ctx, null));
        app.MapPost("/adfs/ls", async (HttpContext ctx) =>
        {
            var f = await Form(ctx.Request);
            var member = state.SignIn(f["UserName"], f["Password"]);
            if (member == null) return LoginForm(ctx, "Incorrect user ID or password.");
            var session = NewId();
            state.AdfsSessions[session] = member;
            ctx.Response.Cookies.Append(AdfsCookie, session);
            return HiddenForm(state, member, ctx);
        });
        app.MapPost("/signin-wsfed", async (HttpContext ctx) =>
        {
            var f = await Form(ctx.Request);
            if (!state.Tickets.TryRemove(f["wresult"].ToString(), out var member))
                return Html("<p>The sign-in could not be completed.</p>", 401);
            var session = NewId();
            state.SiteSessions[session] = member;
            // The site's session cookie is the whole domain's (www.crewunion.example gives .crewunion.example).
            var host = ctx.Request.Host.Host;
            ctx.Response.Cookies.Append(SiteCookie, session, new CookieOptions { Domain = host.Count(c => c == '.') >= 2 ? host.Substring(host.IndexOf('.')) : null });
            var back = f["wctx"].ToString();
            return Results.Redirect(back.StartsWith('/') ? back : "/MemberHome");
        });

        // Registration services.
        var reg = app.MapGroup("/DALVINOR.MAP.RegistrationServices/api");
        reg.MapGet("/User/UserID", (HttpContext ctx) => state.Bearer(ctx) is { } m ? Results.Json(m.UserId) : Denied());
        reg.MapGet("/DynamicProperty", (HttpContext ctx) => state.Bearer(ctx) == null ? Denied()
            : Results.Json(new { StatusCode = 10, StatusMessage = "Success", ObjectList = state.DynamicProperties }));
        // The required version and the release notes are read from the data file at each request.
        reg.MapGet("/RequiredAppUpdateVersion/Platform/{platform}", (HttpContext ctx, string platform) =>
        {
            if (state.Bearer(ctx) == null) return Denied();
            var version = state.Reread().RequiredAppUpdateVersions.FirstOrDefault(v => Is(v["AppPlatform"], platform));
            return version == null
                ? Results.Json(new { StatusCode = 0, StatusMessage = $"No required app version for platform '{platform}'." }, statusCode: 404)
                : Results.Json(new { StatusCode = 1, StatusMessage = "Success", Object = version });
        });
        reg.MapGet("/ReleaseNotes/GetReleaseNotes/{build}/{platform}", (string build, string platform) =>
            state.Reread().ReleaseNotes.FirstOrDefault(n => Is(n["Version"], build) && Is(n["Platform"], platform) && (bool?)n["IsActive"] == true) is { } notes
                ? Results.Json(notes) : Results.NotFound());
        reg.MapPut("/Registration", (HttpContext ctx, List<JsonObject> registrations) =>
        {
            if (state.Bearer(ctx) is not { } member) return Denied();
            foreach (var r in registrations)
            {
                var id = (string?)r["RegistrationId"];
                if (string.IsNullOrEmpty(id)) r["RegistrationId"] = id = NewId();
                r["Tags"] = PushRoutes.Tags(member, r);
                state.Registrations[id] = (JsonObject)r.DeepClone();
            }
            return Results.Json(registrations);
        });
        reg.MapDelete("/Registration", (HttpContext ctx, [FromBody] List<string> ids, bool returnRegNotFound = false) =>
        {
            if (state.Bearer(ctx) == null) return Denied();
            var notFound = ids.Where(id => !state.Registrations.TryRemove(id, out _)).ToList();
            return returnRegNotFound && notFound.Count > 0 ? Results.Json(notFound, statusCode: 404) : Results.Ok();
        });
        // Asked by the NotificationHubs stand-in (RegistrationExistsAsync).
        app.MapGet("/registrations/{id}", (string id) =>
            state.Registrations.TryGetValue(id, out var r) ? Results.Json(r) : Results.NotFound());

        // Analytics service.
        app.MapPost("/DALVINOR.MAP.AnalyticsServices/api/AnalyticsReceiving", (HttpContext ctx, JsonObject data) =>
        {
            if (state.Bearer(ctx) == null) return Denied();
            state.Analytics.Enqueue(data);
            return Results.Ok();
        });
        app.MapGet("/DALVINOR.MAP.AnalyticsServices/api/AnalyticsReceiving", () => Results.Json(state.Analytics));

        // Member services.
        app.MapGet("/User/GetCurrentUserInfo", (HttpContext ctx) => state.Caller(ctx) is { } m ? Results.Json(m.Profile) : Denied());

        // The jobs' own routes (inbox, surveys, trip info, files, expenses) go below, one block per job.
        FeedbackRoutes.Map(app, state);
        BetaTestRoutes.Map(app, state);
        SurveyRoutes.Map(app, state);
        TripRoutes.Map(app, state);
        InboxRoutes.Map(app, state);
        ExpenseRoutes.Map(app, state);
        PushRoutes.Map(app, state);
        PageRoutes.Map(app, state);

        return app;
    }

    static async Task<IFormCollection> Form(HttpRequest req) => req.HasFormContentType ? await req.ReadFormAsync() : FormCollection.Empty;

    static IResult Error(string error, string description) =>
        Results.Json(new { error, error_description = description }, statusCode: 400);

    static IResult Denied() =>
        Results.Json(new { Message = "Authorization has been denied for this request." }, statusCode: 401);

    static IResult Html(string body, int status = 200) =>
        Results.Content($"<!DOCTYPE html><html><body>{body}</body></html>", "text/html", statusCode: status);

    static bool Is(JsonNode? node, string value) => string.Equals((string?)node, value, StringComparison.OrdinalIgnoreCase);

    static string NewId() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16));

    static IResult LoginForm(HttpContext ctx, string? error)
    {
        var action = WebUtility.HtmlEncode("/adfs/ls/" + ctx.Request.QueryString);
        var errorText = error == null ? "" : $"<span id=\"errorText\">{error}</span>";
        return Html($"<form id=\"loginForm\" method=\"post\" action=\"{action}\">{errorText}" +
            "<input id=\"userNameInput\" name=\"UserName\" type=\"email\" />" +
            "<input id=\"passwordInput\" name=\"Password\" type=\"password\" />" +
            "<input name=\"AuthMethod\" type=\"hidden\" value=\"FormsAuthentication\" />" +
            "<input id=\"submitButton\" type=\"submit\" value=\"Sign in\" /></form>");
    }

    static IResult HiddenForm(State state, Member member, HttpContext ctx)
    {
        var ticket = NewId();
        state.Tickets[ticket] = member;
        var back = WebUtility.HtmlEncode(ctx.Request.Query["wctx"].ToString());
        return Html("<form id=\"hiddenform\" name=\"hiddenform\" method=\"post\" action=\"/signin-wsfed\">" +
            "<input type=\"hidden\" name=\"wa\" value=\"wsignin1.0\" />" +
            $"<input type=\"hidden\" name=\"wresult\" value=\"{ticket}\" />" +
            $"<input type=\"hidden\" name=\"wctx\" value=\"{back}\" />" +
            "<input type=\"submit\" value=\"Submit\" /></form>");
    }
}

public class Member
{
    public string EmployeeNumber { get; set; } = "";
    public string Password { get; set; } = "";
    public string? DecsPassword { get; set; }
    public string? ResPassword { get; set; }
    public string UserId { get; set; } = "";
    public JsonObject Profile { get; set; } = new();
    /// <summary>Trips {Trip, Legs [{Flight, Date, From, To, Out, In, ...}]}, as TripRoutes reads them.</summary>
    public JsonArray Trips { get; set; } = new();
}

public record Grant(Member Member, DateTime ExpiresAtUtc);

/// <summary>
/// The data file's members and settings, and what the server has been sent since it started (or, in
/// its folder, ever).
/// </summary>
public class State
{
    public int TokenLifetimeSeconds { get; set; } = 3600;
    public List<Member> Members { get; set; } = new();
    public JsonArray DynamicProperties { get; set; } = new();
    public List<JsonObject> RequiredAppUpdateVersions { get; set; } = new();
    public List<JsonObject> ReleaseNotes { get; set; } = new();
    public List<JsonObject> BetaTesters { get; set; } = new();
    public JsonObject Stations { get; set; } = new();
    public List<JsonObject> HelpContext { get; set; } = new();
    public List<JsonObject> Pages { get; set; } = new();

    public ConcurrentDictionary<string, Grant> Tokens = new();
    public ConcurrentDictionary<string, Member> AdfsSessions = new();
    public ConcurrentDictionary<string, Member> SiteSessions = new();
    public ConcurrentDictionary<string, Member> TascSessions = new();
    public readonly ConcurrentDictionary<string, Member> Tickets = new();
    public ConcurrentDictionary<string, JsonObject> Registrations = new();
    public ConcurrentQueue<JsonObject> Analytics = new();

    [JsonIgnore] public string DataFile { get; private set; } = "";
    [JsonIgnore] public string? Folder { get; set; }
    readonly List<(string File, object Value)> _kept = new();
    JsonSerializerOptions? _keptJson;

    public static State Load(string path)
    {
        var state = JsonSerializer.Deserialize<State>(File.ReadAllText(path), new JsonSerializerOptions { PropertyNameCaseInsensitive = true })!;
        state.DataFile = path;
        return state;
    }

    /// <summary>The data file as it is now.</summary>
    public State Reread() => Load(DataFile);

    /// <summary>
    /// Takes the value kept in the folder under this name, if any, and keeps the value there from
    /// now on. Without a folder, the value stays as it is.
    /// </summary>
    public void Keep<T>(string name, ref T value) where T : class
    {
        if (Folder == null) return;
        _keptJson ??= new JsonSerializerOptions { IncludeFields = true, Converters = { new MemberByNumber(this) } };
        var file = Path.Combine(Folder, name + ".json");
        if (File.Exists(file)) value = JsonSerializer.Deserialize<T>(File.ReadAllText(file), _keptJson)!;
        _kept.Add((file, value));
    }

    public void Save()
    {
        foreach (var (file, value) in _kept)
            File.WriteAllText(file, JsonSerializer.Serialize(value, value.GetType(), _keptJson));
    }

    /// <summary>A member is kept by employee number and read back from the data file.</summary>
    class MemberByNumber(State state) : JsonConverter<Member>
    {
        public override Member? Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options) => state.Find(reader.GetString());
        public override void Write(Utf8JsonWriter writer, Member value, JsonSerializerOptions options) => writer.WriteStringValue(value.EmployeeNumber);
    }

    /// <summary>
    /// Accepts "123456", "123456@members.example" and the like.
    /// </summary>
    public Member? Find(string? userName) =>
        Members.FirstOrDefault(m => m.EmployeeNumber == userName?.Split('@')[0]);

    public Member? SignIn(string? userName, string? password) =>
        Find(userName) is { } m && m.Password == password ? m : null;

    public IResult Issue(Member member)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        Tokens[token] = new Grant(member, DateTime.UtcNow.AddSeconds(TokenLifetimeSeconds));
        return Results.Json(new { access_token = token, token_type = "bearer", expires_in = TokenLifetimeSeconds });
    }

    /// <summary>
    /// The member whose unexpired token is in the Authorization header (any scheme).
    /// </summary>
    public Member? Bearer(HttpContext ctx)
    {
        var parts = ctx.Request.Headers.Authorization.ToString().Split(' ', 2);
        return parts.Length == 2 && Tokens.TryGetValue(parts[1].Trim(), out var g) && g.ExpiresAtUtc > DateTime.UtcNow ? g.Member : null;
    }

    /// <summary>
    /// The member signed in to the member site by cookie.
    /// </summary>
    public Member? Site(HttpContext ctx) =>
        ctx.Request.Cookies.TryGetValue(Program.SiteCookie, out var c) && SiteSessions.TryGetValue(c, out var m) ? m : null;

    /// <summary>
    /// The member signed in to the TASC site by cookie.
    /// </summary>
    public Member? Tasc(HttpContext ctx) =>
        ctx.Request.Cookies.TryGetValue(Program.TascCookie, out var c) && TascSessions.TryGetValue(c, out var m) ? m : null;

    public Member? Caller(HttpContext ctx) => Bearer(ctx) ?? Site(ctx);
}
