using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using DALVINOR.MAP.Data.Models.HotelSurvey;

namespace DALVINOR.MAP.Infrastructure.Repositories
{
    public class HotelTransAnsweredSurveyRepository : GenericRepository<HotelTransportAnsweredSurvey>
    {
        /// <summary>
        /// Retrieves an instance of an HotelTransAnsweredSurveyRepository assumes that the Init method has been called.
        /// </summary>
        public static IGenericRepository<HotelTransportAnsweredSurvey> Instance { get; set; }

        /// <summary>
        /// Singleton Initialization method for instance of HotelTransAnsweredSurveyRepository
        /// </summary>
        public static void Init()
        {
            Instance = new HotelTransAnsweredSurveyRepository();
        }
    }
}
