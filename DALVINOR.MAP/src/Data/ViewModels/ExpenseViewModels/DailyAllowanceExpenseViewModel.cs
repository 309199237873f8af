/*
 * Backs a calendar screen where the user picks days for a daily allowance expense, marks each day
 * Local or Away with an optional location, cost center and meal overlap, and prices each day from
 * the rate set in effect on that date. The chosen days live in ProcessedDates, which is kept
 * sorted by date. The save and delete commands change it, raise ProcessedDatesChangeAttempted, and
 * send single dates through DateToColorOverride, DateToColorReset and DateToUnset so the calendar
 * renderer can recolor them one at a time. SaveExpenseAsync stores the whole month as one local
 * record with the days serialized as JSON. SubmitExpenseClaimsAsync pre-validates the month with
 * the expense service, then sends one claim per cost center, or stores the claims locally when
 * offline. GetUserProfile must run before dates are picked for role caps to apply, and
 * GetCostCentersAsync fills the picker lists that the save commands read back through the
 * SelectedCostCenter properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Framework;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using DALVINOR.MAP.Infrastructure.Services;
using Xamarin.Essentials;
using Xamarin;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace DALVINOR.MAP.Data.ViewModels.ExpenseViewModels
{
    /// <summary>
    /// Relies on ViewModelExpenseBase for AlertService, ExpenseIsEdited, HasValidationErrors, the
    /// cancel token source and CancelTasks. The submit button moves between three looks: default,
    /// submittable (showing the total) and cancel.
    /// </summary>
    public class DailyAllowanceExpenseViewModel : ViewModelExpenseBase
    {
        #region Properties & Fields

        /// <summary>
        /// Fixed at construction from the pickCostCenter argument. When true, every saved day must
        /// carry a cost center, CanSaveExpense requires Comments, and saved records get Status
        /// "Draft" and IsClaim true.
        /// </summary>
        public bool SubmitAsClaim { get; }

        public double CommentWidthRequest
        {
            get => _commentWidthRequest;
            set
            {
                if (_commentWidthRequest != value)
                {
                    _commentWidthRequest = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Setting this, DateToColorReset or DateToUnset acts as a one-shot signal to the calendar
        /// renderer; only the change notification matters. Because the setter ignores an equal
        /// value, sending the same date twice in a row raises nothing the second time.
        /// </summary>
        public DateTime DateToColorOverride
        {
            get => _dateToColorOverride;
            set
            {
                if (_dateToColorOverride != value)
                {
                    _dateToColorOverride = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime DateToColorReset
        {
            get => _dateToColorReset;
            set
            {
                if (_dateToColorReset != value)
                {
                    _dateToColorReset = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime DateToUnset
        {
            get => _dateToUnset;
            set
            {
                if (_dateToUnset != value)
                {
                    _dateToUnset = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The day being edited in the single-date modal. HandleDateSelected sets it either to the
        /// existing entry in ProcessedDates, so edits change that entry in place, or to a new DTO.
        /// A change also refreshes IsSelectedDateAway.
        /// </summary>
        public DailyAllowanceExpenseDateDto SelectedDate
        {
            get => _selectedDate;
            set
            {
                if (_selectedDate != value)
                {
                    _selectedDate = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(IsSelectedDateAway));
                }
            }
        }

        /// <summary>
        /// Days picked in the multi-date modal. SaveSelectedMultiDateCommand takes each entry's
        /// Date and OverlapBusinessMeal, while location type, location value and cost center id
        /// come from SelectedDate.
        /// </summary>
        public List<DailyAllowanceExpenseDateDto> SelectedDates
        {
            get => _selectedDates;
            set
            {
                if (_selectedDates != value)
                {
                    _selectedDates = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(IsSelectedDateAway));
                }
            }
        }

        /// <summary>
        /// False when nothing is selected, so bindings can read it without a null check.
        /// </summary>
        public bool IsSelectedDateAway => SelectedDate != null && SelectedDate.LocationType == DeaLocationType.Away;

        public bool IsOverlappedBusinessMeal
        {
            get => _IsOverlappedBusinessMeal;
            set
            {
                if (_IsOverlappedBusinessMeal != value)
                {
                    _IsOverlappedBusinessMeal = value;
                    OnPropertyChanged();
                }
            }
        }

        public List<DailyAllowanceExpenseDateDto> TempSelectedDates
        {
            get => _tempSelectedDates;
            set
            {
                if (_tempSelectedDates != value)
                {
                    _tempSelectedDates = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(IsSelectedDateAway));
                }
            }
        }

        public string SelectedCostCenterNodeId
        {
            get => _selectedCostCenterNodeId;
            set
            {
                if (_selectedCostCenterNodeId != value)
                {
                    _selectedCostCenterNodeId = value;
                    OnPropertyChanged();
                }
            }
        }


        public ClaimGroupSource SelectedCostCenterType
        {
            get => _selectedCostCenterType;
            set
            {
                if (_selectedCostCenterType != value)
                {
                    _selectedCostCenterType = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Guards GetCostCentersAsync against overlapping remote fetches; it is true only while the
        /// network call is awaited.
        /// </summary>
        public bool CostCenterIsInProgress { get; set; }

        public List<Committee> Committees
        {
            // The getter creates an empty list on first read, so bindings never see null. The
            // other cost center lists and ProcessedDates use the same lazy pattern.
            get => _committees ?? (_committees = new List<Committee>());
            set
            {
                if (_committees != value)
                {
                    _committees = value;
                    OnPropertyChanged();
                }
            }
        }

        public string SelectedCostCenterName
        {
            get => _selectedCostCenterName;
            set
            {
                if (_selectedCostCenterName != value)
                {
                    _selectedCostCenterName = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(SelectedCostCenterName));
                }
            }
        }

        public BaseClaimGroup SelectedCostCenter
        {
            get => _selectedCostCenter;
            set
            {
                if (_selectedCostCenter != value)
                {
                    _selectedCostCenter = value;
                    OnPropertyChanged();
                }
            }
        }

        public List<Domicile> Domiciles
        {
            get => _domiciles ?? (_domiciles = new List<Domicile>());
            set
            {
                if (_domiciles != value)
                {
                    _domiciles = value;
                    OnPropertyChanged();
                }
            }
        }

        public List<Department> Departments
        {
            get => _departments ?? (_departments = new List<Department>());
            set
            {
                if (_departments != value)
                {
                    _departments = value;
                    OnPropertyChanged();
                }
            }
        }

        public List<OtherCostCenter> OtherCostCenters
        {
            get => _otherCostCenters ?? (_otherCostCenters = new List<OtherCostCenter>());
            set
            {
                if (_otherCostCenters != value)
                {
                    _otherCostCenters = value;
                    OnPropertyChanged();
                }
            }
        }

        public string SelectedDateModalTitle
        {
            get => _selectedDateModalTitle;
            set
            {
                if (_selectedDateModalTitle != value)
                {
                    _selectedDateModalTitle = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Set to true only at the end of a successful SaveSelectedMultiDateCommand; nothing in
        /// this class resets it.
        /// </summary>
        public bool IsMultiDateModalSaveComplete { get; set; }

        public Guid Guid { get; set; }

        /// <summary>
        /// Raised by the date commands with one of three outcomes: Failure for missing input,
        /// ValidationError for a rejected entry, and Reset after ProcessedDates has changed.
        /// </summary>
        public event EventHandler<Outcomes> ProcessedDatesChangeAttempted;

        public ICommand SaveSelectedDateCommand { get; }
        public ICommand SaveSelectedMultiDateCommand { get; }

        public ICommand DeleteSelectedDateCommand { get; }
        public ICommand DeleteSelectedMultiDateCommand { get; }
        public ICommand ExtendedDeleteDateDtoCommand { get; }
        public ICommand DeleteDateDtoCommand { get; }

        /// <summary>
        /// Holds at most one entry per calendar day, in date order. The save commands replace the
        /// collection with a sorted copy through this setter, and that is what raises notifications
        /// for LocalAwayDatesSelected and ExpenseAmount. In-place Add and Remove calls elsewhere
        /// bypass the setter, so those paths raise both notifications themselves.
        /// </summary>
        public ObservableCollection<DailyAllowanceExpenseDateDto> ProcessedDates
        {
            get => _processedDates ?? (_processedDates = new ObservableCollection<DailyAllowanceExpenseDateDto>());
            set
            {
                if (_processedDates != value)
                {
                    _processedDates = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(LocalAwayDatesSelected));
                    OnPropertyChanged(nameof(ExpenseAmount));
                }
            }
        }

        /// <summary>
        /// Counts are taken over the whole collection on each read. Example: three Local days and
        /// two Away days give "Local: 3 Away: 2".
        /// </summary>
        public string LocalAwayDatesSelected => $"Local: {ProcessedDates.Count(date => date.LocationType == DeaLocationType.Local)} Away: {ProcessedDates.Count(date => date.LocationType == DeaLocationType.Away)}";

        /// <summary>
        /// Read from the first and last entries of ProcessedDates, which is correct only because
        /// the collection is kept sorted; null when no days are chosen.
        /// </summary>
        public DateTime? EarliestProcessedDate { get; private set; }

        public DateTime? LatestProcessedDate { get; private set; }

        /// <summary>
        /// Filled only in the constructor, with the date-only values of a saved expense's days.
        /// </summary>
        public List<DateTime> HighlightedDates { get; set; }

        public DateTime MinDate
        {
            get => _minDate;
            set
            {
                if (_minDate != value)
                {
                    _minDate = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime MaxDate
        {
            get => _maxDate;
            set
            {
                if (_maxDate != value)
                {
                    _maxDate = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime DisplayedMonthYear
        {
            get => _displayedMonthYear;
            set
            {
                if (_displayedMonthYear != value)
                {
                    _displayedMonthYear = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Set only in the constructor. For a saved expense it is the first of that month; for a
        /// new one it keeps startDate's day.
        /// </summary>
        public DateTime PreviouslySelectedMonthYear { get; set; }

        /// <summary>
        /// Sum of every day's Rate as a decimal, and zero when no days are chosen. Example: two
        /// Away days at 50 and one Local day at 20 give 120.
        /// </summary>
        public decimal ExpenseAmount => !ProcessedDates.IsNullOrEmpty() ? ProcessedDates.Sum(date => date.Rate) : 0M;

        public string CommentsLabel
        {
            get => _commentsLabel;
            set
            {
                if (_commentsLabel != value)
                {
                    _commentsLabel = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Any real change marks the expense as edited through the base ExpenseIsEdited flag;
        /// Purpose does the same.
        /// </summary>
        public string Comments
        {
            get => _comments;
            set
            {
                if (_comments != value)
                {
                    ExpenseIsEdited = true;
                    _comments = value;
                    OnPropertyChanged();
                }
            }
        }

        public string PurposeLabel
        {
            get => _purposeLabel;
            set
            {
                if (_purposeLabel != value)
                {
                    _purposeLabel = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Purpose
        {
            get => _purpose;
            set
            {
                if (_purpose != value)
                {
                    ExpenseIsEdited = true;
                    _purpose = value;
                    OnPropertyChanged();
                }
            }
        }

        public ExpenseProfile ExpenseProfile { get; set; }

        public bool ExpenseSetForOfflineSubmission;

        public bool ClaimSubmissionIsInProgress { get; set; }

        /// <summary>
        /// Used for outcomes that are not errors: a user cancellation, or declining the over-limit
        /// warning. Real failures go to ValidationErrors.
        /// </summary>
        public string SubmissionValidationMessage { get; private set; }

        public string SignatureUri { get; set; }

        public string SubmitClaimButtonText
        {
            get => _submitClaimButtonText;
            set
            {
                if (_submitClaimButtonText != value)
                {
                    _submitClaimButtonText = value;
                    OnPropertyChanged();
                }
            }
        }

        public Color SubmitClaimButtonColor
        {
            get => _submitClaimButtonColor;
            set
            {
                if (_submitClaimButtonColor != value)
                {
                    _submitClaimButtonColor = value;
                    OnPropertyChanged();
                }
            }
        }

        public Color SubmitClaimTextColor
        {
            get => _submitClaimTextColor;
            set
            {
                if (_submitClaimTextColor != value)
                {
                    _submitClaimTextColor = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Written by CanSaveExpense on every read, and by SubmitExpenseClaimsAsync and its
        /// rollback helpers when something fails.
        /// </summary>
        public string ValidationErrors { get; private set; }

        /// <summary>
        /// Reading this property has a side effect: it clears ValidationErrors, then refills it
        /// with every failed rule, joined by blank lines. Example: with no days chosen,
        /// SubmitAsClaim true and empty Comments, both messages come back separated by two newlines
        /// and the result is false.
        /// </summary>
        public bool CanSaveExpense
        {
            get
            {
                ValidationErrors = string.Empty;

                var errors = new List<string>();

                // Expense - Dates
                if (ProcessedDates.Count < 1)
                {
                    errors.Add("You must select at least one day.");
                }

                // Expense - Claim Logic (based on the checkbox for the claim)
                if (SubmitAsClaim && string.IsNullOrEmpty(Comments))
                {
                    errors.Add("The purpose of the expense must be entered.");
                }

                // Evaluate if there are any validation errors.
                var canSave = errors.Count < 1;

                // Append comma delimited errors if applicable. 
                if (!canSave)
                {
                    ValidationErrors = string.Join("\n\n", errors);
                }

                return canSave;
            }
        }
        #endregion

        #region Bool, Double, DateTime, List<DateTime>

        private double _commentWidthRequest;
        private DateTime _dateToColorOverride;
        private DateTime _dateToColorReset;
        private DateTime _dateToUnset;

        private bool _IsOverlappedBusinessMeal;

        #endregion

        #region DailyAllowanceExpenseDateDto
        private DailyAllowanceExpenseDateDto _selectedDate;
        #endregion

        #region List<DailyAllowanceExpenseDateDto>

        private List<DailyAllowanceExpenseDateDto> _selectedDates;

        private List<DailyAllowanceExpenseDateDto> _tempSelectedDates;

        #endregion

        #region ClaimGroupSource

        private ClaimGroupSource _selectedCostCenterType;

        #endregion

        #region List & Fields

        private List<Committee> _committees;

        private BaseClaimGroup _selectedCostCenter;

        private List<Domicile> _domiciles;

        private List<Department> _departments;

        private List<OtherCostCenter> _otherCostCenters;

        private string _selectedCostCenterNodeId = string.Empty;

        private string _selectedCostCenterName = string.Empty;

        private string _selectedDateModalTitle;

        /// <summary>
        /// Stamped with the UTC time on each SaveExpenseAsync and stored as LastServerUpdatedDate.
        /// </summary>
        private DateTime? _lastUpdatedDate;
        #endregion

        #region ObservableCollection (ProcessedDates)

        private ObservableCollection<DailyAllowanceExpenseDateDto> _processedDates;

        #endregion

        #region DateTime & List<DateTime>

        /// <summary>
        /// Always the first day of a month. It selects the month whose rate set, limits and date
        /// window apply, and it is stored as ExpenseMonthYear.
        /// </summary>
        private DateTime _displayedMonthYear = DateTime.Now.FirstDayOfMonth();

        private DateTime _minDate;
        private DateTime _maxDate;
        #endregion

        #region String

        private string _commentsLabel = "Comments";

        private string _comments = string.Empty;

        private string _purposeLabel = "Purpose";

        private string _purpose = string.Empty;
        #endregion

        #region DailyAllowanceExpense
        /// <summary>
        /// Parent claim id given at construction. It is copied into saved records and limits the
        /// search in CheckForExitstingDeaExpense.
        /// </summary>
        public readonly int ExpenseClaimId;

        /// <summary>
        /// The stored record, or null for a new expense. An Id above zero switches SaveExpenseAsync
        /// from insert to update and is stamped into each day as DailyAllowanceExpenseId.
        /// </summary>
        public DailyAllowanceExpenseDto SavedDailyAllowanceExpense;
        #endregion

        #region UserProfile
        /// <summary>
        /// Null until GetUserProfile runs. Without it, ValidateDateSelectionAsync skips role caps
        /// and applies the normal monthly limit.
        /// </summary>
        private UserProfile _profile;
        #endregion

        #region Colors & Strings

        private string _submitClaimButtonText = "Submit DEA Claim";

        private Color _submitClaimButtonColor = ConstantColors.DisabledColor;

        private Color _submitClaimTextColor = ConstantColors.SecondaryColor;

        #endregion

        #region   Services   ---   IExpenseService  |  IAlertService  |  ExpenseProfileSettingsViewModel  |  ClaimGroupViewModel  |  ExpenseClaimViewModel

        private readonly ExpenseProfileSettingsViewModel _profileSettingVm;

        private readonly IExpenseService _expenseService;

        private readonly ClaimGroupViewModel _claimGrpViewModel;

        private readonly ExpenseClaimViewModel _expClaimViewModel;

        private readonly IFileHelper _fileHelper;

        private readonly INativeHelper _nativeHelper;

        #endregion

        #region Cancellation

        /// <summary>
        /// Set by CancelTasks so that a canceled service result is reported as a user cancellation
        /// in SubmissionValidationMessage rather than as a validation error.
        /// </summary>
        private bool _userInitiatedCancel;

        #endregion

        #region Constructors   ---   Set(No Args)  |  Set(Expense Request/Edit)  |  Set(Service Injections)

        /// <summary>
        /// Leaves every service and command null, so only the plain bindable properties work on an
        /// instance built this way.
        /// </summary>
        public DailyAllowanceExpenseViewModel()
        {

        }

        /// <summary>
        /// Set your view up for a new expense by not providing a currentDailyAllowanceExpense, or for editing by passing the existing DailyAllowanceExpenseDto.
        /// 
        /// Pass in the start date (used for a new expense; an existing expense uses its ExpenseMonthYear)
        /// Pass in pickCostCenter to submit the expense as a claim with cost centers or not
        /// </summary>
        /// <param name="expenseClaimId"></param>
        /// <param name="startDate"></param>
        /// <param name="pickCostCenter"></param>
        /// <param name="currentDailyAllowanceExpense"></param>
        public DailyAllowanceExpenseViewModel(int expenseClaimId, DateTime startDate, bool pickCostCenter, DailyAllowanceExpenseDto currentDailyAllowanceExpense = null)
            : this(new ExpenseService(), new AlertService(), DependencyService.Get<IFileHelper>(), DependencyService.Get<INativeHelper>(), new ExpenseProfileSettingsViewModel(), new ClaimGroupViewModel(), new ExpenseClaimViewModel(), expenseClaimId, startDate, pickCostCenter, currentDailyAllowanceExpense)
        {
        }

        /// <summary>
        /// Stores the services, then either restores a saved expense or starts a new one, sets the
        /// selectable range and builds the six commands. The command bodies are async lambdas, so
        /// Execute returns at their first await rather than when their work is done.
        /// </summary>
        public DailyAllowanceExpenseViewModel(IExpenseService expenseService, IAlertService alertService, IFileHelper fileHelper, INativeHelper nativeHelper, ExpenseProfileSettingsViewModel profileSettingVm, ClaimGroupViewModel claimGrpViewModel,
            ExpenseClaimViewModel expClaimViewModel, int expenseClaimId, DateTime startDate, bool pickCostCenters, DailyAllowanceExpenseDto currentDailyAllowanceExpense = null) : base(alertService)
        {
            // Dependency injections
            _expenseService = expenseService;

            _profileSettingVm = profileSettingVm;

            _claimGrpViewModel = claimGrpViewModel;

            _expClaimViewModel = expClaimViewModel;

            _fileHelper = fileHelper;

            _nativeHelper = nativeHelper;

            SubmitAsClaim = pickCostCenters;

            ExpenseClaimId = expenseClaimId;

            SavedDailyAllowanceExpense = currentDailyAllowanceExpense;

            _commentWidthRequest = 200;

            if (currentDailyAllowanceExpense != null)
            {
                // A saved record with an empty Guid is given a fresh one, so later saves and
                // claims carry a non-empty identifier.
                Guid = currentDailyAllowanceExpense.Guid == System.Guid.Empty ? System.Guid.NewGuid() : currentDailyAllowanceExpense.Guid;

                Comments = currentDailyAllowanceExpense.Comments;
                HasValidationErrors = currentDailyAllowanceExpense.HasValidationErrors;

                PreviouslySelectedMonthYear = currentDailyAllowanceExpense.ExpenseMonthYear.Date.FirstDayOfMonth();
                DisplayedMonthYear = currentDailyAllowanceExpense.ExpenseMonthYear.Date.FirstDayOfMonth();

                if (!string.IsNullOrEmpty(currentDailyAllowanceExpense.SerializedSelectedDateDtos))
                {
                    // The stored JSON has the same form that SaveExpenseAsync writes. It is sorted
                    // again here so that EarliestProcessedDate and LatestProcessedDate read the
                    // right ends.
                    var selectedDateDtos = DeserializeAllowanceDates(currentDailyAllowanceExpense.SerializedSelectedDateDtos);

                    HighlightedDates = selectedDateDtos.Select(dt => dt.Date.Date).ToList();
                    ProcessedDates = new ObservableCollection<DailyAllowanceExpenseDateDto>(selectedDateDtos.OrderBy(dt => dt.Date));

                    ProcessedDatesChangeAttempted?.Invoke(this, Outcomes.Reset);

                    EarliestProcessedDate = ProcessedDates.FirstOrDefault()?.Date;
                    LatestProcessedDate = ProcessedDates.LastOrDefault()?.Date;
                }
            }
            else
            {
                Guid = System.Guid.NewGuid();

                PreviouslySelectedMonthYear = startDate.Date;
                DisplayedMonthYear = startDate.Date.FirstDayOfMonth();
                Comments = string.Empty;
                HasValidationErrors = false;
            }

            // The calendar range runs from the first day of the month one year before the current
            // month to the last day of the current month.
            MinDate = DateTime.Now.AddYears(-1).Date.FirstDayOfMonth();
            MaxDate = DateTime.Now.Date.LastDayOfMonth();

            // Commits the single-date modal. It validates SelectedDate, stamps the picked cost
            // center, purpose and meal overlap into it, prices it, and puts it into ProcessedDates
            // in place of any entry for the same day.
            SaveSelectedDateCommand = new Command(async () =>
            {
                // Send out null selected date error message
                if (SelectedDate == null)
                {
                    await AlertService.DisplayAlert("ERROR", "The selected date is null.\n\nContact the IT Help Desk if the problem persists.", "OK");
                    ProcessedDatesChangeAttempted?.Invoke(this, Outcomes.Failure);
                    return;
                }

                // Selected Date
                var selectedDatDto = SelectedDate;

                // Bool for away determination (used in a few spots)
                var isAway = selectedDatDto.LocationType == DeaLocationType.Away;

                // Based on whether location type is local or away, do some checks.
                if (isAway)
                {
                    if (string.IsNullOrEmpty(selectedDatDto.LocationValue))
                    {
                        await AlertService.DisplayAlert("ERROR", "You must enter a Location if Away is selected.", "OK");
                        ProcessedDatesChangeAttempted?.Invoke(this, Outcomes.ValidationError);
                        return;
                    }

                    // Away days are colored through DateToColorOverride. A Local day is reset to
                    // the default color and loses any location text, so switching a day from Away
                    // to Local leaves no stale value.
                    DateToColorOverride = selectedDatDto.Date.Date;
                }
                else
                {
                    selectedDatDto.LocationValue = null;
                    DateToColorReset = selectedDatDto.Date.Date;
                }

                // Zero until the expense has been saved once; SaveExpenseAsync later stamps the
                // real id into every day.
                selectedDatDto.DailyAllowanceExpenseId = SavedDailyAllowanceExpense?.Id ?? 0;
                // Strips any time part so the day compares equal to calendar dates and to the
                // duplicate lookup below.
                selectedDatDto.Date = SelectedDate.Date.Date;
                selectedDatDto.CostCenterId = SelectedCostCenterNodeId;
                selectedDatDto.CostCenterName = SelectedCostCenterName;
                selectedDatDto.CostCenterType = SelectedCostCenterType;
                selectedDatDto.Purpose = Purpose;
                selectedDatDto.OverlapBusinessMeal = IsOverlappedBusinessMeal;

                // In claim mode all three cost center fields must be set. The check runs after
                // they are copied, so an empty picker is caught.
                if (SubmitAsClaim)
                {
                    if (string.IsNullOrEmpty(selectedDatDto.CostCenterId) || string.IsNullOrEmpty(selectedDatDto.CostCenterName) || selectedDatDto.CostCenterType == ClaimGroupSource.None)
                    {
                        await AlertService.DisplayAlert("ERROR", "You must pick a Cost Center for the selected date.", "OK");
                        ProcessedDatesChangeAttempted?.Invoke(this, Outcomes.ValidationError);
                        return;
                    }
                }

                // The picker is cleared only after validation passes, so a rejected save keeps the
                // user's choice for another try.
                SelectedCostCenterNodeId = string.Empty;
                SelectedCostCenterType = ClaimGroupSource.None;
                SelectedCostCenterName = string.Empty;

                // The rate set is the one in effect on the day itself, so days on either side of a
                // rate change are priced differently. Example: if DeaAwayRate is 50 and
                // OverlapBMSubtractionAmount is 10, an Away day with the overlap checked gets 40,
                // and without it gets 50.
                var rateSet = App.GetEffectiveDynamicPropertySet(selectedDatDto.Date);
                selectedDatDto.Rate = ((isAway ? rateSet.DeaAwayRate : rateSet.DeaLocalRate) - (selectedDatDto.OverlapBusinessMeal ? rateSet.OverlapBMSubtractionAmount : 0.0M));

                // Dump it if it exists (handling potential changes to existing ones)
                var existingDto = ProcessedDates.ToList().FirstOrDefault(dt => dt.Date.Date == selectedDatDto.Date.Date);

                // Matching is by calendar day, so editing or re-adding a day replaces the old
                // entry instead of duplicating it.
                if (existingDto != null)
                {
                    ProcessedDates.Remove(existingDto);
                }

                ProcessedDates.Add(selectedDatDto);
                // Rebuilding through the setter restores date order and raises notifications for
                // the collection and its derived values.
                ProcessedDates = new ObservableCollection<DailyAllowanceExpenseDateDto>(ProcessedDates.OrderBy(dt => dt.Date));

                ProcessedDatesChangeAttempted?.Invoke(this, Outcomes.Reset);

                ExpenseIsEdited = true;

                // Remove the cached SelectedDate
                SelectedDate = null;

                // Read after the sort, so the first and last entries give the true date range.
                EarliestProcessedDate = ProcessedDates.FirstOrDefault()?.Date;
                LatestProcessedDate = ProcessedDates.LastOrDefault()?.Date;

                OnPropertyChanged(nameof(LocalAwayDatesSelected));

                OnPropertyChanged(nameof(ExpenseAmount));

                // Shows the new total on the submit button.
                SetSubmitButtonSubmittable();
            });

            // Applies one location and cost center to several days at once. Each picked day
            // becomes a new DTO: location type, location value and cost center id come from
            // SelectedDate, date and meal overlap come from its own entry, and Purpose and the
            // picked cost center come from this view model.
            SaveSelectedMultiDateCommand = new Command(async () =>
            {
                // Send out null selected date error message
                if (SelectedDates.IsNullOrEmpty())
                {
                    await AlertService.DisplayAlert("ERROR", "The selected dates are null.\n\nContact the IT Help Desk if the problem persists.", "OK");
                    ProcessedDatesChangeAttempted?.Invoke(this, Outcomes.Failure);
                    return;
                }

                foreach (var date in SelectedDates)
                {
                    var selectedDatDto = new DailyAllowanceExpenseDateDto()
                    {
                        LocationType = SelectedDate.LocationType,
                        LocationValue = SelectedDate.LocationValue,
                        CostCenterId = SelectedDate.CostCenterId,
                        Date = date.Date.Date,
                        Purpose = date.Purpose,
                        OverlapBusinessMeal = date.OverlapBusinessMeal
                    };

                    // Bool for away determination (used in a few spots)
                    var isAway = selectedDatDto.LocationType == DeaLocationType.Away;

                    // Based on whether location type is local or away, do some checks.
                    if (isAway)
                    {
                        if (string.IsNullOrEmpty(selectedDatDto.LocationValue))
                        {
                            await AlertService.DisplayAlert("ERROR", "You must enter a Location if Away is selected.", "OK");
                            ProcessedDatesChangeAttempted?.Invoke(this, Outcomes.ValidationError);
                            return;
                        }
                    }
                    else
                    {
                        selectedDatDto.LocationValue = null;
                    }

                    selectedDatDto.DailyAllowanceExpenseId = SavedDailyAllowanceExpense?.Id ?? 0;
                    // These overwrite the CostCenterId and Purpose set in the initializer above,
                    // so the picker and the Purpose property take precedence.
                    selectedDatDto.CostCenterId = SelectedCostCenterNodeId;
                    selectedDatDto.CostCenterName = SelectedCostCenterName;
                    selectedDatDto.CostCenterType = SelectedCostCenterType;
                    selectedDatDto.Purpose = Purpose;

                    if (SubmitAsClaim)
                    {
                        if (string.IsNullOrEmpty(selectedDatDto.CostCenterId) || string.IsNullOrEmpty(selectedDatDto.CostCenterName) || selectedDatDto.CostCenterType == ClaimGroupSource.None)
                        {
                            await AlertService.DisplayAlert("ERROR", "You must pick a Cost Center for the selected dates.", "OK");
                            ProcessedDatesChangeAttempted?.Invoke(this, Outcomes.ValidationError);
                            return;
                        }
                    }

                    var rateSet = App.GetEffectiveDynamicPropertySet(selectedDatDto.Date);
                    selectedDatDto.Rate = ((isAway ? rateSet.DeaAwayRate : rateSet.DeaLocalRate) - (selectedDatDto.OverlapBusinessMeal ? rateSet.OverlapBMSubtractionAmount : 0.0M));

                    // Dump it if it exists (handling potential changes to existing ones)
                    var existingDto = ProcessedDates.ToList().FirstOrDefault(dt => dt.Date.Date == selectedDatDto.Date.Date);

                    // As in the single-date save, an entry for the same calendar day is replaced
                    // rather than duplicated.
                    if (existingDto != null)
                    {
                        ProcessedDates.Remove(existingDto);
                    }

                    ProcessedDates.Add(selectedDatDto);
                }

                // The picker is cleared once, after every day has passed validation.
                SelectedCostCenterNodeId = string.Empty;
                SelectedCostCenterType = ClaimGroupSource.None;
                SelectedCostCenterName = string.Empty;

                ProcessedDates = new ObservableCollection<DailyAllowanceExpenseDateDto>(ProcessedDates.OrderBy(dt => dt.Date));

                ProcessedDatesChangeAttempted?.Invoke(this, Outcomes.Reset);

                ExpenseIsEdited = true;

                SelectedDates = new List<DailyAllowanceExpenseDateDto>();

                EarliestProcessedDate = ProcessedDates.FirstOrDefault()?.Date;
                LatestProcessedDate = ProcessedDates.LastOrDefault()?.Date;

                // For fixing a screenrenderer issue with dates not turning green immediately.
                foreach (var awayDatesToRedraw in ProcessedDates.Where(pd => pd.LocationType == DeaLocationType.Away).ToList())
                {
                    // Each Away day is sent one at a time with a 100 ms pause so the renderer can
                    // color it. With five Away days this adds about half a second before the
                    // command finishes.
                    DateToColorOverride = awayDatesToRedraw.Date.Date;

                    await Task.Delay(100);
                }

                OnPropertyChanged(nameof(LocalAwayDatesSelected));

                OnPropertyChanged(nameof(ExpenseAmount));

                SetSubmitButtonSubmittable();

                IsMultiDateModalSaveComplete = true;
            });

            // Clears the calendar mark for the selected day first, then removes the day from
            // ProcessedDates through DeleteDateDtoCommand.
            DeleteSelectedDateCommand = new Command(async () =>
            {
                if (SelectedDate == null)
                {
                    ProcessedDatesChangeAttempted?.Invoke(this, Outcomes.Failure);
                    return;
                }

                await UnsetCalendarDateAsync(SelectedDate.Date.Date);

                DeleteDateDtoCommand.Execute(SelectedDate);
            });

            DeleteSelectedMultiDateCommand = new Command(async () =>
            {
                if (SelectedDates.IsNullOrEmpty())
                {
                    ProcessedDatesChangeAttempted?.Invoke(this, Outcomes.Failure);
                    return;
                }

                // The loop keeps walking the original list even though each delete replaces
                // SelectedDates with a new empty list in RemoveProcessedDate.
                foreach (var date in SelectedDates)
                {
                    await UnsetCalendarDateAsync(date.Date);

                    DeleteDateDtoCommand.Execute(date);
                }
            });

            // Delete entry point for a DTO that may not be the stored instance. It finds the
            // stored entry by calendar day, clears its calendar mark and then hands the removal to
            // DeleteDateDtoCommand.
            ExtendedDeleteDateDtoCommand = new Command<DailyAllowanceExpenseDateDto>(async dateDto =>
            {
                if (dateDto == null)
                {
                    ProcessedDatesChangeAttempted?.Invoke(this, Outcomes.Failure);
                    return;
                }

                var existingDto = ProcessedDates.FirstOrDefault(dt => dt.Date.Date == dateDto.Date.Date);

                if (existingDto == null)
                {
                    ProcessedDatesChangeAttempted?.Invoke(this, Outcomes.Failure);
                    return;
                }

                await UnsetCalendarDateAsync(existingDto.Date.Date);

                DeleteDateDtoCommand.Execute(existingDto);
            });

            // Performs the removal without touching the calendar, and also clears the cost center
            // picker. After a successful removal, the submit button shows the new total, or
            // returns to its default look when no days are left.
            DeleteDateDtoCommand = new Command<DailyAllowanceExpenseDateDto>(dateDto =>
            {
                if (dateDto == null)
                {
                    ProcessedDatesChangeAttempted?.Invoke(this, Outcomes.Failure);
                    return;
                }

                SelectedCostCenterNodeId = string.Empty;
                SelectedCostCenterType = ClaimGroupSource.None;
                SelectedCostCenterName = string.Empty;

                var existingDto = ProcessedDates.FirstOrDefault(dt => dt.Date.Date == dateDto.Date.Date);

                if (existingDto == null)
                {
                    ProcessedDatesChangeAttempted?.Invoke(this, Outcomes.Failure);
                    return;
                }

                RemoveProcessedDate(existingDto);

                ProcessedDatesChangeAttempted?.Invoke(this, Outcomes.Reset);

                if (ProcessedDates.IsNotNullOrEmpty())
                {
                    SetSubmitButtonSubmittable();
                }
                else
                {
                    SetSubmitButtonDefault();
                }
            });
        }
        #endregion

        #region Public Methods   ---   HandleDateSelected(When Date Clicked)  |  ValidateDateSelection (Return Bool)  |  GetCostCentersAsync  |  Save(All To DB)  |  Submit(To Background Task)  |  CheckForExitstingDeaExpense  |  GetUserProfile
        /// <summary>
        /// Called when a calendar day is tapped. An existing day opens for editing with no checks;
        /// a new day must first pass ValidateDateSelectionAsync. A false result means the tap was
        /// refused, and its calendar mark has already been undone there.
        /// </summary>
        public async Task<bool> HandleDateSelected(DateTime date, DeaLocationType locationType = DeaLocationType.Local, string locationValue = null, string costCenterId = null)
        {
            var existingDateDto = ProcessedDates.ToList().FirstOrDefault(dtDto => dtDto.Date.Date == date.Date);

            if (existingDateDto != null)
            {
                SelectedDateModalTitle = "Edit Date Info";

                SelectedDate = existingDateDto;
            }
            else
            {
                SelectedDateModalTitle = "Add Date";

                // Returns a boolean as to whether or not the date selection should proceed.
                var canCreateNewDate = await ValidateDateSelectionAsync(date);

                if (!canCreateNewDate)
                {
                    return false;
                }

                SelectedDate = new DailyAllowanceExpenseDateDto(date)
                {
                    LocationType = locationType,
                    LocationValue = locationValue,
                    CostCenterId = costCenterId
                };
            }

            return true;
        }

        /// <summary>
        /// A month whose last day is more than MaxDaysPastAllowed days ago (from the set effective
        /// for that month) is outside the window in which its dates may still be claimed.
        /// </summary>
        public Task<(bool ShowAlert, string AlertMessage)> DailyAllowanceEditWindowCheckAsync()
        {
            var rateSet = App.GetEffectiveDynamicPropertySet(DisplayedMonthYear.FirstDayOfMonth());

            // Example: with MaxDaysPastAllowed at 60, the alert shows when the month's last day is
            // 61 or more days before today. A last day exactly 60 days back still passes, because
            // the comparison is strict.
            if (DisplayedMonthYear.LastDayOfMonth().Date < DateTime.Today.AddDays(-rateSet.MaxDaysPastAllowed))
            {
                return Task.FromResult((true, $"Dates in {DisplayedMonthYear:MMMM yyyy} are more than {rateSet.MaxDaysPastAllowed} days in the past and can no longer be claimed."));
            }

            return Task.FromResult((false, (string)null));
        }

        /// <summary>
        /// Checks run in a fixed order: monthly cap, future date, then displayed month. The first
        /// failure shows an alert, clears the tapped day from the calendar and returns false. The
        /// cap is compared with ProcessedDates.Count, the days already chosen in this expense.
        /// </summary>
        public async Task<bool> ValidateDateSelectionAsync(DateTime date)
        {
            // Selected Month's RateSet, used for subsequent checks
            var rateSet = App.GetEffectiveDynamicPropertySet(new DateTime(DisplayedMonthYear.Year, DisplayedMonthYear.Month, 1));

            var exceptionRoleCaps = rateSet.DeaExceptionMonthlyCaps;

            var allowedDateCap = 0;

            string roleName = null;

            // Role caps apply only when the rate set lists them and GetUserProfile has loaded a
            // profile with roles.
            if (!string.IsNullOrEmpty(exceptionRoleCaps) && _profile != null && _profile.Roles.IsNotNullOrEmpty())
            {
                var exceptionRoles = JsonConvert.DeserializeObject<List<DailyAllowanceMonthlyCaps>>(exceptionRoleCaps);

                foreach (var exceptionRole in exceptionRoles)
                {
                    foreach (var role in _profile.Roles)
                    {
                        // A listed role matches when its name contains one of the user's role
                        // names, ignoring case. Names containing "expense administrator" never
                        // match, and the highest matching Cap wins. Example: two matching entries
                        // with caps 10 and 15 give a limit of 15, shown with the DisplayRoleName
                        // of the entry capped at 15.
                        if (exceptionRole.RoleName.ToLowerInvariant().Contains(role.RoleName.ToLowerInvariant()) && !exceptionRole.RoleName.ToLowerInvariant().Contains("expense administrator") && exceptionRole.Cap > allowedDateCap)
                        {
                            allowedDateCap = exceptionRole.Cap;
                            roleName = exceptionRole.DisplayRoleName;
                        }
                    }
                }
            }

            // A matching role cap replaces DeaNormalMonthlyLimit rather than adding to it.
            // Example: with a cap of 15 and 15 days already chosen, a sixteenth new day is
            // refused.
            if (allowedDateCap > 0)
            {
                if (ProcessedDates.Count >= allowedDateCap)
                {
                    // DeaExceptionMonthlyLimitMessage is used as a format string that takes the
                    // role display name as {0} and the cap as {1}.
                    await AlertService.DisplayAlert("ERROR", string.Format(rateSet.DeaExceptionMonthlyLimitMessage, roleName, allowedDateCap), "OK");

                    await UnsetCalendarDateAsync(date);

                    return false;
                }
            }
            else if (ProcessedDates.Count >= rateSet.DeaNormalMonthlyLimit)
            {
                await AlertService.DisplayAlert("ERROR", $"You can only claim {rateSet.DeaNormalMonthlyLimit} days per month.", "OK");

                await UnsetCalendarDateAsync(date);

                return false;
            }

            // A day passes when it is not later than today's midnight; calendar dates carry no
            // time part, so today itself is allowed.
            if (DateTime.Today < date)
            {
                await AlertService.DisplayAlert("ERROR", "The selected date cannot be in the future.", "OK");

                await UnsetCalendarDateAsync(date);

                return false;
            }

            // Both sides are reduced to the first of their month, so any day inside the displayed
            // month passes.
            if (DisplayedMonthYear.Date.FirstDayOfMonth() != date.FirstDayOfMonth())
            {
                await AlertService.DisplayAlert("ERROR", $"The selected date must be within the month of {DisplayedMonthYear:MMMM}.", "OK");

                await UnsetCalendarDateAsync(date);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills Domiciles, Committees, Departments and OtherCostCenters from claim groups. It
        /// fetches from the server only when connected and the last refresh time is unset or older
        /// than GeneralRefreshTimeout; otherwise it reads the local copy. Returns false only when a
        /// fetch is already running.
        /// </summary>
        public async Task<bool> GetCostCentersAsync()
        {
            if (CostCenterIsInProgress)
            {
                return false;
            }

            // Group ids requested from the claim group view model; the switch below sends each
            // group to its list.
            var chosenCostCenters = new List<int>
            {
                1,
                2,
                3,
                4,
                1008
            };

            List<BaseClaimGroup> validatedClaimGroups;

            if (App.IsConnected)
            {
                if (App.CostCenterRefreshTimeStamp == DateTime.MinValue || App.CostCenterRefreshTimeStamp <= DateTime.UtcNow.Subtract(ConstantNetworkSettings.GeneralRefreshTimeout))
                {
                    CostCenterIsInProgress = true;

                    // The flag is cleared right after the await, so it blocks re-entry only during
                    // the network call.
                    var claimGroupReturn = await _claimGrpViewModel.GetCostCentersAsync(chosenCostCenters);

                    CostCenterIsInProgress = false;

                    // An error is only reported; the code goes on with claimGroupReturn.ItemList
                    // either way.
                    if (!string.IsNullOrEmpty(claimGroupReturn.ErrorMessage))
                    {
                        await AlertService.DisplayAlert("ERROR", $"{claimGroupReturn.ErrorMessage.Trim().Trim('.')}. Showing previously saved Committees, Departments, and National Officers.", "OK");
                    }

                    validatedClaimGroups = claimGroupReturn.ItemList;
                }
                else
                {

                    validatedClaimGroups = await _claimGrpViewModel.GetLocalCostCentersAsync(chosenCostCenters);
                }
            }
            else
            {
                validatedClaimGroups = await _claimGrpViewModel.GetLocalCostCentersAsync(chosenCostCenters);
            }

            // OtherCostCenters starts empty on each call because two group ids append to it. The
            // other lists are replaced only when their group is present, so an absent group keeps
            // its previous list.
            OtherCostCenters = new List<OtherCostCenter>();
            var hasOtherBeenCleared = false;

            var groupCostCenters = validatedClaimGroups.GroupBy(grp => grp.GroupId);

            foreach (var costCenterGrp in groupCostCenters)
            {
                var costCenterId = costCenterGrp.Key;

                switch (costCenterId)
                {
                    case 2:
                        Domiciles = await _claimGrpViewModel.ProcessDomicilesAsync(costCenterGrp.ToList());
                        break;

                    case 3:
                        Committees = await _claimGrpViewModel.ProcessCommitteesAsync(costCenterGrp.ToList());
                        break;

                    case 4:
                        Departments = await _claimGrpViewModel.ProcessDepartmentsAsync(costCenterGrp.ToList());
                        break;

                    case 1:
                    case 1008:
                        // The second argument is true only for the first of these groups handled
                        // in this call; later entries are appended to the same list instance.
                        OtherCostCenters.AddRange(await _claimGrpViewModel.ProcessOthersAsync(costCenterGrp.ToList(), !hasOtherBeenCleared));
                        hasOtherBeenCleared = true;
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the whole month as one local record: an update when SavedDailyAllowanceExpense
        /// has an Id above zero, otherwise an insert. It then makes that record the saved one,
        /// clears the selection and the cost center picker, and sets the submit button by whether
        /// any days remain.
        /// </summary>
        public async Task SaveExpenseAsync()
        {
            // If the expense exists (edit mode)
            if (SavedDailyAllowanceExpense != null && SavedDailyAllowanceExpense.Id > 0)
            {
                foreach (var dateExpense in ProcessedDates)
                {
                    dateExpense.DailyAllowanceExpenseId = SavedDailyAllowanceExpense.Id;
                }
            }

            _lastUpdatedDate = DateTime.UtcNow;

            // Create the DTO for the local DB save.
            var expense = new DailyAllowanceExpenseDto()
            {
                Guid = this.Guid,
                ExpenseClaimId = ExpenseClaimId,
                SerializedSelectedDateDtos = JsonConvert.SerializeObject(ProcessedDates),
                ExpenseMonthYear = DateTime.SpecifyKind(_displayedMonthYear, DateTimeKind.Unspecified).Date,
                ExpenseAmount = ExpenseAmount,
                Comments = _comments,
                DuplicateEntryComment = string.Empty,
                Status = SubmitAsClaim ? "Draft" : string.Empty,
                HasValidationErrors = HasValidationErrors,
                IsClaim = SubmitAsClaim,
                LastServerUpdatedDate = _lastUpdatedDate
            };

            // The employee number is cached on App. When it is empty it is loaded from the first
            // stored account, and with no account the save throws before anything is written.
            if (string.IsNullOrEmpty(App.EmployeeNumber))
            {
                var account = (await App.AccountRepo.AllAsync()).FirstOrDefault();

                if (account is null)
                {
                    throw new NullReferenceException($"\nIn {nameof(DailyAllowanceExpenseViewModel)}.{nameof(SaveExpenseAsync)}() - Unable to find an existing {nameof(Account)} record in the DB.\n");
                }

                App.EmployeeNumber = account.EmployeeNumber;
            }

            expense.EmployeeId = App.EmployeeNumber;

            if (SavedDailyAllowanceExpense != null && SavedDailyAllowanceExpense.Id > 0)
            {
                expense.Id = SavedDailyAllowanceExpense.Id;

                // Save/Update this Expense.
                await App.DailyAllowanceRepo.ExecuteSafeAsync(async () => await App.DailyAllowanceRepo.UpdateAsync(expense), nameof(SaveExpenseAsync));
            }
            else
            {
                // Save/Insert this Expense.
                await App.DailyAllowanceRepo.ExecuteSafeAsync(async () => await App.DailyAllowanceRepo.InsertAsync(expense), nameof(SaveExpenseAsync));

                // For a new record, the code reads expense.Id after the insert, copies it into
                // each day, serializes the days again and updates the record so the stored JSON
                // carries the parent id.
                foreach (var dateExpense in ProcessedDates)
                {
                    dateExpense.DailyAllowanceExpenseId = expense.Id;
                }

                expense.SerializedSelectedDateDtos = JsonConvert.SerializeObject(this.ProcessedDates);

                // Save/Update this Expense.
                await App.DailyAllowanceRepo.ExecuteSafeAsync(async () => await App.DailyAllowanceRepo.UpdateAsync(expense), nameof(SaveExpenseAsync));
            }

            // Later saves take the update path once this record's Id is above zero.
            SavedDailyAllowanceExpense = expense;

            ExpenseIsEdited = false;

            SelectedDate = null;

            // Redundant, but doing to ensure the CostCenter picker doesn't stick around
            SelectedCostCenter = null;
            SelectedCostCenterName = string.Empty;
            SelectedCostCenterNodeId = string.Empty;
            SelectedCostCenterType = ClaimGroupSource.None;

            if (ProcessedDates.IsNotNullOrEmpty())
            {
                SetSubmitButtonSubmittable();
            }
            else
            {
                SetSubmitButtonDefault();
            }
        }

        /// <summary>
        /// Returns true when every cost center group was submitted or stored for later sending. On
        /// any stop it returns false, with the reason in ValidationErrors or
        /// SubmissionValidationMessage. Steps: check the expense profile, make sure the employee
        /// number is loaded, pre-validate the whole month once, then build and send one claim per
        /// cost center.
        /// </summary>
        public async Task<bool> SubmitExpenseClaimsAsync()
        {
            // Validate the existence of a profile first.
            var profiles = await App.ExpenseProfileRepo.AllAsync();

            var profile = profiles.FirstOrDefault();

            // With no usable profile it shows the alert only if a page is showing, and clears
            // App.OfflineSubmissionInProgress before returning false.
            if (ExpenseProfile.ProfileIsNullOrIncomplete(profile))
            {
                if (Xamarin.Forms.Application.Current.MainPage != null)
                {
                    await AlertService.DisplayAlert("ERROR", "Your Expense Profile info is missing or incomplete. Please fill it out before submitting an expense.", "OK");
                }

                App.OfflineSubmissionInProgress = false;

                return false;
            }

            var signatureImagePath = _fileHelper.ExternalStoragePathToFile("ExpenseSignatureImage.png");

            if (string.IsNullOrEmpty(App.EmployeeNumber))
            {
                var account = (await App.AccountRepo.AllAsync()).FirstOrDefault();
                if (account is null)
                {
                    throw new NullReferenceException($"\nIn {nameof(DailyAllowanceExpenseViewModel)}.{nameof(SaveExpenseAsync)}() - Unable to find an existing {nameof(Account)} record in the DB.\n");
                }
                App.EmployeeNumber = account.EmployeeNumber;
            }

            var acceptedOfflineSubmission = false;

            // Resets the base class's cancel token source before its token is handed to the
            // pre-validation and submission calls below.
            ResetCancelTokenSource();

            // The Pre-Validation DTO
            var preValDea = new DailyAllowanceExpenseDto()
            {
                EmployeeId = App.EmployeeNumber,
                SelectedDateDtos = ProcessedDates.ToList(),
                SerializedSelectedDateDtos = JsonConvert.SerializeObject(ProcessedDates),
                ExpenseMonthYear = DateTime.SpecifyKind(_displayedMonthYear, DateTimeKind.Unspecified).Date,
                ExpenseAmount = ExpenseAmount,
                Comments = _comments,
                DuplicateEntryComment = string.Empty,
                Status = string.Empty,
                HasValidationErrors = HasValidationErrors
            };

            // Pre-validation sends every chosen day in one DTO, unlike the per-cost-center claims
            // sent later.
            ServiceResult preValidationResults;

            try
            {
                preValidationResults = await _expenseService.PrevalidateDeaClaimAsync(preValDea, CancelTokenSource.Token);
            }
            catch (Exception ex)
            {
                ValidationErrors = ex.GetInnerExceptionsForDebugOrQa(
                    $"An exception occurred while attempting to submit the DEA claim.",
                    "Contact the IT Help Desk if the problem persists.");
                return false;
            }

            if (preValidationResults == null)
            {
                ValidationErrors = $"No error was detected while pre-validating the DEA Claim but the response is empty. Try again and contact the IT Help Desk if the problem persists.";
                return false;
            }

            // A failed result counts as a cancellation only when the service marked it canceled
            // and the user pressed cancel; any other failure shows the service's ValidationErrors.
            if (!preValidationResults.Result)
            {
                // Switching this to show validation errors if additional results are provided if they cancel after I send it from here. This should only occur from this point if they try and submit again though, every previous submittal check should have a json in return with Results being set and handled prior to this.
                if (preValidationResults.Canceled && _userInitiatedCancel)
                {
                    SubmissionValidationMessage = "The DEA Claim pre-validation has been canceled.";
                }
                else
                {
                    ValidationErrors = preValidationResults.ValidationErrors;
                }

                return false;
            }

            // The JSON body is optional. When present, it can block the submit outright or ask the
            // user to confirm an over-limit amount; choosing the second button returns false and
            // stops the submit.
            if (!string.IsNullOrEmpty(preValidationResults.JsonResponse))
            {
                var validationResults = JsonConvert.DeserializeObject<ValidationResult>(preValidationResults.JsonResponse);

                if (validationResults.Result == ValidationResult.ValidResults.Error)
                {
                    ValidationErrors = validationResults.ValidationFailedMessage;
                    return false;
                }

                if (validationResults.Result == ValidationResult.ValidResults.ValidationOverCapFoundSubmitted)
                {
                    if (!await AlertService.DisplayAlert(
                            "WARNING",
                            $"For your {preValDea.ExpenseMonthYear:MMMM} DEA:\n" +
                                $"{validationResults.ValidationOverCapAmountWarningMessage} Submitting expenses above the limit requires written prior approval by the Secretary Treasurer.",
                            "Submit Over Limit", "Edit Claim"))
                    {
                        SubmissionValidationMessage = $"Please correct the issue and try submitting again.";
                        return false;
                    }
                }
            }

            // Holds the claims the server has accepted so far. If a later group fails,
            // AutoRejectDeaClaimPartsAsync rejects these again and removes their days.
            var successfullClaims = new List<ExpenseClaimDto>(ProcessedDates.Count);

            // One claim is built per distinct CostCenterId; days sharing a null id form one group.
            // Example: days A and B on cost center X and day C on Y produce two claims, the first
            // spanning A to B.
            foreach (var group in ProcessedDates.GroupBy(dates => dates.CostCenterId))
            {
                ServiceResult result;

                var selectedDates = group.OrderBy(dt => dt.Date.Date).ToList();

                // Group total from the day rates. It fills two of the ExpenseClaimDto amounts, and
                // the two refund amounts are passed as zero.
                var totalAmountOfSelectedDates = group.Sum(date => date.Rate);

                var dailyAllowanceExpense = new DailyAllowanceExpenseDto()
                {
                    EmployeeId = App.EmployeeNumber,
                    SelectedDateDtos = selectedDates,
                    SerializedSelectedDateDtos = JsonConvert.SerializeObject(selectedDates),
                    ExpenseMonthYear = DateTime.SpecifyKind(_displayedMonthYear, DateTimeKind.Unspecified).Date,
                    ExpenseAmount = totalAmountOfSelectedDates,
                    Comments = _comments,
                    DuplicateEntryComment = string.Empty,
                    Status = string.Empty,
                    HasValidationErrors = HasValidationErrors

                };

                // The claim's cost center id, type and name are read from the group's earliest
                // day.
                var firstDateStamp = selectedDates.First();

                var dailyAllowanceExpenses = new List<DailyAllowanceExpenseDto>()
                {
                    dailyAllowanceExpense
                };

                // transfer the information from the prerequsite VM, and set all the query and property args needed to call the main submit method.
                var fullClaim = new ExpenseClaimDto(
                    profile, 
                    0, 
                    Guid == System.Guid.Empty ? System.Guid.NewGuid() : Guid, 
                    firstDateStamp.CostCenterId, 
                    firstDateStamp.CostCenterType, 
                    firstDateStamp.CostCenterName, 
                    Comments,
                    selectedDates.First().Date, 
                    selectedDates.Last().Date, 
                    signatureImagePath, 
                    0.0M, // IrreconcilableMealRefund
                    0.0M, // RemainingBalanceRequired
                    totalAmountOfSelectedDates,
                    totalAmountOfSelectedDates, 
                    new List<BusinessMealExpenseDto>(), 
                    new List<OtherExpenseDto>(), 
                    dailyAllowanceExpenses);

                // Offline, the user is asked once per submit. After a Yes, this and every
                // remaining group is stored locally as "Pending Submission" and the connectivity
                // handler is attached at most once; a No returns false.
                if (!App.IsConnected)
                {
                    // Offline warning to accept
                    if (!acceptedOfflineSubmission && !await AlertService.DisplayAlert("ERROR", "Network connectivity issues were detected. Would you like for the claim(s) to be sent automatically when a connection is detected? If you select the No option, this claim submission will be canceled and you will return to your claim.", "Yes", "No"))
                    {
                        return false;
                    }

                    if (!acceptedOfflineSubmission)
                        acceptedOfflineSubmission = true;

                    fullClaim.OfflineWarning = null;
                    fullClaim.OfflineError = null;
                    fullClaim.Status = "Pending Submission";

                    await SaveDeaClaimAsync(fullClaim);

                    if (!ExpenseDashboardViewModel.AttachedOfflineExpenseHandler)
                    {
                        Connectivity.ConnectivityChanged -= ExpenseDashboardViewModel.OnOfflineExpenseSubmissionConnectivityChanged;
                        Connectivity.ConnectivityChanged += ExpenseDashboardViewModel.OnOfflineExpenseSubmissionConnectivityChanged;
                        ExpenseDashboardViewModel.AttachedOfflineExpenseHandler = true;
                    }
                }
                else
                {
                    // Set a listener for progressed outcomes on the backend service
                    _expClaimViewModel.ClaimSubmissionProgressed += OnClaimSubmissionProgressed;

                    // Set it off on the background task for the OS we're on, the background thread will automatically return to this thread and continue.
                    result = await _nativeHelper.RunAsBackgroundTaskAsync(_expClaimViewModel.SubmitExpenseClaimAsync(true, false, profile, fullClaim, CancelTokenSource.Token, null, null, dailyAllowanceExpenses));

                    // We're not using the listener anymore as soon as it leaves the background thread
                    _expClaimViewModel.ClaimSubmissionProgressed -= OnClaimSubmissionProgressed;

                    // Don't proceed beyond this if the result was null, as previously stated.
                    if (result == null)
                    {
                        // Rejects the groups already accepted. A non-null return means rejecting
                        // one of them failed, which picks the message below.
                        var error = await AutoRejectDeaClaimPartsAsync(successfullClaims);

                        string message = "No error was detected while submitting the DEA Claim but the response is empty.\n\n";

                        if (error != null)
                        {
                            message += "Parts of your DEA Claim were submitted successfully and other parts failed. The successfully submitted selected dates have already been deselected for you. Please correct any issues with the existing dates and attempt to resubmit.";
                        }
                        else
                        {
                            message += "The claim could have been successfully submitted though. Please verify this by checking for the expense within the Historical Expense Dashboard and/or by contact the Accounting Admin.";
                        }

                        ValidationErrors = message;

                        return false;
                    }

                    // Don't proceed beyond this if the result was not a success, as previously stated.
                    if (!result.Result)
                    {
                        var error = await AutoRejectDeaClaimPartsAsync(successfullClaims);

                        var errorMessage = string.Empty;

                        if (error != null)
                        {
                            errorMessage = "Parts of your DEA Claim were submitted successfully and other parts failed. The successfully submitted selected dates have already been deselected for you. Please correct any issues with the existing dates and attempt to resubmit.\n\n";
                        }

                        // Switching this to show validation errors if additional results are provided if they cancel after I send it from here. This should only occur from this point if they try and submit again though, every previous submittal check should have a json in return with Results being set and handled prior to this.
                        if (result.Canceled && _userInitiatedCancel)
                        {
                            SubmissionValidationMessage = $"The DEA Claim submission has been canceled.{errorMessage}";
                        }
                        else
                        {
                            ValidationErrors = $"{errorMessage}{result.ValidationErrors}";
                        }

                        return false;
                    }

                    // The accepted claim is read back from the service's JSON and kept for a
                    // possible rollback.
                    var returnClaim = await Task.Run(() => JsonConvert.DeserializeObject<ExpenseClaimDto>(result.JsonResponse));

                    successfullClaims.Add(returnClaim);

                    // The profile's NewAddress flag is cleared and saved after the first accepted
                    // claim, so later groups in this loop see it as false.
                    if (profile != null && profile.NewAddress)
                    {
                        profile.NewAddress = false;

                        await App.ExpenseProfileRepo.ExecuteSafeAsync(async () => await App.ExpenseProfileRepo.UpdateAsync(profile), nameof(SubmitExpenseClaimsAsync));
                    }
                }
            }

            if (acceptedOfflineSubmission)
            {
                await AlertService.DisplayAlert("INFO", "Your successfully submitted claim(s) will have it's/their status changed and will show in the list until being resubmitted when the device is online again. The claim(s) can still be deleted until then but cannot be edited.", "OK");
            }

            // Finished processing the claims.
            return true;
        }

        /// <summary>
        /// Finds another record for the same parent claim and month, ignoring the record being
        /// edited, and returns null when there is none. The month must equal the stored
        /// ExpenseMonthYear exactly; SaveExpenseAsync stores that value as the first of the month
        /// at midnight.
        /// </summary>
        public async Task<DailyAllowanceExpenseDto> CheckForExitstingDeaExpense(DateTime deaMonthYear)
        {
            var deaMonthYearDate = deaMonthYear.Date;
            List<DailyAllowanceExpenseDto> deaExpenses;

            if (SavedDailyAllowanceExpense != null && SavedDailyAllowanceExpense.Id > 0)
            {
                deaExpenses = await App.DailyAllowanceRepo.GetAsync<DailyAllowanceExpenseDto>(dto =>
                  dto.ExpenseClaimId == ExpenseClaimId && dto.ExpenseMonthYear == deaMonthYearDate && dto.Id != SavedDailyAllowanceExpense.Id);
            }
            else
            {
                deaExpenses = await App.DailyAllowanceRepo.GetAsync<DailyAllowanceExpenseDto>(dto =>
                dto.ExpenseClaimId == ExpenseClaimId && dto.ExpenseMonthYear == deaMonthYearDate);
            }

            return deaExpenses.FirstOrDefault();
        }

        /// <summary>
        /// Loads the profile whose roles drive the monthly caps in ValidateDateSelectionAsync.
        /// </summary>
        public async Task GetUserProfile()
        {
            _profile = await _profileSettingVm.GetExpenseProfileUserInfoAsync();
        }
        #endregion

        #region Utility Methods   ---   ClearProcessedDates  |  OpenAppStorePage  |  CheckSignatureImageExists  |  DeleteSubmittedDeaAsync  |  CancelTasks  |  UnsetDateAsync

        /// <summary>
        /// Iterates a snapshot because each delete removes from ProcessedDates. The command body is
        /// async and pauses in its calendar redraw first, so the removals finish after this method
        /// has returned.
        /// </summary>
        public void ClearProcessedDates()
        {
            foreach (var processedDate in ProcessedDates.ToList())
            {
                ExtendedDeleteDateDtoCommand?.Execute(processedDate);
            }

            SetSubmitButtonDefault();
        }

        public bool OpenAppStorePage()
        {
            return _nativeHelper.OpenAppStorePage();
        }

        /// <summary>
        /// Puts the signature path in SignatureUri when the file exists and empties it otherwise;
        /// submitted claims are given the same file path.
        /// </summary>
        public bool CheckSignatureImageExists()
        {
            var signatureImagePath = _fileHelper.ExternalStoragePathToFile("ExpenseSignatureImage.png");

            if (_fileHelper.Exists(signatureImagePath))
            {
                SignatureUri = signatureImagePath;

                return true;
            }

            SignatureUri = string.Empty;

            return false;
        }

        /// <summary>
        /// Removes the local record only if it was saved; for a new expense nothing happens.
        /// </summary>
        public async Task DeleteSubmittedDeaAsync()
        {
            if (SavedDailyAllowanceExpense == null || SavedDailyAllowanceExpense.Id <= 0) return;

            await App.DailyAllowanceRepo.DeleteAsync(SavedDailyAllowanceExpense);
        }

        /// <summary>
        /// Sets the cancel flag before cancelling, so results that arrive afterwards are reported
        /// as a user cancellation. When the base reports a cancel, the button returns to its
        /// submittable look.
        /// </summary>
        public override bool CancelTasks()
        {
            _userInitiatedCancel = true;
            var result = base.CancelTasks();
            if (result)
            {
                OnClaimSubmissionProgressed(null, Outcomes.Failure);
            }
            return result;
        }

        /// <summary>
        /// Drives the calendar renderer in three timed steps: clear the day, push every Away day's
        /// color again, then reset the day's color. Each step waits 100 ms; with two Away days the
        /// call takes about 400 ms.
        /// </summary>
        public async Task UnsetCalendarDateAsync(DateTime date)
        {
            DateToUnset = date;

            await Task.Delay(100);

            foreach (var awayDatesToRedraw in ProcessedDates.Where(pd => pd.LocationType == DeaLocationType.Away).ToList())
            {
                DateToColorOverride = awayDatesToRedraw.Date.Date;

                await Task.Delay(100);
            }

            DateToColorReset = date;

            await Task.Delay(100);
        }

        #endregion

        #region Event Handlers   ---   OnClaimSubmissionProgressed

        /// <summary>
        /// Maps submission progress to the button: Started shows the cancel look, Reset the default
        /// look, and Failure the submittable look. Other outcomes leave the button as it is.
        /// </summary>
        public void OnClaimSubmissionProgressed(object sender, Outcomes outcome)
        {
            switch (outcome)
            {
                case Outcomes.Started:
                    SetSubmitButtonCancel();
                    break;

                case Outcomes.Reset:
                    SetSubmitButtonDefault();
                    break;

                case Outcomes.Failure:
                    SetSubmitButtonSubmittable();
                    break;
            }
        }

        #endregion

        #region Private Methods   ---  All Buttons Related  |  DeserializeAllowanceDates

        private void SetSubmitButtonCancel()
        {
            SubmitClaimButtonColor = ConstantColors.DalvinorRedColor;
            SubmitClaimTextColor = Color.White;
            SubmitClaimButtonText = $"Cancel DEA Claim Submission";
        }

        private void SetSubmitButtonDefault()
        {
            SubmitClaimButtonColor = ConstantColors.DisabledColor;
            SubmitClaimTextColor = ConstantColors.SecondaryColor;
            SubmitClaimButtonText = $"Submit DEA Claim";
        }

        /// <summary>
        /// The amount uses the current culture's currency format. Example: an ExpenseAmount of
        /// 125.5 shows as "Submit DEA for $125.50" under US English.
        /// </summary>
        private void SetSubmitButtonSubmittable()
        {
            SubmitClaimButtonColor = ConstantColors.DalvinorBlueColor;
            SubmitClaimTextColor = Color.White;
            SubmitClaimButtonText = $"Submit DEA for {ExpenseAmount:C}";
        }

        private static List<DailyAllowanceExpenseDateDto> DeserializeAllowanceDates(string allowanceDatesJson)
        {
            return JsonConvert.DeserializeObject<List<DailyAllowanceExpenseDateDto>>(allowanceDatesJson);
        }

        #endregion

        #region Expense Submission Utility Methods   ---   Save Fail, File Failures
        /// <summary>
        /// Stores a claim for later sending together with its single daily allowance record. It
        /// inserts the claim, points the record at the claim's Id and marks it as not a claim,
        /// inserts the record, then copies the record's Id into each day and updates it so the
        /// serialized days carry that Id. Only index 0 is handled, matching the one-entry list that
        /// SubmitExpenseClaimsAsync builds.
        /// </summary>
        private async Task SaveDeaClaimAsync(ExpenseClaimDto fullClaim)
        {
            // Keeps an existing timestamp and uses the current UTC time only when none is set.
            fullClaim.LastServerUpdatedDate = fullClaim.LastServerUpdatedDate ?? DateTime.UtcNow;
            await App.ExpenseClaimRepo.ExecuteSafeAsync(async () => await App.ExpenseClaimRepo.InsertAsync(fullClaim), nameof(SaveDeaClaimAsync));

            fullClaim.DailyAllowanceExpenseDtos[0].ExpenseClaimId = fullClaim.Id;
            fullClaim.DailyAllowanceExpenseDtos[0].IsClaim = false;
            await App.DailyAllowanceRepo.ExecuteSafeAsync(async () => await App.DailyAllowanceRepo.InsertAsync(fullClaim.DailyAllowanceExpenseDtos[0]), nameof(SaveDeaClaimAsync));

            foreach (var date in fullClaim.DailyAllowanceExpenseDtos[0].SelectedDateDtos)
            {
                date.DailyAllowanceExpenseId = fullClaim.DailyAllowanceExpenseDtos[0].Id;
            }

            fullClaim.DailyAllowanceExpenseDtos[0].SerializedSelectedDateDtos = JsonConvert.SerializeObject(fullClaim.DailyAllowanceExpenseDtos[0].SelectedDateDtos);
            await App.DailyAllowanceRepo.ExecuteSafeAsync(async () => await App.DailyAllowanceRepo.UpdateAsync(fullClaim.DailyAllowanceExpenseDtos[0]), nameof(SaveDeaClaimAsync));

            // Setting it for the first time if not already set.
            if (!ExpenseDashboardViewModel.AttachedOfflineExpenseHandler)
            {
                Connectivity.ConnectivityChanged -= ExpenseDashboardViewModel.OnOfflineExpenseSubmissionConnectivityChanged;
                Connectivity.ConnectivityChanged += ExpenseDashboardViewModel.OnOfflineExpenseSubmissionConnectivityChanged;
                ExpenseDashboardViewModel.AttachedOfflineExpenseHandler = true;
            }
        }

        // Removes a processed date and resets the SelectedDate to null, then fires a PropertyChanged off for the "LocalAwayDatesSelected" and "ExpenseAmount"
        private void RemoveProcessedDate(DailyAllowanceExpenseDateDto deaDate)
        {
            // Removal keeps the remaining entries in date order, so the first and last entries
            // below still give the date range.
            ProcessedDates.Remove(deaDate);

            ExpenseIsEdited = true;

            SelectedDate = null;
            SelectedDates = new List<DailyAllowanceExpenseDateDto>();

            EarliestProcessedDate = ProcessedDates.FirstOrDefault()?.Date;
            LatestProcessedDate = ProcessedDates.LastOrDefault()?.Date;

            OnPropertyChanged(nameof(LocalAwayDatesSelected));

            OnPropertyChanged(nameof(ExpenseAmount));
        }

        /// <summary>
        /// Rejects each accepted claim in turn and removes it from the caller's list on success, so
        /// the list ends up holding only claims still in place. The first failure stops the loop. A
        /// null or failed result removes the remaining claims' days and saves the expense, while an
        /// exception returns its message without that step. Returns null when nothing failed,
        /// including for an empty list.
        /// </summary>
        private async Task<string> AutoRejectDeaClaimPartsAsync(IList<ExpenseClaimDto> claimParts)
        {
            // Automatically rejecting the expense claims for this group cost center
            if (claimParts.IsNotNullOrEmpty())
            {
                foreach (var claim in claimParts.ToList())
                {
                    ServiceResult result;

                    try
                    {
                        // Each reject call gets its own token source that cancels after
                        // GeneralRefreshTimeout, separate from the submit's cancel token.
                        result = await _expenseService.AutoRejectClaimAsync(claim, new System.Threading.CancellationTokenSource(ConstantNetworkSettings.GeneralRefreshTimeout).Token);
                    }
                    catch (Exception e)
                    {
                        return e.GetInnerExceptionsForDebugOrQa(
                                "An exception occurred while attempting to update the previously submitted claim.");
                    }

                    if (result == null)
                    {
                        await DeselectProcessedDatesAsync(claimParts);

                        return "No error was detected while update the previously submitted claim but the response is empty.";
                    }

                    if (!result.Result)
                    {
                        string error;
                        if (result.Canceled && _userInitiatedCancel)
                        {
                            error = "The previously submitted claim submission has been canceled.";
                        }
                        else
                        {
                            error = result.ValidationErrors;
                        }

                        await DeselectProcessedDatesAsync(claimParts);

                        return error;
                    }

                    claimParts.Remove(claim);
                }
            }

            return null;
        }

        /// <summary>
        /// Removes from ProcessedDates every day listed in the claims' daily allowance records,
        /// clearing each day's calendar mark, then saves the reduced expense. Days match on exact
        /// DateTime equality.
        /// </summary>
        private async Task DeselectProcessedDatesAsync(IList<ExpenseClaimDto> claims)
        {
            if (claims.IsNotNullOrEmpty())
            {
                foreach (var claim in claims.Where(clm => clm.DailyAllowanceExpenses.IsNotNullOrEmpty()))
                {
                    foreach (var dea in claim.DailyAllowanceExpenses.Where(dea => dea.SelectedDates.IsNotNullOrEmpty()))
                    {
                        foreach (var deaDate in dea.SelectedDates)
                        {
                            var processedDate = ProcessedDates.FirstOrDefault(pd => pd.Date == deaDate.Date);
                            if (processedDate != null)
                            {
                                await UnsetCalendarDateAsync(deaDate.Date);

                                RemoveProcessedDate(processedDate);
                            }
                        }
                    }
                }

                await SaveExpenseAsync();
            }
        }
        #endregion
    }
}
