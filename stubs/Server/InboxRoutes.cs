// The inbox routes (NotificationAPIHelper, "InboxNotification/..."): each member's messages, their
// flags and subscriptions. A message exists once it was sent to the member (SendNotification, the
// stand-in for the union's campaign tool; it answers with the push payload); sync and range hand the
// messages out and mark them received, flags come back as the app's envelopes, counts are computed.
// The member is the bearer of the ADFS token, except where the app sends the member id instead.
using System.Collections.Concurrent;
using System.Text.Json;

namespace DALVINOR.MAP.Server;

public static class InboxRoutes
{
    public record class InboxMessage
    {
        public long MsgID { get; set; }
        public string MemberID { get; set; } = "";
        public DateTime CreateDateTime { get; set; }
        public bool MobileReceived { get; set; }
        public DateTime MobileReceivedDateTime { get; set; }
        public bool MessageRead { get; set; }
        public bool MobilePushDisplayed { get; set; }
        public DateTime? MobilePushDisplayedDateTime { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsFlagged { get; set; }
        public string MsgFrom { get; set; } = "";
        public string Subject { get; set; } = "";
        public string MsgBody { get; set; } = "";
        public string Category { get; set; } = "";
        public string SubCategory { get; set; } = "";
        public DateTime LastUpdated { get; set; }
        public string Priority { get; set; } = "Medium";
    }

    public record SendRequest(string MemberID, string? Category, string SubCategory, string Subject, string MsgBody, string? MsgFrom, string? Priority);
    public record SyncRequest(long MaxMessageId, long LastUpdatedMessageId, int Quantity, List<string>? NotificationFlags);

    /// <summary>The subscriptions every member can choose from (category, subcategory, colour); the icon is the name's first letter, the avatar.</summary>
    static readonly (int Id, int CategoryId, string Category, string SubCategory, string Color)[] Catalogue =
    {
        (1, 1, "DALVINOR", "InboxWelcomeMessage", "#273783"),
        (2, 1, "DALVINOR", "Union News", "#0C81FF"),
        (3, 2, "Operations", "Hotel", "#2E8B57"),
        (4, 2, "Operations", "Scheduling", "#B8860B"),
    };

    class InboxState
    {
        public long LastMsgId;
        public ConcurrentDictionary<long, InboxMessage> Messages = new();
        /// <summary>Subscriptions a member opted out of, by employee number.</summary>
        public ConcurrentDictionary<string, ConcurrentDictionary<int, bool>> OptOuts = new();
        public ConcurrentDictionary<string, ConcurrentDictionary<string, DateTime>> Features = new();

        public InboxMessage Add(SendRequest r)
        {
            var now = DateTime.UtcNow;
            var m = new InboxMessage
            {
                MsgID = Interlocked.Increment(ref LastMsgId), MemberID = r.MemberID, CreateDateTime = now, LastUpdated = now,
                Category = r.Category ?? "", SubCategory = r.SubCategory, Subject = r.Subject, MsgBody = r.MsgBody,
                MsgFrom = r.MsgFrom ?? "", Priority = r.Priority ?? "Medium"
            };
            Messages[m.MsgID] = m;
            return m;
        }

        public IEnumerable<InboxMessage> Of(string member) => Messages.Values.Where(m => m.MemberID == member);
        public bool OptedIn(string member, int id) => !(OptOuts.TryGetValue(member, out var o) && o.ContainsKey(id));
    }

