using System.Collections.Generic;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;

namespace DALVINOR.MAP.Interfaces.Repository_Interfaces
{
    /// <summary>
    /// Queue of tracking events kept until they are sent; DeleteAllAsync empties it.
    /// </summary>
    public interface ITrackingEventRepository
    {
        Task<List<TrackingEvent>> AllAsync();
        Task<int> InsertAsync(TrackingEvent trackingEvent);
        Task<int> InsertAllAsync(IEnumerable<TrackingEvent> trackingEvents);
        Task<int> DeleteAllAsync();
    }
}
