/*
 * Code-behind for the expense dashboard page, which lists claims and related items of several DTO
 * kinds wrapped in ExpenseDashItem and lets the user open, delete or filter them. The constructor
 * shows a busy popup, and OnAppearing dismisses it after loading the account, refreshing the
 * collection and offering an app update. The picker, deletions and the refresh message all reload
 * through RefreshCollectionAsync with the current claim view mode, so each one shows the filter
 * last picked. ValidateAccountPassword is called after loads, but it does its background
 * credential check only once per app run because of a static App flag.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
// ReSharper disable RedundantArgumentDefaultValue

namespace DALVINOR.MAP.Pages.ExpensePages {
    public partial class ExpenseDashboard {
        /// <summary>
        /// Read in OnAppearing to decide whether to offer the update alert; OnAppearing always sets
        /// it back to false before it returns.
        /// </summary>
        private bool _skipVersionCheck = false;
        private readonly ExpenseDashboardViewModel _viewModel;
        private readonly AccountCheckPinCodeViewModel _accountCheckPinCodeViewModel;
        /// <summary>
        /// Index of the claim type shown, cast to ExpenseDashboardViewModel.ExpenseClaimTypes on
        /// every refresh; it stays 0 until the picker changes it.
        /// </summary>
        private int _claimViewMode;

        /// <summary>
        /// Used only by ValidateAccountPassword; it comes from the constructor so a different
        /// IAuthService can be passed in.
        /// </summary>
        private IAuthService AuthServices { get; set; }

        /// <summary>
        /// Parameterless constructor that creates the default view models and authentication service.
        /// </summary>
        public ExpenseDashboard() : this(new ExpenseDashboardViewModel(), new AccountCheckPinCodeViewModel(), new AuthService()) { }

        /// <summary>
        /// Creates the expense dashboard with the given view models and authentication service.
        /// </summary>
        public ExpenseDashboard(ExpenseDashboardViewModel expDashViewModel, AccountCheckPinCodeViewModel checkPinViewModel, IAuthService authService) {
            this._viewModel = expDashViewModel;
            this._accountCheckPinCodeViewModel = checkPinViewModel;
            // The binding context is set before InitializeComponent so that XAML bindings resolve
            // against this view model as soon as they are created.
            BindingContext = this._viewModel;
            AuthServices = authService;

            InitializeComponent();

            // The navigation bar is colored only when the app-wide navigation page already exists;
            // otherwise this step is skipped without error.
            if (App.AppNavPage != null) {
                App.AppNavPage.BarBackgroundColor = ConstantColors.DalvinorBlueColor;
                App.AppNavPage.BarTextColor = Color.White;
            }

            // Instance level messaging is used to avoid this page's initialization every time the page is opened.
            MessagingCenter.Unsubscribe<string>(this, "ExpenseDashboardRefreshCollection");
            // The string payload is ignored; any message on this key reloads with the current view
            // mode and then runs the one-time password check.
            MessagingCenter.Subscribe<string>(this, "ExpenseDashboardRefreshCollection", async pointlessString => {
                Device.BeginInvokeOnMainThread(() => {
                    ActivityPopup.ShowIndicatorPopup();
                });
                await this._viewModel.RefreshCollectionAsync((ExpenseDashboardViewModel.ExpenseClaimTypes)this._claimViewMode);
                ValidateAccountPassword();
                Device.BeginInvokeOnMainThread(() => {
                    ActivityPopup.DismissPopup();
                });
            });

            // The image placeholder toolbar item is added on non-Android platforms only.
            if (!App.IsAndroid) {
                ToolbarItems.Add(new ToolbarItem {Text = "DalvinorImage", Priority = 1, Order = ToolbarItemOrder.Default});
            }

            ToolbarItems.Add(new ToolbarItem {
                Text = "Settings",
                IconImageSource = new FontImageSource {Glyph = "\uE5D4", FontFamily = "MaterialIconsRound"},
                Command = new Command(async () => {
                    // DisplayAction sheet returns the chosen button text, and "Cancel" for the
                    // cancel button, which the switch below matches by exact string.
                    var selectionHelpOption = await DisplayActionSheet("Expense Dashboard Menu",
                                                                       "Cancel",
                                                                       null,
                                                                       "Settings",
                                                                       "Feedback");
                    switch (selectionHelpOption) {
                        case "Feedback":
                            await SendFeedbackAsync();
                            break;
                        case "Settings":
                            var applicationSettings = new ApplicationSettingsTabbedPage();
                            await Navigation.PushAsync(applicationSettings);
                            // The page is pushed first and only then switched to its expense
                            // profile settings.
                            applicationSettings.ToExpenseProfileSettings();
                            break;
                        case "Cancel":
                            break;
                    }
                })
            });

            // This popup stays up until OnAppearing has loaded data and dismisses it, so the first
            // load shows a busy indicator.
            Device.BeginInvokeOnMainThread(() => {
                ActivityPopup.ShowIndicatorPopup();
            });
        }

        protected override async void OnAppearing() {
            base.OnAppearing();
            // Only the first Account record is used; with none, an exception is thrown before any
            // data is loaded.
            this._viewModel.OnAppearing();

            var accountList = await App.AccountRepo.AllAsync();
            var account = accountList.FirstOrDefault();
            if (account == null) { throw new NullReferenceException("\nIn ExpenseDashboard.OnAppearing() - Unable to find an existing Account record in the DB.\n"); }
            // The employee number is stored app-wide before the refresh, so the load can use it.
            App.EmployeeNumber = account.EmployeeNumber;

            await _viewModel.RefreshCollectionAsync((ExpenseDashboardViewModel.ExpenseClaimTypes)_claimViewMode);
            ValidateAccountPassword();

            // Hide the popup after data is loaded and display an alert if an app update is highly recommended.
            var doesAppNeedUpdate = !this._skipVersionCheck && App.DoesAppNeedUpdate;
            // A true result means the user pressed the store button; "Later" sets it back to false
            // and skips opening the store.
            if (doesAppNeedUpdate) { doesAppNeedUpdate = await DisplayAlert("ERROR", "The DALVINOR Expense app is out of date. Please update this app in order to submit your expenses.", "To " + (App.IsAndroid ? "Google Play Store" : "App Store"), "Later"); }
            if (doesAppNeedUpdate) {
                // The app-wide SkipPinCheck flag is set just before the store page is opened.
                App.SkipPinCheck = true;
                this._skipVersionCheck = true;
                await Task.Delay(200);
                // OpenAppStorePage reports failure by returning false, which shows the store error
                // message.
                if (!this._viewModel.OpenAppStorePage()) { await DisplayAlert("ERROR", ConstantMessages.AppStoreOpenError, "OK"); }
            }
            
            // Set this value to false because otherwise the app will never check for a new version.
            this._skipVersionCheck = false;

            Device.BeginInvokeOnMainThread(() => {
                ActivityPopup.DismissPopup();
            });
        }

        /// <summary>
        /// The popup is dismissed on leaving the page, so an indicator shown during a load does not
        /// stay over the next page.
        /// </summary>
        protected override void OnDisappearing() {
            base.OnDisappearing();

            Device.BeginInvokeOnMainThread(() => {
                ActivityPopup.DismissPopup();
            });
        }

        private async void OnClaimTypePickerSelectedIndexChanged(object sender, EventArgs eventArgs) {
            // Set the claim type value for refreshes, defaulting to expense claims when nothing is selected.
            _claimViewMode = this._viewModel.SelectedClaimTypeIndex == -1 ? 1 : this._viewModel.SelectedClaimTypeIndex;
            Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowIndicatorPopup(); });
            await this._viewModel.RefreshCollectionAsync((ExpenseDashboardViewModel.ExpenseClaimTypes)this._claimViewMode);
            Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
        }

        /// <summary>
        /// Handles a delete menu item, whose CommandParameter must be the ExpenseDashItem; storage
        /// write permission is required before any item kind can be deleted.
        /// </summary>
        private async void OnDelete(object sender, EventArgs args) {
            var grantedPermission = false;
            try { grantedPermission = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Xamarin.Essentials.Permissions.StorageWrite>(); }
            catch (Exception ex) { await DisplayAlert("ERROR", ex.GetInnerExceptionsForDebugOrQa("An exception occurred while checking for or asking for storage permissions.", "Try again and contact the IT Help Desk if the problem persists."), "OK"); }
            // If the permission check throws, the error is shown and grantedPermission stays
            // false, so nothing is deleted.
            if (!grantedPermission) { return; }

            await Task.Delay(200);
            // The sender is cast to MenuItem and would throw for any other sender; a parameter
            // that is not an ExpenseDashItem ends the method without a refresh.
            if (!(((MenuItem)sender).CommandParameter is ExpenseDashItem dashItem)) return;

            switch (dashItem.OriginalItem) {
                case ExpenseClaimDto claim: {
                    // Pending claims are blocked while offline submission is running; claims with
                    // any other status can be deleted at any time.
                    if (claim.Status == "Pending Submission" && App.OfflineSubmissionInProgress) {
                        await DisplayAlert("ALERT", "Offline submissions are in progress. No actions can be performed on this claim until after offline submissions are completed.", "OK");
                        return;
                    }

                    // Only the two claim kinds ask for confirmation; rejected items, amount edits
                    // and rejected claims are deleted at once.
                    if (!await DisplayAlert("INFO", "Are you sure that you want to delete the claim?", "Yes", "No")) { return; }
                    Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowIndicatorPopup(); });
                    await _viewModel.DeleteClaimAsync(claim);
                    break;
                }
                case DailyAllowanceExpenseDto deaClaim: {
                    if (!await DisplayAlert("INFO", "Are you sure that you want to delete the claim?", "Yes", "No")) { return; }
                    Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowIndicatorPopup(); });
                    await _viewModel.DeleteClaimAsync(deaClaim);
                    break;
                }
                case RejectItemDto rejectedItem: {
                    Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowIndicatorPopup(); });
                    // These delete methods return false on failure and may fill ValidationErrors,
                    // which is shown if it is not empty and replaced by a generic message
                    // otherwise.
                    var deleteResult = await _viewModel.DeleteDbRejectedItemsAsync(rejectedItem);
                    if (!deleteResult) {
                        var alertMessage = string.IsNullOrEmpty(_viewModel.ValidationErrors) ? "Deletion of the Rejected Item failed for unknown reasons." : _viewModel.ValidationErrors;
                        await DisplayAlert("ALERT", alertMessage, "OK");
                    }
                    break;
                }
                case AmountEditItemDto amountEditItem: {
                    Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowIndicatorPopup(); });
                    var deleteResult = await _viewModel.DeleteDbAmountEditItemAsync(amountEditItem);
                    if (!deleteResult) {
                        var alertMessage = string.IsNullOrEmpty(_viewModel.ValidationErrors) ? "Deletion of the Amount Edit Item failed for unknown reasons." : _viewModel.ValidationErrors;
                        await DisplayAlert("ALERT", alertMessage, "OK");
                    }
                    break;
                }
                case RejectClaimDto rejectedClaim: {
                    Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowIndicatorPopup(); });
                    var deleteResult = await _viewModel.DeleteDbRejectedClaimsAsync(rejectedClaim);
                    if (!deleteResult) {
                        var alertMessage = string.IsNullOrEmpty(_viewModel.ValidationErrors) ? "Deletion of the Rejected Claim failed for unknown reasons." : _viewModel.ValidationErrors;
                        await DisplayAlert("ALERT", alertMessage, "OK");
                    }
                    break;
                }
            }

            // Refresh the entire collection to avoid having to deal with indexes and to ensure the DB record is reflected properly (like other Ids).
            await _viewModel.RefreshCollectionAsync((ExpenseDashboardViewModel.ExpenseClaimTypes)_claimViewMode);
            Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
        }

        /// <summary>
        /// A pending-submission claim can only be deleted; every other item kind opens its detail
        /// page.
        /// </summary>
        private async void OnListViewTextCellTapped(ViewCell viewCell) {
            if (!(viewCell.BindingContext is ExpenseDashItem expenseItem)) { return; }

            switch (expenseItem.OriginalItem) {
                case ExpenseClaimDto claim: {
                    // The status is read from the wrapper item, not from the claim DTO.
                    if (expenseItem.Status != "Pending Submission") { await NavigateToExpenseDetailAsync((ExpenseClaimDto)expenseItem.OriginalItem); break; }
                    if (App.OfflineSubmissionInProgress) {
                        await DisplayAlert("ALERT", "Offline submissions are in progress. No actions can be performed on this claim until after offline submissions are completed.", "OK");
                        return;
                    }

                    // Two dialogs are needed to delete: the first offers deletion as the only
                    // action, and the second confirms it.
                    var isDeleteClaimClicked = await DisplayAlert("INFO", "This claim will be submitted when a valid connection is detected. Deleting the claim is the only available option.", "Delete Pending Claim", "Cancel");
                    if (!isDeleteClaimClicked) { return; }

                    if (!await DisplayAlert("INFO", "Are you sure that you want to delete the claim?", "Yes", "No")) { return; }
                    await Task.Delay(200);
                    var grantedPermission = false;
                    try { grantedPermission = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Xamarin.Essentials.Permissions.StorageWrite>(); }
                    catch (Exception ex) { await DisplayAlert("ERROR", ex.GetInnerExceptionsForDebugOrQa("An exception occurred while checking for or asking for storage permissions before deleting pending claim.", "Try again and contact the IT Help Desk if the problem persists."), "OK"); }
                    if (!grantedPermission) { return; }

                    await Task.Delay(200);
                    // Offline submission is checked again here because it may have started while
                    // the confirm and permission dialogs were open.
                    if (App.OfflineSubmissionInProgress) {
                        await DisplayAlert("ALERT", "Offline submissions are in progress. No actions can be performed on this claim until after offline submissions are completed.", "OK");
                        return;
                    }

                    Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowIndicatorPopup(); });
                    await _viewModel.DeleteClaimAsync(claim);
                    // After deletion the list is reloaded, and the method returns before the
                    // deselect line below.
                    await _viewModel.RefreshCollectionAsync((ExpenseDashboardViewModel.ExpenseClaimTypes)_claimViewMode);
                    Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
                    return;
                }
                case DailyAllowanceExpenseDto deaClaim:
                    await NavigateToDeaDetailAsync((DailyAllowanceExpenseDto)expenseItem.OriginalItem);
                    break;
                case RejectItemDto rejectedItem:
                    await NavigateToRejectedItemDetailAsync((RejectItemDto)expenseItem.OriginalItem);
                    break;
                case AmountEditItemDto amountEditItem:
                    await NavigateToAmountEditItemDetailAsync((AmountEditItemDto)expenseItem.OriginalItem);
                    break;
                case RejectClaimDto rejectClaim:
                    await NavigateToRejectedClaimDetailAsync((RejectClaimDto)expenseItem.OriginalItem);
                    break;
            }

            // This is used to manually deselect the item.
            ExpenseClaimListView.SelectedItem = null;
        }

        /// <summary>
        /// The cell is tinted at once, and a background task puts the default color back after 300
        /// ms; handling the tap starts right away without waiting for it.
        /// </summary>
        private void OnCellTapped(object sender, EventArgs e) {
            var cell = (ViewCell)sender;
            cell.View.BackgroundColor = ConstantColors.HeaderColor;
            Task.Run(async () => {
                await Task.Delay(300);

                // Only allow UI changes on the main thread.
                Device.BeginInvokeOnMainThread(() => {
                    cell.View.BackgroundColor = Color.Default;
                });
            });
            // OnListViewTextCellTapped is async void, so this call returns at its first await and
            // its exceptions do not reach this handler.
            OnListViewTextCellTapped(cell);
        }

        private async void OnHistoricalButtonClicked(object sender, EventArgs e) { await Navigation.PushAsync(new HistoricalExpenseDashboard(), false); }

        private async Task SendFeedbackAsync() {
            // Returns quietly if the user declines; the mail body is the build and OS string from
            // the view model.
            if (!await DisplayAlert("INFO", "Are you sure that you want to send a feedback email to DALVINOR?", "Yes", "No")) { return; }
            await Task.Delay(200);
            // SendEmail reports failure by returning false, which shows the error alert.
            if (!NetworkHelper.SendEmail("DALVINOR Expense Feedback", _viewModel.GetBuildOsString(), false, "mobile-feedback@expense-app.example")) {
                await DisplayAlert("ERROR", "This device seems to be unable to send emails at this time or an error occurred.", "OK");
            }
        }

        private async Task NavigateToExpenseDetailAsync(ExpenseClaimDto claim = null) { await Navigation.PushAsync(new ExpenseClaimPage(claim)); }
        /// <summary>
        /// Every navigation helper defaults its DTO to null and passes it to the new page's
        /// constructor; this one also passes fixed literal arguments.
        /// </summary>
        private async Task NavigateToDeaDetailAsync(DailyAllowanceExpenseDto claim = null) { await Navigation.PushAsync(new DailyAllowanceExpensePage(0, null, claim, false, true)); }
        private async Task NavigateToRejectedItemDetailAsync(RejectItemDto rejectedItem = null) { await Navigation.PushAsync(new RejectItemsPage(rejectedItem)); }
        private async Task NavigateToAmountEditItemDetailAsync(AmountEditItemDto amountEditItem = null) { await Navigation.PushAsync(new AmountEditItemsPage(amountEditItem)); }
        private async Task NavigateToRejectedClaimDetailAsync(RejectClaimDto rejectedClaim = null) { await Navigation.PushAsync(new RejectClaimsPage(rejectedClaim)); }

        private void ValidateAccountPassword() {
            // This is only required for the first time the app is loading
            if (App.HasAccountBeenValidatedAtStartup) { return; }
            App.HasAccountBeenValidatedAtStartup = true;

            Task.Run(async () => {
                // With no stored account for App.AccountId, nothing is checked and no prompt
                // appears.
                var account = await App.AccountRepo.GetAsync(App.AccountId);
                var validationResult = "invalid";
                if (account != null) {
                    // The token cancels the validation request after
                    // ConstantNetworkSettings.RequestTimeout.
                    using (var cts = new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout)) {
                        // Creating a new CookieContainer will help this check from interfering with other calls for the Authentication.
                        var cookie = new System.Net.CookieContainer();
                        validationResult = await AuthServices.IsDalvinorAccountValidAsync(cts.Token, account.EmployeeNumber, account.DalvinorPassword, cookie);
                    }
                    // Any non-empty result from IsDalvinorAccountValidAsync is taken as a changed
                    // password and brings up the prompt; an empty or null result shows nothing.
                    if (!string.IsNullOrEmpty(validationResult)) {
                        // This runs on a background thread, so the alert and navigation are sent
                        // to the main thread.
                        Device.BeginInvokeOnMainThread(async () => {
                            const string message = "Password has been changed on DALVINOR's Website. " +
                                                   "Would you like to update your password in settings?";
                            if (await DisplayAlert("Alert", message, "Update Password", "Cancel")) {
                                var applicationSettings = new ApplicationSettingsTabbedPage();
                                // Here the second tab is selected before the push, unlike the menu
                                // path, which pushes first and then switches pages.
                                applicationSettings.CurrentPage = applicationSettings.Children[1];
                                await Navigation.PushAsync(applicationSettings);
                            }
                        });
                    }
                }
            });
        }
    }
}
