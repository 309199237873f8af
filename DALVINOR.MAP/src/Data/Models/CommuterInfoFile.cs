using System;
using SQLite;

namespace DALVINOR.MAP.Data.Models
{
    public class CommuterInfoFile
    {
        [PrimaryKey, AutoIncrement] public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public string Name { get; set; }

        public string FullPath { get; set; }

        /// <summary>
        /// Gets or sets the 'Show Commuter Info' Flight Number.
        /// </summary>
        public string FlightNumber { get; set; }

        /// <summary>
        /// Gets or sets the 'Show Commuter Info' Departure Date.
        /// </summary>
        public string DepartureDate { get; set; }

        /// <summary>
        /// Gets or sets the 'Show Commuter Info' Departure Station.
        /// </summary>
        public string DepartureStation { get; set; }

        /// <summary>
        /// Gets or sets the 'Show Commuter Info' Arrival Station.
        /// </summary>
        public string ArrivalStation { get; set; }

        /// <summary>
        /// Gets or sets the date/time of the file download.
        /// </summary>
        public DateTime DownloadDate { get; set; }

        /// <summary>
        /// Gets the input values.
        /// </summary>
        /// <value>
        /// The input values.
        /// </value>
        public string FormattedInputValues
        {
            get
            {
                // The default label is used only when flight, departure and arrival stations are
                // all empty; the departure date alone does not count.
                if (string.IsNullOrEmpty(FlightNumber) &&
                    string.IsNullOrEmpty(DepartureStation) &&
                    string.IsNullOrEmpty(ArrivalStation))
                {
                    return "Commuter Info Item";
                }

                // Each present part is followed by " | " and empty or null parts are dropped, then
                // any trailing separator is trimmed. Example: flight "123", no date, "DFW", no
                // arrival gives "123 | DFW". A date alone still gives just the date.
                return
                    $"{(string.IsNullOrEmpty(FlightNumber) ? string.Empty : FlightNumber + " | ")}{(string.IsNullOrEmpty(DepartureDate) ? string.Empty : DepartureDate + " | ")}{(string.IsNullOrEmpty(DepartureStation) ? string.Empty : DepartureStation + " | ")}{ArrivalStation ?? string.Empty}".TrimEnd().TrimEnd('|').TrimEnd();
            }
        }

        /// <summary>
        /// Gets the formatted date/time of the file download.
        /// </summary>
        public string FormattedDownloadDate => this.DownloadDate.ToLocalTime().ToString("f");
    }
}