    public static void Map(WebApplication app, State state)
    {
        var inbox = new InboxState();
        state.Keep("inbox", ref inbox);
        var g = app.MapGroup("/InboxNotification");

        g.MapPost("/SendNotification", (SendRequest r) =>
        {
            var sub = Catalogue.FirstOrDefault(c => c.SubCategory == r.SubCategory);
            if (state.Find(r.MemberID) == null || sub.Id == 0) return Results.NotFound();
            if (!inbox.OptedIn(r.MemberID, sub.Id)) return Results.Json(new { sent = false });
            var m = inbox.Add(r with { Category = r.Category ?? sub.Category, MsgFrom = r.MsgFrom ?? sub.Category });
            var payload = new { m.MsgID, MemberId = m.MemberID, m.Category, m.SubCategory, m.CreateDateTime, m.MsgFrom, m.Subject, m.MsgBody, m.Priority };
            return Results.Json(new { sent = true, payloadType = "InboxNotification", payload = JsonSerializer.Serialize(payload), title = m.Subject, message = m.MsgFrom, badge = Counts(inbox, m.MemberID).unseenMsgCount });
        });

        g.MapPost("/PostNotificationSync", (HttpContext ctx, SyncRequest r) =>
        {
            if (state.Bearer(ctx) is not { } member) return Denied();
            var mine = inbox.Of(member.EmployeeNumber).ToList();
            foreach (var envelope in r.NotificationFlags ?? new()) ApplyFlags(mine, envelope);
            var changed = mine.Where(m => r.LastUpdatedMessageId > 0 ? m.LastUpdated.Ticks > r.LastUpdatedMessageId : !m.IsDeleted);
            var sent = HandOut(changed.OrderByDescending(m => m.MsgID).Take(r.Quantity));
            return Results.Json(new
            {
                notifications = sent,
                counts = Counts(inbox, member.EmployeeNumber),
                statusMessages = new Dictionary<string, string> { ["OK"] = $"{sent.Count} notifications" }
            });
        });

        g.MapPost("/GetNotificationsRange/{messageid:long}/{quantity:int}/{filter}", async (HttpContext ctx, long messageid, int quantity, string filter) =>
        {
            if (state.Bearer(ctx) is not { } member || await Body(ctx) != member.EmployeeNumber) return Denied();
            var page = inbox.Of(member.EmployeeNumber).Where(m => (messageid <= 0 || m.MsgID < messageid) && Matches(m, filter));
            return Results.Json(HandOut(page.OrderByDescending(m => m.MsgID).Take(quantity)));
        });

        g.MapGet("/GetNotificationCounts/{memberid}", (string memberid) => Results.Json(Counts(inbox, memberid)));

        g.MapPost("/SyncMessageFlags/{envelope}", (HttpContext ctx, string envelope) =>
        {
            if (state.Bearer(ctx) is not { } member) return Denied();
            if (!ApplyFlags(inbox.Of(member.EmployeeNumber).ToList(), envelope)) return Results.Json(-1);
            return Results.Json(Counts(inbox, member.EmployeeNumber).unreadMsgCount);
        });

        g.MapPost("/PurgeDeletedMessages", (HttpContext ctx) =>
        {
            if (state.Bearer(ctx) is not { } member) return Denied();
            foreach (var m in inbox.Of(member.EmployeeNumber).Where(m => m.IsDeleted).ToList()) inbox.Messages.TryRemove(m.MsgID, out _);
            return Results.Json(new { flag = true, error = (string?)null, state = "OK" });
        });

        g.MapPost("/RestoreAllDeletedNotifications", (HttpContext ctx) =>
        {
            if (state.Bearer(ctx) is not { } member) return Denied();
            foreach (var m in inbox.Of(member.EmployeeNumber).Where(m => m.IsDeleted))
                (m.IsDeleted, m.LastUpdated) = (false, DateTime.UtcNow);
            return Results.Json(new { flag = true, error = (string?)null, state = "OK" });
        });

        g.MapPost("/GetSubscriptions", (HttpContext ctx) => state.Bearer(ctx) is { } member
            ? Results.Json(Catalogue.Select(c => Subscription(inbox, member.EmployeeNumber, c)))
            : Denied());

        g.MapPost("/SetSubscription/{userId}/{subscriptionId:int}/{optIn:bool}", (HttpContext ctx, string userId, int subscriptionId, bool optIn) =>
        {
            if (state.Bearer(ctx) is not { } member || member.EmployeeNumber != userId) return Denied();
            var optOuts = inbox.OptOuts.GetOrAdd(userId, _ => new());
            if (optIn) optOuts.TryRemove(subscriptionId, out _); else optOuts[subscriptionId] = true;
            return Results.Json(true);
        });

        g.MapPost("/GetSubCategoryDictionary", (HttpContext ctx) =>
        {
            if (state.Bearer(ctx) is not { } member) return Denied();
            return Results.Json(Catalogue.GroupBy(c => c.Category).ToDictionary(cat => cat.Key, cat => new
            {
                CategoryDto = new { CategoryId = cat.First().CategoryId, Category = cat.Key, CategoryIcon = cat.Key[..1], CategoryColor = cat.First().Color, IsVisible = "true", CategoryOrderBy = cat.First().CategoryId, Created = DateTime.UtcNow },
                SubcategoryDictionary = cat.ToDictionary(c => c.SubCategory, c => Subscription(inbox, member.EmployeeNumber, c))
            }));
        });

        g.MapPost("/GetFeatureStatusList", (HttpContext ctx) => state.Bearer(ctx) is { } member
            ? Results.Json(inbox.Features.GetOrAdd(member.EmployeeNumber, _ => new()).Select(f =>
                new { MemberId = member.EmployeeNumber, FeatureID = f.Key, Created = f.Value, MessageSent = true, MessageSentDatetime = (DateTime?)f.Value }))
            : Denied());

        g.MapPost("/SetFeatureStatus/{featureId}", (HttpContext ctx, string featureId) =>
        {
            if (state.Bearer(ctx) is not { } member) return Denied();
            // Feature ids go back as "<id>.0": the dashboard reads the id before the dot. Turning the
            // inbox (1) on sends the welcome message, which the app waits for.
            if (inbox.Features.GetOrAdd(member.EmployeeNumber, _ => new()).TryAdd($"{featureId}.0", DateTime.UtcNow) && featureId == "1")
                inbox.Add(new SendRequest(member.EmployeeNumber, "DALVINOR", "InboxWelcomeMessage", "Welcome to the DALVINOR Inbox",
                    JsonSerializer.Serialize(new { msgbody = new { elements = new[] { new { type = "paragraph", display = "Union messages, broadcasts and hotel surveys now arrive here." } } } }),
                    "DALVINOR", "Medium"));
            return Results.Json(new { flag = true, error = (string?)null, state = "OK" });
        });

        // The help's elements, each as JSON text, from the data file ("HelpContext").
        g.MapPost("/GetHelpContext", () => Results.Json(state.HelpContext.Select(e => e.ToJsonString())));
    }

