/*
 * SQLite row recording a finished hotel transport survey, with an auto-incremented key. The second
 * constructor copies the city, hotel, departure and layover dates and the notification id from an
 * answered survey. Both dates start at DateTime.MinValue, so a row built with the empty
 * constructor keeps that value until it is set.
 */
using System;
using SQLite;

namespace DALVINOR.MAP.Data.Models.HotelSurvey
{
    public class HotelTransportFinishedSurvey
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string CityCode { get; set; }
        public DateTime DepartureDate { get; set; } = DateTime.MinValue;
        public DateTime LayoverDateAnswer { get; set; } = DateTime.MinValue;
        public string HotelName { get; set; }
        public int? NotificationId { get; set; }

        public HotelTransportFinishedSurvey() { }

        /// <summary>
        /// Reads every value from answeredSurvey, so passing null throws NullReferenceException.
        /// </summary>
        public HotelTransportFinishedSurvey(HotelTransportAnsweredSurvey answeredSurvey)
        {
            DepartureDate = answeredSurvey.DepartureDateTime;
            LayoverDateAnswer = answeredSurvey.LayoverDateAnswer;
            CityCode = answeredSurvey.CityCodeAnswer;
            HotelName = answeredSurvey.HotelNameAnswer;
            NotificationId = answeredSurvey.NotificationId;
        }
    }
}
