/*
 * Async check of an employee number and password that returns a string; the caller supplies the
 * CookieContainer, and the token can cancel the call.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Interfaces.Service_Interfaces
{
  public interface IAuthService
  {
    #region Public Methods and Operators

    Task<string> IsDalvinorAccountValidAsync(CancellationToken cancellationToken, string empNumber, string dalvinorPassword, CookieContainer cookieContainer);

    #endregion
  }
}
