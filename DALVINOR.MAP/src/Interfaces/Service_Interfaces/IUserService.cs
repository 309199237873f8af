/*
 * Declares a cancellable, assembly-internal call that returns the user id string.
 */
using System.Threading;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Interfaces.Service_Interfaces
{
    internal interface IUserService
    {
        Task<string> GetUserID(CancellationToken cancellationToken);
    }
}
