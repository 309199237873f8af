/*
 * Collects the on/off choices for a new flight profile and saves them as a single new stored
 * profile that is made the current one. Every toggle starts enabled in the constructor. These are
 * plain auto-properties with no change notification, so the view must push values into them rather
 * than expect updates from them. SaveProfileAsync copies the toggles into a Profile named "Default
 * Profile" with HI3 fixed to true and inserts it through App.ProfileRepo inside ExecuteSafeAsync.
 */
using System;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class FlightProfileCreateViewModel : ViewModelBase
    {
        public bool FlightPlan { get; set; }

        public bool TPS { get; set; }

        public bool MEL { get; set; }

        public bool WeatherArrival { get; set; }

        public bool WeatherDeparture { get; set; }

        public bool ForecastArrival { get; set; }

        public bool ForecastDeparture { get; set; }

        public bool VolcanicAsh { get; set; }

        public bool CrewInfo { get; set; }

        public bool Hotel { get; set; }

        public bool HI117 { get; set; }

        public bool StandbyListLoad { get; set; }

        public bool StandbyListAll { get; set; }

        public bool StandbyListSpecial { get; set; }

        public bool StandbyListArmed { get; set; }

        public FlightProfileCreateViewModel()
        {
            FlightPlan = true;
            TPS = true;
            MEL = true;
            WeatherArrival = true;
            WeatherDeparture = true;
            ForecastArrival = true;
            ForecastDeparture = true;
            VolcanicAsh = true;
            CrewInfo = true;
            StandbyListLoad = true;
            StandbyListAll = true;
            StandbyListSpecial = true;
            StandbyListArmed = true;
            Hotel = true;
            HI117 = true;
        }

        /// <summary>
        /// Each call inserts a further profile; nothing here checks for an existing one with the
        /// same name or clears the current flag on others.
        /// </summary>
        public async Task SaveProfileAsync()
        {
            var id = await App.ProfileRepo.ExecuteSafeAsync(async () =>
            {
                return await App.ProfileRepo.InsertAsync(new Profile
                {
                    Name = "Default Profile",
                    HI3 = true,
                    HI117 = HI117,
                    FlightPlan = FlightPlan,
                    TPS = TPS,
                    MEL = MEL,
                    WeatherArrival = WeatherArrival,
                    WeatherDeparture = WeatherDeparture,
                    ForecastArrival = ForecastArrival,
                    ForecastDeparture = ForecastDeparture,
                    VolcanicAsh = VolcanicAsh,
                    CrewInfo = CrewInfo,
                    StandbyListLoad = StandbyListLoad,
                    StandbyListAll = StandbyListAll,
                    StandbyListArmed = StandbyListArmed,
                    StandbyListSpecial = StandbyListSpecial,
                    Hotel = Hotel,
                    SetCurrentProfile = true
                });
            });
        }
    }
}
