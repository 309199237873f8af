namespace DALVINOR.MAP.Infrastructure.Services
{
    /// <summary>
    /// The name under which the account pages and the dashboard create AuthService.
    /// </summary>
    public class AuthServices : AuthService
    {
    }
}
