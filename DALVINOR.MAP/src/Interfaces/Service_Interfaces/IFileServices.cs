/*
 * Declares fetching a file of a given file type as a service result, with an optional URL.
 */
using DALVINOR.MAP.Data.Models;
using System.Threading;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Interfaces.Service_Interfaces
{
    public interface IFileServices
    {
        Task<ServiceResult> GetFileAsync(ServiceResult.FileEnum fileType, CancellationToken cancellationToken, string url = null);
    }
}
