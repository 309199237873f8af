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
    public class ExpenseRejectedItemsViewModel : ViewModelExpenseBase
    {
        public readonly RejectItemDto CurrentRejectedItem;

        public string ServiceErrors { get; private set; }

        private List<OtherExpenseTypeDto> _otherExpenseTypes;
        public List<OtherExpenseTypeDto> OtherExpenseTypes
        {
            get
            {
                // Lazily created, so callers never see null.
                return _otherExpenseTypes ?? (_otherExpenseTypes = new List<OtherExpenseTypeDto>());
            }
            set
            {
                if (_otherExpenseTypes != value)
                {
                    _otherExpenseTypes = value;
                    OnPropertyChanged(nameof(OtherExpenseTypes));
                }
            }
        }

        public ExpenseRejectedItemsViewModel(RejectItemDto currentRejectedItem)
        {
            CurrentRejectedItem = currentRejectedItem;
        }

        public async Task<bool> GetOtherExpenseTypeInfoAsync()
        {
            // Cleared first so only errors from this call remain afterwards.
            ServiceErrors = string.Empty;

            var result = await ExpenseHelpers.PerformDynamicRequestTaskAsync(ServiceResult.DynamicEnum.OtherExpenseType,
                    "retrieve new Other Expense Type info", null,
                    new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token);

            if (!result.Result)
            {
                ServiceErrors = result.ValidationErrors;
                await GetLocalOtherExpenseTypesAsync();
                return false;
            }

            // An empty body counts as a failure and falls back to stored or default types.
            if (string.IsNullOrEmpty(result.JsonResponse))
            {
                ServiceErrors = "The retrieved Other Expense Type data appears to be empty";
                await GetLocalOtherExpenseTypesAsync();
                return false;
            }

            // ConfigureAwait(false) means the rest of this method, including the list updates and
            // the property-change event, may continue off the calling thread.
            var tempOtherExpenseTypes = await Task
                    .Run(() => JsonConvert.DeserializeObject<List<OtherExpenseTypeDto>>(result.JsonResponse),
                            CancellationToken.None)
                    .ConfigureAwait(false);

            // Clear and AddRange mutate the existing list in place and raise no property-change
            // notification.
            OtherExpenseTypes.Clear();
            OtherExpenseTypes.AddRange(tempOtherExpenseTypes);

            if (OtherExpenseTypes.Count > 0)
            {
                // Stored types are wiped only once a non-empty list has arrived, so an empty or
                // failed response never erases the local copy.
                await App.OtherExpenseTypeRepo.DeleteAllAsync();

                await App.OtherExpenseTypeRepo.ExecuteSafeAsync(async () => await App.OtherExpenseTypeRepo.InsertAllAsync(OtherExpenseTypes), nameof(GetOtherExpenseTypeInfoAsync));
            }
            else
            {
                ServiceErrors = "The retrieved Other Expense Type data appears to be empty";
                await GetLocalOtherExpenseTypesAsync();
                return false;
            }

            // The refresh time is recorded only after a non-empty list was received and stored.
            App.OtherExpenseTypeRefreshTimeStamp = DateTime.Now;

            return true;
        }


        public async Task GetLocalOtherExpenseTypesAsync()
        {
            var dbList = await App.OtherExpenseTypeRepo.AllAsync();

            OtherExpenseTypes.Clear();

            if (dbList.Count < 1)
            {
                // Assigning a new list goes through the setter and raises OtherExpenseTypes
                // change, unlike the in-place branch below.
                OtherExpenseTypes = OtherExpenseTypeDto.GetDefaultOtherExpenseTypeList();
            }
            else
            {
                OtherExpenseTypes.AddRange(dbList);
            }

        }

        public async Task<bool> DeleteDbRejectedItemAsync(RejectItemDto item)
        {
            ServiceErrors = string.Empty;

            var lookupItem = await App.RejectedItemClaimRepo.GetAsync(stored => stored.ServiceId == item.ServiceId);

            if (lookupItem == null)
            {
                ServiceErrors = "Unable to locate the saved Rejected Item record in order to delete it.";
                return false;
            }

            if (App.IsConnected)
            {
                var originalValue = item.ClientDeleted;
                item.ClientDeleted = true;

                var result = await ExpenseHelpers.PerformRejectedItemDynamicRequestTaskAsync(item,
                    new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token);

                item.ClientDeleted = originalValue;

                if (!result.Result)
                {
                    ServiceErrors = result.ValidationErrors;
                    return false;
                }

                await App.RejectedItemClaimRepo.DeleteAsync(lookupItem);
            }
            else
            {
                // Offline the row is kept and flagged as deleted.
                lookupItem.ClientDeleted = true;

                await App.RejectedItemClaimRepo.ExecuteSafeAsync(async () => await App.RejectedItemClaimRepo.UpdateAsync(lookupItem), nameof(DeleteDbRejectedItemAsync));
            }

            return true;
        }
    }
}
