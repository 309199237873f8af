/*
 * Builds the expense dashboard list. Draft expense claims and daily allowance claims come only
 * from local repositories. Rejected items, amount edit items and rejected claims are also pulled
 * from the backend and cached locally. RefreshCollectionAsync chooses one source from an
 * ExpenseClaimTypes value, loads it and swaps in a new ExpenseDashItems collection. The three
 * delete methods work in two ways: when online they tell the backend and remove the cached row;
 * when offline they mark the cached row ClientDeleted. The next online fetch retries those pending
 * deletions before it replaces the cache. ValidationErrors carries the failure text from any fetch
 * or delete to the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Xamarin.Forms;


namespace DALVINOR.MAP.Data.ViewModels.ExpenseViewModels
{
    /// <summary>
    /// The view model for the expenses dashboard; the base class receives the alert service, which
    /// RefreshCollectionAsync later uses to show fetch failures.
    /// </summary>
    public class ExpenseDashboardViewModel : ViewModelExpenseBase
    {
        #region Enums


        /// <summary>
        /// Each value selects one branch of RefreshCollectionAsync, which decides which list is
        /// loaded and shown.
        /// </summary>
        public enum ExpenseClaimTypes
        {
            // ReSharper disable InconsistentNaming
            AllClaims,
            ExpenseClaims,
            DeaClaims,
            RejectedExpenseItems,
            AmountEditExpenseItems,
            RejectedClaimsExpenses
        }


        #endregion


        #region Variables


        /// <summary>
        /// Used only to open the app store page and to report the build OS string.
        /// </summary>
        readonly INativeHelper _nativeHelper;
        /// <summary>
        /// Used only by the two DeleteClaimAsync overloads, to remove a draft on the backend.
        /// </summary>
        readonly IExpenseService _expenseService;
        /// <summary>
        /// Backing field for SelectedClaimTypeIndex; a change notification is raised only when the
        /// value actually differs.
        /// </summary>
        int _selectedClaimTypeIndex;
        ObservableCollection<ExpenseDashItem> _expenseDashItems;
        Thickness _paddingValue;



        #endregion



        #region Properties


        /// <summary>
        /// Static, so every instance shares one value; nothing in this class reads or writes it.
        /// </summary>
        public static bool AttachedOfflineExpenseHandler { get; set; }


        /// <summary>
        /// Holds the message from the last failed fetch or delete; the delete methods clear it
        /// first, but the fetch methods only overwrite it on failure. It raises no change
        /// notification, so callers read it right after the method returns false.
        /// </summary>
        public string ValidationErrors { get; set; }


        public int SelectedClaimTypeIndex
        {
            get => _selectedClaimTypeIndex;
            set
            {
                if (_selectedClaimTypeIndex != value)
                {
                    _selectedClaimTypeIndex = value;
                    OnPropertyChanged();
                }
            }
        }




        /// <summary>
        /// Replaced as a whole on each refresh, so bound views get one property change instead of
        /// one event per added item.
        /// </summary>
        public ObservableCollection<ExpenseDashItem> ExpenseDashItems
        {
            // Created lazily, so a binding reading it before the first refresh gets an empty
            // collection rather than null.
            get => _expenseDashItems ?? (_expenseDashItems = new ObservableCollection<ExpenseDashItem>());
            set
            {
                if (_expenseDashItems != value)
                {
                    _expenseDashItems = value;
                    OnPropertyChanged();
                }
            }
        }


        /// <summary>
        /// Null until GetDeaClaimsAsync runs; the lists below likewise stay null until their loader
        /// first runs.
        /// </summary>
        public List<DailyAllowanceExpenseDto> DeaClaims { get; set; }


        public List<ExpenseClaimDto> ExpenseClaims { get; set; }


        public List<RejectItemDto> RejectedItems { get; set; }


        public List<AmountEditItemDto> AmountEditItems { get; set; }


        public List<RejectClaimDto> RejectedClaims { get; set; }


        /// <summary>
        /// Raises a change notification only when the new thickness differs from the stored one.
        /// </summary>
        public Thickness PaddingValue
        {
            get => _paddingValue;
            set
            {
                if (_paddingValue != value)
                {
                    _paddingValue = value;
                    OnPropertyChanged();
                }
            }
        }


        /// <summary>
        /// Reads the app-wide flag on each access; it has no notification of its own, so
        /// OnAppearing raises one to make bindings re-read it.
        /// </summary>
        public bool IsBetaTestingActive => App.IsBetaTestingActive;


        #endregion



        #region ctor



        /// <summary>
        /// Parameterless path for XAML or page creation: the native helper comes from
        /// DependencyService, and new alert and expense services are made for this instance.
        /// </summary>
        public ExpenseDashboardViewModel()
            : this(DependencyService.Get<INativeHelper>(), new AlertService(), new ExpenseService())
        {
        }


        /// <summary>
        /// Injectable constructor, so the native helper and services can be supplied from outside.
        /// </summary>
        public ExpenseDashboardViewModel(INativeHelper nativeHelper, IAlertService alertService, IExpenseService expenseService)
            : base(alertService)
        {
            _nativeHelper = nativeHelper;
            _expenseService = expenseService;
        }



        #endregion



        #region CRUD operations



        /// <summary>
        /// Reads only daily allowance records flagged IsClaim from the local repository; no network
        /// call is made.
        /// </summary>
        public async Task GetDeaClaimsAsync()
        {
            var claims = await App.DailyAllowanceRepo.GetAsync<DailyAllowanceExpenseDto>(dea => dea.IsClaim);
            DeaClaims = claims;
        }


        public async Task GetExpenseClaimsAsync()
        {
            // Only claims in these three statuses reach the dashboard, so claims in any other
            // status are left out of the list and out of App.HasExpenseDrafts.
            var claims = await App.ExpenseClaimRepo.GetAsync<ExpenseClaimDto>(claim => claim.Status == "Draft" || claim.Status == "Submission Error" || claim.Status == "Pending Submission");
            ExpenseClaims = claims;
        }


        /// <summary>
        /// When online, it first retries deletions queued while offline, then fetches the full
        /// list, replaces the cache and sets RejectedItems. Three cases return false: a service
        /// failure, an empty response, or JSON that deserializes to null. Each of them sets
        /// ValidationErrors and falls back to the local cache. When offline it loads the cache and
        /// returns true.
        /// </summary>
        public async Task<bool> GetRejectedItemsAsync()
        {
            if (App.IsConnected)
            {
                #region handle cached pending deletions

                // get current rejected item records that are pending deletion
                var cachedPendingDeletionItems = await App.RejectedItemClaimRepo.GetAsync<RejectItemDto>(item => item.ClientDeleted);
                // Each queued record is sent on its own; a failed send keeps the record flagged
                // ClientDeleted in the cache, so the next online fetch tries it again.
                if (cachedPendingDeletionItems.IsNotNullOrEmpty())
                {
                    foreach (var item in cachedPendingDeletionItems)
                    {
                        // A fresh token source for each request gives every deletion the full
                        // RequestTimeout, rather than sharing one deadline across the loop.
                        var cancellationTokenSource = new System.Threading.CancellationTokenSource(ConstantNetworkSettings.RequestTimeout);
                        var pingServerResult = await ExpenseHelpers.PerformRejectedItemDynamicRequestTaskAsync(item, cancellationTokenSource.Token);

                        // ... if item sucessfully deleted...
                        if (pingServerResult.Result)
                        {
                            // ... delete cached record
                            await App.RejectedItemClaimRepo.DeleteAsync(item);
                        }
                    }
                }

                var cancellationTokenSource2 = new System.Threading.CancellationTokenSource(ConstantNetworkSettings.RequestTimeout);
                // Passing null instead of an item makes the helper fetch the list; the JSON comes
                // back in JsonResponse.
                var serviceResult = await ExpenseHelpers.PerformRejectedItemDynamicRequestTaskAsync(null, cancellationTokenSource2.Token);
                if (!serviceResult.Result)
                {
                    ValidationErrors = serviceResult.ValidationErrors;
                    await GetLocalRejectedItemsAsync();
                    return false;
                }

                #endregion





                // An empty body is handled before deserializing, so the cache is not wiped by a
                // response that has no list in it.
                if (string.IsNullOrEmpty(serviceResult.JsonResponse))
                {
                    ValidationErrors = "The retrieved Rejected Items data appears to be empty";
                    await GetLocalRejectedItemsAsync();
                    return false;
                }

                // Deserialization runs on a pool thread, and ConfigureAwait(false) lets the
                // remaining repository calls and the RejectedItems assignment go on without
                // returning to the caller's context. NullValueHandling.Ignore leaves a property at
                // its default when the JSON holds null for it. A JSON body of the literal null
                // yields a null list, which takes the else branch.
                var rejectedItemsList = await Task.Run(() => JsonConvert.DeserializeObject<List<RejectItemDto>>(serviceResult.JsonResponse, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore })
                                                                        ).ConfigureAwait(false);
                // An empty list replaces the cache too; only a missing list counts as a failure.
                if (rejectedItemsList != null)
                {
                    // purge the personalised data, ready to save a fresh batch, keeping records still pending deletion
                    var stillPendingItems = await App.RejectedItemClaimRepo.GetAsync<RejectItemDto>(i => i.ClientDeleted);
                    // Records still pending deletion are read again, after the retry loop has
                    // removed the ones the server confirmed, and are put back below, so emptying
                    // the table does not lose their queued deletion.
                    await App.RejectedItemClaimRepo.DeleteAllAsync();
                    // Drops server rows that match a pending record by ServiceId, so a deleted
                    // item does not come back as visible. Example: the server returns A, B and C,
                    // and B is pending. The cache then holds B (still flagged) plus A and C, and
                    // RejectedItems shows A and C.
                    rejectedItemsList.RemoveAll(i => stillPendingItems.Exists(p => p.ServiceId == i.ServiceId));
                    await App.RejectedItemClaimRepo.ExecuteSafeAsync(async () => await App.RejectedItemClaimRepo.InsertAllAsync(stillPendingItems), "GetRejectedItemsAsync");

                    await App.RejectedItemClaimRepo.ExecuteSafeAsync(async () => await App.RejectedItemClaimRepo.InsertAllAsync(rejectedItemsList), "GetRejectedItemsAsync");
                }
                else
                {
                    ValidationErrors = "The retrieved Rejected Items data appears to be empty";
                    await GetLocalRejectedItemsAsync();
                    return false;
                }

                // The timestamp is set only after a successful replace; RefreshCollectionAsync
                // compares it with ShortRefreshTimeout to decide whether to call the server again.
                App.RejectedItemsRefreshTimeStamp = DateTime.UtcNow;
                RejectedItems = rejectedItemsList;
            }
            else
            {
                await GetLocalRejectedItemsAsync();
            }


            return true;
        }


        /// <summary>
        /// Raises the beta flag so the page re-reads it each time it appears.
        /// </summary>
        internal void OnAppearing()
        {
            OnPropertyChanged(nameof(IsBetaTestingActive));
        }


        /// <summary>
        /// Cache-only view: rows flagged ClientDeleted are hidden, so items deleted while offline
        /// vanish at once even though the server still has them.
        /// </summary>
        public async Task GetLocalRejectedItemsAsync()
        {
            var items = await App.RejectedItemClaimRepo.GetAsync<RejectItemDto>(item => !item.ClientDeleted);
            RejectedItems = items;
        }


        /// <summary>
        /// Same flow as GetRejectedItemsAsync, using the amount edit repository and helper. It
        /// retries queued deletions, fetches, keeps pending rows while swapping in the new list,
        /// and stamps AmountEditItemsRefreshTimeStamp. Failures fall back to the local cache and
        /// return false.
        /// </summary>
        public async Task<bool> GetAmountEditItemsAsync()
        {
            if (App.IsConnected)
            {
                #region handle cached pending deletions

                // get current rejected item records that are pending deletion
                var cachedPendingDeletionItems = await App.AmountEditItemClaimRepo.GetAsync<AmountEditItemDto>(item => item.ClientDeleted);
                if (cachedPendingDeletionItems.IsNotNullOrEmpty())
                {
                    foreach (var item in cachedPendingDeletionItems)
                    {
                        var cancellationTokenSource = new System.Threading.CancellationTokenSource(ConstantNetworkSettings.RequestTimeout);
                        var pingServerResult = await ExpenseHelpers.PerformAmountEditItemDynamicRequestTaskAsync(item, cancellationTokenSource.Token);

                        // ... if item sucessfully deleted...
                        if (pingServerResult.Result)
                        {
                            // ... delete cached record
                            await App.AmountEditItemClaimRepo.DeleteAsync(item);
                        }
                    }
                }

                var cancellationTokenSource2 = new System.Threading.CancellationTokenSource(ConstantNetworkSettings.RequestTimeout);
                var serviceResult = await ExpenseHelpers.PerformAmountEditItemDynamicRequestTaskAsync(null, cancellationTokenSource2.Token);
                if (!serviceResult.Result)
                {
                    ValidationErrors = serviceResult.ValidationErrors;
                    await GetLocalAmountEditItemsAsync();
                    return false;
                }

                #endregion





                if (string.IsNullOrEmpty(serviceResult.JsonResponse))
                {
                    ValidationErrors = "The retrieved Amount Edit Items data appears to be empty";
                    await GetLocalAmountEditItemsAsync();
                    return false;
                }

                // A JSON null gives a null list and the failure branch; an empty array is a
                // success that empties every non-pending cached row.
                var amountEditItemsList = await Task.Run(() => JsonConvert.DeserializeObject<List<AmountEditItemDto>>(serviceResult.JsonResponse, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore })
                                                                          ).ConfigureAwait(false);
                // An empty list replaces the cache too, as with the rejected items.
                if (amountEditItemsList != null)
                {
                    // purge the personalised data, ready to save a fresh batch, keeping records still pending deletion
                    var stillPendingItems = await App.AmountEditItemClaimRepo.GetAsync<AmountEditItemDto>(i => i.ClientDeleted);
                    await App.AmountEditItemClaimRepo.DeleteAllAsync();
                    // Server rows whose ServiceId matches a pending local deletion are dropped, so
                    // the pending copy is the only one kept.
                    amountEditItemsList.RemoveAll(i => stillPendingItems.Exists(p => p.ServiceId == i.ServiceId));
                    await App.AmountEditItemClaimRepo.ExecuteSafeAsync(async () => await App.AmountEditItemClaimRepo.InsertAllAsync(stillPendingItems), "GetAmountEditItemsAsync");

                    await App.AmountEditItemClaimRepo.ExecuteSafeAsync(async () => await App.AmountEditItemClaimRepo.InsertAllAsync(amountEditItemsList), "GetAmountEditItemsAsync");
                }
                else
                {
                    ValidationErrors = "The retrieved Amount Edit Items data appears to be empty";
                    await GetLocalAmountEditItemsAsync();
                    return false;
                }

                App.AmountEditItemsRefreshTimeStamp = DateTime.UtcNow;
                AmountEditItems = amountEditItemsList;
            }
            else
            {
                await GetLocalAmountEditItemsAsync();
            }


            return true;
        }


        /// <summary>
        /// Hides rows flagged ClientDeleted, as the other local loaders do.
        /// </summary>
        public async Task GetLocalAmountEditItemsAsync()
        {
            var items = await App.AmountEditItemClaimRepo.GetAsync<AmountEditItemDto>(item => !item.ClientDeleted);
            AmountEditItems = items;
        }


        /// <summary>
        /// Same flow again for rejected claims, using RejectedClaimExpenseRepo and its helper, and
        /// stamping RejectedClaimsRefreshTimeStamp on success.
        /// </summary>
        public async Task<bool> GetRejectedClaimsAsync()
        {
            if (App.IsConnected)
            {
                #region handle cached pending deletions

                // get current rejected claim records that are pending deletion
                var cachedPendingDeletionClaims = await App.RejectedClaimExpenseRepo.GetAsync<RejectClaimDto>(claim => claim.ClientDeleted);
                if (cachedPendingDeletionClaims.IsNotNullOrEmpty())
                {
                    foreach (var claim in cachedPendingDeletionClaims)
                    {
                        var cancellationTokenSource = new System.Threading.CancellationTokenSource(ConstantNetworkSettings.RequestTimeout);
                        var pingServerResult = await ExpenseHelpers.PerformRejectedExpenseClaimDynamicRequestTaskAsync(claim, cancellationTokenSource.Token);

                        // ... if claim sucessfully deleted...
                        if (pingServerResult.Result)
                        {
                            // ... delete cached record
                            await App.RejectedClaimExpenseRepo.DeleteAsync(claim);
                        }
                    }
                }

                var cancellationTokenSource2 = new System.Threading.CancellationTokenSource(ConstantNetworkSettings.RequestTimeout);
                var serviceResult = await ExpenseHelpers.PerformRejectedExpenseClaimDynamicRequestTaskAsync(null, cancellationTokenSource2.Token);
                if (!serviceResult.Result)
                {
                    ValidationErrors = serviceResult.ValidationErrors;
                    await GetLocalRejectedClaimsAsync();
                    return false;
                }

                #endregion





                if (string.IsNullOrEmpty(serviceResult.JsonResponse))
                {
                    ValidationErrors = "The retrieved Rejected Claims data appears to be empty";
                    await GetLocalRejectedClaimsAsync();
                    return false;
                }

                var rejectedClaimsList = await Task.Run(() => JsonConvert.DeserializeObject<List<RejectClaimDto>>(serviceResult.JsonResponse, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore })
                                                                       ).ConfigureAwait(false);
                // An empty list replaces the cached claims too.
                if (rejectedClaimsList != null)
                {
                    // purge the personalised data, ready to save a fresh batch, keeping records still pending deletion
                    var stillPendingClaims = await App.RejectedClaimExpenseRepo.GetAsync<RejectClaimDto>(c => c.ClientDeleted);
                    await App.RejectedClaimExpenseRepo.DeleteAllAsync();
                    // Matching is by ServiceId, so a claim awaiting deletion is never inserted
                    // twice.
                    rejectedClaimsList.RemoveAll(c => stillPendingClaims.Exists(p => p.ServiceId == c.ServiceId));
                    await App.RejectedClaimExpenseRepo.ExecuteSafeAsync(async () => await App.RejectedClaimExpenseRepo.InsertAllAsync(stillPendingClaims), "GetRejectedClaimsAsync");

                    await App.RejectedClaimExpenseRepo.ExecuteSafeAsync(async () => await App.RejectedClaimExpenseRepo.InsertAllAsync(rejectedClaimsList), "GetRejectedClaimsAsync");
                }
                else
                {
                    ValidationErrors = "The retrieved Rejected Items data appears to be empty";
                    await GetLocalRejectedClaimsAsync();
                    return false;
                }

                App.RejectedClaimsRefreshTimeStamp = DateTime.UtcNow;
                RejectedClaims = rejectedClaimsList;
            }
            else
            {
                await GetLocalRejectedClaimsAsync();
            }


            return true;
        }


        /// <summary>
        /// Cache-only read that skips claims marked ClientDeleted.
        /// </summary>
        public async Task GetLocalRejectedClaimsAsync()
        {
            var items = await App.RejectedClaimExpenseRepo.GetAsync<RejectClaimDto>(claim => !claim.ClientDeleted);
            RejectedClaims = items;
        }


        /// <summary>
        /// The local delete is awaited first. The backend delete runs in a task that is started but
        /// not awaited, so this method returns before the server answers and never sees that call
        /// fail. When offline, no backend delete is queued here.
        /// </summary>
        public async Task DeleteClaimAsync(ExpenseClaimDto claim)
        {
            await DataHelpers.DeleteClaimAsync(claim);

            // if connected ensure server removes this corresponding record too
            if (App.IsConnected)
            {
                var cancellationTokenSource = new System.Threading.CancellationTokenSource(ConstantNetworkSettings.RequestTimeout);

                // The server identifies the draft by the claim Guid in string form.
                Task.Run(async () => await _expenseService.DeleteExpenseClaimDraftAsync(claim.Guid.ToString(), cancellationTokenSource.Token));
            }
        }


        /// <summary>
        /// The daily allowance overload deletes straight from its repository and then sends the
        /// same draft-delete request, keyed by the claim Guid.
        /// </summary>
        public async Task DeleteClaimAsync(DailyAllowanceExpenseDto claim)
        {
            await App.DailyAllowanceRepo.DeleteAsync(claim);

            // if connected ensure server removes this corresponding record too
            if (App.IsConnected)
            {
                var cancellationTokenSource = new System.Threading.CancellationTokenSource(ConstantNetworkSettings.RequestTimeout);

                Task.Run(async () => await _expenseService.DeleteExpenseClaimDraftAsync(claim.Guid.ToString(), cancellationTokenSource.Token));
            }
        }


        public bool OpenAppStorePage()
        {
            return _nativeHelper.OpenAppStorePage();
        }


        public string GetBuildOsString()
        {
            return _nativeHelper.GetBuildOsString();
        }


        /// <summary>
        /// When online, the backend must confirm the deletion before the cached row is removed; a
        /// service failure leaves the cache untouched and returns false. When offline, the cached
        /// row is only flagged, and GetRejectedItemsAsync sends the deletion later. In both cases
        /// the cached row is found by ServiceId rather than by the passed instance.
        /// </summary>
        public async Task<bool> DeleteDbRejectedItemsAsync(RejectItemDto item)
        {
            ValidationErrors = string.Empty;

            // if connected then delete the record in the backend service too...
            if (App.IsConnected)
            {
                // inform backend service delete of record
                var originalValue = item.ClientDeleted;
                // The helper reads ClientDeleted to know this is a delete request; the caller's
                // value is put back after the call, so the passed object keeps its state whether
                // or not the server succeeded.
                item.ClientDeleted = true;
                var cancellationTokenSource = new System.Threading.CancellationTokenSource(ConstantNetworkSettings.RequestTimeout);
                var serviceResult = await ExpenseHelpers.PerformRejectedItemDynamicRequestTaskAsync(item, cancellationTokenSource.Token);
                item.ClientDeleted = originalValue;


                // if external service(s) unavailable - notify user
                if (!serviceResult.Result)
                {
                    ValidationErrors = serviceResult.ValidationErrors;
                    return false;
                }

                // delete cached record
                var lookupRejectItem = await App.RejectedItemClaimRepo.GetAsync(reject => reject.ServiceId == item.ServiceId);
                // If the server deleted the record but no cached row matches the ServiceId, the
                // method still returns false even though the backend change has already happened.
                if (lookupRejectItem == null)
                {
                    ValidationErrors = "Unable to locate the saved Rejected Item record in order to delete it.";
                    return false;
                }

                await App.RejectedItemClaimRepo.DeleteAsync(lookupRejectItem);
            }
            // ... otherwise no conectivity, mark record as deleted and wait until back online to delete backend service too
            else
            {
                // get cached record
                var lookupRejectItem = await App.RejectedItemClaimRepo.GetAsync(reject => reject.ServiceId == item.ServiceId);
                if (lookupRejectItem == null)
                {
                    ValidationErrors = "Unable to locate the saved Rejected Item record in order to delete it.";
                    return false;
                }

                // mark record deleted for later
                lookupRejectItem.ClientDeleted = true;
                await App.RejectedItemClaimRepo.ExecuteSafeAsync(async () => await App.RejectedItemClaimRepo.UpdateAsync(lookupRejectItem), "DeleteDbRejectedItemsAsync");
            }


            return true;
        }


        /// <summary>
        /// Same two-way delete as DeleteDbRejectedItemsAsync, for amount edit items and their
        /// repository.
        /// </summary>
        public async Task<bool> DeleteDbAmountEditItemAsync(AmountEditItemDto item)
        {
            ValidationErrors = string.Empty;

            // if connected then delete the record in the backend service too...
            if (App.IsConnected)
            {
                // inform backend service delete of record
                var originalValue = item.ClientDeleted;
                // The flag is set just for the request and then put back on the caller's item.
                item.ClientDeleted = true;
                var cancellationTokenSource = new System.Threading.CancellationTokenSource(ConstantNetworkSettings.RequestTimeout);
                var serviceResult = await ExpenseHelpers.PerformAmountEditItemDynamicRequestTaskAsync(item, cancellationTokenSource.Token);
                item.ClientDeleted = originalValue;


                // if external service(s) unavailable - notify user
                if (!serviceResult.Result)
                {
                    ValidationErrors = serviceResult.ValidationErrors;
                    return false;
                }

                // delete cached record
                var lookupAmountEditItem = await App.AmountEditItemClaimRepo.GetAsync(reject => reject.ServiceId == item.ServiceId);
                if (lookupAmountEditItem == null)
                {
                    ValidationErrors = "Unable to locate the saved Amount Edit Item record in order to delete it.";
                    return false;
                }

                await App.AmountEditItemClaimRepo.DeleteAsync(lookupAmountEditItem);
            }
            // ... otherwise no conectivity, mark record as deleted and wait until back online to delete backend service too
            else
            {
                // get cached record
                var lookupAmountEditItem = await App.AmountEditItemClaimRepo.GetAsync(reject => reject.ServiceId == item.ServiceId);
                if (lookupAmountEditItem == null)
                {
                    ValidationErrors = "Unable to locate the saved Amount Edit Item record in order to delete it.";
                    return false;
                }

                // mark record deleted for later
                lookupAmountEditItem.ClientDeleted = true;
                await App.AmountEditItemClaimRepo.ExecuteSafeAsync(async () => await App.AmountEditItemClaimRepo.UpdateAsync(lookupAmountEditItem), "DeleteDbAmountEditItemAsync");
            }


            return true;
        }


        /// <summary>
        /// Same two-way delete again, for rejected claims.
        /// </summary>
        public async Task<bool> DeleteDbRejectedClaimsAsync(RejectClaimDto claim)
        {
            ValidationErrors = string.Empty;

            // if connected then delete the record in the backend service too...
            if (App.IsConnected)
            {
                // inform backend service delete of record
                var originalValue = claim.ClientDeleted;
                // The flag is set just for the request and then put back, as in the other delete
                // methods.
                claim.ClientDeleted = true;
                var cancellationTokenSource = new System.Threading.CancellationTokenSource(ConstantNetworkSettings.RequestTimeout);
                var serviceResult = await ExpenseHelpers.PerformRejectedExpenseClaimDynamicRequestTaskAsync(claim, cancellationTokenSource.Token);
                claim.ClientDeleted = originalValue;


                // if external service(s) unavailable - notify user
                if (!serviceResult.Result)
                {
                    ValidationErrors = serviceResult.ValidationErrors;
                    return false;
                }

                // delete cached record
                var lookupRejectClaim = await App.RejectedClaimExpenseRepo.GetAsync(reject => reject.ServiceId == claim.ServiceId);
                if (lookupRejectClaim == null)
                {
                    ValidationErrors = "Unable to locate the saved Rejected Claim record in order to delete it.";
                    return false;
                }

                await App.RejectedClaimExpenseRepo.DeleteAsync(lookupRejectClaim);
            }
            // ... otherwise no conectivity, mark record as deleted and wait until back online to delete backend service too
            else
            {
                // get cached record
                var lookupRejectClaim = await App.RejectedClaimExpenseRepo.GetAsync(reject => reject.ServiceId == claim.ServiceId);
                if (lookupRejectClaim == null)
                {
                    ValidationErrors = "Unable to locate the saved Rejected Claim record in order to delete it.";
                    return false;
                }

                // mark record deleted for later
                lookupRejectClaim.ClientDeleted = true;
                await App.RejectedClaimExpenseRepo.ExecuteSafeAsync(async () => await App.RejectedClaimExpenseRepo.UpdateAsync(lookupRejectClaim), "DeleteDbRejectedClaimsAsync");
            }


            return true;
        }



        #endregion



        #region static members



        /// <summary>
        /// A static connectivity handler, so it builds its own native helper and alert service. It
        /// is async void, so any exception it did not catch would escape with no awaiting caller;
        /// the catch keeps a failed offline submission from going beyond this handler.
        /// </summary>
        public static async void OnOfflineExpenseSubmissionConnectivityChanged(object sender, Xamarin.Essentials.ConnectivityChangedEventArgs args)
        {
            //  if we are connected then attempt any outstanding offline items.
            if (App.IsConnected)
            {
                try
                {
                    await ExpenseClaimViewModel.OfflineExpenseClaimSubmissionAsync(DependencyService.Get<INativeHelper>(), new AlertService());
                }
                catch (Exception)
                {
                    // no harm in this, as device auto-pings at regular interval, 
                    // so this notification will attempt again, subsequent to app
                    // being fully back on the network.
                }
            }
        }



        #endregion






        /// <summary>
        /// Adds items one by one to a collection that is not yet bound, so the view sees no
        /// per-item events; the caller assigns the filled collection afterwards.
        /// </summary>
        public void DashItemAddRange(ObservableCollection<ExpenseDashItem> newExpenseDashItems, List<ExpenseDashItem> listToAdd)
        {
            foreach (var item in listToAdd)
            {
                newExpenseDashItems.Add(item);
            }
        }

        
        
        /// <summary>
        /// Each branch loads its source and then assigns a new collection, so the view switches
        /// lists in one notification. The three server-backed branches call the backend only when
        /// their timestamp is unset or older than ShortRefreshTimeout; otherwise they read the
        /// cache. An enum value with no branch leaves ExpenseDashItems unchanged.
        /// </summary>
        public async Task RefreshCollectionAsync(ExpenseClaimTypes selectedType)
        {
            switch (selectedType)
            {
                case ExpenseClaimTypes.AllClaims:
                    {
                        // Both loaders must finish before the count below, because it reads both
                        // lists.
                        await GetExpenseClaimsAsync();
                        await GetDeaClaimsAsync();

                        // True when either local list has a record; for example, two expense
                        // drafts and no DEA claims give 2 + 0 > 0, which is true.
                        App.HasExpenseDrafts = ExpenseClaims.Count + DeaClaims.Count > 0;


                        var newExpenseDashItems = new ObservableCollection<ExpenseDashItem>();

                        // Expense claims come first in the combined list, then DEA claims, in the
                        // order each repository returned them.
                        DashItemAddRange(newExpenseDashItems, ExpenseDashItem.ToDashItemList(ExpenseClaims));
                        DashItemAddRange(newExpenseDashItems, ExpenseDashItem.ToDashItemList(DeaClaims));

                        ExpenseDashItems = newExpenseDashItems;
                        break;
                    }
                case ExpenseClaimTypes.ExpenseClaims:
                    {
                        await GetExpenseClaimsAsync();

                        var newExpenseDashItems = new ObservableCollection<ExpenseDashItem>(ExpenseDashItem.ToDashItemList(ExpenseClaims));

                        ExpenseDashItems = newExpenseDashItems;
                        break;
                    }
                case ExpenseClaimTypes.DeaClaims:
                    {
                        await GetDeaClaimsAsync();

                        var newExpenseDashItems = new ObservableCollection<ExpenseDashItem>(ExpenseDashItem.ToDashItemList(DeaClaims));

                        ExpenseDashItems = newExpenseDashItems;
                        break;
                    }
                // DateTime.MinValue means no successful fetch has stamped this list yet. Example:
                // if ShortRefreshTimeout were five minutes and the last fetch was three minutes
                // ago, the timestamp would not be older than now minus five minutes, so only the
                // cache would be read.
                case ExpenseClaimTypes.RejectedExpenseItems:
                    {
                        // if rejected items refresh timestamp is null or has expired, perform a fresh web-service call
                        if (App.RejectedItemsRefreshTimeStamp == DateTime.MinValue ||
                            App.RejectedItemsRefreshTimeStamp < (DateTime.UtcNow.Subtract(ConstantNetworkSettings.ShortRefreshTimeout)))
                        {
                            // A failed fetch has already loaded the cache, so the alert only
                            // explains why older data is shown; the timestamp stays unchanged, so
                            // the next refresh calls the server again.
                            if (!await GetRejectedItemsAsync())
                            {
                                // Any trailing period is trimmed before a new one is added; for
                                // example "Request timed out." becomes "Request timed out. Showing
                                // previously saved Rejected Items, if any."
                                await AlertService.DisplayAlert("ALERT", $"{ValidationErrors.TrimEnd('.')}. Showing previously saved Rejected Items, if any.", "OK");
                            }
                        }
                        // ... otherwise use cached data only
                        else
                        {
                            await GetLocalRejectedItemsAsync();
                        }

                        // RejectedItems is set on every path above, either from the server list
                        // minus pending rows or from the cache without deleted rows.
                        var newExpenseDashItems = new ObservableCollection<ExpenseDashItem>(ExpenseDashItem.ToDashItemList(RejectedItems));

                        ExpenseDashItems = newExpenseDashItems;
                        break;
                    }
                case ExpenseClaimTypes.AmountEditExpenseItems:
                    {
                        // if amount edit items refresh timestamp is null or has expired, perform a fresh web-service call
                        if (App.AmountEditItemsRefreshTimeStamp == DateTime.MinValue ||
                            App.AmountEditItemsRefreshTimeStamp < (DateTime.UtcNow.Subtract(ConstantNetworkSettings.ShortRefreshTimeout)))
                        {
                            // The same throttle and fallback as the rejected items branch, using
                            // the amount edit timestamp.
                            if (!await GetAmountEditItemsAsync())
                            {
                                await AlertService.DisplayAlert("ALERT", $"{ValidationErrors.TrimEnd('.')}. Showing previously saved Amount Edit Items, if any.", "OK");
                            }
                        }
                        // ... otherwise use cached data only
                        else
                        {
                            await GetLocalAmountEditItemsAsync();
                        }

                        var newExpenseDashItems = new ObservableCollection<ExpenseDashItem>(ExpenseDashItem.ToDashItemList(AmountEditItems));

                        ExpenseDashItems = newExpenseDashItems;
                        break;
                    }
                case ExpenseClaimTypes.RejectedClaimsExpenses:
                    {
                        // if rejected claims refresh timestamp is null or has expired, perform a fresh web-service call
                        if (App.RejectedClaimsRefreshTimeStamp == DateTime.MinValue || App.RejectedClaimsRefreshTimeStamp < (DateTime.UtcNow.Subtract(ConstantNetworkSettings.ShortRefreshTimeout)))
                        {
                            // The same throttle and fallback again, using the rejected claims
                            // timestamp and alert text.
                            if (!await GetRejectedClaimsAsync())
                            {
                                await AlertService.DisplayAlert("ALERT", $"{ValidationErrors.TrimEnd('.')}. Showing previously saved Rejected Claims, if any.", "OK");
                            }
                        }
                        // ... otherwise use cached data only
                        else
                        {
                            await GetLocalRejectedClaimsAsync();
                        }

                        // Built from RejectedClaims, which the fetch or the cache read above has
                        // just set.
                        var newExpenseDashItems = new ObservableCollection<ExpenseDashItem>(ExpenseDashItem.ToDashItemList(RejectedClaims));

                        ExpenseDashItems = newExpenseDashItems;
                        break;
                    }
            }
        }
    }
}
