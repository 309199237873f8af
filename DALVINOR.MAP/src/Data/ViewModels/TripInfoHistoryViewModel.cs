using DALVINOR.MAP.Data.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Data.ViewModels
{
    /// <summary>
    /// Keeps the local flight history, capped at 20 records, with the newest first once loaded.
    /// </summary>
    public class TripInfoHistoryViewModel : ViewModelBase
    {
        public List<FlightData> FlightHistory;

        public async Task<List<FlightData>> RefreshHistoryListAsync()
        {
            // The repository returns records oldest first, so the list is reversed to put the
            // newest at index 0.
            FlightHistory = await App.FlightDataRepo.AllAsync();
            // list should be loaded with latest being the last item in the list, need to reverse
            FlightHistory.Reverse();
            return FlightHistory;
        }

        public async Task SaveFlightDataAsync(FlightData flightData)
        {
            var history = await App.FlightDataRepo.AllAsync();
            if (history != null)
            {
                // list should be loaded with latest being the last item in the list, need to reverse
                history.Reverse();
                // When 20 or more records exist, one oldest record is removed before the insert.
                // With exactly 20 the count stays at 20; if there are already more than 20, only
                // one is removed per save.
                if (history.Count >= 20)
                {
                    // After the reverse, the last item is the oldest record.
                    var flight = history.Last();
                    await App.FlightDataRepo.DeleteAsync(flight);
                }
            }
            // The insert runs through ExecuteSafeAsync, labelled with this method's name, while
            // the delete above it does not.
            await App.FlightDataRepo.ExecuteSafeAsync(async () => await App.FlightDataRepo.InsertAsync(flightData), "SaveFlightDataAsync");
        }

        public async Task DeleteAllFlightDataAsync()
        {
            await App.FlightDataRepo.DeleteAllAsync();
        }

        public async Task DeleteFlightDataAsync(FlightData flightData)
        {
            await App.FlightDataRepo.DeleteAsync(flightData);
        }
    }
}
