/*
 * Enum selecting which expense list a view shows; None is the default 0.
 */
namespace DALVINOR.MAP.Views.ExpenseViews
{
  public enum ExpenseListTypes
  {
    None, OtherExpenseTypes, ExpenseTypes
  }
}
