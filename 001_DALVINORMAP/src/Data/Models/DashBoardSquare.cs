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

        public DashBoardSquare() { }
    }
}
