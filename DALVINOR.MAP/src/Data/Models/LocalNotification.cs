/*
 * A BaseNotification with a status text and a UTC scheduled time.
 */
using System;

namespace DALVINOR.MAP.Data.Models
{
	public class LocalNotification : BaseNotification
	{
		public string? Status { get; set; }
		public DateTime UtcScheduledDateTime { get; set; }
	}
}
