/*
 * Removes locally stored expense data. The full wipe first unhooks the offline-submission
 * connectivity handler. It then deletes the signature image and every receipt image, and empties
 * each expense repository. Finally it clears the cached profile, dynamic properties, cookies and
 * service tokens, and sets every refresh timestamp to DateTime.MinValue so later reads fetch
 * again. The per-item methods delete one claim's business meals, other expenses and daily
 * allowances before the claim row itself. Receipt images go before their rows.
 */
using System;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers
{
    public static class DataHelpers
    {
        /// <summary>
        /// Deletes references to the current user's expense data, as well as the expense data itself.
        /// </summary>
        public static async Task DeletePersonalExpenseDataAsync()
        {
            // Unsubscribes and clears the view model's flag together, so the flag keeps matching
            // whether the handler is attached.
            Connectivity.ConnectivityChanged -= ExpenseDashboardViewModel.OnOfflineExpenseSubmissionConnectivityChanged;
            ExpenseDashboardViewModel.AttachedOfflineExpenseHandler = false;

            var fileService = DependencyService.Get<IFileHelper>();

            // delete the user's signature image
            try
            {
                // The signature is looked up under a fixed file name in external storage. Any
                // exception here is swallowed so the repository deletes still run.
                var filePath = fileService.ExternalStoragePathToFile("ExpenseSignatureImage.png");

                // look in the known signature image location
                if (fileService.Exists(filePath))
                {
                    // found it so delete it
                    fileService.DeleteFile(filePath);
                }
            }
            catch
            {
                // don't prevent data delete from failing
            }

            // Profile rows are removed before expense data.
            await App.ExpenseProfileRepo.DeleteAllAsync();

            // All rows are read before DeleteAllAsync because the receipt URIs live on those rows.
            // Each image delete has its own try, so one failure does not stop the rest.
            var allBusinessMealExpenses = await App.BusinessMealExpenseRepo.AllAsync();
            foreach (var businessMealExpense in allBusinessMealExpenses)
            {
                try
                {
                    ModelHelpers.DeleteReceiptImages(businessMealExpense.ReceiptUris);
                }
                catch
                {
                    // don't prevent data delete from failing
                }
            }

            await App.BusinessMealExpenseRepo.DeleteAllAsync();

            // Follows the same pattern as business meals: images are deleted first, then every
            // row.
            var allOtherExpenses = await App.OtherExpenseRepo.AllAsync();
            foreach (var otherExpense in allOtherExpenses)
            {
                try
                {
                    ModelHelpers.DeleteReceiptImages(otherExpense.ReceiptUris);
                }
                catch
                {
                    // don't prevent data delete from failing
                }
            }

            await App.OtherExpenseRepo.DeleteAllAsync();
            await App.OtherExpenseTypeRepo.DeleteAllAsync();
            await App.DailyAllowanceRepo.DeleteAllAsync();
            await App.ExpenseClaimRepo.DeleteAllAsync();
            await App.CommitteeRepo.DeleteAllAsync();
            await App.DepartmentRepo.DeleteAllAsync();
            await App.OtherCostCenterRepo.DeleteAllAsync();
            await App.DomicileRepo.DeleteAllAsync();
            await App.RejectedClaimExpenseRepo.DeleteAllAsync();
            await App.RejectedItemClaimRepo.DeleteAllAsync();
            await App.AmountEditItemClaimRepo.DeleteAllAsync();

            // -1 is the value this wipe leaves to mean no expense profile is loaded.
            App.ExpenseProfileId = -1;
            App.CachedUserProfile = null;

            // force refreshes for retrieved data
            App.DynamicProperties = null;
            App.ResetCookieContainer();
            await App.ResetServiceTokensAsync();
            // MinValue makes any elapsed-time check against these stamps exceed its timeout.
            App.AppVersionCheckTimestamp = DateTime.MinValue;
            App.DynamicPropertiesRefreshTimeStamp = DateTime.MinValue;
            App.UserInfoRefreshTimeStamp = DateTime.MinValue;
            App.DomicileCostCenterRefreshTimeStamp = DateTime.MinValue;
            App.CostCenterRefreshTimeStamp = DateTime.MinValue;
            App.OtherExpenseTypeRefreshTimeStamp = DateTime.MinValue;
            App.RejectedItemsRefreshTimeStamp = DateTime.MinValue;
            App.AmountEditItemsRefreshTimeStamp = DateTime.MinValue;
            App.RejectedClaimsRefreshTimeStamp = DateTime.MinValue;
        }

        public static async Task DeleteClaimAsync(ExpenseClaimDto claim)
        {
            // Looks up the claim's child rows by ExpenseClaimId. The null checks skip a type that
            // returns no list.
            var businessMealExpenses = await App.BusinessMealExpenseRepo.GetAsync<BusinessMealExpenseDto>(x => x.ExpenseClaimId == claim.Id);
            if (businessMealExpenses != null)
            {
                foreach (var businessMealExpense in businessMealExpenses)
                {
                    // Goes through the shared helper so each expense's receipt images are deleted
                    // along with its row.
                    await DeleteBusinessMealExpenseAsync(businessMealExpense);
                }
            }

            var otherExpenses = await App.OtherExpenseRepo.GetAsync<OtherExpenseDto>(x => x.ExpenseClaimId == claim.Id);
            if (otherExpenses != null)
            {
                foreach (var otherExpense in otherExpenses)
                {
                    await DeleteOtherExpenseAsync(otherExpense);
                }
            }

            var dailyAllowanceExpenses = await App.DailyAllowanceRepo.GetAsync<DailyAllowanceExpenseDto>(x => x.ExpenseClaimId == claim.Id);
            if (dailyAllowanceExpenses != null)
            {
                foreach (var dailyAllowance in dailyAllowanceExpenses)
                {
                    // Daily allowances have no receipt images, so their rows are deleted directly.
                    await App.DailyAllowanceRepo.DeleteAsync(dailyAllowance);
                }
            }

            // The claim is deleted last, after all of its child expenses.
            await App.ExpenseClaimRepo.DeleteAsync(claim);
        }

        public static async Task DeleteBusinessMealExpenseAsync(BusinessMealExpenseDto business)
        {
            // Skips image cleanup when there are no URIs. Unlike the full wipe, an exception from
            // DeleteReceiptImages is not caught here, so the row delete is then never reached.
            if (!string.IsNullOrEmpty(business.ReceiptUris))
            {
                ModelHelpers.DeleteReceiptImages(business.ReceiptUris);
            }

            await App.BusinessMealExpenseRepo.DeleteAsync(business);
        }

        public static async Task DeleteOtherExpenseAsync(OtherExpenseDto other)
        {
            // Same rule as for business meals: images go first, and an exception leaves the row in
            // place.
            if (!string.IsNullOrEmpty(other.ReceiptUris))
            {
                ModelHelpers.DeleteReceiptImages(other.ReceiptUris);
            } 

            await App.OtherExpenseRepo.DeleteAsync(other);
        }
    }
}
