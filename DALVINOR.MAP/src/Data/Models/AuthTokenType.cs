/*
 * Kinds of authentication token that a request can ask for.
 */
namespace DALVINOR.MAP.Data.Models
{
    public enum AuthTokenType
    {
        TascToken,
        NotificationRegistrationToken,
        AnalyticsToken,
        ExpenseToken
    }
}
