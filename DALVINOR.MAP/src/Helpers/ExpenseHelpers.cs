/*
 * Holds shared expense logic. It maps status strings to colors, checks dates against a claim's
 * expense period, and wraps the dynamic and expense service calls. Those calls refresh other
 * expense types, dynamic properties, rejected or amount-edit items and the required app version.
 * The services are created once in the static constructor and reused. Two static flags stop
 * GetDynamicPropertiesAsync and CheckIfAppNeedsUpdate from starting a second request while one is
 * still awaited. Results land in App properties and refresh timestamps.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Framework;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using Xamarin.Forms;
using DALVINOR.MAP.Infrastructure.Services;

namespace DALVINOR.MAP.Helpers
{
    public static class ExpenseHelpers
    {
        private static readonly IExpenseService ExpenseServices;
        private static readonly INativeHelper NativeHelper;
        private static readonly IDynamicService DynamicService;
        private static readonly IFileHelper FileHelper;

        /// <summary>
        /// Each flag is set only while its request is awaited and is checked before another request
        /// starts.
        /// </summary>
        private static bool _dynamicRequestIsInProgress;
        private static bool _requiredAppUpdateVersionRequestIsInProgress;

        /// <summary>
        /// Platform helpers come from DependencyService, while both services are constructed
        /// directly.
        /// </summary>
        static ExpenseHelpers()
        {
            NativeHelper = DependencyService.Get<INativeHelper>();
            FileHelper = DependencyService.Get<IFileHelper>();

            DynamicService = new DynamicService();
            ExpenseServices = new ExpenseService();
        }

        public static Color GetStatusColor(string status)
        {
            // Removes spaces and lower-cases, so "Ready To Pay" and "READYTOPAY" hit the same
            // case. Null becomes empty and falls through to black.
            var newStatus = (status ?? string.Empty).Replace(" ", string.Empty).ToLowerInvariant();
            switch (newStatus)
            {
                case "submitted":
                case "underreview":
                case "pendingrejection":
                case "1stapproved":
                case "secretarytreasurer":
                case "approved":
                    return ConstantColors.WarningColor;
                case "rejected":
                    return ConstantColors.FailureColor;
                case "readytopay":
                case "closed":
                    return ConstantColors.LightSuccessColor;
                case "posted":
                    return ConstantColors.SuccessColor;
                case "test":
                    return Color.Green;
                default:
                    return Color.Black;
            }
        }

        /// <summary>
        /// Returns whether a date resides within the expense period that's associated with a particular claim (ExpenseClaimId)
        /// query everytime so you get the new EPS period start and end dates after you make changes to them
        /// basically this method is used to determine whether a date is within the EPS period start and end for the
        /// expense entry screens so when the user trys to save
        /// </summary>
        public static async Task<bool> IsDateInPeriodAsync(int expenseClaimId, DateTime date)
        {
            // Queries the claim row by id on every call, so edited period dates are seen.
            var expenseList = await App.ExpenseClaimRepo.ExecuteSafeAsync(async () =>
            {
                return await App.ExpenseClaimRepo.QueryAsync("SELECT * FROM ExpenseClaimDto WHERE Id == ? ", expenseClaimId);
            }, "IsDateInPeriodAsync");

            foreach (var claim in expenseList)
            {
                // Compares dates only and is inclusive at both ends. With a period from the 1st to
                // the 31st, the 31st at 23:00 returns true.
                if (claim.PeriodOfExpenseStartDate.Date <= date.Date)
                {
                    if (claim.PeriodOfExpenseEndDate.Date >= date.Date)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns whether start and end dates are within period's start and end dates
        /// </summary>
        public static async Task<bool> IsDateInPeriodAsync(int expenseClaimId, DateTime startDate, DateTime endDate)
        {
            // Runs the same fresh per-call lookup as the single-date overload.
            var expenseList = await App.ExpenseClaimRepo.ExecuteSafeAsync(async () =>
            {
                return await App.ExpenseClaimRepo.QueryAsync("SELECT * FROM ExpenseClaimDto WHERE Id == ? ", expenseClaimId);
            }, "IsDateInPeriodAsync");

            foreach (var claim in expenseList)
            {
                // Both the start and the end must fall inside the period, inclusive. For a period
                // from the 1st to the 31st, the range 5th–10th returns true and 25th to the next
                // month's 4th returns false. The order of start and end is not checked.
                if (claim.PeriodOfExpenseStartDate.Date <= startDate.Date)
                {
                    if (claim.PeriodOfExpenseEndDate.Date >= startDate.Date)
                    {
                        if (claim.PeriodOfExpenseStartDate.Date <= endDate.Date)
                        {
                            if (claim.PeriodOfExpenseEndDate.Date >= endDate.Date)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }


        public static async Task<ItemListReturn<OtherExpenseTypeDto>> GetOtherExpenseTypeInfoAsync(CancellationToken cancelToken)
        {
            var collectionReturn = new ItemListReturn<OtherExpenseTypeDto>();
            // A null putItem makes this a GET for the other expense types.
            var serviceResult = await PerformDynamicRequestTaskAsync(ServiceResult.DynamicEnum.OtherExpenseType, "get new Other Expense Type information", null, cancelToken);

            // A failed call passes the service's error text to the caller.
            if (!serviceResult.Result)
            {
                collectionReturn.ErrorMessage = serviceResult.ValidationErrors;
                return collectionReturn;
            }

            if (string.IsNullOrEmpty(serviceResult.JsonResponse))
            {
                collectionReturn.ErrorMessage = "The retrieved Other Expense Type data appears to be empty";
                return collectionReturn;
            }

            // Deserializes on the thread pool. Because of ConfigureAwait(false), the repository
            // writes and the timestamp below may run off the UI thread.
            collectionReturn.ItemList = await Task.Run(() => JsonConvert.DeserializeObject<List<OtherExpenseTypeDto>>(serviceResult.JsonResponse)).ConfigureAwait(false);

            //set up local db
            if (collectionReturn.ItemList.IsNotNullOrEmpty())
            {
                // Existing rows are cleared before the insert so the table holds only the server
                // list. An empty result keeps the old rows and the old timestamp.
                await App.OtherExpenseTypeRepo.DeleteAllAsync();
                await App.OtherExpenseTypeRepo.ExecuteSafeAsync(async () =>
                {
                    return await App.OtherExpenseTypeRepo.InsertAllAsync(collectionReturn.ItemList);
                }, "GetOtherExpenseTypeInfoAsync");
            }
            else
            {
                collectionReturn.ErrorMessage = "The retrieved Other Expense Type data appears to be empty";
                return collectionReturn;
            }

            // The timestamp is set only when there were types to store.
            App.OtherExpenseTypeRefreshTimeStamp = DateTime.Now;

            return collectionReturn;
        }


        public static async Task<ServiceResult> PerformRejectedItemDynamicRequestTaskAsync(RejectItemDto rejectItemToDelete, CancellationToken cancelToken)
        {
            // The verb only shapes the failure message. A non-null item turns the request into a
            // PUT, as in the two wrappers below.
            var exceptionVerb = rejectItemToDelete == null ? "retrieve the Rejected Items" : "delete the Rejected Item";
            return await PerformDynamicRequestTaskAsync(ServiceResult.DynamicEnum.RejectedItems, exceptionVerb, rejectItemToDelete, cancelToken);
        }

        public static async Task<ServiceResult> PerformRejectedExpenseClaimDynamicRequestTaskAsync(RejectClaimDto rejectClaimExpenseToDelete, CancellationToken cancelToken)
        {
            var exceptionVerb = rejectClaimExpenseToDelete == null ? "retrieve the Rejected Expenses" : "delete the Rejected Expense";
            return await PerformDynamicRequestTaskAsync(ServiceResult.DynamicEnum.RejectedClaimsExpenses, exceptionVerb, rejectClaimExpenseToDelete, cancelToken);
        }

        public static async Task<ServiceResult> PerformAmountEditItemDynamicRequestTaskAsync(AmountEditItemDto amountEditToDelete, CancellationToken cancelToken)
        {
            var exceptionVerb = amountEditToDelete == null ? "retrieve the Amount Edit Items" : "delete the Amount Edit Item";
            return await PerformDynamicRequestTaskAsync(ServiceResult.DynamicEnum.AmountEditItems, exceptionVerb, amountEditToDelete, cancelToken);
        }

        public static async Task GetDynamicPropertiesAsync(CancellationToken cancellationToken)
        {
            // The flag stops overlapping requests. It is a plain bool, not a lock, and is cleared
            // even if the service call throws.
            if (!_dynamicRequestIsInProgress && App.IsConnected)
            {
                // Fetches when nothing is cached, or when the cached data's age, measured in UTC,
                // has reached GeneralRefreshTimeout.
                if ((App.DynamicProperties == null) || ((DateTime.UtcNow - App.DynamicPropertiesRefreshTimeStamp) >= ConstantNetworkSettings.GeneralRefreshTimeout))
                {
                    _dynamicRequestIsInProgress = true;
                    try
                    {
                        // Any exception from the service still propagates to the caller after the
                        // flag is cleared.
                        App.DynamicProperties = await ExpenseServices.GetDynamicPropertiesAsync(cancellationToken);
                    }
                    finally
                    {
                        _dynamicRequestIsInProgress = false;
                    }

                    // The response is stored whatever its status. Only status 10 moves the
                    // timestamp, so other statuses leave it old and may bring another fetch on the
                    // next call.
                    if ((App.DynamicProperties != null) && (App.DynamicProperties.StatusCode == 10))
                    {
                        App.DynamicPropertiesRefreshTimeStamp = DateTime.UtcNow;
                    }
                }
            }
        }

        /// <summary>
        /// Turns any exception into a ServiceResult that carries the request type and a message.
        /// For example, "retrieve the Rejected Items" gives "An attempt to retrieve the Rejected
        /// Items failed for unknown reasons."
        /// </summary>
        public static async Task<ServiceResult> PerformDynamicRequestTaskAsync(ServiceResult.DynamicEnum dynamicRequestType, string exceptionVerb, object putItem,
            CancellationToken cancelToken, string urlParams = null)
        {
            try
            {
                // A non-null item is sent with PutDynamicItemAsync. Otherwise the request is a
                // GET, with urlParams passed through.
                if (putItem != null)
                {
                    return await DynamicService.PutDynamicItemAsync(dynamicRequestType, putItem, cancelToken);
                }
                return await DynamicService.GetDynamicItemAsync(dynamicRequestType, cancelToken, urlParams);
            }
            catch
            {
                return new ServiceResult
                {
                    DyanmicType = dynamicRequestType,
                    ValidationErrors = string.Format("An attempt to {0} failed for unknown reasons.", exceptionVerb)
                };
            }
        }

        public static async Task<bool> CheckIfAppNeedsUpdate(CancellationToken cancellationToken)
        {
            // Reset first, so a call skipped because a check is running or the device is offline
            // reports false.
            App.DoesAppNeedUpdate = false;
            if (!_requiredAppUpdateVersionRequestIsInProgress && App.IsConnected)
            {
                _requiredAppUpdateVersionRequestIsInProgress = true;
                RequiredAppUpdateVersionResponse appVersionResponse;
                try
                {
                    appVersionResponse = await ExpenseServices.GetRequiredAppUpdateVersionAsync(cancellationToken);
                }
                finally
                {
                    _requiredAppUpdateVersionRequestIsInProgress = false;
                }

                // A version comparison happens only on status code 1.
                if (appVersionResponse.StatusCode == 1)
                {
                    string expectedAppUpdateVersions = appVersionResponse?.Object?.AppVersion;
                    if (!string.IsNullOrEmpty(expectedAppUpdateVersions))
                    {
                        // The Android version is x.x.x-r, and iOS version is x.x.x.r 
                        // Version Class takes in Platform independent format separated by major, minor, build, revision '.'
                        Version expectedAppVersion = new Version(expectedAppUpdateVersions.Replace('-', '.'));
                        Version currentAppVersion = new Version(NativeHelper.GetBuildNumber().Replace('-', '.'));
                        App.DoesAppNeedUpdate = currentAppVersion < expectedAppVersion;
                    }
                }
            }
            return App.DoesAppNeedUpdate;
        }
    }
}
