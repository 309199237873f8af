/*
 * Extends the questions-and-answers base with a hotel name, stay date and optional transport
 * names. The constructor requires the hotel and the date; either transport name stays null when
 * omitted. Before that, it implicitly runs the base class's parameterless constructor.
 */
using System;

namespace DALVINOR.MAP.Data.Models.HotelSurvey
{
    public class HotelTransportSurveyDebriefRootDto : HotelTransportSurveyQuestionsAndAnswers
    {
        public string HotelName { get; set; }
        public string TransportToName { get; set; }
        public string TransportFromName { get; set; }
        public DateTime DateOfStay { get; set; }

        public HotelTransportSurveyDebriefRootDto(string hotelName, DateTime dateOfStay, string transportToName = null, string transportFromName = null)
        {
            HotelName = hotelName;
            DateOfStay = dateOfStay;
            TransportToName = transportToName;
            TransportFromName = transportFromName;
        }
    }
}
