using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.TripInfo;
using System.Threading;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Interfaces.Service_Interfaces
{
    /// <summary>
    /// Looks up trip data for the current profile from the given message.
    /// </summary>
    public interface IFlightServices
    {
        /// <summary>
        /// Gets the trip carrier, flight origin to destination information asynchronously based on flight number.
        /// </summary>
        /// <returns>The flight information from dalvinor appares asynchronous.</returns>
        /// <param name="message">Message.</param>
        Task<TripInfoResponse> GetTripInfoAsync(Profile currentProfile, RenderMessage message, CancellationToken cancellationToken);
    }
}
