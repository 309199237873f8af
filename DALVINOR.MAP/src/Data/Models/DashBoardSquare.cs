using System;

namespace DALVINOR.MAP.Data.Models
{
    /// <summary>
    /// One dashboard tile. Column and Row place it in the grid, and NavigateType is the type to
    /// open when the tile is tapped.
    /// </summary>
    public class DashBoardSquare
    {
        public string IconImage { get; set; }
        public string Text { get; set; }
        public int Column { get; set; }
        public int Row { get; set; }
        public Type NavigateType { get; set; }
        public string StyleId { get; set; }
        public string ClassId { get; set; }
        /// <summary>
        /// Shows a notification marker on the tile.
        /// </summary>
        public bool HasNotification { get; set; }
        /// <summary>
        /// The expense squares' name, shown under the icon.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Sort order of the expense type squares, lowest first.
        /// </summary>
        public int Priority { get; set; }

        public DashBoardSquare() { }

        /// <summary>
        /// The expense dashboard's square for a new expense claim.
        /// </summary>
        public static DashBoardSquare GetExpenseDashBoardExpSquare()
        {
            return new DashBoardSquare { Name = "Expense Claim", Text = "Expense Claim", IconImage = "expenseclaim.png", NavigateType = PageType("ExpenseClaimPage") };
        }

        /// <summary>
        /// The expense dashboard's square for a new daily expense allowance claim.
        /// </summary>
        public static DashBoardSquare GetExpenseDashBoardDeaSquare()
        {
            return new DashBoardSquare { Name = "DEA Claim", Text = "DEA Claim", IconImage = "deaclaim.png", NavigateType = PageType("DailyAllowanceExpensePage") };
        }

        /// <summary>
        /// An expense page by name, as DashBoardData finds the dashboard's pages: null when the page
        /// is not part of this build.
        /// </summary>
        internal static Type PageType(string expensePageName)
        {
            return typeof(DashBoardSquare).Assembly.GetType("DALVINOR.MAP.Pages.ExpensePages." + expensePageName);
        }
    }
}
