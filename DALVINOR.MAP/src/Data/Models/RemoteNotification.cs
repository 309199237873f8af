/*
 * A BaseNotification that is marked New as soon as it is created.
 */
namespace DALVINOR.MAP.Data.Models
{
	public class RemoteNotification : BaseNotification
	{
		public RemoteNotification() => New = true;

		public string Tags { get; set; }
		public string CustomData { get; set; }
		public int Badge { get; set; }

		public string FormattedDateSent
		{
			get
			{
				// Converts DateSent to the device's local zone, then formats it with the culture's
				// "f" pattern.
				var localDate = DateSent;
				localDate = localDate.ToLocalTime();

				return localDate.ToString("f");
			}
		}
	}
}
