/*
 * Fills the local flight history with the current trip information. PopulateRepo asks a
 * TRCViewModel whether the flight is already in history; if not, it fetches trip info, builds a
 * FlightData from the fetched fields, saves it through a TripInfoHistoryViewModel and refreshes
 * that history list. Finally it reloads all stored flight data and reverses its order.
 */
using DALVINOR.MAP.Data.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class TRCPopulateRepoViewModel
    {
        private readonly TRCViewModel _viewModel;
        private readonly TripInfoHistoryViewModel _flightHistory;
        private List<FlightData> flightDataHistory;
        /// <summary>
        /// Static, so every instance shares it; the constructor sets it to this class's type name,
        /// which is passed to GetTripInfoAsync as the page name.
        /// </summary>
        private static string _pageName;

        public TRCPopulateRepoViewModel()
        {
            _pageName = this.GetType().Name;
            _viewModel = new TRCViewModel();
            _flightHistory = new TripInfoHistoryViewModel();
        }

        public async Task PopulateRepo()
        {
            //check if this is already in the database
            //if not in the database, call _viewmodel.GetTripInfoAsync
            //then save it to the database
            var inHistory = await _viewModel.CheckMyFlightHistoryAsync();
            // Fetching and saving are both skipped when CheckMyFlightHistoryAsync reports the
            // flight already present.
            if (!inHistory)
            {
                await _viewModel.GetTripInfoAsync(_pageName, null);
            }
            
            //And finally save the data
            if (!inHistory)
            {
                await _flightHistory.SaveFlightDataAsync(GetFlightDataToSave());
                await _flightHistory.RefreshHistoryListAsync();
            }

            flightDataHistory = await App.FlightDataRepo.AllAsync();
            if (flightDataHistory.Count > 0)
            {
                // Reverses the list in place; an empty list is left as it is.
                flightDataHistory.Reverse();
            }
        }
        //flight data which is going to be saved
        private FlightData GetFlightDataToSave()
        {
            // Any null field from the view model becomes an empty string, and DateTime holds the
            // current local time as text in the culture's short date and short time ("g") format.
            return new FlightData
            {
                HI3 = _viewModel.HI3 ?? string.Empty,
                HI117 = _viewModel.HI117 ?? string.Empty,
                Hotel = _viewModel.Hotel ?? string.Empty,
                MEL = _viewModel.MEL ?? string.Empty,
                TPS = _viewModel.TPS ?? string.Empty,
                WeatherArrival = _viewModel.WeatherArrival ?? string.Empty,
                WeatherDeparture = _viewModel.WeatherDeparture ?? string.Empty,
                CrewInfo = _viewModel.CrewInfo ?? string.Empty,
                ForecastArrival = _viewModel.ForecastArrival ?? string.Empty,
                ForecastDeparture = _viewModel.ForecastDeparture ?? string.Empty,
                VolcanicAsh = _viewModel.VolcanicAsh ?? string.Empty,
                StandbyListLoad = _viewModel.StandbyListLoad ?? string.Empty,
                StandbyListAll = _viewModel.StandbyListAll ?? string.Empty,
                StandbyListSpecial = _viewModel.StandbyListSpecial ?? string.Empty,
                StandbyListArmed = _viewModel.StandbyListArmed ?? string.Empty,
                FlightPlan = _viewModel.FlightPlan ?? string.Empty,
                DateTime = DateTime.Now.ToString("g")
            };
        }
    }
}
