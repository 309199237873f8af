/*
 * Obtains authentication tokens by verifying credentials or by requesting a token for a named
 * resource. Two Tasc variants add a second user id and password plus a CookieContainer. Every
 * token method takes an optional CancellationToken that defaults to none. ClearTokenCacheAsync is
 * the one member that returns no TokenInfo.
 */
using DALVINOR.MAP.Data.Models;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Infrastructure.Services
{
    public interface ITokenService
    {
        Task<TokenInfo> VerifyCredentials(string employeeNum, string password, CancellationToken cancellationToken = default(CancellationToken));
        Task<TokenInfo> GetTokenAsync(string resource, string employeeNum, string password, CancellationToken cancellationToken = default(CancellationToken));
        Task<TokenInfo> GetTascDecsTokenAsync(string employeeNum, string dalvinorPassword, string decsUserId, string decsPassword, CookieContainer cookieContainer, CancellationToken cancellationToken = default(CancellationToken));
        Task<TokenInfo> GetTascResTokenAsync(string employeeNum, string dalvinorPassword, string resUserId, string resPassword, CookieContainer cookieContainer, CancellationToken cancellationToken = default(CancellationToken));
        Task ClearTokenCacheAsync();
    }
}
