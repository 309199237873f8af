using System;
using System.Collections.Generic;
using System.Linq;
using DALVINOR.MAP.Data.Models;

namespace DALVINOR.MAP.Infrastructure.Data.Dashboard
{
    /// <summary>
    /// The dashboard's tiles, three to a row, in their default order. A tile names its page by
    /// type name, so a page that is not part of this build leaves no tile.
    /// </summary>
    public static class DashBoardData
    {
        private static readonly (string Text, string Icon, string Page)[] Tiles =
        {
            ("Trip/Commuter Info", "tripinfo.png", "DALVINOR.MAP.Pages.TripInfoMenuPage"),
            ("Expenses", "expenses.png", "DALVINOR.MAP.Pages.ExpensePages.ExpenseDashboard"),
            ("Logbook", "logbook.png", "DALVINOR.MAP.Pages.LogbookPage"),
            ("Sabre", "sabre.png", "DALVINOR.MAP.Pages.SabrePage"),
            ("News", "news.png", "DALVINOR.MAP.Pages.NewsPage"),
            ("Need-To-Know", "needtoknow.png", "DALVINOR.MAP.Pages.NeedToKnowPage"),
            ("Mobile Links", "mobilelinks.png", "DALVINOR.MAP.Pages.MobileLinksPage"),
            ("Hotel Webpages", "hotel.png", "DALVINOR.MAP.Pages.HotelWebpagesPage"),
            ("Compass", "compass.png", "DALVINOR.MAP.Pages.CompassPage"),
            ("Contract", "contract.png", "DALVINOR.MAP.Pages.ContractPage"),
            ("COVID-19 Information", "coronavirus.png", "DALVINOR.MAP.Pages.CoronavirusPage"),
            ("Operational Debrief", "operationalreport.png", "DALVINOR.MAP.Pages.OperationalReportPage"),
            ("Reports/Debriefs", "reports.png", "DALVINOR.MAP.Pages.ReportsDebriefsPage"),
            ("Reserve", "reserve.png", "DALVINOR.MAP.Pages.ReservePilotPage"),
            ("Member Lookup", "memberlookup.png", "DALVINOR.MAP.Pages.MemberLookupPage"),
            ("Known Crewmember", "kcm.png", "DALVINOR.MAP.Pages.KnownCrewmemberPage"),
            ("Accident Emergency Checklist", "emergency.png", "DALVINOR.MAP.Pages.EmergencyContactPage"),
            ("Download Manager", "download.png", "DALVINOR.MAP.Pages.DownloadManagerPage"),
            ("Section 6", "section6.png", "DALVINOR.MAP.Pages.Section6Page"),
        };

        /// <summary>
        /// A new list of the tiles for the named page; the tiles' tap tracking carries that name.
        /// </summary>
        public static List<DashBoardSquare> GetDashBoardData(string pageName)
        {
            var squares = Tiles
                .Select(tile => (tile, type: typeof(DashBoardData).Assembly.GetType(tile.Page)))
                .Where(t => t.type != null)
                .Select((t, index) => new DashBoardSquare
                {
                    Text = t.tile.Text,
                    IconImage = t.tile.Icon,
                    NavigateType = t.type,
                    Row = index / 3,
                    Column = index % 3,
                    StyleId = "TapGestureRecognizer_" + (index + 1),
                    ClassId = pageName
                })
                .ToList();
            return squares;
        }

        /// <summary>
        /// The kinds of expense a claim can take; a PBS Instructors claim takes daily expense
        /// allowances only.
        /// </summary>
        public static List<DashBoardSquare> GetExpenseItemDashBoardData(bool isPbsCostCenter)
        {
            var squares = new List<DashBoardSquare>
            {
                new DashBoardSquare { Name = "Business Meal", Text = "Business Meal", IconImage = "businessmeal.png", Priority = 1, NavigateType = DashBoardSquare.PageType("BusinessMealExpensePage") },
                new DashBoardSquare { Name = "Other Expense", Text = "Other Expense", IconImage = "otherexpense.png", Priority = 2, NavigateType = DashBoardSquare.PageType("OtherExpensePage") },
                new DashBoardSquare { Name = "Daily Expense Allowance", Text = "Daily Expense Allowance", IconImage = "dailyallowance.png", Priority = 3, NavigateType = DashBoardSquare.PageType("DailyAllowanceExpensePage") }
            };
            return squares.Where(square => !isPbsCostCenter || square.Name == "Daily Expense Allowance").ToList();
        }
    }
}
