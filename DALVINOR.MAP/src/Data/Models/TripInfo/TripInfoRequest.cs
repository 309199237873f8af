/*
 * Request for trip information: credentials, a leg description, and one boolean per item to fetch.
 * The flags use the same names as Profile's sixteen trip-info flags.
 */
using System.Collections.Generic;

namespace DALVINOR.MAP.Data.Models.TripInfo
{
    public class TripInfoRequest
    {
        public List<Credential>? Credentials { get; set; }

        public string? LegInfo { get; set; }

        public bool HI3 {get;set;}
        public bool HI117 {get;set;}
        public bool FlightPlan {get;set;}
        public bool TPS {get;set;}
        public bool MEL {get;set;}
        public bool WeatherArrival {get;set;}
        public bool ForecastArrival {get;set;}
        public bool WeatherDeparture {get;set;}
        public bool ForecastDeparture {get;set;}
        public bool VolcanicAsh {get;set;}
        public bool CrewInfo {get;set;}
        public bool StandbyListLoad {get;set;}
        public bool StandbyListAll {get;set;}
        public bool StandbyListArmed {get;set;}
        public bool StandbyListSpecial {get; set;}
        public bool Hotel { get; set; }

        /// <summary>
        /// Credentials starts as an empty list so callers can add to it without a null check; every
        /// flag starts false.
        /// </summary>
        public TripInfoRequest()
        {
            Credentials = new List<Credential>();
        }
    }
}
