/*
 * A device's notification registration: ids, platform, handle, tags, template, optional
 * coordinates, two per-type flags and the last notification time. Null coordinates stay distinct
 * from 0,0.
 */
using System;

namespace DALVINOR.MAP.Data.Models
{
	public class NotificationDeviceRegistration
	{
		public string? RegistrationId { get; set; }

		public string? Platform { get; set; }

		public string? Handle { get; set; }

		public string[]? Tags { get; set; }

		public string? EmployeeId { get; set; }

		public string? NotificationType { get; set; }

		public string? Template { get; set; }

		public double? Longitude { get; set; }

		public double? Latitude { get; set; }

		public bool WebcastNotifications { get; set; }

		public bool HotelSurveyNotifications { get; set; }

		public DateTime LastNotificationTimestamp { get; set; }
	}
}
