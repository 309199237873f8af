/*
 * Stores one row of flight information as text fields in a SQLite table keyed by an
 * auto-incremented Id. FormattedHi3 is computed from HI3 on each read and is excluded from both
 * the table and JSON output.
 */
using SQLite;
using Newtonsoft.Json;
using System;

namespace DALVINOR.MAP.Data.Models
{
    public class FlightData
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string HI3 { get; set; }

        public string HI117 { get; set; }

        public string FlightPlan { get; set; }

        public string TPS { get; set; }

        public string MEL { get; set; }

        public string WeatherArrival { get; set; }

        public string WeatherDeparture { get; set; }

        public string CrewInfo { get; set; }

        public string ForecastArrival { get; set; }

        public string ForecastDeparture { get; set; }

        public string VolcanicAsh { get; set; }

        public string StandbyListLoad { get; set; }

        public string StandbyListAll { get; set; }

        public string StandbyListSpecial { get; set; }

        public string StandbyListArmed { get; set; }

        public string Hotel { get; set; }

        public string DateTime { get; set; }

        [Ignore, JsonIgnore]
        public string FormattedHi3
        {
            get
            {
                var hi3 = HI3 ?? string.Empty;
                // If HI3 opens with a div tag in any case, everything up to and including the
                // first '>' is cut, so "<div class='x'>ABC</div>" gives "ABC</div>". Null HI3
                // reads as empty.
                if (!hi3.StartsWith("<div", StringComparison.OrdinalIgnoreCase)) return hi3;
                return hi3.Substring(hi3.IndexOf('>') + 1);
            }
        }
    }
}
