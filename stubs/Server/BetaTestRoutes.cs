// The expense services' beta testing check (ExpenseService.VerifyBetaTest): the testers and their
// activation codes come from server-data.json ("BetaTesters").
using System.Text.Json.Nodes;

namespace DALVINOR.MAP.Server;

public static class BetaTestRoutes
{
    public const string AppName = "DALVINOR Expense";

    public static void Map(WebApplication app, State state)
    {
        // {AppName, ActivationCode} → 0 no access, 1 activated, 2 wrong code, 3 expired, 4 app not registered.
        app.MapPost("/DALVINOR.MAP.ExpenseServices/api/BetaTest/Verify", (HttpContext ctx, JsonObject request) =>
        {
            if (state.Bearer(ctx) is not { } member)
                return Results.Json(new { Message = "Authorization has been denied for this request." }, statusCode: 401);
            if ((string?)request["AppName"] != AppName) return Results.Json(4);
            var tester = state.BetaTesters.FirstOrDefault(t => (string?)t["EmployeeNumber"] == member.EmployeeNumber);
            if (tester == null) return Results.Json(0);
            if ((string?)tester["ActivationCode"] != (string?)request["ActivationCode"]) return Results.Json(2);
            return Results.Json((DateTime?)tester["ExpiresUtc"] < DateTime.UtcNow ? 3 : 1);
        });
    }
}
