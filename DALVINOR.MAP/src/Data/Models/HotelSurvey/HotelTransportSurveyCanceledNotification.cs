/*
 * SQLite row keyed by notification id, so each cancelled notification id occupies one row.
 */
using SQLite;

namespace DALVINOR.MAP.Data.Models.HotelSurvey
{
    public class HotelTransportSurveyCanceledNotification
    {
        [PrimaryKey]
        public int NotificationId { get; set; }
    }
}
