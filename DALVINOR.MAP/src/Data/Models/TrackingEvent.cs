/*
 * SQLite row for one tracked event, keyed by its Guid string, with type, element, page, time and
 * custom text.
 */
using SQLite;
using System;

namespace DALVINOR.MAP.Data.Models
{
	public class TrackingEvent
	{
		[PrimaryKey]
		public string Guid { get; set; }
		public string Type { get; set; }
		public string ElementName { get; set; }
		public string PageName { get; set; }
		public DateTime Timestamp { get; set; }
		public string Custom { get; set; }
	}
}
