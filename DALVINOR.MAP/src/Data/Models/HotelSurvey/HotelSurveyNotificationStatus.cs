/*
 * Holds one employee's status string for a survey notification whose id may be null.
 */
namespace DALVINOR.MAP.Data.Models.HotelSurvey
{
    public class HotelSurveyNotificationStatus
    {
        public string EmployeeID { get; set; }
        public int? NotificationId { get; set; }
        public string Status { get; set; }
    }
}
