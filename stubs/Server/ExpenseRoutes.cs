// The expense services (…/DALVINOR.MAP.ExpenseServices/api, ExpenseService and DynamicService) and
// the member services' cost centre list (/Nat/MobileNatNodeList): each member's submitted claims,
// rejections and amount edits are kept (in memory, or in the server's folder) and computed from what
// the app sends.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace DALVINOR.MAP.Server;

public static class ExpenseRoutes
{
    /// <summary>What the expense services hold for one member.</summary>
    public class Ledger
    {
        public List<JsonObject> Claims = new();
        public List<JsonObject> RejectItems = new();
        public List<JsonObject> RejectClaims = new();
        public List<JsonObject> AmountEditItems = new();
    }

    /// <summary>The last claim number and service id given out.</summary>
    public class Numbers
    {
        public int ClaimNumber = 100000, ServiceId;
    }

    public static ConcurrentDictionary<string, Ledger> Ledgers = new();
    static Numbers _numbers = new();

    // The expense limits and rates the expense services give out (Framework.DynamicProperty).
    static readonly JsonObject Rates = new()
    {
        ["Id"] = 1, ["StartDate"] = "2000-01-01T00:00:00", ["EndDate"] = "2099-12-31T00:00:00",
        ["BreakfastMaxAmount"] = 20, ["LunchMaxAmount"] = 25, ["DinnerMaxAmount"] = 60, ["SnackMaxAmount"] = 10,
        ["TipMaxPercent"] = 0.2, ["OverlapBMSubtractionAmount"] = 0, ["MaxDaysPastWithoutApproval"] = 90, ["MaxDaysPastAllowed"] = 120,
        ["DeaNormalMonthlyLimit"] = 20, ["DeaExceptionMonthlyCaps"] = "[]", ["DeaExceptionMonthlyLimitMessage"] = "{0} cannot claim over {1} days per month.",
        ["DeaLocalRate"] = 35, ["DeaAwayRate"] = 59, ["DeaTaxableRate"] = 54, ["BusinessMealCaps"] = "[]", ["PreApprovalImageNotRequired"] = "[]",
    };

    static readonly string[] OtherExpenseTypes = { "62010 Airfare", "62020 Hotel", "62080 Parking/Tolls", "62070 Taxi/Rental Car/Fuel", "62190 Other/Misc" };

    // GroupID 2 domiciles, 3 committees, 4 departments, 1008 other.
    static readonly (int Group, string Node, string Name)[] Nodes =
    {
        (2, "110", "Chicago"), (2, "111", "Dallas/Fort Worth"), (3, "135", "Hotel Committee"), (3, "128", "Communications Committee"),
        (4, "166", "IT Department"), (4, "158", "Accounting Department"), (1008, "1222", "PBS Instructors"),
    };

