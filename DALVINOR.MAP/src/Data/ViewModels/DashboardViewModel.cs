using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Helpers;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels
{
    /// <summary>
    /// The dashboard's tiles (their order, by taps when the "sort icons" setting is on) and its
    /// push registration.
    /// </summary>
    /// <seealso cref="ViewModelBase" />
    public class DashboardViewModel : ViewModelBase
    {
        /// <summary>
        /// With SortIcon on, the most tapped tiles come first (ties keep their order); the tiles
        /// are then placed three to a row.
        /// </summary>
        public static async Task<List<DashBoardSquare>> ArrangeSquaresAsync(List<DashBoardSquare> squares)
        {
            var generalSettings = await App.GeneralSettingsRepo.GetAsync();
            if (generalSettings.SortIcon)
            {
                var clickCounts = (await App.ClickCountRepo.AllAsync()).GroupBy(c => c.Type).ToDictionary(g => g.Key, g => g.Sum(c => c.Count));
                squares = squares.OrderByDescending(s => clickCounts.TryGetValue(s.NavigateType.FullName, out var count) ? count : 0).ToList();
            }

            for (var index = 0; index < squares.Count; index++)
            {
                squares[index].Row = index / 3;
                squares[index].Column = index % 3;
            }

            return squares;
        }

        /// <summary>
        /// Counts a tap on the tile that opens the page type named.
        /// </summary>
        public static async Task UpdateClickCountAsync(string type)
        {
            var clickCount = await App.ClickCountRepo.GetAsync(c => c.Type == type);
            if (clickCount == null)
            {
                await App.ClickCountRepo.InsertAsync(new ClickCount { Type = type, Count = 1 });
            }
            else
            {
                clickCount.Count++;
                await App.ClickCountRepo.UpdateAsync(clickCount);
            }
        }

        /// <summary>
        /// Returns the error to show, or null.
        /// </summary>
        public Task<string> RegisterForNotificationsAsync()
        {
            return ServiceHelpers.RegisterForNotificationsAsync();
        }

        /// <summary>
        /// Asks the dashboard to lay out its tiles again and refreshes the bell's count from the server.
        /// </summary>
        public void UpdateDashboardCallback()
        {
            MessagingCenter.Send(string.Empty, "DashboardIconSorting");
            _ = SharedNotificationHelper.GetBadgeCount();
        }
    }
}
