using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using DALVINOR.MAP.Data.Models;

namespace DALVINOR.MAP.Infrastructure.Repositories
{
    public class TrackingEventRepository : GenericRepository<TrackingEvent>, ITrackingEventRepository
    {
        /// <summary>
        /// Retrieves an instance of an TrackingEventRepository assumes that the Init method has been called.
        /// </summary>
        public static ITrackingEventRepository Instance { get; set; }

        /// <summary>
        /// Singleton Initialization method for instance of TrackingEventRepository
        /// </summary>
        public static void Init()
        {
            Instance = new TrackingEventRepository();
        }
    }
}
