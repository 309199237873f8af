/*
 * Base notification extended with an integer notification id for hotel surveys.
 */
namespace DALVINOR.MAP.Data.Models.HotelSurvey
{
    public class LocalHotelSurveyNotification : BaseNotification
    {
        public int NotificationId { get; set; }
    }
}
