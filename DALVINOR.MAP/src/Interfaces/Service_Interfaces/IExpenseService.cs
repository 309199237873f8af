/*
 * Contract for the expense back end: querying claims and their files, checking historical claims
 * for updates, submitting, sending, prevalidating, auto-rejecting and deleting drafts, plus
 * dynamic properties, required app version and beta checks. Most calls wrap their outcome in a
 * ServiceResult, and every call takes a CancellationToken.
 */
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Framework;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Interfaces.Service_Interfaces
{
  public interface IExpenseService
  {
    #region Public Methods and Operators

    Task<ServiceResult> GetExpensesByCriteriaAsync(ExpenseCriteria criteria, CancellationToken cancellationToken);

    Task<ServiceResult> GetExpenseFilesAsync(ExpenseFileRequestDto imageRequest, CancellationToken cancellationToken);

    /// <summary>
    /// Takes a whole batch of claim descriptors in one call rather than one claim at a time.
    /// </summary>
    Task<ServiceResult> GetUpdatedHistoricalExpensesAsync(IEnumerable<HistoricalClaimUpdatedCheck> claimInfoToCheck, CancellationToken cancellationToken);

    /// <summary>
    /// Submit and send share the same signature: a readResponseContent flag plus the full
    /// ExpenseClaimDto.
    /// </summary>
    Task<ServiceResult> SubmitExpenseClaimAsync(bool readResponseContent, ExpenseClaimDto fullClaim, CancellationToken cancellationToken);    

    Task<ServiceResult> SendExpenseClaimAsync(bool readResponseContent, ExpenseClaimDto fullClaim, CancellationToken cancellationToken);    

    Task<Data.Models.DynamicPropertyResponse> GetDynamicPropertiesAsync(CancellationToken cancellationToken);

    Task<RequiredAppUpdateVersionResponse> GetRequiredAppUpdateVersionAsync(CancellationToken cancellationToken);

    Task<ServiceResult> PrevalidateDeaClaimAsync(DailyAllowanceExpenseDto dea, CancellationToken cancellationToken);

    Task<ServiceResult> AutoRejectClaimAsync(ExpenseClaim claim, CancellationToken cancellationToken);

    /// <summary>
    /// Drafts are addressed by a string guid, not by the int ExpenseClaimId found on line items.
    /// </summary>
    Task<ServiceResult> DeleteExpenseClaimDraftAsync(string guid, CancellationToken cancellationToken);

    /// <summary>
    /// Returns a plain int rather than a ServiceResult.
    /// </summary>
    Task<int> VerifyBetaTest(string appName, string activationCode, CancellationToken cancellationToken);

    #endregion
  }
}
