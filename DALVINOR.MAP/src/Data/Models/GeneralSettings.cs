/*
 * Persists boolean setting flags and a hotel survey reminder minute count as a SQLite row with an
 * auto-incremented Id.
 */
using SQLite;
namespace DALVINOR.MAP.Data.Models
{
    public class GeneralSettings
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public bool SortIcon { get; set; }

        public bool EnableFingerprintAuthentication { get; set; }

        public bool EnableHotelTransportSurveys { get; set; }

        public int HotelSurveyRemindLaterMinutes { get; set; }
    }
}
