/*
 * Shows the user's submitted expense claims and keeps them in step with the server. The list comes
 * from the local database (GetDbExpenseClaimsAsync) or from a criteria search
 * (GetRemoteExpenseClaimsAsync → PerformRetreivalRequestAsync → ProcessClaimsAsync).
 * ProcessClaimsAsync writes each returned claim and its meals, other expenses, daily allowances
 * and comments into the local repositories, then rebuilds ExpenseClaims.
 * CheckForClaimsNeedingUpdates sends the claim numbers and row versions already held to the server
 * and stores the numbers it reports back. The search button's text and colour flip between Search
 * and Cancel through shared cancellation state, and claims whose PurposeOfExpense equals a fixed
 * marker string are relabelled or hidden depending on App.IsBetaTestingActive.
 */
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Framework;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using DALVINOR.MAP.Infrastructure.Services;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DALVINOR.MAP.Data.ViewModels.ExpenseViewModels
{
    /// <summary>
    /// Bindable state for the historical claims screen. Every data method reports failure through
    /// its bool result plus the ValidationErrors text, and does not throw for service failures.
    /// </summary>
    public class HistoricalExpenseDashboardViewModel : ViewModelBase
    {
        /// <summary>
        /// Remote expense API; the parameterless constructor supplies an ExpenseService.
        /// </summary>
        private readonly IExpenseService _expenseService;
        /// <summary>
        /// Platform helper used only for the app store link and the OS build string.
        /// </summary>
        private readonly INativeHelper _nativeHelper;
        /// <summary>
        /// Token handed to the service for a search. It is replaced from CancelTokenSource before
        /// each search, so a cancel that reaches the source while a search is running shows up
        /// here.
        /// </summary>
        private CancellationToken _cancellationToken;
        /// <summary>
        /// Set by the caller when the user presses Cancel. Nothing in this class clears it, so it
        /// stays true until the caller resets it, and GetRemoteExpenseClaimsAsync treats every
        /// later search as cancelled until then.
        /// </summary>
        public bool UserInitiatedCancel;
        private DateTime _startDate;
        private DateTime _endDate;
        private ObservableCollection<ExpenseClaimDto> _expenseClaims;
        private double _searchButtonHeight;
        private string _searchButtonText = "Search";
        private Color _searchButtonColor = ConstantColors.DalvinorBlueColor;
        private Thickness _paddingValue;

        /// <summary>
        /// Filled only when CheckForClaimsNeedingUpdates succeeds with a non-empty list; on any
        /// other outcome it keeps its previous value, or null if never set.
        /// </summary>
        public List<string> ExpenseClaimNumbersNeedingUpdate { get; set; }

        /// <summary>
        /// Set to true when a search starts and back to false only in the already-cancelled branch.
        /// It has no change notification.
        /// </summary>
        public bool RetrievalInProgress { get; set; }
        /// <summary>
        /// Cleared at the start of each remote call and set to a user-facing message on failure. It
        /// raises no change notification, so views must read it after awaiting the call.
        /// </summary>
        public string ValidationErrors { get; set; }

        /// <summary>
        /// Starts as "0" from the constructor; nothing else in this class reads or changes it.
        /// </summary>
        public string AmountToPull { get; set; }

        /// <summary>
        /// Computed on each read, so it moves to the new day without a notification, though bound
        /// pickers see it only when they re-read it.
        /// </summary>
        public DateTime MaximumDate => DateTime.Today;

        /// <summary>
        /// Like the other setters below, it raises PropertyChanged only when the value really
        /// changes, so setting the same date twice does not refresh the view.
        /// </summary>
        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                if (_startDate != value)
                {
                    _startDate = value;
                    OnPropertyChanged("StartDate");
                }
            }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
            set
            {
                if (_endDate != value)
                {
                    _endDate = value;
                    OnPropertyChanged("EndDate");
                }
            }
        }

        /// <summary>
        /// The getter creates an empty collection on first read, so bindings and ProcessClaimsAsync
        /// never see null. Data methods assign a whole new collection rather than editing the
        /// existing one, which raises one notification instead of one per item.
        /// </summary>
        public ObservableCollection<ExpenseClaimDto> ExpenseClaims
        {
            get
            {
                return _expenseClaims ?? (_expenseClaims = new ObservableCollection<ExpenseClaimDto>());
            }
            set
            {
                if (_expenseClaims != value)
                {
                    _expenseClaims = value;
                    OnPropertyChanged("ExpenseClaims");
                }
            }

        }

        // Used for the Search/Cancel button - this is the button height.
        public double SearchButtonHeight
        {
            get
            {
                return _searchButtonHeight;
            }
            set
            {
                if (_searchButtonHeight != value)
                {
                    _searchButtonHeight = value;
                    OnPropertyChanged("SearchButtonHeight");
                }
            }
        }

        // Used for the Search/Cancel button - this is the button text.
        public string SearchButtonText
        {
            get
            {
                return _searchButtonText;
            }
            set
            {
                if (_searchButtonText != value)
                {
                    _searchButtonText = value;
                    OnPropertyChanged("SearchButtonText");
                }
            }
        }

        // Used for the Search/Cancel button - this is the color.
        public Color SearchButtonColor
        {
            get
            {
                return _searchButtonColor;
            }
            set
            {
                if (_searchButtonColor != value)
                {
                    _searchButtonColor = value;
                    OnPropertyChanged("SearchButtonColor");
                }
            }
        }

        // Used to add a little padding between Android and iOS screens.
        public Thickness PaddingValue
        {
            get { return _paddingValue; }
            set
            {
                if (_paddingValue != value)
                {
                    _paddingValue = value;
                    OnPropertyChanged("PaddingValue");
                }
            }
        }

        // Allows us to show a 'Reset Test Data' button for internal test builds for tester's only so they can reset their account.
        public bool IsBetaTestingActive
        {
            get { return App.IsBetaTestingActive; }
        }

        // Allows us to let the user know there are test claims in their list of claims.
        private int _numberOfBetaTestClaims;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the count is unchanged.
        /// </summary>
        public int NumberOfBetaTestClaims
        {
            get { return _numberOfBetaTestClaims; }
            set
            {
                _numberOfBetaTestClaims = value;
                OnPropertyChanged("NumberOfBetaTestClaims");
            }
        }

        // Set to true if we have beta test claims to ask users whether they want to view or hide them.
        private bool _hasBetaTestClaims;
        /// <summary>
        /// Like NumberOfBetaTestClaims, it notifies on every set. It is only assigned when beta
        /// testing is off.
        /// </summary>
        public bool HasBetaTestClaims
        {
            get { return _hasBetaTestClaims; }
            set
            {
                _hasBetaTestClaims = value;
                OnPropertyChanged("HasBetaTestClaims");
            }
        }

        /// <summary>
        /// Default path: a new ExpenseService and the platform INativeHelper resolved through
        /// Xamarin's DependencyService.
        /// </summary>
        public HistoricalExpenseDashboardViewModel()
            : this(new ExpenseService(), DependencyService.Get<INativeHelper>())
        {

        }

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="expenseService"></param>
        /// <param name="nativeHelper"></param>
        public HistoricalExpenseDashboardViewModel(IExpenseService expenseService, INativeHelper nativeHelper)
        {
            // Dependencies are stored as given; a null here fails only when the matching method is
            // first called.
            _expenseService = expenseService;

            _nativeHelper = nativeHelper;
            AmountToPull = "0";
            // Both dates start at today. The fields begin at DateTime.MinValue, so these setters
            // raise change notifications.
            StartDate = DateTime.Today;
            EndDate = DateTime.Today;
        }

        /// <summary>
        /// Check for expense claims that need their status and updated signature
        /// </summary>
        /// <param name="oldestSubmittedUtcDateToCheck">Oldest expense claim date to check</param>
        /// <returns>True or False</returns>
        public async Task<bool> CheckForClaimsNeedingUpdates(DateTime? oldestSubmittedUtcDateToCheck = null)
        {
            #region Validate user expense claims data

            // Cleared first so an earlier failure message is not left behind after a success or an
            // empty result.
            ValidationErrors = string.Empty;

            #endregion

            #region Get expense claims update check list

            // With no cutoff, every loaded claim is checked. With a cutoff, only claims submitted
            // strictly after it are kept, so a claim submitted exactly at the cutoff is skipped.
            var expenseClaimsToCheckForUpdate =
            oldestSubmittedUtcDateToCheck == null
            ? ExpenseClaims
            : ExpenseClaims.Where(exp => exp.DateSubmitted > oldestSubmittedUtcDateToCheck);

            // Sends only each claim's number and RowVersion so the server can compare versions.
            // The Select is lazy and is enumerated by the service call.
            var expenseClaimsToCheckForUpdates = expenseClaimsToCheckForUpdate.Select(exp => new HistoricalClaimUpdatedCheck
            {
                ExpenseClaimNumber = exp.ExpenseClaimNumber,
                RowVersion = exp.RowVersion
            });

            #endregion

            #region Retrieve possible expense claims needing updates

            // Uses its own timeout token built from ConstantNetworkSettings.GeneralRefreshTimeout
            // rather than _cancellationToken, so the user's Cancel button does not stop this
            // check.
            var serviceResult = await _expenseService.GetUpdatedHistoricalExpensesAsync(expenseClaimsToCheckForUpdates, new CancellationTokenSource(ConstantNetworkSettings.GeneralRefreshTimeout).Token);

            // A cancelled result here comes from the timeout token, so it is reported as a
            // timeout. Other failures use the service's own message, or a generic one when that is
            // blank.
            if (serviceResult.Result == false)
            {
                if (serviceResult.Canceled)
                    ValidationErrors = "The  Expense Claim retrieval has timed out.";
                else
                    ValidationErrors = string.IsNullOrEmpty(serviceResult.ValidationErrors) ? "An unknown error occurred attempting to retrieve Expense Claims." : serviceResult.ValidationErrors;

                return false;
            }

            #endregion

            #region Validate retrieved expense claims

            // A successful call with no body is still treated as failure, because there is nothing
            // to deserialize.
            if (string.IsNullOrEmpty(serviceResult.JsonResponse))
            {
                ValidationErrors = "The retrieved Expense Claim data appears to be empty.";
                return false;
            }
            #endregion

            #region Convert response json into expense claim numbers
            // Deserializes off the calling thread. Because of ConfigureAwait(false), the code
            // after this line may run on a thread pool thread rather than the UI thread.
            var expenseClaimsNeedingUpdateList = await Task.Run(() => JsonConvert.DeserializeObject<List<string>>(serviceResult.JsonResponse, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore })).ConfigureAwait(false);

            // An empty or null list returns false with ValidationErrors still empty. That lets a
            // caller tell "nothing needs updating" apart from an error, which does set the text.
            if (expenseClaimsNeedingUpdateList.IsNullOrEmpty())
                return false;

            ExpenseClaimNumbersNeedingUpdate = expenseClaimsNeedingUpdateList;

            #endregion

            return true;
        }

        /// <summary>
        /// Retrieve all requested expense claims from remote database.
        /// </summary>
        /// <param name="criteria">Expense claim criteria used for filtering</param>
        /// <returns>True or False</returns>
        public async Task<bool> GetRemoteExpenseClaimsAsync(ExpenseCriteria criteria)
        {
            #region Validate user expense claims data

            // Reset so this search's outcome alone decides the message the view shows.
            ValidationErrors = string.Empty;

            #endregion

            #region Retrieve expense claim from remote database

            // This call also switches the button to Cancel and resets the shared cancellation
            // token before calling the service.
            var serviceResult = await PerformRetreivalRequestAsync(criteria);

            #region Determine whether user canceled operation

            // A user cancel wins over whatever the service returned: the view is told through
            // MessagingCenter, and true is returned so the caller shows no error.
            if (UserInitiatedCancel)
            {
                MessagingCenter.Send(this, "CancelledAsyncRequest");
                return true;
            }
            #endregion

            #region Check the outcome of the retrieve operation

            // A Canceled flag with no user cancel comes from the service, so it is shown as a
            // timeout. Otherwise the service text or a generic message is used.
            if (serviceResult.Result == false)
            {
                if (serviceResult.Canceled)
                    ValidationErrors = "The Expense Claim retrieval has timed out.";
                else
                    ValidationErrors = string.IsNullOrEmpty(serviceResult.ValidationErrors) ? "An unknown error occurred attempting to retrieve Expense Claims." : serviceResult.ValidationErrors;

                return false;
            }
            #endregion

            #region Validate retrieved expense claims

            // An empty body is a failure even when Result is true.
            if (string.IsNullOrEmpty(serviceResult.JsonResponse))
            {
                ValidationErrors = "The retrieved Expense Claim data appears to be empty.";
                return false;
            }
            #endregion

            #region Convert response json into expense claimss - then save to DB

            // Deserialized on the thread pool. After ConfigureAwait(false), ProcessClaimsAsync and
            // its ExpenseClaims assignment may run off the UI thread.
            var expenseClaimList = await Task.Run(() => JsonConvert.DeserializeObject<List<ExpenseClaimDto>>(serviceResult.JsonResponse, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore })).ConfigureAwait(false);

            // A non-empty list is merged into the local database and the visible list. A body that
            // deserializes to null or an empty list is reported as its own failure.
            if (expenseClaimList.IsNotNullOrEmpty())
                await ProcessClaimsAsync(expenseClaimList);
            else
            {
                ValidationErrors = "The retrieved Expense Claim data appears to be empty after deserializing it.";
                return false;
            }

            #endregion

            #endregion

            return true;
        }

        /// <summary>
        /// Provides access to the the expense claim objects in the local database.
        /// </summary>
        /// <returns>True or False</returns>
        public async Task<bool> GetDbExpenseClaimsAsync()
        {
            // Excludes the statuses Draft, Pending Submission and Submission Error, so only claims
            // that have left the device are listed. ProcessClaimsAsync uses the same filter.
            var dbExpenseClaimResults = await App.ExpenseClaimRepo.GetAsync<ExpenseClaimDto>(claim =>
            claim.Status != "Draft" &&
            claim.Status != "Pending Submission" &&
            claim.Status != "Submission Error");

            // With nothing stored, the visible list is replaced by an empty collection so stale
            // claims vanish, and false tells the caller there was no local data.
            if (dbExpenseClaimResults.IsNullOrEmpty())
            {
                ExpenseClaims = new ObservableCollection<ExpenseClaimDto>();
                return false;
            }
            #region Remove Beta claims - or set their name to Test - depending if we are showing Beta claims

            // With beta testing on, matching claims stay in the list with PurposeOfExpense set to
            // "Test". This changes only the loaded objects; nothing is written back here.
            if (App.IsBetaTestingActive)
            {
                dbExpenseClaimResults.Where(x => x.PurposeOfExpense == "7F888888-7FFF-9090-9060-7F8888887F00")
                .ForEach(x =>
                {
                    x.PurposeOfExpense = "Test";
                    OnPropertyChanged("PurposeOfExpense");
                });
            }
            else
            {
                // With beta testing off, claims with Status "TEST" or the marker purpose are
                // dropped from the loaded list only; the database rows remain.
                dbExpenseClaimResults.RemoveAll(x => x.Status == "TEST" || x.PurposeOfExpense == "7F888888-7FFF-9090-9060-7F8888887F00");
            }
            #endregion

            // Newest first by DateSubmitted; for example, claims dated the 3rd, 1st and 7th show
            // as 7th, 3rd, 1st.
            ExpenseClaims = new ObservableCollection<ExpenseClaimDto>(dbExpenseClaimResults.OrderByDescending(exp => exp.DateSubmitted));

            return true;
        }

        /// <summary>
        /// Clear all details of an expense claim record.
        /// </summary>
        /// <param name="claim">Expense claim object</param>
        /// <returns>Task</returns>
        public async Task ClearClaimAsync(ExpenseClaimDto claim)
        {
            // Deletion is handed entirely to DataHelpers.DeleteClaimAsync; the ExpenseClaims
            // collection is not changed here, so callers reload it if needed.
            await DataHelpers.DeleteClaimAsync(claim);
        }

        /// <summary>
        /// Navigation to the Apple or Google Play Store page.
        /// </summary>
        /// <returns></returns>
        public bool OpenAppStorePage()
        {
            // Returns the helper's bool as is.
            return _nativeHelper.OpenAppStorePage();
        }

        /// <summary>
        /// Gets the build OS string of this device.
        /// </summary>
        /// <returns></returns>
        public string GetBuildOsString()
        {
            return _nativeHelper.GetBuildOsString();
        }
        #region Private Methods

        #region Cancel Request Methods

        /// <summary>
        /// Perform retrieval request for expense claims.
        /// </summary>
        /// <param name="criteria">Expense claim criteria</param>
        /// <returns></returns>
        private async Task<ServiceResult> PerformRetreivalRequestAsync(ExpenseCriteria criteria)
        {
            // The button is switched to Cancel with the red colour before anything else, so the
            // user can cancel while the request is pending.
            RetrievalInProgress = true;
            SearchButtonText = "Cancel";
            SearchButtonColor = ConstantColors.DalvinorRedColor;

            #region Support request cancellation

            // Manage UI features around cancelling a request.
            if (UserInitiatedCancel && _cancellationToken.IsCancellationRequested)
            {

                // This branch runs only when a cancel was already requested on the current token.
                // It restores the Search button, swaps in a fresh token for the next search, and
                // returns a cancelled result without calling the service.
                SearchButtonText = "Search";
                SearchButtonColor = ConstantColors.DalvinorBlueColor;
                RetrievalInProgress = false;

                // The field is re-read from CancelTokenSource after the reset, so
                // _cancellationToken always belongs to the source that is current at that point.
                ResetCancelTokenSource();
                _cancellationToken = CancelTokenSource.Token;

                return new ServiceResult
                {
                    Result = false,
                    Canceled = true,
                    ExpenseType = ServiceResult.ExpenseEnum.ExpenseClaim,
                    ValidationErrors = "The request was canceled. Please try again.",
                };
            }

            #endregion

            #region Perform regular retrieve fuctionality service call

            // Each normal search starts with a fresh token, so a cancel left over from an earlier
            // search does not stop this one.
            ResetCancelTokenSource();
            _cancellationToken = CancelTokenSource.Token;

            // The service result, including its own Canceled flag, is passed back unchanged.
            try
            {
                var result = await _expenseService.GetExpensesByCriteriaAsync(criteria, _cancellationToken);
                return result;
            }
            catch (Exception)
            {
                // Any exception, including one from cancellation, becomes a plain failure with
                // Canceled left false, so the caller shows this message rather than the timeout
                // text.
                return new ServiceResult
                {
                    Result = false,
                    ExpenseType = ServiceResult.ExpenseEnum.ExpenseClaim,
                    ValidationErrors = "An attempt to retrieve Expense Claims failed for unknown reasons."
                };
            }

            #endregion
        }

        #endregion

        #region Data Methods



        /// <summary>
        /// Process expense claim list.
        /// </summary>
        /// <param name="fullClaimsList">Expense claim list</param>
        /// <returns></returns>
        private async Task ProcessClaimsAsync(IEnumerable<ExpenseClaimDto> fullClaimsList)
        {
            // Working copy of the visible list. New claims are appended to it, and it becomes the
            // new ExpenseClaims at the end.
            var claimsList = ExpenseClaims.ToList();

            // Local claims under the same status filter as GetDbExpenseClaimsAsync, read once and
            // used to tell new claims from known ones by ExpenseClaimNumber.
            var historicalClaimsList = await App.ExpenseClaimRepo.GetAsync<ExpenseClaimDto>(exp => exp.Status != "Draft" &&
                                                                                                    exp.Status != "Pending Submission" &&
                                                                                                    exp.Status != "Submission Error");
            // Each claim is processed inside its own try, so one claim that throws is reported and
            // skipped while the rest are still saved.
            foreach (var fullExpenseClaim in fullClaimsList)
            {
                try
                {
                    // Matches on ExpenseClaimNumber only. If two local rows share a number, the
                    // first one found is the one updated.
                    var exsitingClaimDto = historicalClaimsList.FirstOrDefault(exp => exp.ExpenseClaimNumber == fullExpenseClaim.ExpenseClaimNumber);

                    // New claim path: the claim is shown and inserted, then every child row is
                    // inserted pointing at it.
                    if (exsitingClaimDto == null)
                    {
                        // Only new claims are added to the in-memory list. For known claims the
                        // list keeps the object ExpenseClaims already held, even though the
                        // database row is updated below.
                        claimsList.Add(fullExpenseClaim);

                        // The claim row is inserted before its children, because the children's
                        // foreign keys are read from fullExpenseClaim.Id after this insert.
                        await App.ExpenseClaimRepo.ExecuteSafeAsync(async () => await App.ExpenseClaimRepo.InsertAsync(fullExpenseClaim), "ProcessClaimsAsync");

                        // Claim-level comments are tied to the claim through ReferenceID. The
                        // daily allowance comments below use the same field but point at the
                        // allowance Id.
                        if (fullExpenseClaim.CommentDtos.IsNotNullOrEmpty())
                        {
                            foreach (var comment in fullExpenseClaim.CommentDtos)
                            {
                                comment.ReferenceID = fullExpenseClaim.Id;

                                await App.CommentRepo.ExecuteSafeAsync(async () => await App.CommentRepo.InsertAsync(comment), "ProcessClaimsAsync");
                            }
                        }

                        if (fullExpenseClaim.BusinessMealExpenseDtos.IsNotNullOrEmpty())
                        {
                            foreach (var business in fullExpenseClaim.BusinessMealExpenseDtos)
                            {
                                // Business meals and other expenses link through ExpenseClaimId
                                // rather than ReferenceID.
                                business.ExpenseClaimId = fullExpenseClaim.Id;

                                await
                                    App.BusinessMealExpenseRepo.ExecuteSafeAsync(
                                        async () => await App.BusinessMealExpenseRepo.InsertAsync(business), "ProcessClaimsAsync");
                            }
                        }

                        if (fullExpenseClaim.OtherExpenseDtos.IsNotNullOrEmpty())
                        {
                            foreach (var other in fullExpenseClaim.OtherExpenseDtos)
                            {
                                other.ExpenseClaimId = fullExpenseClaim.Id;

                                await App.OtherExpenseRepo.ExecuteSafeAsync(async () => await App.OtherExpenseRepo.InsertAsync(other), "ProcessClaimsAsync");
                            }
                        }

                        if (fullExpenseClaim.DailyAllowanceExpenseDtos.IsNotNullOrEmpty())
                        {
                            foreach (var allowance in fullExpenseClaim.DailyAllowanceExpenseDtos)
                            {
                                allowance.ExpenseClaimId = fullExpenseClaim.Id;

                                // SelectedDateDtos is stored as a JSON string in
                                // SerializedSelectedDateDtos, set before the insert so the stored
                                // row includes it.
                                if (allowance.SelectedDateDtos.IsNotNullOrEmpty())
                                    allowance.SerializedSelectedDateDtos = await Task.Run(() => JsonConvert.SerializeObject(allowance.SelectedDateDtos)).ConfigureAwait(false);

                                // The allowance is inserted before its comments, because their
                                // ReferenceID is read from allowance.Id afterwards.
                                await App.DailyAllowanceRepo.ExecuteSafeAsync(async () =>
                                    await
                                    App.DailyAllowanceRepo.InsertAsync(allowance), "ProcessClaimsAsync");

                                // An allowance has two comment lists, general and business-meal
                                // overlap. Both point at the allowance Id;
                                // GetFullExpenseClaimAsync tells them apart by CommentType.
                                if (allowance.ListCommentsDtos.IsNotNullOrEmpty())
                                {
                                    foreach (var comment in allowance.ListCommentsDtos)
                                    {
                                        comment.ReferenceID = allowance.Id;

                                        await App.CommentRepo.ExecuteSafeAsync(async () => await App.CommentRepo.InsertAsync(comment), "ProcessClaimsAsync");
                                    }
                                }

                                if (allowance.OverlapBusinessMealCommentsDtos.IsNotNullOrEmpty())
                                {
                                    foreach (var comment in allowance.OverlapBusinessMealCommentsDtos)
                                    {
                                        comment.ReferenceID = allowance.Id;

                                        await App.CommentRepo.ExecuteSafeAsync(async () => await App.CommentRepo.InsertAsync(comment), "ProcessClaimsAsync");
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Existing claim path: the server copy takes the local Id so UpdateAsync
                        // targets the existing row. It also keeps the local Signature, so a
                        // signature held on the device survives the update.
                        fullExpenseClaim.Id = exsitingClaimDto.Id;
                        fullExpenseClaim.Signature = exsitingClaimDto.Signature;

                        // The claim row is overwritten with the server's fields, except the Id and
                        // Signature copied above.
                        await App.ExpenseClaimRepo.ExecuteSafeAsync(async () => await App.ExpenseClaimRepo.UpdateAsync(fullExpenseClaim), "ProcessClaimsAsync");

                        #region BusinessMeals

                        // Child rows are looked up by the local claim Id, which now equals
                        // fullExpenseClaim.Id.
                        var existingBusinessMeals = await App.BusinessMealExpenseRepo.GetAsync<BusinessMealExpenseDto>(exp => exp.ExpenseClaimId == exsitingClaimDto.Id);
                        // When the local and server counts match and are non-zero, rows are paired
                        // by position and updated in place, keeping each local Id, ReceiptUris,
                        // PreApproval and AttachedDocUris. This relies on both lists coming back
                        // in the same order.
                        if (existingBusinessMeals.Count == fullExpenseClaim.BusinessMealExpenseDtos.Count && existingBusinessMeals.Count > 0)
                        {
                            for (int i = 0; i < existingBusinessMeals.Count; i++)
                            {
                                fullExpenseClaim.BusinessMealExpenseDtos[i].Id = existingBusinessMeals[i].Id;
                                fullExpenseClaim.BusinessMealExpenseDtos[i].ExpenseClaimId = fullExpenseClaim.Id;
                                fullExpenseClaim.BusinessMealExpenseDtos[i].ReceiptUris = existingBusinessMeals[i].ReceiptUris;
                                fullExpenseClaim.BusinessMealExpenseDtos[i].PreApproval = existingBusinessMeals[i].PreApproval;
                                fullExpenseClaim.BusinessMealExpenseDtos[i].AttachedDocUris = existingBusinessMeals[i].AttachedDocUris;

                                // Copies the loop counter so the lambda passed to ExecuteSafeAsync
                                // reads this iteration's index.
                                var index = i;
                                await App.BusinessMealExpenseRepo.ExecuteSafeAsync(async () => await App.BusinessMealExpenseRepo.UpdateAsync(fullExpenseClaim.BusinessMealExpenseDtos[index]), "ProcessClaimsAsync");
                            }
                        }
                        else
                        {
                            // Otherwise every local meal is deleted and the server's meals are
                            // inserted fresh. For example, 2 local against 3 from the server gives
                            // 2 deletes and 3 inserts, and local receipt and document links are
                            // not carried over.
                            if (existingBusinessMeals.IsNotNullOrEmpty())
                            {
                                foreach (var comment in existingBusinessMeals)
                                    await App.BusinessMealExpenseRepo.DeleteAsync(comment);
                            }

                            // When the server sends no meals, the claim ends with none locally
                            // after the deletes above.
                            if (fullExpenseClaim.BusinessMealExpenseDtos.IsNotNullOrEmpty())
                            {
                                foreach (var business in fullExpenseClaim.BusinessMealExpenseDtos)
                                {
                                    business.ExpenseClaimId = fullExpenseClaim.Id;
                                    await
                                        App.BusinessMealExpenseRepo.ExecuteSafeAsync(
                                            async () => await App.BusinessMealExpenseRepo.InsertAsync(business), "ProcessClaimsAsync");
                                }
                            }
                        }
                        #endregion

                        #region Others

                        // Other expenses follow the same rule as business meals: paired by
                        // position when the counts match and are non-zero, otherwise replaced.
                        // Here only ReceiptUris and AttachedDocUris are kept.
                        var existingOthers = await App.OtherExpenseRepo.GetAsync<OtherExpenseDto>(exp => exp.ExpenseClaimId == exsitingClaimDto.Id);

                        if (existingOthers.Count == fullExpenseClaim.OtherExpenseDtos.Count && existingOthers.Count > 0)
                        {

                            for (int i = 0; i < existingOthers.Count; i++)
                            {
                                fullExpenseClaim.OtherExpenseDtos[i].Id = existingOthers[i].Id;
                                fullExpenseClaim.OtherExpenseDtos[i].ExpenseClaimId = fullExpenseClaim.Id;
                                fullExpenseClaim.OtherExpenseDtos[i].ReceiptUris = existingOthers[i].ReceiptUris;
                                fullExpenseClaim.OtherExpenseDtos[i].AttachedDocUris = existingOthers[i].AttachedDocUris;

                                var index = i;
                                await App.OtherExpenseRepo.ExecuteSafeAsync(async () => await App.OtherExpenseRepo.UpdateAsync(fullExpenseClaim.OtherExpenseDtos[index]), "ProcessClaimsAsync");
                            }
                        }
                        else
                        {
                            if (existingOthers.IsNotNullOrEmpty())
                            {
                                foreach (var comment in existingOthers)
                                    await App.OtherExpenseRepo.DeleteAsync(comment);
                            }

                            if (fullExpenseClaim.OtherExpenseDtos.IsNotNullOrEmpty())
                            {
                                foreach (var other in fullExpenseClaim.OtherExpenseDtos)
                                {
                                    other.ExpenseClaimId = fullExpenseClaim.Id;
                                    await App.OtherExpenseRepo.ExecuteSafeAsync(
                                        async () => await App.OtherExpenseRepo.InsertAsync(other), "ProcessClaimsAsync");
                                }
                            }
                        }
                        #endregion

                        #region AllowanceDates

                        // Daily allowances are never paired. Each local allowance, and both kinds
                        // of comment attached to it, is deleted, and the server's allowances are
                        // inserted again.
                        var existingDailyAllowanceDates = await App.DailyAllowanceRepo.GetAsync<DailyAllowanceExpenseDto>(exp => exp.ExpenseClaimId == exsitingClaimDto.Id);
                        if (existingDailyAllowanceDates.IsNotNullOrEmpty())
                        {
                            foreach (var dea in existingDailyAllowanceDates)
                            {
                                #region Comments

                                // Comments typed "dea" hang off the allowance Id, so they must be
                                // removed before the allowance row, or they would be left pointing
                                // at a deleted Id.
                                var comments = await
                                    App.CommentRepo.GetAsync<CommentDto>(
                                        c => c.ReferenceID == dea.Id && c.CommentType == "dea");

                                if (comments.IsNotNullOrEmpty())
                                {
                                    foreach (var comment in comments)
                                        await App.CommentRepo.DeleteAsync(comment);
                                }

                                #endregion

                                #region Business Meals

                                // Overlap comments use the type "DEA Business Meal" and are
                                // cleared in the same way.
                                var bmComments =
                                    await
                                        App.CommentRepo.GetAsync<CommentDto>(
                                            x => x.ReferenceID == dea.Id && x.CommentType == "DEA Business Meal");

                                if (bmComments.IsNotNullOrEmpty())
                                {
                                    foreach (var comment in bmComments)
                                        await App.CommentRepo.DeleteAsync(comment);
                                }

                                #endregion

                                // The allowance row goes last, after both comment types have been
                                // removed.
                                await App.DailyAllowanceRepo.DeleteAsync(dea);
                            }
                        }

                        // Reinserting gives each allowance a new Id, which its comments then take
                        // as ReferenceID, the same order as in the new claim path.
                        if (fullExpenseClaim.DailyAllowanceExpenseDtos.IsNotNullOrEmpty())
                        {
                            foreach (var dea in fullExpenseClaim.DailyAllowanceExpenseDtos)
                            {
                                dea.ExpenseClaimId = fullExpenseClaim.Id;

                                // The selected dates are serialized again so the new row carries
                                // them.
                                if (dea.SelectedDateDtos.IsNotNullOrEmpty())
                                    dea.SerializedSelectedDateDtos = await Task.Run(() => JsonConvert.SerializeObject(dea.SelectedDateDtos)).ConfigureAwait(false);

                                await App.DailyAllowanceRepo.ExecuteSafeAsync(async () =>
                                    await
                                    App.DailyAllowanceRepo.InsertAsync(dea), "ProcessClaimsAsync");

                                if (dea.ListCommentsDtos.IsNotNullOrEmpty())
                                {
                                    foreach (var comment in dea.ListCommentsDtos)
                                    {
                                        comment.ReferenceID = dea.Id;

                                        await App.CommentRepo.ExecuteSafeAsync(async () => await App.CommentRepo.InsertAsync(comment), "ProcessClaimsAsync");
                                    }
                                }

                                if (dea.OverlapBusinessMealCommentsDtos.IsNotNullOrEmpty())
                                {
                                    foreach (var comment in dea.OverlapBusinessMealCommentsDtos)
                                    {
                                        comment.ReferenceID = dea.Id;

                                        await App.CommentRepo.ExecuteSafeAsync(async () => await App.CommentRepo.InsertAsync(comment), "ProcessClaimsAsync");
                                    }
                                }
                            }
                        }
                        #endregion

                        // Claim-level comments are matched by the local claim Id and the type
                        // "claim".
                        var existingComments = await App.CommentRepo.GetAsync<CommentDto>(exp => exp.ReferenceID == exsitingClaimDto.Id && exp.CommentType == "claim");

                        // With matching non-zero counts, each server comment takes the Id of the
                        // local comment at the same position and is updated. Otherwise all local
                        // ones are deleted and the server's are inserted.
                        if (existingComments.Count == fullExpenseClaim.CommentDtos.Count && existingComments.Count > 0)
                        {

                            for (int i = 0; i < existingComments.Count; i++)
                            {
                                fullExpenseClaim.CommentDtos[i].Id = existingComments[i].Id;
                                fullExpenseClaim.CommentDtos[i].ReferenceID = fullExpenseClaim.Id;

                                var index = i;
                                await App.CommentRepo.ExecuteSafeAsync(async () => await App.CommentRepo.UpdateAsync(fullExpenseClaim.CommentDtos[index]), "ProcessClaimsAsync");
                            }
                        }
                        else
                        {
                            // The deletes here, like the other deletes in this method, are not
                            // wrapped in ExecuteSafeAsync, so a failing delete falls through to
                            // the catch for the whole claim.
                            if (existingComments.IsNotNullOrEmpty())
                            {
                                foreach (var comment in existingComments)
                                    await App.CommentRepo.DeleteAsync(comment);
                            }

                            if (fullExpenseClaim.CommentDtos.IsNotNullOrEmpty())
                            {
                                foreach (var comment in fullExpenseClaim.CommentDtos)
                                {
                                    comment.ReferenceID = fullExpenseClaim.Id;
                                    await App.CommentRepo.ExecuteSafeAsync(
                                        async () => await App.CommentRepo.InsertAsync(comment), "ProcessClaimsAsync");
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // The alert names the claim by its FormattedCommitteeAmountHours value.
                    var errorMessage = "Error loading data for " + fullExpenseClaim.FormattedCommitteeAmountHours + ".";

                    try
                    {
                        // The alert is queued on the UI thread because this loop may be running on
                        // a thread pool thread after the earlier ConfigureAwait(false) calls.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await AlertService.DisplayAlert("Error", errorMessage, "OK");
                        });
                    }
                    catch (Exception)
                    {
                        //ignore
                    }
                    // The exception is still reported to App Center even if the alert could not be
                    // queued.
                    Crashes.TrackError(e);
                }
            }

            // A copy, so the count below can remove items without changing the caller's list.
            var fullClaimsListEx = new List<ExpenseClaimDto>(fullClaimsList);
            #region Remove Beta claims - or set their name to Test - depending if we are showing Beta claims

            // Beta handling matches GetDbExpenseClaimsAsync but works on the merged in-memory
            // list. Renamed objects are the ones already written to the database, so the "Test"
            // label is not saved by this step.
            if (App.IsBetaTestingActive)
            {
                claimsList.Where(x => x.PurposeOfExpense == "7F888888-7FFF-9090-9060-7F8888887F00")
                .ForEach(x =>
                {
                    x.PurposeOfExpense = "Test";
                    OnPropertyChanged("PurposeOfExpense");
                });
            }
            else
            {
                // Hidden claims are removed from the visible list only; they were still saved to
                // the database above.
                claimsList.RemoveAll(x => x.Status == "TEST" || x.PurposeOfExpense == "7F888888-7FFF-9090-9060-7F8888887F00");

                // The count comes from the server's list alone. For example, if 5 claims arrive
                // and 2 have Status "TEST", NumberOfBetaTestClaims is 2 and HasBetaTestClaims
                // becomes true. With beta testing on, neither property is touched.
                NumberOfBetaTestClaims = fullClaimsListEx.RemoveAll(x => x.Status == "TEST" || x.PurposeOfExpense == "7F888888-7FFF-9090-9060-7F8888887F00");

                // Determine whether we have any Beta Test claims so we can ask the user if they want to view or hide them on their claims list screen.
                HasBetaTestClaims = NumberOfBetaTestClaims > 0;
            }
            #endregion

            // One assignment replaces the visible list with new and known claims, newest
            // submission first.
            ExpenseClaims = new ObservableCollection<ExpenseClaimDto>(claimsList.OrderByDescending(exp => exp.DateSubmitted));
        }

        #endregion Private Methods

        #endregion

        /// <summary>
        /// IsBetaTestingActive reads App state and has no notification of its own, so each
        /// appearance raises one to refresh bindings.
        /// </summary>
        internal void OnAppearing()
        {
            OnPropertyChanged("IsBetaTestingActive");
           
        }


        #region Historical Expense Report Methods

        /// <summary>
        /// Fills the child collections of the given claim from the local repositories and returns
        /// the same object, so the caller's instance is changed in place.
        /// </summary>
        public async Task<ExpenseClaimDto> GetFullExpenseClaimAsync(ExpenseClaimDto claim)
        {
            // Each collection is replaced by what the local store holds for claim.Id, so anything
            // previously set on these properties is discarded.
            claim.BusinessMealExpenseDtos = await App.BusinessMealExpenseRepo.GetAsync<BusinessMealExpenseDto>(x => x.ExpenseClaimId == claim.Id);
            claim.OtherExpenseDtos = await App.OtherExpenseRepo.GetAsync<OtherExpenseDto>(x => x.ExpenseClaimId == claim.Id);
            claim.DailyAllowanceExpenseDtos = await App.DailyAllowanceRepo.GetAsync<DailyAllowanceExpenseDto>(x => x.ExpenseClaimId == claim.Id);
            // Only comments typed "claim" belong to the claim itself; allowance comments are
            // loaded per allowance below.
            claim.CommentDtos = await App.CommentRepo.GetAsync<CommentDto>(x => x.ReferenceID == claim.Id && x.CommentType == "claim");

            // Added to support the display of DEA Business Meal Overlaps as comments related to a DEA.

            if (claim.DailyAllowanceExpenseDtos != null)
            {
                // Each allowance gets its general "dea" comments and its "DEA Business Meal"
                // overlap comments as two separate lists, the same split ProcessClaimsAsync uses
                // when saving.
                foreach (var dea in claim.DailyAllowanceExpenseDtos)
                {
                    dea.ListCommentsDtos = await App.CommentRepo.GetAsync<CommentDto>(x => x.ReferenceID == dea.Id && x.CommentType == "dea");

                    dea.OverlapBusinessMealCommentsDtos = await App.CommentRepo.GetAsync<CommentDto>(x => x.ReferenceID == dea.Id && x.CommentType == "DEA Business Meal");
                }

            }

            // The returned object is the same instance passed in, now with every child list
            // loaded.
            return claim;

        }

        #endregion
    }
}
