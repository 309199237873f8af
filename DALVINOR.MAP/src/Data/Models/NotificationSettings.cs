/*
 * Notification type names plus two SQLite tables. NotificationType exposes fixed type strings and
 * picks out blast types. Profile stores one set of trip-info selections and can be built holding a
 * single selected group. NotificationSettings stores notification switches and a handle.
 */
using SQLite;

namespace DALVINOR.MAP.Data.Models
{
	public static class NotificationType
	{
		public static string Emergency { get { return "Emergency"; } }
		public static string Broadcast { get { return "Broadcast"; } }
		public static string Remote { get { return "Remote"; } }
		public static string Other { get { return "Other"; } }
		public static string User { get { return "User"; } }

		/// <summary>
		/// Returns true only for the exact strings "Emergency" and "Broadcast"; string == is
		/// ordinal and case-sensitive, so "emergency" or null gives false.
		/// </summary>
		public static bool IsBlastNotification(string notificationType)
		{
			return notificationType == Emergency || notificationType == Broadcast;
		}
	}

	/// <summary>
	/// SQLite row whose flags share names with TripInfoRequest's; the database assigns Id on
	/// insert.
	/// </summary>
	public class Profile
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public string Name { get; set; }
		public bool HI3 { get; set; }
		public bool HI117 { get; set; }
		public bool FlightPlan { get; set; }
		public bool TPS { get; set; }
		public bool MEL { get; set; }
		public bool WeatherArrival { get; set; }
		public bool ForecastArrival { get; set; }
		public bool WeatherDeparture { get; set; }
		public bool ForecastDeparture { get; set; }
		public bool VolcanicAsh { get; set; }
		public bool CrewInfo { get; set; }
		public bool StandbyListLoad { get; set; }
		public bool StandbyListAll { get; set; }
		public bool StandbyListArmed { get; set; }
		public bool StandbyListSpecial { get; set; }
		public bool Hotel { get; set; }
		public bool SetCurrentProfile { get; set; }

		public Profile() { }



		/// <summary>
		/// Builds a profile holding only the named group; all other flags, Name and
		/// SetCurrentProfile keep their defaults. Some groups are forced on and others are copied
		/// from currentProfile.
		/// </summary>
		public Profile(string property, Profile currentProfile)
		{
			switch (property)
			{
				// HI3 is forced on while HI117 keeps its current value; this case, Weather and
				// Passenger Load/Info read currentProfile, which must then be non-null.
				case "HI3/HI5":
					HI3 = true;
					HI117 = currentProfile.HI117;
					break;

				case "Flight Plan":
					FlightPlan = true;
					break;

				case "Crew Info":
					CrewInfo = true;
					break;

				case "TPS":
					TPS = true;
					break;

				case "MEL":
					MEL = true;
					break;

				// Copies the five weather flags unchanged: a current profile with only VolcanicAsh
				// true gives a profile with only VolcanicAsh true.
				case "Weather":
					WeatherArrival = currentProfile.WeatherArrival;
					ForecastArrival = currentProfile.ForecastArrival;
					WeatherDeparture = currentProfile.WeatherDeparture;
					ForecastDeparture = currentProfile.ForecastDeparture;
					VolcanicAsh = currentProfile.VolcanicAsh;
					break;

				case "Passenger Load/Info":
					StandbyListLoad = currentProfile.StandbyListLoad;
					StandbyListAll = currentProfile.StandbyListAll;
					StandbyListArmed = currentProfile.StandbyListArmed;
					StandbyListSpecial = currentProfile.StandbyListSpecial;
					break;

				case "Hotel":
					Hotel = true;
					break;

				// Matching is exact and case-sensitive, so "hotel" lands here and throws.
				default:
					throw new System.ArgumentOutOfRangeException("property", $"\nIn Models.{nameof(Profile)} - The string 'property' argument passed into the {nameof(Profile)} model, is not contained in the list of the {nameof(Profile)}'s properties.\n");
			}
		}
	}

	public class NotificationSettings
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public bool LocationNotificationsEnabled { get; set; }
		public bool WebcastNotificationsEnabled { get; set; }
		public bool BroadcastNotificationsEnabled { get; set; }
		public bool ShowBroadcastNotificationsOutsideApp { get; set; }
		public string NotificationAppHandle { get; set; }
	}
}
