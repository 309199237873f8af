/*
 * Contract for expense line items: read-only display texts and type code, plus settable ids,
 * status, validation flag and per-line comments.
 */
namespace DALVINOR.MAP.Interfaces.Model_Interfaces
{
  public interface IExpenseType
  {
    #region Public Properties

    string DetailText { get;}
    string DuplicateEntryComment { get; set; }
    string EmployeeId { get; set; }
    int Id { get; set; }
    bool HasValidationErrors { get; set; }
    int ExpenseClaimId { get; set; }
    /// <summary>
    /// ExpenseType has no setter, so only the implementing class decides the type code.
    /// </summary>
    int ExpenseType { get; }
    string LineItemAmountEditComment { get; set; }
    string LineItemApproverComment { get; set; }
    string LineItemRejectionComment { get; set; }
    string MainText { get; }
    string Status { get; set; }

    #endregion
  }
}
