/*
 * Backs the screen for creating or editing one "other expense" on an expense claim, with an
 * OtherExpenseViewModel as its binding context. The Save toolbar command checks that the dates
 * fall inside the claim period, may ask the user to confirm a date warning, saves through the view
 * model and pops the page. Results from modal views (document lists, the expense-type list and the
 * calendar) come back through MessagingCenter callbacks, which write them into the view model and
 * close the popup. The tap handlers open those modals, and _selectedDateType and _selectedDate
 * carry the tapped date field through to the calendar callback. SaveInProgress and
 * _uploadingDocIsInProgress stop a save or a document action from starting again while one is
 * running.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using DALVINOR.MAP.Framework;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Pages.ExpensePages;
using DALVINOR.MAP.Views;
using DALVINOR.MAP.Views.ExpenseViews;
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    public partial class OtherExpensePage : BaseCreateEditExpensePage
    {
        /// <summary>
        /// Created once in the constructor and used as BindingContext; every handler reads and
        /// writes expense state through this instance.
        /// </summary>
        private readonly OtherExpenseViewModel _viewModel;
        /// <summary>
        /// StyleId of the date control last tapped ("StartDateType" or "EndDateType"); the calendar
        /// callback uses it to pick which view-model date to set.
        /// </summary>
        private string _selectedDateType;
        /// <summary>
        /// Date last chosen or shown in the calendar, compared with the next calendar result so an
        /// unchanged pick writes nothing.
        /// </summary>
        private DateTime? _selectedDate;
        /// <summary>
        /// When false, picking a start date also copies it into EndDate; choosing an end date sets
        /// it to true.
        /// </summary>
        private bool _endDateSelected;
        /// <summary>
        /// Document tap handlers return at once while this is true, and each one resets it to false
        /// when it finishes.
        /// </summary>
        private bool _uploadingDocIsInProgress;

        /// <summary>
        /// All parameters are optional; expenseClaimId is passed to the view model and later used
        /// in the claim-period date checks on save.
        /// </summary>
        public OtherExpensePage(int expenseClaimId = 0, DateTime? startDate = null,
            OtherExpenseDto currentOtherExpense = null, bool expenseIsEdited = false)
        {
            // Binding context is set before InitializeComponent so the XAML bindings resolve
            // against the view model as soon as the page loads.
            BindingContext = _viewModel = new OtherExpenseViewModel(expenseClaimId, startDate, currentOtherExpense);
            InitializeComponent();

            // Starts as true, so a start-date pick does not overwrite EndDate unless this flag is
            // cleared.
            _endDateSelected = true;
            ActivityPopupItem = ActivityPopup;
            SaveInProgress = false;
            // Seeds the calendar comparison value with the start date passed in, so picking that
            // same date again changes nothing.
            _selectedDate = startDate;
            AssignModalActions();

            // Unsubscribing first leaves this page with a single refresh handler, because
            // MessagingCenter adds one more callback for each Subscribe call.
            MessagingCenter.Unsubscribe<AttachedDocChooserPageViewModel, DocumentTypes.Types>(this,
                "AttachedDocumentRefresh");
            MessagingCenter.Subscribe<AttachedDocChooserPageViewModel, DocumentTypes.Types>(this,
                "AttachedDocumentRefresh",
                async (view, type) =>
                {
                    // Only an expense that already exists can be reloaded; a brand-new unsaved
                    // expense has neither object, so nothing happens.
                    if (_viewModel.SavedOtherExpense != null || _viewModel.CurrentOtherExpense != null)
                    {
                        // The saved copy is preferred over the one passed in, and its Id is used
                        // to fetch fresh data from the repository.
                        var updatedOtherExpense =
                            await App.OtherExpenseRepo.GetAsync((_viewModel.SavedOtherExpense ??
                                                                 _viewModel.CurrentOtherExpense)
                                .Id);
                        // Only OtherExpenseDoc refreshes are handled; a message for any other
                        // document type is ignored, as is a missing record.
                        if (updatedOtherExpense != null)
                            if (type == DocumentTypes.Types.OtherExpenseDoc)
                            {
                                _viewModel.InitExistingDocs(type, updatedOtherExpense.AttachedDocUris);
                                _viewModel.RefreshDocumentCount(type);
                            }
                    }
                });

            ToolbarItems.Add(new ToolbarItem
            {
                Text = "Save",
                Command = new Command(async () =>
                {
                    // Stops a second tap while a save is running and tells the user instead of
                    // starting another validation.
                    if (SaveInProgress)
                    {
                        await DisplayAlert("ALERT",
                            "The information is already in the process of being validated and saved.", "OK");
                        return;
                    }
                    // The busy indicator is shown before any awaited check, so the user gets
                    // feedback during the claim-period lookups.
                    Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());
                    SaveInProgress = true;
                    if (_viewModel.CanSaveOtherExpense)
                    {
                        _viewModel.HasValidationErrors = false;
                        // Stays true unless a date check fails; a failed check still lets the
                        // expense be saved but keeps the page open.
                        var canExitPage = true;
                        // A multi-day expense checks both StartDate and EndDate against the claim
                        // period, while a single-day one checks only StartDate; both use .Value,
                        // so the dates are expected to be set once CanSaveOtherExpense is true.
                        if (_viewModel.MultipleDays)
                        {
                            if (!await ExpenseHelpers.IsDateInPeriodAsync(_viewModel.ExpenseClaimId,
                                _viewModel.StartDate.Value, _viewModel.EndDate.Value))
                            {
                                await DisplayAlert("ALERT",
                                    string.Format(
                                        "The {0} is not within the Expense Claim's Period Start and End Date Range.",
                                        "Other Expense Date"),
                                    "OK");
                                canExitPage = false;
                            }
                        }
                        else
                        {
                            if (!await ExpenseHelpers.IsDateInPeriodAsync(_viewModel.ExpenseClaimId,
                                _viewModel.StartDate.Value))
                            {
                                await DisplayAlert("ALERT",
                                    string.Format(
                                        "The {0} is not within the Expense Claim's Period Start and End Date Range.",
                                        "Other Expense Date"),
                                    "OK");
                                canExitPage = false;
                            }
                        }

                        // Admins skip the date warning prompt; for others a Warn result asks
                        // Continue or Cancel.
                        if (!_viewModel.IsAdmin)
                        {
                            var warningDateRangeValidation =
                                _viewModel.DateValidationHelper.ValidateDateWarnings(
                                    _viewModel.StartDate.Value.Date);
                            // Choosing Cancel closes the indicator, clears SaveInProgress and
                            // returns before anything is saved, so the user can edit again.
                            if (warningDateRangeValidation.Result == ValidationResultsEnum.Warn
                                && !await DisplayAlert("WARNING", warningDateRangeValidation.SuggestedMessage,
                                    "Continue", "Cancel"))
                            {
                                Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
                                SaveInProgress = false;
                                return;
                            }
                        }

                        // Reached after the date checks, whatever they found; canExitPage only
                        // decides whether the page closes afterwards.
                        await _viewModel.SaveOtherExpenseAsync();

                        // SaveInProgress is cleared before the toast and navigation, so the Save
                        // command accepts taps again.
                        SaveInProgress = false;
                        Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
                        App.SuccessToastConfig.Message = "The expense has been saved successfully.";
                        UserDialogsInstance.Instance.Toast(App.SuccessToastConfig);
                        // If a date was outside the claim period, the success toast still appears
                        // but the user stays on the page to correct the date.
                        if (canExitPage)
                            await Navigation.PopAsync();
                    }
                    else
                    {
                        // The view model reported invalid data: the errors are shown, then
                        // SaveClaimErrorsOrNotAsync still stores the entry with
                        // HasValidationErrors set to true.
                        Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
                        await DisplayAlert("ERROR", _viewModel.ValidationErrors, "OK");
                        await SaveClaimErrorsOrNotAsync();
                        SaveInProgress = false;
                    }
                })
            });

            // Applied last, after the view model and all handlers are set up.
            _viewModel.ExpenseIsEdited = expenseIsEdited;
        }

        /// <summary>
        /// Runs on every appearance; each subscription below is removed and added again so repeated
        /// appearances never stack duplicate callbacks.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            MessagingCenter.Unsubscribe<ExpenseGeneralModalView>(this, "ExpenseGeneralModalCancel");
            MessagingCenter.Subscribe<ExpenseGeneralModalView>(this, "ExpenseGeneralModalCancel",
                view =>
                {
                    // Cancelling the general modal only closes the popup; no view-model state
                    // changes.
                    Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
                });

            MessagingCenter.Unsubscribe<ExpenseAttachedDocListModalView, DocumentTypes.Types>(this,
                "ExpenseModalItemSelected");
            MessagingCenter.Subscribe<ExpenseAttachedDocListModalView, DocumentTypes.Types>(this,
                "ExpenseModalItemSelected",
                async (expenseReceiptCollections, docType) =>
                {
                    // A document action already running makes this selection a no-op.
                    if (_uploadingDocIsInProgress)
                        return;

                    // The document and URI lists are copied from the modal's own view model first,
                    // so the counts and option dialogs below work on what the modal ended with.
                    _viewModel.RefreshDocCollections(docType, expenseReceiptCollections.ViewModel.Docs,
                        expenseReceiptCollections.ViewModel.Uris);

                    var tappedImage = expenseReceiptCollections.SelectedItem;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _viewModel.RefreshDocumentCount(docType);
                        ActivityPopup.DismissPopup();
                    });
                    VisibleModalViewType = ModalViewType.None;

                    // Receipt images go to the photo options and every other document type goes to
                    // the attached-document options, each given the tapped item.
                    if (docType == DocumentTypes.Types.OtherExpenseReceipt)
                        await PhotoButtonOptionAsync(tappedImage);
                    else
                        await AttachedDocOptionAsync(tappedImage);

                    _uploadingDocIsInProgress = false;
                });

            MessagingCenter.Unsubscribe<ExpenseAttachedDocListModalView, DocumentTypes.Types>(this,
                "ExpenseModalCancel");
            MessagingCenter.Subscribe<ExpenseAttachedDocListModalView, DocumentTypes.Types>(this,
                "ExpenseModalCancel",
                (expenseReceiptCollections, docType) =>
                {
                    // Cancelling still copies the modal's document lists back, so removals made
                    // inside the modal are kept.
                    _viewModel.RefreshDocCollections(docType, expenseReceiptCollections.ViewModel.Docs,
                        expenseReceiptCollections.ViewModel.Uris);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _viewModel.RefreshDocumentCount(docType);
                        ActivityPopup.DismissPopup();
                    });
                    VisibleModalViewType = ModalViewType.None;
                });

            MessagingCenter.Unsubscribe<ExpenseListModalView>(this, "ExpenseModalCancel");
            MessagingCenter.Subscribe<ExpenseListModalView>(this, "ExpenseModalCancel",
                expenseReceiptCollections =>
                {
                    Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
                    VisibleModalViewType = ModalViewType.None;
                });

            MessagingCenter.Unsubscribe<ExpenseListModalView>(this, "ExpenseModalItemSelected");
            MessagingCenter.Subscribe<ExpenseListModalView>(this, "ExpenseModalItemSelected",
                expenseListModalView =>
                {
                    // Only a different selection marks the expense as edited; picking the current
                    // type again just closes the modal.
                    if (_viewModel.SelectedOtherExpenseType != expenseListModalView.SelectedOtherExpenseType)
                    {
                        _viewModel.SelectedOtherExpenseType = expenseListModalView.SelectedOtherExpenseType;
                        // A null selection clears both name and code, so no stale code is left to
                        // match on the next type lookup.
                        if (expenseListModalView.SelectedOtherExpenseType != null)
                        {
                            _viewModel.SelectedOtherExpenseTypeName =
                                expenseListModalView.SelectedOtherExpenseType.Name;
                            _viewModel.SelectedOtherExpenseTypeCode =
                                expenseListModalView.SelectedOtherExpenseType.OtherExpenseTypeCode;
                        }
                        else
                        {
                            _viewModel.SelectedOtherExpenseTypeName = null;
                            _viewModel.SelectedOtherExpenseTypeCode = null;
                        }

                        _viewModel.ExpenseIsEdited = true;
                    }

                    Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
                    VisibleModalViewType = ModalViewType.None;
                });

            MessagingCenter.Unsubscribe<CalendarModalView>(this, "ExpenseCalendarModalCancel");
            MessagingCenter.Subscribe<CalendarModalView>(this, "ExpenseCalendarModalCancel",
                expensdeDate =>
                {
                    Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
                    VisibleModalViewType = ModalViewType.None;
                });

            MessagingCenter.Unsubscribe<CalendarModalView>(this, "ExpenseCalendarModalDateSelected");
            MessagingCenter.Subscribe<CalendarModalView>(this, "ExpenseCalendarModalDateSelected",
                calendarModalView =>
                {
                    // A pick equal to the current _selectedDate changes no dates; the popup is
                    // still closed below.
                    if (_selectedDate != calendarModalView.SelectedDate)
                    {
                        _selectedDate = calendarModalView.SelectedDate;
                        switch (_selectedDateType)
                        {
                            // Example: with _endDateSelected false, picking a start date sets both
                            // StartDate and EndDate to that date; once an end date has been
                            // chosen, only StartDate changes.
                            case "StartDateType":
                                _viewModel.StartDate = _selectedDate;
                                if (!_endDateSelected)
                                    _viewModel.EndDate = _selectedDate;
                                break;
                            case "EndDateType":
                                _endDateSelected = true;
                                _viewModel.EndDate = _selectedDate;
                                break;
                        }
                    }

                    Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
                    VisibleModalViewType = ModalViewType.None;
                });

            // Both counts are recomputed on each appearance, so badges reflect documents added
            // while another page was on top.
            _viewModel.RefreshDocumentCount(DocumentTypes.Types.OtherExpenseReceipt);
            _viewModel.RefreshDocumentCount(DocumentTypes.Types.OtherExpenseDoc);

            // On Android the multiple-days row is stacked vertically and its first two children
            // are swapped so the label comes before the switch.
            if (App.IsAndroid)
            {
                if (MultipleDaysStackLayout != null)
                {
                    MultipleDaysStackLayout.Orientation = StackOrientation.Vertical;
                    MultipleDaysStackLayout.VerticalOptions = LayoutOptions.Center;

                    // The swap runs only when child 0 is a Switch and child 1 is a Label, which
                    // also stops it from swapping back on a later appearance.
                    if (MultipleDaysStackLayout.Children[0] is Switch unitedSwitch &&
                        MultipleDaysStackLayout.Children[1] is Label unitedLabel)
                    {
                        unitedSwitch.Scale = 1;
                        MultipleDaysStackLayout.Children.Remove(unitedSwitch);
                        MultipleDaysStackLayout.Children.Remove(unitedLabel);
                        MultipleDaysStackLayout.Children.Add(unitedLabel);
                        MultipleDaysStackLayout.Children.Add(unitedSwitch);
                    }
                }
            }

            // Recomputed on each appearance so the latest selectable date follows the current
            // time.
            _viewModel.MaximumDate = DateTime.Now;

            // IsAdmin is loaded here, before Save can read it to decide whether to show date
            // warnings.
            await _viewModel.CheckIsAdminAsync();

            // Existing errors are shown on arrival unless App.SkipPinCheck is set; that flag is
            // cleared at the end of this method, so it suppresses the alert only once.
            if (!App.SkipPinCheck && _viewModel.HasValidationErrors && !_viewModel.CanSaveOtherExpense)
                await DisplayAlert("ALERT", _viewModel.ValidationErrors, "OK");

            // The help text shows the validity dates of the latest dynamic property set; a
            // StartDate of DateTime.MinValue gives the "until online" text instead of a date
            // range.
            var latest = App.GetLatestDynamicPropertySet();
            HelpStackLayout = new StackLayout
            {
                Children =
                {
                    new Label
                    {
                        Style = (Style) Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                        Text =
                            "1. Receipts must accompany your expense including all items purchased and all attendees."
                    },
                    new Label
                    {
                        Style = (Style) Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                        Text =
                            "2. DALVINOR Staff may claim mileage under Other Expenses, while pilots do not claim mileage."
                    },
                    new Label
                    {
                        Style = (Style) Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                        Margin = new Thickness(0, 5, 0, 0),
                        Text =
                            $"{(latest.StartDate.Date != DateTime.MinValue ? $"Effective from {latest.StartDate:MMMM d, yyyy} to {latest.EndDate:MMMM d, yyyy}" : "Effective until the next time your device is online again.")}"
                    }
                }
            };

            // The PDF attach instructions differ by platform: Android describes 'Send file…' and
            // the other platform describes 'Open In' and 'Copy to'.
            if (App.IsAndroid)
                AttachedDocStackLayout = new StackLayout
                {
                    Children =
                    {
                        new Label
                        {
                            Style = (Style) Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                            Text =
                                "Minimize the app – and go to the place on your device you have the pdf saved (email, folder, etc.).\nOpen the PDF and select ‘Send file…’.\nYou will see a popup that contains the places where you can send it.\nSelect ‘DALVINOR Expense’, attach it to the claim you see in the list."
                        }
                    }
                };
            else
                AttachedDocStackLayout = new StackLayout
                {
                    Children =
                    {
                        new Label
                        {
                            Style = (Style) Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                            Text =
                                "Minimize the app and go to the place on your device you have the pdf saved (email, folder, etc).\nOpen the PDF then select ‘Open In’.\n You will see a popup that contains the places where you can attach the displayed PDF.\nSlide the list until you see ‘Copy to DALVINOR Expense’, tap the icon, attach it to the claim you see in the list."
                        }
                    }
                };

            App.SkipPinCheck = false;
        }

        /// <summary>
        /// Opens the photo options with no tapped item, unless a document action is already
        /// running.
        /// </summary>
        private async void OnAddImageTapped(object sender, EventArgs e)
        {
            if (!_uploadingDocIsInProgress)
            {
                await PhotoButtonOptionAsync(null);
                _uploadingDocIsInProgress = false;
            }
        }

        /// <summary>
        /// The current entries are saved, valid or not, before the attach-instructions modal opens.
        /// </summary>
        private async void OnAttachDocTapped(object sender, EventArgs e)
        {
            await SaveClaimErrorsOrNotAsync();

            // The action stored in CreateAttachDocInstructionModalAction runs before
            // CurrentCustomModalContentView is shown over the whole page using its Width and
            // Height.
            CreateAttachDocInstructionModalAction?.Invoke();
            Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowCustomPopup(CurrentCustomModalContentView,
                Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(Width),
                Constraint.Constant(Height)));
            VisibleModalViewType = ModalViewType.AttachDocInstructions;
        }

        /// <summary>
        /// Opens the attached-document options with no tapped item, unless a document action is
        /// already running.
        /// </summary>
        private async void OnViewAttachedDocTapped(object sender, EventArgs e)
        {
            if (!_uploadingDocIsInProgress)
            {
                await AttachedDocOptionAsync(null);
                _uploadingDocIsInProgress = false;
            }
        }

        private async void OnOtherExpenseTypeTapped(object sender, EventArgs e)
        {
            // The indicator is shown before the in-progress check, so an early return leaves it
            // visible.
            Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());
            if (_viewModel.OtherExpenseTypeIsInProgress)
                return;

            // Types are fetched from the server only when online and the last refresh is unset
            // (MinValue) or older than GeneralRefreshTimeout; otherwise the locally stored list is
            // loaded.
            if (App.IsConnected &&
                (App.OtherExpenseTypeRefreshTimeStamp == DateTime.MinValue ||
                 App.OtherExpenseTypeRefreshTimeStamp <= DateTime.Now.Subtract(
                     ConstantNetworkSettings.GeneralRefreshTimeout)))
            {
                // On failure the error text loses its trailing period before the suffix is added,
                // e.g. "Server unavailable." becomes "Server unavailable. Showing previously saved
                // Other Expense Types."
                if (!await _viewModel.GetOtherExpenseTypeInfoAsync())
                    await DisplayAlert("ALERT",
                        $"{_viewModel.ValidationErrors.TrimEnd('.')}. Showing previously saved Other Expense Types.",
                        "OK");
            }
            else
                await _viewModel.GetLocalOtherExpenseTypesAsync();

            // After a reload the selected object is found again by its code in the new list; if
            // that code is missing, both the selection and the name become null.
            if (!string.IsNullOrEmpty(_viewModel.SelectedOtherExpenseTypeCode))
            {
                _viewModel.SelectedOtherExpenseType = _viewModel.OtherExpenseTypes.FirstOrDefault(expenseType =>
                    expenseType.OtherExpenseTypeCode == _viewModel.SelectedOtherExpenseTypeCode);
                _viewModel.SelectedOtherExpenseTypeName = _viewModel.SelectedOtherExpenseType?.Name;
            }

            // The indicator is closed and then the type modal is shown full size, both queued to
            // the main thread in that order.
            CreateOtherExpenseTypeModalAction?.Invoke();
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
            Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowCustomPopup(CurrentCustomModalContentView,
                Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(Width),
                Constraint.Constant(Height)));
            VisibleModalViewType = ModalViewType.OtherExpenseType;
        }

        private void OnSelectDateTapped(object sender, EventArgs e)
        {
            // The tapped ContentView's StyleId decides which date the calendar starts on; any
            // other StyleId starts on today.
            _selectedDateType = ((ContentView) sender).StyleId;
            switch (_selectedDateType)
            {
                case "StartDateType":
                    _selectedDate = _viewModel.StartDate;
                    break;
                case "EndDateType":
                    _selectedDate = _viewModel.EndDate;
                    break;
                default:
                    _selectedDate = DateTime.Today;
                    break;
            }

            // Runs the stored calendar action, then shows CurrentCustomModalContentView at page
            // size; the selected date returns through "ExpenseCalendarModalDateSelected".
            CreateCalendarModalAction?.Invoke();
            Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowCustomPopup(CurrentCustomModalContentView,
                Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(Width),
                Constraint.Constant(Height)));
            VisibleModalViewType = ModalViewType.Calendar;
        }

        /// <summary>
        /// Saves the current entries whether they are valid or not, setting HasValidationErrors to
        /// match, and returns true only when CanSaveOtherExpense was true.
        /// </summary>
        private async Task<bool> SaveClaimErrorsOrNotAsync()
        {
            // IsBusy and SaveInProgress stay set for the whole save, so a Save tap during it gets
            // the "already in progress" alert.
            IsBusy = true;
            SaveInProgress = true;
            if (_viewModel.CanSaveOtherExpense)
            {
                _viewModel.HasValidationErrors = false;
                await _viewModel.SaveOtherExpenseAsync();

                SaveInProgress = false;
                IsBusy = false;

                return true;
            }

            // Invalid data is still saved, with HasValidationErrors set to true beforehand.
            _viewModel.HasValidationErrors = true;
            await _viewModel.SaveOtherExpenseAsync();

            SaveInProgress = false;
            IsBusy = false;

            return false;
        }
    }
}
