using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;

namespace DALVINOR.MAP.Interfaces.Service_Interfaces
{
    /// <summary>
    /// Credential checks against the DALVINOR, Sabre and Res systems, each taking a cancellation
    /// token first.
    /// </summary>
    public interface IAuthServices
    {
        /// <summary>
        /// Verifies the users credentials, empNumber and Password which is the users 
        /// DALVINOR Id and Password, and returns a string
        /// </summary>
        /// <returns></returns>
        /// <param name="empNumber">User's DALVINOR employee number.</param>
        /// <param name="dalvinorPassword">User's DALVINOR Password.</param>
        Task<string> IsDalvinorAccountValidAsync(
            CancellationToken cancellationToken, 
            string empNumber, 
            string dalvinorPassword);

        /// <summary>
        /// Returns a bool rather than the string result of the valid check; the DALVINOR id and
        /// password are the same inputs as above.
        /// </summary>
        Task<bool> IsDalvinorAccountInvalidAsync(
            CancellationToken cancelToken,
            string empNumber,
            string dalvinorPassword);

        /// <summary>
        /// Verifies the users Sabre DALVINOR Id and Password, and returns a string
        /// </summary>
        /// <returns></returns>
        /// <param name="empNumber">User's DALVINOR employee number.</param>
        /// <param name="dalvinorPassword">User's DALVINOR password.</param>
        /// <param name="sabrePassword">User's Sabre password.</param>
        Task<string> IsSabreAccountValidAsync(
            CancellationToken cancelToken,
            string empNumber,
            string dalvinorPassword,
            string sabrePassword);

        /// <summary>
        /// Verifies the users Res DALVINOR Id and Password, and returns a string
        /// </summary>
        /// <returns></returns>
        /// <param name="empNumber">User's DALVINOR employee number.</param>
        /// <param name="dalvinorPassword">User's DALVINOR password.</param>
        /// <param name="resPassword">User's Res password.</param>
        Task<string> IsResAccountValidAsync(
            CancellationToken cancelToken,
            string empNumber,
            string dalvinorPassword,
            string resPassword);
    }
}
