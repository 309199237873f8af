/*
 * Turns one trip record into an ordered list of section headings and bodies for offline reading.
 * Either constructor fills the sixteen text properties, with the flight-data constructor turning
 * nulls into empty strings, then calls StringFormat once to append heading and body pairs to
 * dataText. Most sections copy one property, while the weather and standby sections merge several
 * properties into a single body separated by blank lines. The sections appear in the order
 * HI3/HI5, Flight Plan, Crew Info, TPS, MEL, Weather, Passenger Load/Info, Hotel.
 */
using DALVINOR.MAP.Data.Models;
using System.Collections.Generic;

namespace DALVINOR.MAP.Data.ViewModels
{
    /// <summary>
    /// Builds dataText as alternating heading and body entries for offline reading; sections with
    /// no text are left out entirely.
    /// </summary>
    class TRCOfflineViewModel
    {
        /// <summary>
        /// Even indexes hold headings and the odd index after each holds its body; e.g. with only
        /// FlightPlan "X" and Hotel "Y" set, the list is ["Flight Plan", "X", "Hotel", "Y"].
        /// </summary>
        public List<string> dataText = new List<string>();

        /// <summary>
        /// StringFormat reads these only while the constructor runs, so values set afterwards do
        /// not change dataText.
        /// </summary>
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
        public string testing { get; set; }

        /// <summary>
        /// With every field empty, StringFormat adds nothing and dataText stays empty.
        /// </summary>
        public TRCOfflineViewModel()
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
            StringFormat();
        }

        /// <summary>
        /// Null fields become empty strings so the emptiness checks in StringFormat treat missing
        /// and blank the same.
        /// </summary>
        public TRCOfflineViewModel(FlightData flightData)
        {
            // A null flightData throws a NullReferenceException here, before any property is set.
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
            StringFormat();
        }

        /// <summary>
        /// Appends to dataText without clearing it first, so it gives correct output only on its
        /// single call from a constructor.
        /// </summary>
        private void StringFormat()
        {
            
            // HI3 and HI117 share one heading; with only HI117 present the body is just HI117,
            // with no leading blank lines.
            if (!string.IsNullOrEmpty(HI3) || !string.IsNullOrEmpty(HI117))
            {
                var HI3HI5 = HI3 ?? string.Empty;
                if (!string.IsNullOrEmpty(HI117))
                {
                    // With both parts present, HI3 "A" and HI117 "B" give the body "A\n\nB"; with
                    // only HI3 the body is HI3 alone.
                    HI3HI5 += "\n\n" + HI117;
                }
                this.dataText.Add("HI3/HI5");
                this.dataText.Add(HI3HI5);
            }
            // Single-property sections are added only for non-empty text; whitespace-only text
            // still counts as present because IsNullOrEmpty does not trim.
            if (!string.IsNullOrEmpty(this.FlightPlan))
            {
                this.dataText.Add("Flight Plan");
                this.dataText.Add(this.FlightPlan);
            }
            if (!string.IsNullOrEmpty(this.CrewInfo))
            {
                this.dataText.Add("Crew Info");
                this.dataText.Add(this.CrewInfo);
            }
            if (!string.IsNullOrEmpty(this.TPS))
            {
                this.dataText.Add("TPS");
                this.dataText.Add(this.TPS);
            }
            if (!string.IsNullOrEmpty(this.MEL))
            {
                this.dataText.Add("MEL");
                this.dataText.Add(this.MEL);
            }
           

            // Weather parts are joined in the order departure, arrival, forecast departure,
            // forecast arrival, volcanic ash.
            var weatherText = string.Empty;
            // The first part present starts the text as-is, so no blank line is ever placed before
            // it.
            if (!string.IsNullOrEmpty(this.WeatherDeparture))
            {
                weatherText = this.WeatherDeparture;
            };
            if (!string.IsNullOrEmpty(this.WeatherArrival))
            {
                // The part before the new text is the earlier text plus a blank line, or nothing
                // when none came before; e.g. departure "A" and arrival "B" give "A\n\nB".
                weatherText = (!string.IsNullOrEmpty(weatherText) ? weatherText + "\n\n" : string.Empty) + this.WeatherArrival;
            }
            if (!string.IsNullOrEmpty(this.ForecastDeparture))
            {
                // Skipped parts leave no gap; e.g. with only arrival "B" and forecast departure
                // "C", the result is "B\n\nC".
                weatherText = (!string.IsNullOrEmpty(weatherText) ? weatherText + "\n\n" : string.Empty) + this.ForecastDeparture;
            }
            if (!string.IsNullOrEmpty(this.ForecastArrival))
            {
                weatherText = (!string.IsNullOrEmpty(weatherText) ? weatherText + "\n\n" : string.Empty) + this.ForecastArrival;
            }
            if (!string.IsNullOrEmpty(this.VolcanicAsh))
            {
                weatherText = (!string.IsNullOrEmpty(weatherText) ? weatherText + "\n\n" : string.Empty) + this.VolcanicAsh;
            }
            // The Weather heading appears only when at least one of the five weather parts is
            // non-empty.
            if (!string.IsNullOrEmpty(weatherText))
            {
                this.dataText.Add("Weather");
                this.dataText.Add(weatherText);
            }

            // Standby lists are joined the same way, in order load, all, special, armed.
            var loadInfoText = string.Empty;
            if (!string.IsNullOrEmpty(this.StandbyListLoad))
            {
                // The first non-empty standby list starts the text, and later lists are appended
                // after a blank line exactly as in the weather block.
                loadInfoText = this.StandbyListLoad;
            };
            if (!string.IsNullOrEmpty(this.StandbyListAll))
            {
                loadInfoText = (!string.IsNullOrEmpty(loadInfoText) ? loadInfoText + "\n\n" : string.Empty) + this.StandbyListAll;
            }
            if (!string.IsNullOrEmpty(this.StandbyListSpecial))
            {
                loadInfoText = (!string.IsNullOrEmpty(loadInfoText) ? loadInfoText + "\n\n" : string.Empty) + this.StandbyListSpecial;
            }
            if (!string.IsNullOrEmpty(this.StandbyListArmed))
            {
                loadInfoText = (!string.IsNullOrEmpty(loadInfoText) ? loadInfoText + "\n\n" : string.Empty) + this.StandbyListArmed;
            }
            // Like Weather, this heading is skipped when all four standby lists are empty, so no
            // empty body is ever added.
            if (!string.IsNullOrEmpty(loadInfoText))
            {
                this.dataText.Add("Passenger Load/Info");
                this.dataText.Add(loadInfoText);
            }
            // Hotel is checked last, so whenever it is present its heading and body are the final
            // two entries.
            if (!string.IsNullOrEmpty(this.Hotel))
            {
                this.dataText.Add("Hotel");
                this.dataText.Add(this.Hotel);
            }
        }
    }
}
