/*
 * One layover's hotel check-in date, next departure date, station and hotel name; TripInfoResponse
 * lists these in Layovers.
 */
using Newtonsoft.Json;
using System;


namespace DALVINOR.MAP.Data.Models.TripInfo
{
    [JsonObject("LayoverInfo")]
    public class TripInfoHotelTransSurveyResponse
    {
        public DateTime HotelCheckInDate { get; set; }
        public DateTime NextDepartureDate { get; set; }
        public string? HotelStation { get; set; }
        public string? HotelName { get; set; }
    }
}
