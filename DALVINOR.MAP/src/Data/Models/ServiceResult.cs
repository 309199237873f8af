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
			UserInfo = 2,
			CostCenters,
			OtherExpenseType,
			AmountEditItems,
			RejectedItems,
			RejectedClaimsExpenses
		}

		public enum ExpenseEnum
		{
			ExpenseClaim = 1
		}

		public FileEnum FileType { get; set; }
		public ExpenseEnum ExpenseType { get; set; }
		/// <summary>
		/// The property name is misspelled, and any code or payload keyed on it depends on the exact
		/// spelling.
		/// </summary>
		public DynamicEnum DyanmicType { get; set; }
		public bool Canceled { get; set; }
		public string ValidationErrors { get; set; }
		public string JsonResponse { get; set; }
		public byte[] FileBytes { get; set; }
		public bool Result { get; set; }
		public string FileName { get; set; }
		public string ContentType { get; set; }
	}
}
