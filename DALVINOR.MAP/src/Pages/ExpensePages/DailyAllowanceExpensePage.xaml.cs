/*
 * Lets a user build a one-month daily allowance (DEA) expense by picking calendar dates, giving
 * each date a cost center and details through full-page modal popups, saving it, and, in
 * cost-center mode, submitting the claim with a signature. Calendar and list events feed the view
 * model, which holds the processed and selected date collections, while the page decides which
 * modal content the base class builds and shows it through ActivityPopup. A cost-center tap stores
 * a pending location and cost-center choice in the temp fields. The next single-date selection or
 * multi-date Done passes that choice on, and a single selection clears it afterwards.
 * SaveExpenseAsync is shared by the toolbar Save, OnDisappearing and claim submission, and uses
 * SaveInProgress to refuse a second save while one is running.
 */
using Acr.UserDialogs;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DailyAllowanceExpensePage : BaseCreateEditExpensePage
    {
        /// <summary>
        /// Also the page's BindingContext. Dates, cost centers, validation state and save logic all
        /// live here, and the page only routes events and popups to it.
        /// </summary>
        private readonly Data.ViewModels.ExpenseViewModels.DailyAllowanceExpenseViewModel _viewModel;
        /// <summary>
        /// Together with the three fields below, holds a pending cost-center choice made in
        /// OnCostCenterTappedAsync. MinValue, Unselected and null mean nothing is pending.
        /// </summary>
        private DateTime _tempDateSave = DateTime.MinValue;
        private Framework.DeaLocationType _tempLocationTypeSave = Framework.DeaLocationType.Unselected;
        private string _tempLocationValueSave = null;
        private string _tempCostCenterNodeIdSave = null;

        /// <summary>
        /// While true, OnCalendarMonthChanged ignores month changes entirely.
        /// </summary>
        private bool _preventEvents = true;

        /// <summary>
        /// Loaded from the repository during claim submission and handed to the view model just
        /// before the signature modal opens.
        /// </summary>
        private Data.Models.ExpenseModels.ExpenseProfile _profile;

        /// <summary>
        /// Set before this page navigates to another page that takes its place or follows a save,
        /// so OnDisappearing does not run a second save.
        /// </summary>
        private bool _skipAutoSave;

        /// <summary>
        /// Toggled by OnMultidateSelectClicked. While true, date taps are only collected into
        /// _selectedDates and month changes are refused.
        /// </summary>
        private bool _multiDateSelect;
        /// <summary>
        /// Records whether the date modal opened last was the multi-date one (true) or the
        /// single-date one (false).
        /// </summary>
        private bool _multiDateSelectedModal;

        /// <summary>
        /// Dates tapped in multi-date mode that passed ValidateDateSelectionAsync. They are
        /// processed together when Done is clicked.
        /// </summary>
        private List<DateTime> _selectedDates;

        /// <summary>
        /// Opens an empty, new expense with the given cost-center mode.
        /// </summary>
        public DailyAllowanceExpensePage(bool pickCostCenters) 
            : this(0, null, null, false, pickCostCenters)
        {
        }

        /// <summary>
        /// A call with exactly four arguments binds here rather than to the five-parameter
        /// constructor, so these callers get pickCostCenters false even though that constructor
        /// defaults it to true.
        /// </summary>
        public DailyAllowanceExpensePage(int expenseClaimId = 0, DateTime? startDate = null, Data.Models.ExpenseModels.DailyAllowanceExpenseDto currentDailyAllowanceExpense = null, bool expenseIsEdited = false) 
            : this(expenseClaimId, startDate, currentDailyAllowanceExpense, expenseIsEdited, false) { }

        public DailyAllowanceExpensePage(int expenseClaimId = 0, DateTime? startDate = null, Data.Models.ExpenseModels.DailyAllowanceExpenseDto currentDailyAllowanceExpense = null, bool expenseIsEdited = false, bool pickCostCenters = true)
        {
            // The view model is created before InitializeComponent so the XAML bindings resolve
            // against it. A missing start date falls back to the current date and time.
            BindingContext = _viewModel = new Data.ViewModels.ExpenseViewModels.DailyAllowanceExpenseViewModel(expenseClaimId, startDate ?? DateTime.Now, pickCostCenters, currentDailyAllowanceExpense);
            if (pickCostCenters)
            {
                // In cost-center mode, the comments field is presented as the claim's purpose.
                _viewModel.CommentsLabel = "Purpose";
            }

            // Controls such as ActivityPopup and SubmitClaimButton exist only after this call, so
            // every use of them comes after it.
            InitializeComponent();

            // Gives the base page the popup used to show the spinner and the modal content views.
            ActivityPopupItem = ActivityPopup;

            SaveInProgress = false;

            _multiDateSelect = false;
            _multiDateSelectedModal = false;
            _selectedDates = new List<DateTime>();

            // Wires up the base-class modal actions. Every later Create...ModalAction call uses
            // ?., so a missing action only skips building that modal's content.
            AssignModalActions();

            ToolbarItems.Add(new ToolbarItem()
            {
                Text = "Save",
                Command = new Command(async () =>
                {
                    // SaveExpenseAsync has already shown its own alert or redirected when it
                    // returns false, so the page just stays open.
                    if(!await SaveExpenseAsync()) { return; }

                    App.SuccessToastConfig.Message = "The expense has been saved successfully.";
                    Helpers.UserDialogsInstance.Instance.Toast(App.SuccessToastConfig);
                    // Popping raises OnDisappearing, which saves once more unless _skipAutoSave
                    // was set.
                    await Navigation.PopAsync();
                })
            });

            _viewModel.ExpenseIsEdited = expenseIsEdited;

            if(pickCostCenters)
            {
                // Claim submission is offered only in cost-center mode.
                SubmitClaimButton.IsVisible = true;
            }
        }

        /// <summary>
        /// Awaited first by OnAppearing (.4), so base.OnAppearing runs only after the edit window
        /// alert is closed. Admins skip the check.
        /// </summary>
        private async Task OnAppearingEditWindowCheckAsync()
        {
            // The edit window check and its alert run only for non-admins.
            if (!_viewModel.IsAdmin)
            {
                var daEditWindowResult = await _viewModel.DailyAllowanceEditWindowCheckAsync();

                if (daEditWindowResult.ShowAlert)
                {
                    await DisplayAlert("ALERT", daEditWindowResult.AlertMessage, "OK");
                }
            }

            // Runs after any alert has been dismissed.
            base.OnAppearing();
        }

        protected override async void OnDisappearing()
        {
            // Every departure from the page saves automatically, with the same validation prompts
            // as a manual save, unless a navigation path set _skipAutoSave first.
            if(!_skipAutoSave)
            {
                await SaveExpenseAsync();
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// Comment width is 200 when the page is portrait or square and 350 when it is landscape.
        /// For example, 400x800 gives 200 and 800x400 gives 350.
        /// </summary>
        void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            // Will work for orientation changes and continuous splitscreen size changes. Will only trigger if it actually changes.
            _viewModel.CommentWidthRequest = Width <= Height ? 200 : 350;
            // The submit button and its container are stretched to cover the whole page.
            SubmitClaimButton.WidthRequest = this.Width;
            SubmitClaimStackLayout.HeightRequest = this.Height;
        }

        /// <summary>
        /// Handles the view model's outcome after processed dates change, and is the point where
        /// the spinner from date processing is closed.
        /// </summary>
        private void OnProcessedDatesChanged(object sender, Outcomes outcome)
        {
            // A reset or failure drops any pending cost-center choice so it cannot attach to a
            // later selection.
            if (outcome == Outcomes.Reset || outcome == Outcomes.Failure)
            {
                _tempLocationTypeSave = Framework.DeaLocationType.Unselected;
                _tempLocationValueSave = null;
                _tempCostCenterNodeIdSave = null;
                _tempDateSave = DateTime.MinValue;
            }

            // On a validation error the popup is left as it is. Every other outcome closes it.
            if(outcome != Outcomes.ValidationError)
            {
                Device.BeginInvokeOnMainThread(() => 
                {
                    ActivityPopup.DismissPopup();
                });
            }
        }

        private async void OnCalendarMonthChanged(object sender, DateTime e)
        {
            // Returns at once while the flag set in the constructor is still true.
            if(_preventEvents) { return; }

            // Multi-date mode must be ended first. The calendar is moved back to the month it
            // showed before.
            if(_multiDateSelect)
            {
                await DisplayAlert("WARNING", "You must click the Done button to disable multi date selection mode first.", "OK");
                _viewModel.DisplayedMonthYear = _viewModel.PreviouslySelectedMonthYear;
                return;
            }

            // The user is asked to confirm only if dates have already been processed. With none,
            // the month change is accepted without a prompt.
            var areAnyDatesSaved = _viewModel.ProcessedDates.IsNotNullOrEmpty();
            var isUserSure = areAnyDatesSaved ? await DisplayAlert("WARNING", "Changing months will erase all selected dates from this month. Do you want to continue?", "Continue", "Cancel") : true;

            if (!isUserSure)
            {
                // If the user cancels, the calendar returns to the previous month and the dates
                // are kept.
                _viewModel.DisplayedMonthYear = _viewModel.PreviouslySelectedMonthYear;
            }
            else
            {
                // The new month becomes the baseline for any later revert before the old month's
                // dates are cleared.
                _viewModel.PreviouslySelectedMonthYear = _viewModel.DisplayedMonthYear;

                _viewModel.ClearProcessedDates();
            }
        }

        /// <summary>
        /// Stores the tapped date and its location and cost center as pending, then opens the
        /// cost-center list modal. The stored values are read by the next OnDateSelected or by
        /// multi-date Done.
        /// </summary>
        private async Task OnCostCenterTappedAsync(DateTime date, Framework.DeaLocationType locationType, string locationValue = null, string selectedCostCenterNodeId = null)
        {
            Device.BeginInvokeOnMainThread(() => 
            {
                ActivityPopup.ShowIndicatorPopup();
            });

            // Only the day part is kept.
            _tempDateSave = date.Date;
            _tempLocationTypeSave = locationType;
            _tempLocationValueSave = locationValue;
            _tempCostCenterNodeIdSave = selectedCostCenterNodeId;

            // If cost centers cannot be loaded, the spinner is closed and no modal opens, but the
            // pending values stay set until a later selection or reset clears them.
            var hasCostCenterReturned = await _viewModel.GetCostCentersAsync();
            if(!hasCostCenterReturned)
            {
                Device.BeginInvokeOnMainThread(() => 
                {
                    ActivityPopup.DismissPopup();
                });
                return;
            }

            // Builds the list content and records which modal type is visible before it is shown.
            CreateCommitteeDeptOtherModalAction?.Invoke();
            VisibleModalViewType = ModalViewType.CommitteeDeptOtherList;

            Device.BeginInvokeOnMainThread(() =>
            {
                // Replaces the spinner with the modal, sized to the page's current width and
                // height.
                ActivityPopup.DismissPopup();
                ActivityPopup.ShowCustomPopup(CurrentCustomModalContentView, Constraint.Constant(0), Constraint.Constant(0), 
                    Constraint.Constant(Width), Constraint.Constant(Height));
            });
        }


        // This method also handles Cost Center changes from the CalendarView
        private async void OnDateSelected(object sender, DateTime dateTimeEventArgs)
        {
            // Single-date mode opens the details modal right away for the tapped date.
            if (!_multiDateSelect)
            {
                try
                {
                    // A one-element list wrapping the tapped date. It becomes the modal's working
                    // set and then SelectedDate.
                    var tempSelectedDates = new List<Data.Models.ExpenseModels.DailyAllowanceExpenseDateDto>()
                    {
                        new Data.Models.ExpenseModels.DailyAllowanceExpenseDateDto()
                        {
                            Date = dateTimeEventArgs
                        }
                    };

                    // Passes the pending cost-center choice, which is empty unless a cost center
                    // was just tapped. The result says whether the date lies in a valid range.
                    var validRange = await _viewModel.HandleDateSelected(dateTimeEventArgs, _tempLocationTypeSave, _tempLocationValueSave, _tempCostCenterNodeIdSave);

                    if (validRange)
                    {
                        _multiDateSelectedModal = false;
                        _viewModel.TempSelectedDates = tempSelectedDates;
                        // A new single date starts with the overlapping business meal flag
                        // cleared.
                        _viewModel.IsOverlappedBusinessMeal = false;
                        CreateDeaDateSelectedModalAction?.Invoke();

                        Device.BeginInvokeOnMainThread(() => 
                        {
                            ActivityPopup.ShowCustomPopup(CurrentCustomModalContentView, Constraint.Constant(0), Constraint.Constant(0),
                                    Constraint.Constant(Width), Constraint.Constant(Height));
                        });
                    }

                    // Runs whether or not the range was valid, so SelectedDate always ends up as
                    // the bare tapped date.
                    _viewModel.SelectedDate = tempSelectedDates.FirstOrDefault();
                }
                catch (Exception expt)
                {
                    // Exceptions from processing are shown to the user instead of escaping this
                    // async void handler.
                    await DisplayAlert("ERROR", expt.Message, "OK");
                }
                finally
                {
                    // Clears the pending choice so it applies to exactly one selection.
                    // _tempDateSave is not reset here.
                    _tempLocationTypeSave = Framework.DeaLocationType.Unselected;
                    _tempLocationValueSave = null;
                    _tempCostCenterNodeIdSave = null;
                }
            }
            else
            {
                // In multi-date mode each tap is only validated, and dates that fail are not
                // collected.
                var isDateValid = await _viewModel.ValidateDateSelectionAsync(dateTimeEventArgs);

                if (isDateValid)
                {
                    _selectedDates.Add(dateTimeEventArgs);
                }
            }
        }

        /// <summary>
        /// Removes the unselected day from the processed dates, the selected dates and the
        /// multi-date list.
        /// </summary>
        private void OnDateUnselected(object sender, DateTime dateTimeEventArgs)
        {
            if(_viewModel.ProcessedDates.IsNotNullOrEmpty())
            {
                // View-model lists are matched by calendar day, so a time-of-day difference does
                // not prevent removal.
                _viewModel.DeleteDateDtoCommand.Execute(_viewModel.ProcessedDates.FirstOrDefault(dt => dt.Date.Date == dateTimeEventArgs.Date));
            }

            if(_viewModel.SelectedDates.IsNotNullOrEmpty())
            {
                _viewModel.DeleteDateDtoCommand.Execute(_viewModel.SelectedDates.FirstOrDefault(dt => dt.Date.Date == dateTimeEventArgs.Date));
            }

            // The local list is matched by exact DateTime value, time included.
            if (_selectedDates.Contains(dateTimeEventArgs))
            {
                _selectedDates.Remove(dateTimeEventArgs);
            }
        }

        /// <summary>
        /// Opens the details modal to edit an existing row, building a new DTO from the row's
        /// binding context.
        /// </summary>
        private void OnCellTapped(object sender, EventArgs e)
        {
            _viewModel.SelectedDate = new Data.Models.ExpenseModels.DailyAllowanceExpenseDateDto((Data.Models.ExpenseModels.DailyAllowanceExpenseDateDto)((ViewCell)sender).BindingContext);

            // The modal's working set is reused if it exists, but always ends up holding only this
            // one date.
            if (_viewModel.TempSelectedDates == null)
            {
                _viewModel.TempSelectedDates = new List<Data.Models.ExpenseModels.DailyAllowanceExpenseDateDto>();
            }
            else
            {
                _viewModel.TempSelectedDates.Clear();
            }

            _viewModel.TempSelectedDates.Add(_viewModel.SelectedDate);

            _viewModel.SelectedDateModalTitle = "Edit Date Info";

            // Preloads the modal's cost center, purpose and meal-overlap fields from the tapped
            // row.
            _viewModel.SelectedCostCenterNodeId = _viewModel.SelectedDate.CostCenterId;
            _viewModel.SelectedCostCenterName = _viewModel.SelectedDate.CostCenterName;
            _viewModel.SelectedCostCenterType = _viewModel.SelectedDate.CostCenterType;
            _viewModel.Purpose = _viewModel.SelectedDate.Purpose;
            _viewModel.IsOverlappedBusinessMeal = _viewModel.SelectedDate.OverlapBusinessMeal;

            CreateDeaDateSelectedModalAction?.Invoke();

            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.ShowCustomPopup(CurrentCustomModalContentView, Constraint.Constant(0), Constraint.Constant(0),
                    Constraint.Constant(Width), Constraint.Constant(Height));
            });

            // Clears the row highlight so tapping the same row again raises the event again.
            DeaListView.SelectedItem = null;
        }

        /// <summary>
        /// Runs a chain of checks before opening the signature modal. Each failed check closes the
        /// spinner and returns, so at most one of the exits below is taken.
        /// </summary>
        private async void OnSubmitClaimClicked(object sender, EventArgs e)
        {
            var button = (Button)sender;

            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.ShowIndicatorPopup();
            });

            // The button caption selects the action. This caption cancels the view model's running
            // tasks and nothing else.
            if (button.Text == "Cancel DEA Claim Submission")
            {
                _viewModel.CancelTasks();
                
                Device.BeginInvokeOnMainThread(() => 
                {
                    ActivityPopup.DismissPopup();
                });

                return;
            }

            // With this caption, the click only closes the spinner.
            if (button.Text == "Submit Expense Claim")
            {
                Device.BeginInvokeOnMainThread(() => 
                {
                    ActivityPopup.DismissPopup();
                });

                return;
            }

            // Only the first stored profile is used, and it is null when none exist.
            var profiles = await App.ExpenseProfileRepo.AllAsync();
            _profile = profiles.FirstOrDefault();

            // Despite the variable name, the value is true when the profile is missing or
            // incomplete.
            var profileIsNullOrComplete = Data.Models.ExpenseModels.ExpenseProfile.ProfileIsNullOrIncomplete(_profile);
            if (profileIsNullOrComplete)
            {
                var toSettings = await DisplayAlert("ERROR", "Your Expense Profile information appears to be missing or incomplete.", "To Expense Profile", "OK");
                if(toSettings)
                {
                    // The expense is saved before leaving, even when it has validation errors,
                    // because the auto-save is suppressed on the next line.
                    await SaveClaimErrorsOrNotAsync();

                    _skipAutoSave = true;

                    var applicationConfigurationFOrExpenseProfile = new ApplicationSettingsTabbedPage();

                    await Navigation.PushAsync(applicationConfigurationFOrExpenseProfile);

                    // Switches the settings page to its expense profile tab after it has been
                    // pushed.
                    applicationConfigurationFOrExpenseProfile.ToExpenseProfileSettings();
                }

                Device.BeginInvokeOnMainThread(() => 
                {
                    ActivityPopup.DismissPopup();
                });
                return;
            }

            bool grantedPermission = false;
            try
            {
                // An exception from the permission request is treated the same as a denial.
                grantedPermission = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>();
            }
            catch (Exception)
            {

            }

            if (!grantedPermission)
            {
                Device.BeginInvokeOnMainThread(() => 
                {
                    ActivityPopup.DismissPopup();
                });
                return;
            }

            // SaveExpenseAsync returns true only when the expense was actually saved. Any other
            // result stops the submission.
            var areErrors = await SaveExpenseAsync();

            if (!areErrors)
            {
                Device.BeginInvokeOnMainThread(() => 
                {
                    ActivityPopup.DismissPopup();
                });
                return;
            }

            // The spinner is shown again because SaveExpenseAsync closed it before returning.
            Device.BeginInvokeOnMainThread(() => 
            {
                ActivityPopup.ShowIndicatorPopup();
            });

            // The version check is limited by the network request timeout through the token.
            var appOutdated = await ExpenseHelpers.CheckIfAppNeedsUpdate(new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token);
            if (appOutdated)
            {
                Device.BeginInvokeOnMainThread(() => 
                {
                    ActivityPopup.DismissPopup();
                });

                var goToAppStore = await DisplayAlert("ERROR", $"The DALVINOR Expense app is out of date. Please update this app in order to submit your expenses.", $"To {(App.IsAndroid ? "Google Play Store" : "App Store")}", "Later");
                if(goToAppStore)
                {
                    // Set before leaving for the store page, which takes the user out of the app.
                    App.SkipPinCheck = true;

                    var success = _viewModel.OpenAppStorePage();
                    if (!success)
                    {
                        await DisplayAlert("ERROR", ConstantMessages.AppStoreOpenError, "OK");
                    }
                }
                return;
            }
            // Recorded only after a version check that found the app current.
            App.AppVersionCheckTimestamp = DateTime.UtcNow;

            // A claim cannot be submitted without a stored signature image. The user may open the
            // signature page, but submission still stops here.
            var signatureExists = _viewModel.CheckSignatureImageExists();
            if (!signatureExists)
            {
                var promptToSign = await DisplayAlert("ERROR", "It seems that your signature has not yet been created. Please create one before submitting a claim.", "OK", "Later");
                if (promptToSign)
                {
                    await Navigation.PushAsync(new ExpenseSignaturePage(false));
                }

                Device.BeginInvokeOnMainThread(() => 
                {
                    ActivityPopup.DismissPopup();
                });

                return;
            }

            // For Beta Testing Purposes Only
            if (App.IsBetaTestingActive)
            {
                // In beta, the comments must be exactly "test", ignoring case. Null comments also
                // fail this check.
                if (_viewModel?.Comments?.ToLower() != "test")
                {
                    await Application.Current.MainPage.DisplayAlert("Beta Testing Acknowledgement", "You have provided a purpose for submitting an expense claim in a testing environment. Please use the word \"test\" to submit any expense claim in the Beta Test environment. If your intention is to submit a real expense claim, then you must exit beta testing.", "Got it");
                    
                    Device.BeginInvokeOnMainThread(() => 
                    {
                        ActivityPopup.DismissPopup();
                    });
                    return;
                }
            }

            // The signature modal submits with this profile.
            _viewModel.ExpenseProfile = _profile;

            Device.BeginInvokeOnMainThread(() =>
            {
                // The modal content is built and shown together on the main thread, then its type
                // is recorded.
                CreateSignatureModalAction?.Invoke();
                ActivityPopup.ShowCustomPopup(CurrentCustomModalContentView, Constraint.Constant(0), Constraint.Constant(0),
                    Constraint.Constant(Width), Constraint.Constant(Height));
            });
            VisibleModalViewType = ModalViewType.Signature;
        }

        /// <summary>
        /// Toggles multi-date mode. Entering it starts a new list, and Done processes the collected
        /// dates and opens one modal for all of them.
        /// </summary>
        private async void OnMultidateSelectClicked(object sender, EventArgs e)
        {
            var button = (Button)sender;
            
            if(!_multiDateSelect)
            {
                _multiDateSelect = true;
                button.Text = "Done";

                // A new list, so dates from an earlier round are dropped.
                _selectedDates = new List<DateTime>();
            }
            else
            {
                bool handleDateSelected = true;

                List<Data.Models.ExpenseModels.DailyAllowanceExpenseDateDto> tempSelectedDates = new List<Data.Models.ExpenseModels.DailyAllowanceExpenseDateDto>();

                try
                {
                    if(_selectedDates.IsNotNullOrEmpty())
                    {
                        // Iterates over a snapshot of the list.
                        foreach (var dt in _selectedDates.ToList())
                        {
                            // Every date gets the same pending cost-center choice, which is not
                            // cleared afterwards.
                            var result = await _viewModel.HandleDateSelected(dt, _tempLocationTypeSave, _tempLocationValueSave, _tempCostCenterNodeIdSave);
                            if (!result)
                            {
                                handleDateSelected = false;
                            }
                            else
                            {
                                // After each successful call, the view model's SelectedDate is
                                // taken as that date's DTO.
                                tempSelectedDates.Add(_viewModel.SelectedDate);
                            }
                        }

                        // The multi-date modal opens only if every date was handled. One failure
                        // skips the modal.
                        if (handleDateSelected)
                        {
                            _multiDateSelectedModal = true;
                            _viewModel.IsMultiDateModalSaveComplete = false;
                            _viewModel.TempSelectedDates = tempSelectedDates;

                            CreateDeaMultiDateSelectedModalAction?.Invoke();
                            Device.BeginInvokeOnMainThread(() => 
                            {
                                ActivityPopup.ShowCustomPopup(CurrentCustomModalContentView, Constraint.Constant(0), Constraint.Constant(0),
                                    Constraint.Constant(Width), Constraint.Constant(Height));
                            });
                        }
                    }

                    // Set even after a partial failure, and then holds only the successful dates.
                    // With no collected dates it becomes an empty list.
                    _viewModel.SelectedDates = tempSelectedDates;

                    // After a failure the page stays in multi-date mode with the Done caption so
                    // the user can adjust the dates. An exception also leaves the mode and caption
                    // unchanged.
                    if(handleDateSelected)
                    {
                        _multiDateSelect = false;
                        button.Text = "Select Multi Date";
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Validates and saves through the view model. It returns true only when the save ran, and
        /// false after a refused, invalid, cancelled or redirected save. Every path resets
        /// SaveInProgress and closes the spinner.
        /// </summary>
        private async Task<bool> SaveExpenseAsync()
        {
            // Refuses a second save while one is running.
            if (this.SaveInProgress)
            {
                await DisplayAlert("ALERT", "The information is already in the process of being validated and saved.", "OK");
                return false;
            }
            
            Device.BeginInvokeOnMainThread(() => 
            {
                ActivityPopup.ShowIndicatorPopup();
            });

            this.SaveInProgress = true;

            // When the view model says the expense cannot be saved, it falls through to the error
            // alert built from ValidationErrors.
            if (_viewModel.CanSaveExpense)
            {
                _viewModel.HasValidationErrors = false;

                // The one-DEA-per-month check applies only when the expense is not being submitted
                // as a claim.
                if(!_viewModel.SubmitAsClaim)
                {
                    var existingDeaExpense = await _viewModel.CheckForExitstingDeaExpense(_viewModel.DisplayedMonthYear);
                    if(existingDeaExpense != null)
                    {
                        var monthString = _viewModel.DisplayedMonthYear.ToString("MMMM");
                        // The accept button is labelled "Cancel", so a false result means the user
                        // chose to open the existing month's DEA.
                        var choice = await DisplayAlert("ERROR", $"It looks like you already have a DEA expense saved in this claim for the month of {monthString}. Please put all DEA dates on the same expense.", "Cancel", $"To {monthString} DEA");
                        if (!choice)
                        {
                            _skipAutoSave = true;

                            // Opens the existing expense, then removes this page from the stack.
                            // After the push, this page is second from the top.
                            await Navigation.PushAsync(new DailyAllowanceExpensePage(existingDeaExpense.ExpenseClaimId, existingDeaExpense.ExpenseMonthYear, existingDeaExpense, false));

                            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                        }

                        Device.BeginInvokeOnMainThread(() => 
                        {
                            ActivityPopup.DismissPopup();
                        });

                        this.SaveInProgress = false;
                        return false;
                    }

                    if(_viewModel.EarliestProcessedDate != null && _viewModel.LatestProcessedDate != null)
                    {
                        // A date range outside the claim period only shows a warning. The save
                        // still goes ahead.
                        var isWithinDates = await ExpenseHelpers.IsDateInPeriodAsync(_viewModel.ExpenseClaimId, (DateTime)_viewModel.EarliestProcessedDate, (DateTime)_viewModel.LatestProcessedDate);
                        if(!isWithinDates)
                        {
                            await DisplayAlert("ALERT", $"The {"Selected Dates collection"} is not within the Expense Claim's Period Start and End Date Range.", "OK");
                        }
                    }
                }

                if(!_viewModel.IsAdmin)
                {
                    // For non-admins, warnings are based on the earliest processed date. Choosing
                    // Cancel stops the save.
                    if (_viewModel.EarliestProcessedDate != null)
                    {
                        var selecteDate = ((DateTime)_viewModel.EarliestProcessedDate).Date;
                        var dateWarningResult = _viewModel.DateValidationHelper.ValidateDateWarnings(selecteDate);
                        if (dateWarningResult.Result == ValidationResultsEnum.Warn)
                        {
                            var userChoice = await DisplayAlert("WARNING", dateWarningResult.SuggestedMessage, "Continue", "Cancel");
                            if (!userChoice)
                            {
                                Device.BeginInvokeOnMainThread(() => 
                                {
                                    ActivityPopup.DismissPopup();
                                });
                                this.SaveInProgress = false;
                                return false;
                            }
                        }
                    }
                }

                _viewModel.HasValidationErrors = false;
                // Runs only after every prompt above was passed or accepted.
                await _viewModel.SaveExpenseAsync();

                this.SaveInProgress = false;

                Device.BeginInvokeOnMainThread(() => 
                {
                    ActivityPopup.DismissPopup();
                });

                return true;
            }
            this.SaveInProgress = false;
            Device.BeginInvokeOnMainThread(() => 
            {
                ActivityPopup.DismissPopup();
            });
            await DisplayAlert("ERROR", _viewModel.ValidationErrors, "OK");

            return false;
        }

        /// <summary>
        /// Saves the expense in either case. It returns true for a clean save, and otherwise saves
        /// with HasValidationErrors set to true and returns false.
        /// </summary>
        private async Task<bool> SaveClaimErrorsOrNotAsync()
        {
            IsBusy = true;

            this.SaveInProgress = true;

            var foundDuplicateExpense = false;
            if(!_viewModel.SubmitAsClaim)
            {
                // A DEA already saved for the same month counts as an error, but only when the
                // expense is not being submitted as a claim.
                foundDuplicateExpense = await _viewModel.CheckForExitstingDeaExpense(_viewModel.DisplayedMonthYear) != null;
            }

            if (_viewModel.CanSaveExpense && !foundDuplicateExpense)
            {
                _viewModel.HasValidationErrors = false;
                await _viewModel.SaveExpenseAsync();

                this.SaveInProgress = false;
                this.IsBusy = false;
                return true;
            }

            // The expense is still saved, with the error flag set, so incomplete data is kept.
            _viewModel.HasValidationErrors = true;
            await _viewModel.SaveExpenseAsync();

            this.SaveInProgress = false;
            this.IsBusy = false;
            return false;
        }
    }
}
