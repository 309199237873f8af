namespace DALVINOR.MAP.Data.Models
{
	public class ServiceResult
	{
		/// <summary>
		/// The values are explicit, so 2 is not a defined member.
		/// </summary>
		public enum FileEnum
		{
			Logbook = 1,
			DalvinorFile = 3
		}

		public enum DynamicEnum
		{
			ContactList = 1,
			UserInfo = 2
		}

		public FileEnum FileType { get; set; }
		/// <summary>
		/// The property names are misspelled, and any code or payload keyed on those names depends
		/// on the exact spelling.
		/// </summary>
		public DynamicEnum DyanmicType { get; set; }
		public bool Canceled { get; set; }
		public string ValidationErrors { get; set; }
		public string JsonReponse { get; set; }
		public byte[] FileBytes { get; set; }
		public bool Result { get; set; }
		public string FileName { get; set; }
		public string ContentType { get; set; }
	}
}
