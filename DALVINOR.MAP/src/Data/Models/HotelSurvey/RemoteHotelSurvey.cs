/*
 * Hotel survey details received as JSON: send time, check-in and next departure dates, station,
 * hotel name and notification id. FromJson reads them with default Json.NET settings.
 */
using Newtonsoft.Json;
using System;

namespace DALVINOR.MAP.Data.Models.HotelSurvey
{
    public class RemoteHotelSurvey
    {
        public DateTime SentOn { get; set; }
        public DateTime HotelCheckInDate { get; set; }
        public DateTime NextDepartureDate { get; set; }
        public string HotelStation { get; set; }
        public string HotelName { get; set; }
        public int NotificationId { get; set; }

        public static RemoteHotelSurvey FromJson(string json) => JsonConvert.DeserializeObject<RemoteHotelSurvey>(json);
    }
}
