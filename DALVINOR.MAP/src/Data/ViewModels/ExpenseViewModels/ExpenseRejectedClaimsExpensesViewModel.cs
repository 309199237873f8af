using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Helpers;
using System.Threading;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Data.ViewModels.ExpenseViewModels
{
    public class ExpenseRejectedClaimsExpensesViewModel : ViewModelExpenseBase
    {
        public readonly RejectClaimDto CurrentRejectedClaim;

        public string ServiceErrors { get; private set; }

        public ExpenseRejectedClaimsExpensesViewModel(RejectClaimDto currentRejectedClaim)
        {
            CurrentRejectedClaim = currentRejectedClaim;
        }

        public async Task<bool> DeleteDbRejectedClaimExpenseAsync(RejectClaimDto item)
        {
            ServiceErrors = string.Empty;

            var lookupItem = await App.RejectedClaimExpenseRepo.GetAsync(stored => stored.ServiceId == item.ServiceId);

            if (lookupItem == null)
            {
                ServiceErrors = "Unable to locate the saved Rejected Claim record in order to delete it.";
                return false;
            }

            if (App.IsConnected)
            {
                var originalValue = item.ClientDeleted;
                item.ClientDeleted = true;

                var result = await ExpenseHelpers.PerformRejectedExpenseClaimDynamicRequestTaskAsync(item,
                    new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token);

                item.ClientDeleted = originalValue;

                if (!result.Result)
                {
                    ServiceErrors = result.ValidationErrors;
                    return false;
                }

                await App.RejectedClaimExpenseRepo.DeleteAsync(lookupItem);
            }
            else
            {
                // Offline the row is kept and flagged as deleted.
                lookupItem.ClientDeleted = true;

                await App.RejectedClaimExpenseRepo.ExecuteSafeAsync(async () => await App.RejectedClaimExpenseRepo.UpdateAsync(lookupItem), nameof(DeleteDbRejectedClaimExpenseAsync));
            }

            return true;
        }
    }
}
