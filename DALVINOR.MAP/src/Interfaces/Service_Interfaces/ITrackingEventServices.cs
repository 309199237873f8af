using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using Newtonsoft.Json;

namespace DALVINOR.MAP.Interfaces.Service_Interfaces
{
    /// <summary>
    /// Sends tracking events to the external analytics service in one batch.
    /// </summary>
    public interface ITrackingEventServices
    {
        /// <summary>
        /// Sends the analytics data asynchronously to our external tracking service.
        /// </summary>
        /// <returns>An simple boolean indicating the success or failure of sending analytics data.</returns>
        /// <param name="trackingEvents">Tracking events.</param>
        Task<bool> SendAnalyticsDataAsync(IEnumerable<TrackingEvent> trackingEvents);
    }
}
