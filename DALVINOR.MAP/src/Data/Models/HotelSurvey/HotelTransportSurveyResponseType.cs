/*
 * Tells a debrief response apart from an error response in survey replies.
 */
namespace DALVINOR.MAP.Data.Models.HotelSurvey
{
    public enum HotelTransportSurveyResponseType
    {
        DebriefResponse,
        ErrorResponse
    }

}
