/*
 * Pairs a survey's notification status with the answers submitted for it.
 */
namespace DALVINOR.MAP.Data.Models.HotelSurvey
{
    public class CompletedHotelSurvey
    {
        public HotelSurveyNotificationStatus SurveyStatus { get; set; }
        public HotelTransportSurveyDebriefAnswerRoot SurveyAnswers { get; set; }
    }
}
