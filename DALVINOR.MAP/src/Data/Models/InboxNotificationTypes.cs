/*
 * JSON-mapped twin of NotificationContentTypeDto that uses public fields instead of properties.
 */
using Newtonsoft.Json;

namespace DALVINOR.MAP.Data.Models
{
	public class InboxNotificationTypes
	{
		[JsonProperty("notificationContentTypeID")]
		public int typeID;

		[JsonProperty("notificationContentType")]
		public string? type;
	}
}