    public static void Map(WebApplication app, State state)
    {
        state.Keep("expense-ledgers", ref Ledgers);
        state.Keep("expense-numbers", ref _numbers);
        var api = app.MapGroup("/DALVINOR.MAP.ExpenseServices/api");

        api.MapGet("/DynamicProperty", (HttpContext ctx) => Member(ctx, state, _ =>
            Results.Json(new { StatusCode = 10, StatusMessage = "Success", ObjectList = new[] { Rates } })));

        api.MapGet("/RequiredAppUpdateVersion/Platform/{platform}", (HttpContext ctx, string platform) => Member(ctx, state, _ =>
            state.Reread().RequiredAppUpdateVersions.FirstOrDefault(v => string.Equals((string?)v["AppPlatform"], platform, StringComparison.OrdinalIgnoreCase)) is { } version
                ? Results.Json(new { StatusCode = 1, StatusMessage = "Success", Object = version })
                : Results.Json(new { StatusCode = 0, StatusMessage = $"No required app version for platform '{platform}'." }, statusCode: 404)));

        api.MapGet("/OtherExpenseType", (HttpContext ctx) => Member(ctx, state, _ =>
            Results.Json(OtherExpenseTypes.Select((t, i) => new { Id = i + 1, OtherExpenseTypeCode = t[..5], Name = t[6..] }))));

        // A claim is filed under the next claim number; sent again (same Guid), it replaces the earlier one.
        // Its lists the app leaves null are kept as empty lists, as the services answer them.
        api.MapPost("/ExpenseClaims", (HttpContext ctx, JsonObject claim) => Member(ctx, state, ledger =>
        {
            if ((string?)claim["EmployeeId"] != ctx.Items["emp"] as string)
                return Results.Json(new { Message = "The claim's employee is not the signed-in member." }, statusCode: 400);
            lock (ledger)
            {
                var earlier = ledger.Claims.FirstOrDefault(c => (string?)c["Guid"] == (string?)claim["Guid"]);
                if (earlier != null) ledger.Claims.Remove(earlier);
                claim["ExpenseClaimNumber"] = (string?)earlier?["ExpenseClaimNumber"] ?? "EC" + Interlocked.Increment(ref _numbers.ClaimNumber);
                claim["Status"] = "Submitted";
                claim["DateSubmitted"] = DateTime.UtcNow.ToString("o");
                claim["RowVersion"] = Convert.ToBase64String(RandomNumberGenerator.GetBytes(8));
                foreach (var list in new[] { "Comments", "BusinessMealExpenses", "OtherExpenses", "DailyAllowanceExpenses" })
                    claim[list] ??= new JsonArray();
                // Each expense gets the services' own id, the one file requests name.
                foreach (var list in new[] { "BusinessMealExpenses", "OtherExpenses", "DailyAllowanceExpenses" })
                    foreach (var expense in (claim[list] as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
                        expense["ServiceId"] = Interlocked.Increment(ref _numbers.ServiceId);
                ledger.Claims.Add(claim);
            }
            return Results.Json(claim);
        }));

        // By claim numbers, else the latest N submitted, else those whose period starts in the range.
        api.MapPost("/ExpenseClaims/Criteria", (HttpContext ctx, JsonObject criteria) => Member(ctx, state, ledger =>
        {
            lock (ledger)
            {
                IEnumerable<JsonObject> claims = ledger.Claims;
                var numbers = ((string?)criteria["DeliminitedClaimNumbers"])?.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                if (numbers is { Length: > 0 })
                    claims = claims.Where(c => numbers.Contains((string?)c["ExpenseClaimNumber"]));
                else if ((int?)criteria["AmountToPull"] is > 0 and var n)
                    claims = claims.OrderByDescending(c => (string?)c["DateSubmitted"]).Take(n);
                else
                    claims = claims.Where(c => (DateTime?)c["PeriodOfExpenseStartDate"] >= (DateTime?)criteria["StartDate"]
                                            && (DateTime?)c["PeriodOfExpenseStartDate"] <= (DateTime?)criteria["EndDate"]);
                return Results.Json(claims.Select(c => WithoutFiles(c.DeepClone().AsObject())).ToList());
            }
        }));

        // The claim numbers whose row version is no longer the one the app holds.
        api.MapPost("/ExpenseClaims/UpdatedCheck", (HttpContext ctx, List<JsonObject> checks) => Member(ctx, state, ledger =>
        {
            lock (ledger)
                return Results.Json(checks.Where(check => ledger.Claims.Any(c => (string?)c["ExpenseClaimNumber"] == (string?)check["ExpenseClaimNumber"]
                                                                              && (string?)c["RowVersion"] != (string?)check["RowVersion"]))
                                          .Select(check => (string?)check["ExpenseClaimNumber"]).ToList());
        }));

        // A DEA over the month's day limit (with the member's other DEA days that month) gets a warning.
        api.MapPost("/DailyAllowance/Prevalidate", (HttpContext ctx, JsonObject dea) => Member(ctx, state, ledger =>
        {
            var month = ((DateTime?)dea["ExpenseMonthYear"])?.ToString("yyyy-MM");
            int Days(JsonObject d) => (d["SelectedDates"] as JsonArray)?.Count ?? 0;
            int earlier;
            lock (ledger)
                earlier = ledger.Claims.SelectMany(c => (c["DailyAllowanceExpenses"] as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
                    .Where(d => ((DateTime?)d["ExpenseMonthYear"])?.ToString("yyyy-MM") == month && (string?)d["Guid"] != (string?)dea["Guid"]).Sum(Days);
            var limit = (int)Rates["DeaNormalMonthlyLimit"]!;
            var days = earlier + Days(dea);
            return days > limit
                ? Results.Json(new { Result = 10, CapAmount = limit, ValidationOverCapAmountWarningMessage = $"{days} days claimed this month, over the limit of {limit}." })
                : Results.Json(new { Result = 1 });
        }));

        // The app withdraws a submitted claim: it becomes a rejected claim of the member's.
        api.MapPut("/ExpenseClaims/AutoReject", (HttpContext ctx, JsonObject claim) => Member(ctx, state, ledger =>
        {
            lock (ledger)
            {
                var stored = ledger.Claims.FirstOrDefault(c => (string?)c["ExpenseClaimNumber"] == (string?)claim["ExpenseClaimNumber"]);
                if (stored == null) return Results.NotFound();
                stored["Status"] = "Rejected";
                stored["RowVersion"] = Convert.ToBase64String(RandomNumberGenerator.GetBytes(8));
                ledger.RejectClaims.Add(new JsonObject
                {
                    ["ServiceId"] = Interlocked.Increment(ref _numbers.ServiceId), ["EmployeeId"] = stored["EmployeeId"]?.DeepClone(),
                    ["ExpenseClaimNum"] = stored["ExpenseClaimNumber"]?.DeepClone(), ["Status"] = "Rejected",
                    ["Amount"] = stored["TotalExpenseClaimAmount"]?.DeepClone(), ["StartDate"] = stored["PeriodOfExpenseStartDate"]?.DeepClone(),
                    ["EndDate"] = stored["PeriodOfExpenseEndDate"]?.DeepClone(), ["ReasonForRejection"] = "Replaced by a later Daily Expense Allowance claim.",
                    ["ClientDeleted"] = false,
                });
                return Results.Json(true);
            }
        }));

        api.MapDelete("/ExpenseClaims/Draft/{guid}", (HttpContext ctx, string guid) => Member(ctx, state, ledger =>
        {
            lock (ledger)
                return Results.Json(ledger.Claims.RemoveAll(c => (string?)c["Guid"] == guid && (string?)c["Status"] == "Draft"));
        }));

        // The receipts and documents of the claim's expenses named in the request.
        api.MapPost("/ExpenseFiles", (HttpContext ctx, JsonObject request) => Member(ctx, state, ledger =>
        {
            JsonObject? claim;
            lock (ledger)
                claim = ledger.Claims.FirstOrDefault(c => (string?)c["ExpenseClaimNumber"] == (string?)request["ExpenseNumber"]);
            if (claim == null) return Results.NotFound();
            List<string> Files(string list, string idsName, string field)
            {
                var ids = (request[idsName] as JsonArray)?.Select(i => (int?)i).ToList() ?? new();
                return ((claim[list] as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
                    .Where(e => ids.Contains((int?)e["ServiceId"]))
                    .SelectMany(e => ((string?)e[field] ?? "").Split(", ", StringSplitOptions.RemoveEmptyEntries)).ToList();
            }
            var answer = (JsonObject)request.DeepClone();
            // A file number asks for the files from that position on (-1: all of them), as the app stores them from that slot.
            foreach (var (name, list, ids, field, number) in new[]
            {
                ("BusinessMealExpenseImages", "BusinessMealExpenses", "BusinessMealExpenseIds", "ReceiptUris", "BusinessMealReceiptNumber"),
                ("BusinessMealExpensePreapprovalImages", "BusinessMealExpenses", "BusinessMealExpenseIds", "PreApproval", "BusinessMealPreapprovalImageNumber"),
                ("BusinessMealExpenseAttachedDocs", "BusinessMealExpenses", "BusinessMealExpenseIds", "AttachedDocUris", "BusinessMealAttachedDocNumber"),
                ("OtherExpenseImages", "OtherExpenses", "OtherExpenseIds", "ReceiptUris", "OtherReceiptNumber"),
                ("OtherExpenseAttachedDocs", "OtherExpenses", "OtherExpenseIds", "AttachedDocUris", "OtherAttachedDocNumber"),
            })
                answer[name] = new JsonArray(Files(list, ids, field).Skip(Math.Max(0, (int?)request[number] ?? 0)).Select(f => (JsonNode)f).ToArray());
            return Results.Json(answer);
        }));

        // Rejected items, rejected claims and amount edits: the member's own, deleted ones left out
        // unless asked for; a PUT of one marks it deleted on the app's side.
        foreach (var (path, pick) in new (string, Func<Ledger, List<JsonObject>>)[]
        {
            ("RejectItems", l => l.RejectItems), ("RejectClaims", l => l.RejectClaims), ("AmountEditItems", l => l.AmountEditItems),
        })
        {
            api.MapGet($"/{path}/EmployeeId/{{emp}}", (HttpContext ctx, string emp, bool includeDeleted = false) => Member(ctx, state, ledger =>
            {
                if (emp != ctx.Items["emp"] as string) return Results.Json(new { Message = "Not the signed-in member." }, statusCode: 403);
                lock (ledger)
                    return Results.Json(pick(ledger).Where(i => includeDeleted || (bool?)i["ClientDeleted"] != true).Select(i => i.DeepClone()).ToList());
            }));
            api.MapPut($"/{path}", (HttpContext ctx, JsonObject item) => Member(ctx, state, ledger =>
            {
                lock (ledger)
                {
                    var stored = pick(ledger).FirstOrDefault(i => (int?)i["ServiceId"] == (int?)item["ServiceId"]);
                    if (stored == null) return Results.NotFound();
                    stored["ClientDeleted"] = (bool?)item["ClientDeleted"] ?? false;
                    return Results.Json(stored);
                }
            }));
        }

        // Member services: the cost centres of the asked groups (POST, ids in the query).
        app.MapPost("/Nat/MobileNatNodeList", (HttpContext ctx, string? groupIDList) =>
        {
            if (state.Caller(ctx) == null) return Results.Json(new { Message = "Authorization has been denied for this request." }, statusCode: 401);
            var groups = (groupIDList ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
            return Results.Json(Nodes.Where(n => groups.Contains(n.Group))
                .Select(n => new { GroupID = n.Group, Category = n.Group switch { 2 => "Domicile", 3 => "Committee", 4 => "Department", _ => "Other" }, HQDesg = n.Name, n.Node, UnitSortType = 0 }));
        });
    }

    /// <summary>
    /// A claim as a search answers it: each receipt, pre-approval and document of its expenses is a
    /// "0" (not on the phone yet), its content given by /ExpenseFiles by its position.
    /// </summary>
    static JsonObject WithoutFiles(JsonObject claim)
    {
        foreach (var list in new[] { "BusinessMealExpenses", "OtherExpenses" })
            foreach (var expense in (claim[list] as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
                foreach (var field in new[] { "ReceiptUris", "PreApproval", "AttachedDocUris" })
                    if ((string?)expense[field] is { } files)
                        expense[field] = string.Join(", ", files.Split(", ", StringSplitOptions.RemoveEmptyEntries).Select(_ => "0"));
        return claim;
    }

    /// <summary>
    /// Runs the route for the member whose expense token is sent; 401 without one.
    /// </summary>
    static IResult Member(HttpContext ctx, State state, Func<Ledger, IResult> route)
    {
        if (state.Bearer(ctx) is not { } member)
            return Results.Json(new { Message = "Authorization has been denied for this request." }, statusCode: 401);
        ctx.Items["emp"] = member.EmployeeNumber;
        return route(Ledgers.GetOrAdd(member.EmployeeNumber, _ => new Ledger()));
    }
}
