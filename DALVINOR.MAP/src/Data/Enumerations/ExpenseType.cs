namespace DALVINOR.MAP.Data.Enumerations
{
	/// <summary>
	/// The kinds of expense a claim holds, with the values of <see cref="ExpenseTypes"/>.
	/// </summary>
	public enum ExpenseType
	{
		BusinessMeal = ExpenseTypes.BusinessMealExpense,
		Other = ExpenseTypes.OtherExpense,
		DailyAllowance = ExpenseTypes.DailyAllowanceExpense
	}
}
