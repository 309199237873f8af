/*
 * Backs the screen for editing amount items on an expense claim. It holds the item being edited,
 * keeps a bindable list of other expense types, and deletes amount edit items.
 * GetOtherExpenseTypeInfoAsync loads the types from the service and replaces the local repository
 * copy. On any failure it falls back to GetLocalOtherExpenseTypesAsync, so the list is still
 * filled. ServiceErrors holds the last failure message and is cleared when a fetch or a delete
 * starts.
 */
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Helpers;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading;

using System.Collections.Generic;

using System.Threading.Tasks;

namespace DALVINOR.MAP.Data.ViewModels.ExpenseViewModels
{
    public class ExpenseAmountEditItemsViewModel : ViewModelExpenseBase
    {
        public readonly AmountEditItemDto CurrentAmountEditItem;

        public string ServiceErrors { get; private set; }

        private List<OtherExpenseTypeDto> _otherExpenseTypes;
        public List<OtherExpenseTypeDto> OtherExpenseTypes
        {
            get
            {
                // Creates the list on first read, so callers never get null.
                return _otherExpenseTypes ?? (_otherExpenseTypes = new List<OtherExpenseTypeDto>());
            }
            set
            {
                // Only assigning a different list instance raises the change notification; the
                // Clear and AddRange calls in this class change the list in place without raising
                // it.
                if (_otherExpenseTypes != value)
                {
                    _otherExpenseTypes = value;
                    OnPropertyChanged(nameof(OtherExpenseTypes));
                }
            }
        }

        public ExpenseAmountEditItemsViewModel(AmountEditItemDto currentAmountEditItem)
        {
            CurrentAmountEditItem = currentAmountEditItem;
        }

        /// <summary>
        /// Returns true only when the service call succeeds and yields at least one type. Each
        /// false path sets ServiceErrors and loads the local types.
        /// </summary>
        public async Task<bool> GetOtherExpenseTypeInfoAsync()
        {
            ServiceErrors = string.Empty;

            // The token source cancels the request after ConstantNetworkSettings.RequestTimeout.
            var result = await ExpenseHelpers.PerformDynamicRequestTaskAsync(ServiceResult.DynamicEnum.OtherExpenseType,
                    "retrieve new Other Expense Type info", null,
                    new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token);

            if (!result.Result)
            {
                ServiceErrors = result.ValidationErrors;
                await GetLocalOtherExpenseTypesAsync();
                return false;
            }

            if (string.IsNullOrEmpty(result.JsonResponse))
            {
                ServiceErrors = "The retrieved Other Expense Type data appears to be empty";
                await GetLocalOtherExpenseTypesAsync();
                return false;
            }

            // Deserialization runs on a thread-pool thread, and because of ConfigureAwait(false)
            // the rest of the method may not resume on the calling context.
            var tempOtherExpenseTypes = await Task
                    .Run(() => JsonConvert.DeserializeObject<List<OtherExpenseTypeDto>>(result.JsonResponse),
                            CancellationToken.None)
                    .ConfigureAwait(false);

            OtherExpenseTypes.Clear();
            OtherExpenseTypes.AddRange(tempOtherExpenseTypes);

            // The repository is wiped and refilled only when the response holds at least one type,
            // so an empty result keeps the cached types.
            if (OtherExpenseTypes.Count > 0)
            {
                await App.OtherExpenseTypeRepo.DeleteAllAsync();

                await App.OtherExpenseTypeRepo.ExecuteSafeAsync(async () => await App.OtherExpenseTypeRepo.InsertAllAsync(OtherExpenseTypes), nameof(GetOtherExpenseTypeInfoAsync));
            }
            else
            {
                ServiceErrors = "The retrieved Other Expense Type data appears to be empty";
                await GetLocalOtherExpenseTypesAsync();
                return false;
            }

            // The refresh timestamp is set only after a successful fetch and save.
            App.OtherExpenseTypeRefreshTimeStamp = DateTime.Now;

            return true;
        }


        public async Task GetLocalOtherExpenseTypesAsync()
        {
            var dbList = await App.OtherExpenseTypeRepo.AllAsync();

            OtherExpenseTypes.Clear();

            // With an empty repository, the default list is assigned through the setter, which
            // raises a change notification. The AddRange branch refills the cleared list in place
            // without one.
            if (dbList.Count < 1)
            {
                OtherExpenseTypes = OtherExpenseTypeDto.GetDefaultOtherExpenseTypeList();
            }
            else
            {
                OtherExpenseTypes.AddRange(dbList);
            }

        }

        /// <summary>
        /// When connected, the service is asked to delete the item, and the local record with the
        /// same ServiceId is removed only after the service succeeds. When offline, the local
        /// record is kept and only flagged ClientDeleted.
        /// </summary>
        public async Task<bool> DeleteDbAmountEditItemAsync(AmountEditItemDto item)
        {
            ServiceErrors = string.Empty;

            if (App.IsConnected)
            {
                // The flag is set just for the request and restored afterwards, whatever the
                // result, so the caller's item is left as it was.
                var originalValue = item.ClientDeleted;

                item.ClientDeleted = true;

                var result = await ExpenseHelpers.PerformAmountEditItemDynamicRequestTaskAsync(item,
                    new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token);

                item.ClientDeleted = originalValue;

                if (!result.Result)
                {
                    ServiceErrors = result.ValidationErrors;
                    return false;
                }

                var existingAmountEditItem = await App.AmountEditItemClaimRepo.GetAsync(edit => edit.ServiceId == item.ServiceId);

                if (existingAmountEditItem == null)
                {
                    ServiceErrors = "Unable to locate the saved Amount Edit Item record in order to delete it.";
                    return false;
                }

                await App.AmountEditItemClaimRepo.DeleteAsync(existingAmountEditItem);
            }
            else
            {
                var lookupAmountEditItem = await App.AmountEditItemClaimRepo.GetAsync(edit => edit.ServiceId == item.ServiceId);

                if (lookupAmountEditItem == null)
                {
                    ServiceErrors = "Unable to locate the saved Amount Edit Item record in order to delete it.";
                    return false;
                }

                lookupAmountEditItem.ClientDeleted = true;

                await App.AmountEditItemClaimRepo.ExecuteSafeAsync(async () => await App.AmountEditItemClaimRepo.UpdateAsync(lookupAmountEditItem), nameof(DeleteDbAmountEditItemAsync));


            }

            return true;
        }
    }
}