    /// <summary>
    /// Applies one envelope: a letter (64 + read 1, deleted 2, flagged 4, received 8; '?' all)
    /// followed by the message id.
    /// </summary>
    static bool ApplyFlags(List<InboxMessage> mine, string envelope)
    {
        if (envelope.Length < 2 || !long.TryParse(envelope[1..], out var id) || mine.FirstOrDefault(m => m.MsgID == id) is not { } m)
            return false;
        var flags = envelope[0] == '?' ? 63 : envelope[0] - 64;
        m.MessageRead = (flags & 1) != 0;
        m.IsDeleted = (flags & 2) != 0;
        m.IsFlagged = (flags & 4) != 0;
        if ((flags & 8) != 0 && !m.MobileReceived) (m.MobileReceived, m.MobileReceivedDateTime) = (true, DateTime.UtcNow);
        m.LastUpdated = DateTime.UtcNow;
        return true;
    }

    /// <summary>The messages as sent, then marked received on the server.</summary>
    static List<InboxMessage> HandOut(IEnumerable<InboxMessage> messages)
    {
        var sent = messages.Select(m => m with { }).ToList();
        foreach (var m in messages.Where(m => !m.MobileReceived))
            (m.MobileReceived, m.MobileReceivedDateTime) = (true, DateTime.UtcNow);
        return sent;
    }

    static bool Matches(InboxMessage m, string filter) => filter switch
    {
        "Deleted" => m.IsDeleted,
        "Unread" => !m.IsDeleted && !m.MessageRead,
        "Flagged" => !m.IsDeleted && m.IsFlagged,
        "Priority" => !m.IsDeleted && m.Priority == "High",
        _ => !m.IsDeleted
    };

    record MessageCount(int unseenMsgCount, int unreadMsgCount, int totalMsgCount, int deletedMsgCount, int priorityMsgCount);

    static MessageCount Counts(InboxState inbox, string member)
    {
        var mine = inbox.Of(member).ToList();
        var live = mine.Where(m => !m.IsDeleted).ToList();
        return new MessageCount(live.Count(m => !m.MobileReceived), live.Count(m => !m.MessageRead), mine.Count,
            mine.Count - live.Count, live.Count(m => m.Priority == "High"));
    }

    static object Subscription(InboxState inbox, string member, (int Id, int CategoryId, string Category, string SubCategory, string Color) c) => new
    {
        SubscriptionsId = c.Id, memberId = member, c.CategoryId, c.Category, CategoryIcon = c.Category[..1], CategoryColor = c.Color, CategoryIsVisible = true,
        CategoryOrderBy = c.CategoryId, SubCategoryId = c.Id, c.SubCategory, SubCategoryIcon = c.SubCategory[..1], SubCategoryColor = c.Color,
        SubCategoryIsVisible = true, SubCategoryOrderBy = c.Id, OptIn = inbox.OptedIn(member, c.Id), OptInDateTime = DateTime.UtcNow
    };

    static async Task<string> Body(HttpContext ctx) => (await new StreamReader(ctx.Request.Body).ReadToEndAsync()).Trim().Trim('"');

    static IResult Denied() =>
        Results.Json(new { Message = "Authorization has been denied for this request." }, statusCode: 401);
}
