/*
 * Declares service calls that fetch dynamic items, dynamic properties and release notes, each of
 * which can be cancelled through a token.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;

namespace DALVINOR.MAP.Interfaces.Service_Interfaces
{
    public interface IDynamicServices
    {
        Task<DALVINOR.MAP.Data.Models.ServiceResult> GetDynamicItemAsync(DALVINOR.MAP.Data.Models.ServiceResult.DynamicEnum dynamicType, CancellationToken cancellationToken);
        /// <summary>
        /// The caller supplies the request URL and the HTTP method here, whereas
        /// GetDynamicItemAsync takes only the dynamic type.
        /// </summary>
        Task<DALVINOR.MAP.Data.Models.ServiceResult> GetDynamicResponseAsync(string requestUrl, CancellationToken cancellationToken, DALVINOR.MAP.Data.Models.ServiceResult.DynamicEnum dynamicType, HttpMethod httpMethod);
        /// <summary>
        /// Returns a list of Dynamic Properties
        /// </summary>
        /// <returns></returns>
        Task<DynamicPropertyResponse> GetDynamicPropertiesAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Release notes are requested for the app build string that is passed in.
        /// </summary>
        Task<DALVINOR.MAP.Data.Models.ReleaseNotesDto> GetReleaseNotes(CancellationToken cancellationToken, string appBuild);
    }
}
