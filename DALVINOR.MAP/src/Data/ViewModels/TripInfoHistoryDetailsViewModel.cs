/*
 * Holds the panel text fields of one stored trip-info entry for a history detail view, either all
 * empty or copied from a FlightData record.
 */
using DALVINOR.MAP.Data.Models;

namespace DALVINOR.MAP.Data.ViewModels
{
    /// <summary>
    /// Uses the same property names as FlightData and TRCViewModel, so each field maps one to one;
    /// the properties are plain auto-properties with no change logic of their own.
    /// </summary>
    public class TripInfoHistoryDetailsViewModel : ViewModelBase
    {
        public string HI3 { get; set; }
        public string HI117 { get; set; }
        public string FlightPlan { get; set; }
        public string TPS { get; set; }
        public string MEL { get; set; }
        public string WeatherArrival { get; set; }
        public string WeatherDeparture { get; set; }
        public string ForecastArrival { get; set; }
        public string ForecastDeparture { get; set; }
        public string VolcanicAsh { get; set; }
        public string CrewInfo { get; set; }
        public string StandbyListLoad { get; set; }
        public string StandbyListAll { get; set; }
        public string StandbyListSpecial { get; set; }
        public string StandbyListArmed { get; set; }
        public string Hotel { get; set; }

        /// <summary>
        /// Starts every field as an empty string, so readers never see null before values are
        /// assigned.
        /// </summary>
        public TripInfoHistoryDetailsViewModel()
        {
            HI3 = string.Empty;
            HI117 = string.Empty;
            FlightPlan = string.Empty;
            TPS = string.Empty;
            MEL = string.Empty;
            WeatherArrival = string.Empty;
            WeatherDeparture = string.Empty;
            ForecastArrival = string.Empty;
            ForecastDeparture = string.Empty;
            VolcanicAsh = string.Empty;
            CrewInfo = string.Empty;
            StandbyListLoad = string.Empty;
            StandbyListAll = string.Empty;
            StandbyListSpecial = string.Empty;
            StandbyListArmed = string.Empty;
            Hotel = string.Empty;
        }

        /// <summary>
        /// Copies each field and turns null into an empty string. Text is copied as stored, without
        /// the tel: link rewriting that TRCViewModel applies to fresh service data. flightData must
        /// not be null; a null argument throws NullReferenceException on the first field access.
        /// </summary>
        public TripInfoHistoryDetailsViewModel(FlightData flightData)
        {
            HI3 = flightData.HI3 ?? string.Empty;
            HI117 = flightData.HI117 ?? string.Empty;
            FlightPlan = flightData.FlightPlan ?? string.Empty;
            TPS = flightData.TPS ?? string.Empty;
            MEL = flightData.MEL ?? string.Empty;
            WeatherArrival = flightData.WeatherArrival ?? string.Empty;
            WeatherDeparture = flightData.WeatherDeparture ?? string.Empty;
            ForecastArrival = flightData.ForecastArrival ?? string.Empty;
            ForecastDeparture = flightData.ForecastDeparture ?? string.Empty;
            VolcanicAsh = flightData.VolcanicAsh ?? string.Empty;
            CrewInfo = flightData.CrewInfo ?? string.Empty;
            StandbyListLoad = flightData.StandbyListLoad ?? string.Empty;
            StandbyListAll = flightData.StandbyListAll ?? string.Empty;
            StandbyListSpecial = flightData.StandbyListSpecial ?? string.Empty;
            StandbyListArmed = flightData.StandbyListArmed ?? string.Empty;
            Hotel = flightData.Hotel ?? string.Empty;
        }
    }
}
