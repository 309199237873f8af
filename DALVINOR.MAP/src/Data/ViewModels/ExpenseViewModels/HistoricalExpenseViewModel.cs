/*
 * Deletes a claim or reloads the business meal and other expenses attached to the claim held in
 * Claim, reading both from the local repositories.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Helpers;

namespace DALVINOR.MAP.Data.ViewModels.ExpenseViewModels
{
    public class HistoricalExpenseViewModel : ViewModelExpenseBase
    {

        public ExpenseClaimDto Claim;

        /// <summary>
        /// A null claim counts as already deleted; any exception from the delete is swallowed and
        /// reported only as false.
        /// </summary>
        public async Task<bool> DeleteExpenseAsync(ExpenseClaimDto claim)
        {
            if (claim == null)
            {
                return true;
            }

            try
            {
                await DataHelpers.DeleteClaimAsync(claim);
                return true;

            }
            catch (Exception)
            {
                return false;
            }


        }

        public async Task RefreshExpenseClaimAsync()
        {
            if (Claim == null)
            {
                return;
            }

            // Both locals point to the same object as Claim, so the lists loaded from the
            // repositories, filtered by the claim's Id, are assigned onto Claim itself.
            var claim = Claim;
            List<BusinessMealExpenseDto> businessMealExpenseDtos =
                await App.BusinessMealExpenseRepo.GetAsync<BusinessMealExpenseDto>(x =>
                    x.ExpenseClaimId == Claim.Id);
            claim.BusinessMealExpenseDtos = businessMealExpenseDtos;

            var claimy = Claim;
            List<OtherExpenseDto> otherExpenseDtos =
                await App.OtherExpenseRepo.GetAsync<OtherExpenseDto>(x => x.ExpenseClaimId == Claim.Id);
            claimy.OtherExpenseDtos = otherExpenseDtos;
        }
    }
}
