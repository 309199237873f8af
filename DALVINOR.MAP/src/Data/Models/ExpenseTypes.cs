namespace DALVINOR.MAP.Data.Models
{
	/// <summary>
	/// Possible expense claim actions states
	/// </summary>
	public enum Outcomes
	{
		/// <summary>
		/// The values are explicit so stored or compared integers keep their meaning if members are
		/// reordered.
		/// </summary>
		Started = 0,
		Reset = 1,
		Failure = 2,
		/// <summary>
		/// Kept separate from Failure so a validation problem can be told apart from a general
		/// failure.
		/// </summary>
		ValidationError = 3,
		Approved = 4,
		Success = 5,
		Warn = 6
	}
}

namespace DALVINOR.MAP
{
	/// <summary>
	/// Collection of types of expenses a claim can contain
	/// </summary>
	public struct ExpenseTypes
	{
		/// <summary>
		/// Business Meals
		/// </summary>
		public const int BusinessMealExpense = 0;

		/// <summary>
		/// Other
		/// </summary>
		public const int OtherExpense = 1;

		/// <summary>
		/// Daily Allowance Expense
		/// </summary>
		public const int DailyAllowanceExpense = 2;
	}

	/// <summary>
	/// Collection of valid expense status codes
	/// </summary>
	public struct ExpenseStatus
	{
		/// <summary>
		/// The draft
		/// </summary>
		public const string Draft = "Draft";

		/// <summary>
		/// The pending submission
		/// </summary>
		public const string PendingSubmission = "Pending Submission";

		/// <summary>
		/// The submission error
		/// </summary>
		public const string SubmissionError = "Submission Error";

		/// <summary>
		/// The submitted
		/// </summary>
		public const string Submitted = "Submitted";

		/// <summary>
		/// The test
		/// </summary>
		public const string Test = "TEST";
	}
}
