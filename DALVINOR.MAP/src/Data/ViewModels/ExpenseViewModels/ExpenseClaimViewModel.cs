/*
 * Holds the editable state of one expense claim: header fields, cost center choices, and three
 * observable lists of business meal, other and daily allowance expenses with their totals. The
 * loaders read these lists and totals from the App repositories by claim id. CanSaveExpenseClaim
 * checks the fields and dates against the in-memory lists, and SaveExpenseClaimAsync writes a
 * "Draft" row. SubmitExpenseClaimAsync either marks the stored row "Pending Submission" when there
 * is no connection, or prevalidates daily allowances and sends the claim through the expense
 * service on a background task. The static OfflineExpenseClaimSubmissionAsync later submits every
 * pending row in turn. Setters raise notifications for dependent grouped views and totals, and
 * edits to header fields set ExpenseIsEdited and clear WarningConsentGiven.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Framework;
using DALVINOR.MAP.Interfaces.Model_Interfaces;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using Newtonsoft.Json;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels.ExpenseViewModels
{
    /// <summary>
    /// AlertService, CancelTokenSource, ResetCancelTokenSource, CancelTasks, ExpenseIsEdited and
    /// HasValidationErrors are used here without being declared in this class, so they come from
    /// the base class chain.
    /// </summary>
    public class ExpenseClaimViewModel : ViewModelExpenseBase
    {
        /// <summary>
        /// Collaborators supplied by the constructor. The file helper resolves and checks signature
        /// and receipt files. The native helper runs submissions as background tasks and opens the
        /// store page. The expense service makes the server calls. The claim group view model loads
        /// cost centers.
        /// </summary>
        private readonly IFileHelper _fileHelper;
        private readonly INativeHelper _nativeHelper;
        private readonly IExpenseService _expenseService;
        private readonly ClaimGroupViewModel _claimGrpViewModel;
        /// <summary>
        /// Result of the last online submission. It is read straight after the background task
        /// returns to choose the message and the return value.
        /// </summary>
        private ServiceResult _submissionResults;
        /// <summary>
        /// Set to true only in CancelTasks when the base cancel reports success. A canceled result
        /// is reported as a user cancel only while this is true; otherwise the service's errors are
        /// shown, which covers a timeout.
        /// </summary>
        private bool _userInitiatedCancel;
        /// <summary>
        /// False for a claim built from null. It becomes true when the claim is loaded from a DTO
        /// or after SaveExpenseClaimAsync stores it.
        /// </summary>
        public bool ClaimInDb;
        /// <summary>
        /// The DTO last written by SaveExpenseClaimAsync. DeleteSubmittedExpenseClaimAsync prefers
        /// it over Claim once it has a positive Id.
        /// </summary>
        public ExpenseClaimDto SavedExpenseClaim;
        /// <summary>
        /// Set only on the offline path, after the claim has been stored as "Pending Submission".
        /// </summary>
        public bool ExpenseSetForOfflineSubmission;

        /// <summary>
        /// Raised by OnClaimSubmissionProgressed after the button text and colors change, for the
        /// Started, Reset and Failure outcomes only.
        /// </summary>
        public event EventHandler<Outcomes> ClaimSubmissionProgressed;

        /// <summary>
        /// The DTO passed to the constructor, or null for a new claim. GetCostCentersAsync reads
        /// its names to decide which selected cost center object to restore, and deletion falls
        /// back to it.
        /// </summary>
        public ExpenseClaimDto Claim { get; set; }

        #region Expense Type List Collections

        private ObservableCollection<BusinessMealExpenseDto> _businessMealExpenses;
        /// <summary>
        /// The getter creates an empty collection on first read, so callers never see null. Clear
        /// and Add on the collection do not go through this setter. Only replacing the whole
        /// collection raises the grouped-view notifications here.
        /// </summary>
        public ObservableCollection<BusinessMealExpenseDto> BusinessMealExpenses
        {
            get => _businessMealExpenses ?? (_businessMealExpenses = new ObservableCollection<BusinessMealExpenseDto>());
            set
            {
                if (_businessMealExpenses != value)
                {
                    _businessMealExpenses = value;
                    OnPropertyChanged(nameof(BusinessMealExpenses));
                    OnPropertyChanged(nameof(GroupedBusinessMealExpenses));
                    OnPropertyChanged(nameof(GroupedGroups));
                }
            }
        }

        /// <summary>
        /// Besides its own name, this raises TotalAmount and the group views, because the group
        /// header text embeds this total. The stored SubmitClaimButtonText only changes in
        /// OnClaimSubmissionProgressed, so raising its name here just makes bindings read it again.
        /// </summary>
        private decimal _totalBusinessMealAmount;
        public decimal TotalBusinessMealAmount
        {
            get => _totalBusinessMealAmount;
            set
            {
                if (_totalBusinessMealAmount != value)
                {
                    _totalBusinessMealAmount = value;
                    OnPropertyChanged(nameof(TotalBusinessMealAmount));
                    OnPropertyChanged(nameof(TotalAmount));
                    OnPropertyChanged(nameof(SubmitClaimButtonText));
                    OnPropertyChanged(nameof(GroupedBusinessMealExpenses));
                    OnPropertyChanged(nameof(GroupedGroups));
                }
            }
        }

        private ObservableCollection<OtherExpenseDto> _otherExpenses;
        /// <summary>
        /// Lazy-created the same way as BusinessMealExpenses. Replacing it notifies
        /// GroupedOtherExpenses and GroupedGroups.
        /// </summary>
        public ObservableCollection<OtherExpenseDto> OtherExpenses
        {
            get => _otherExpenses ?? (_otherExpenses = new ObservableCollection<OtherExpenseDto>());
            set
            {
                if (_otherExpenses != value)
                {
                    _otherExpenses = value;
                    OnPropertyChanged(nameof(OtherExpenses));
                    OnPropertyChanged(nameof(GroupedOtherExpenses));
                    OnPropertyChanged(nameof(GroupedGroups));
                }
            }
        }

        private decimal _totalOtherExpenseAmount;
        /// <summary>
        /// Feeds TotalAmount and the "Other Expense" group header, so all three are notified on
        /// change.
        /// </summary>
        public decimal TotalOtherExpenseAmount
        {
            get => _totalOtherExpenseAmount;
            set
            {
                if (_totalOtherExpenseAmount != value)
                {
                    _totalOtherExpenseAmount = value;
                    OnPropertyChanged(nameof(TotalOtherExpenseAmount));
                    OnPropertyChanged(nameof(TotalAmount));
                    OnPropertyChanged(nameof(SubmitClaimButtonText));
                    OnPropertyChanged(nameof(GroupedOtherExpenses));
                    OnPropertyChanged(nameof(GroupedGroups));
                }
            }
        }

        private ObservableCollection<DailyAllowanceExpenseDto> _dailyAllowanceExpenses;
        /// <summary>
        /// Holds only rows whose IsClaim is false, because every loader in this class filters on
        /// that flag.
        /// </summary>
        public ObservableCollection<DailyAllowanceExpenseDto> DailyAllowanceExpenses
        {
            get => _dailyAllowanceExpenses ?? (_dailyAllowanceExpenses = new ObservableCollection<DailyAllowanceExpenseDto>());
            set
            {
                if (_dailyAllowanceExpenses != value)
                {
                    _dailyAllowanceExpenses = value;
                    OnPropertyChanged(nameof(DailyAllowanceExpenses));
                    OnPropertyChanged(nameof(GroupedDailyAllowanceExpenses));
                    OnPropertyChanged(nameof(GroupedGroups));
                }
            }
        }

        private decimal _totalDailyAllowanceExpenseAmount;
        /// <summary>
        /// The constructor's null-claim path does not assign this total, so a new claim keeps the
        /// field's default of zero until RefreshTotalValuesAsync runs.
        /// </summary>
        public decimal TotalDailyAllowanceExpenseAmount
        {
            get => _totalDailyAllowanceExpenseAmount;
            set
            {
                if (_totalDailyAllowanceExpenseAmount != value)
                {
                    _totalDailyAllowanceExpenseAmount = value;
                    OnPropertyChanged(nameof(TotalDailyAllowanceExpenseAmount));
                    OnPropertyChanged(nameof(TotalAmount));
                    OnPropertyChanged(nameof(SubmitClaimButtonText));
                    OnPropertyChanged(nameof(GroupedDailyAllowanceExpenses));
                    OnPropertyChanged(nameof(GroupedGroups));
                }
            }
        }


        #endregion Expense Type List Collections

        #region Claim Groups

        /// <summary>
        /// A new group object is built on every read, ordered by Date. ShortName formats the total
        /// as currency in the current culture; for example, 12.5 under en-US gives "Total: $12.50".
        /// </summary>
        public ListViewGroupedItems<IExpenseType> GroupedBusinessMealExpenses =>
            new ListViewGroupedItems<IExpenseType>(from o in BusinessMealExpenses
                                             orderby o.Date
                                             select o) { LongName = "Business Meal", ShortName = $"Total: {TotalBusinessMealAmount:C}" };

        /// <summary>
        /// Ordered by StartDate only. For a multi-day expense, EndDate plays no part in the
        /// ordering.
        /// </summary>
        public ListViewGroupedItems<IExpenseType> GroupedOtherExpenses =>
            new ListViewGroupedItems<IExpenseType>(from o in OtherExpenses
                orderby o.StartDate
                select o) { LongName = "Other Expense", ShortName = $"Total: {TotalOtherExpenseAmount:C}" };

        /// <summary>
        /// Ordered by ExpenseMonthYear, so allowances appear month by month.
        /// </summary>
        public ListViewGroupedItems<IExpenseType> GroupedDailyAllowanceExpenses =>
            new ListViewGroupedItems<IExpenseType>(from o in DailyAllowanceExpenses
                orderby o.ExpenseMonthYear
                select o) { LongName = "Daily Allowance", ShortName = $"Total: {TotalDailyAllowanceExpenseAmount:C}" };

        /// <summary>
        /// Each read builds the three group views again and keeps only the non-empty ones. It then
        /// sorts them by LongName, giving the order Business Meal, Daily Allowance, Other Expense
        /// whenever all three have items. With no expenses it returns an empty collection. A new
        /// collection instance is returned each time, so a binding gets a fresh object on every
        /// notification.
        /// </summary>
        public ObservableCollection<ListViewGroupedItems<IExpenseType>> GroupedGroups
        {
            get
            {
                var list = new List<ListViewGroupedItems<IExpenseType>>();
                if (GroupedBusinessMealExpenses.Count > 0)
                {
                    list.Add(GroupedBusinessMealExpenses);
                }
                if (GroupedOtherExpenses.Count > 0)
                {
                    list.Add(GroupedOtherExpenses);
                }
                if (GroupedDailyAllowanceExpenses.Count > 0)
                {
                    list.Add(GroupedDailyAllowanceExpenses);
                }

                return new ObservableCollection<ListViewGroupedItems<IExpenseType>>(from grp in list
                    orderby grp.LongName
                    select grp);
            }
        }


        #endregion Claim Groups

        #region Expense Claim Data Members

        private int _expenseClaimId;
        /// <summary>
        /// Zero means the claim has never been stored. The three loaders filter repository rows by
        /// this value, and SaveExpenseClaimAsync updates the row when it is above zero and inserts
        /// one otherwise.
        /// </summary>
        public int ExpenseClaimId
        {
            get => _expenseClaimId;
            set
            {
                if (_expenseClaimId != value)
                {
                    _expenseClaimId = value;
                    OnPropertyChanged(nameof(ExpenseClaimId));
                }
            }
        }

        /// <summary>
        /// A new claim gets a fresh Guid in the constructor. A loaded claim with an empty Guid is
        /// also given a new one, and SaveExpenseClaimAsync replaces Guid.Empty as well.
        /// </summary>
        public Guid Guid { get; set; }

        /// <summary>
        /// Not assigned anywhere in this class. The online submit reads Profile.NewAddress after a
        /// successful send, so it has to be set before SubmitExpenseClaimAsync is called.
        /// </summary>
        public ExpenseProfile Profile { get; set; }

        private string _employeeNumber = string.Empty;
        /// <summary>
        /// Any actual change marks the claim as edited and withdraws warning consent, so the next
        /// submit shows the over-limit warnings again. GetAndAssignEmployeeNumberAsync writes
        /// through this setter too.
        /// </summary>
        public string EmployeeNumber
        {
            get => _employeeNumber;
            set
            {
                if (_employeeNumber != value)
                {
                    ExpenseIsEdited = true;
                    WarningConsentGiven = false;
                    _employeeNumber = value;
                    OnPropertyChanged(nameof(EmployeeNumber));
                }
            }
        }

        private string _purpose = string.Empty;
        /// <summary>
        /// Same edit-tracking rule as EmployeeNumber. CanSaveExpenseClaim rejects a blank or
        /// whitespace-only purpose.
        /// </summary>
        public string Purpose
        {
            get => _purpose;
            set
            {
                if (_purpose != value)
                {
                    ExpenseIsEdited = true;
                    WarningConsentGiven = false;
                    _purpose = value;
                    OnPropertyChanged(nameof(Purpose));
                }
            }
        }

        private DateTime? _periodOfExpenseStartDate;
        /// <summary>
        /// Only the date part is stored, returned and compared. Setting 09:00 and then 17:00 of the
        /// same day counts as no change, so ExpenseIsEdited is left alone.
        /// </summary>
        public DateTime? PeriodOfExpenseStartDate
        {
            get => _periodOfExpenseStartDate?.Date;
            set
            {
                if (_periodOfExpenseStartDate != value?.Date)
                {
                    ExpenseIsEdited = true;
                    WarningConsentGiven = false;
                    _periodOfExpenseStartDate = value?.Date;
                    OnPropertyChanged(nameof(PeriodOfExpenseStartDate));
                    OnPropertyChanged(nameof(FormattedPeriodOfExpenseStartDate));
                }
            }
        }

        /// <summary>
        /// The "MMM dd, yyyy" pattern gives an abbreviated month, a two-digit day and a four-digit
        /// year. The result is null when no start date is set.
        /// </summary>
        public string FormattedPeriodOfExpenseStartDate => PeriodOfExpenseStartDate?.Date.ToString("MMM dd, yyyy");

        private DateTime? _periodOfExpenseEndDate;
        /// <summary>
        /// Same date-only storage and edit tracking as the start date. CanSaveExpenseClaim requires
        /// the start date to be on or before this one.
        /// </summary>
        public DateTime? PeriodOfExpenseEndDate
        {
            get => _periodOfExpenseEndDate?.Date;
            set
            {
                if (_periodOfExpenseEndDate != value?.Date)
                {
                    ExpenseIsEdited = true;
                    WarningConsentGiven = false;
                    _periodOfExpenseEndDate = value?.Date;
                    OnPropertyChanged(nameof(PeriodOfExpenseEndDate));
                    OnPropertyChanged(nameof(FormattedPeriodOfExpenseEndDate));
                }
            }
        }

        public string FormattedPeriodOfExpenseEndDate => PeriodOfExpenseEndDate?.Date.ToString("MMM dd, yyyy");

        private string _selectedCostCenterNodeId = string.Empty;
        /// <summary>
        /// Id of the chosen cost center node. It is stored as DomicileCommitteeNodeId, and
        /// GetCostCentersAsync matches it against item Ids to restore the selected object. Unlike
        /// the header fields, changing it does not mark the claim edited.
        /// </summary>
        public string SelectedCostCenterNodeId
        {
            get => _selectedCostCenterNodeId;
            set
            {
                if (_selectedCostCenterNodeId != value)
                {
                    _selectedCostCenterNodeId = value;
                    OnPropertyChanged(nameof(SelectedCostCenterNodeId));
                }
            }
        }

        private ClaimGroupSource _selectedCostCenterType;
        /// <summary>
        /// Stored on the claim as DomicileCommitteeType alongside the node id.
        /// </summary>
        public ClaimGroupSource SelectedCostCenterType
        {
            get => _selectedCostCenterType;
            set
            {
                if (_selectedCostCenterType != value)
                {
                    _selectedCostCenterType = value;
                    OnPropertyChanged(nameof(SelectedCostCenterType));
                }
            }
        }

        /// <summary>
        /// Picks the first non-empty name in the order committee, department, other cost center,
        /// domicile. For example, with an empty committee and a department of "D", the result is
        /// "D". The offline path stores this as CommitteeName, and the online path passes it to the
        /// DTO constructor.
        /// </summary>
        private string SelectedCostCenterName =>
            (!string.IsNullOrEmpty(_selectedCommitteeName)
                ? _selectedCommitteeName
                : (!string.IsNullOrEmpty(_selectedDepartmentName)
                    ? _selectedDepartmentName
                    : (!string.IsNullOrEmpty(_selectedOtherCostCenterName)
                        ? _selectedOtherCostCenterName
                        : _selectedDomicileName)));

        /// <summary>
        /// Uses a different priority from SelectedCostCenterName: domicile first, then committee,
        /// other cost center, and department last. Each of the four name setters raises this
        /// property.
        /// </summary>
        public string SelectedCommitteeDepartmentOtherName =>
            (!string.IsNullOrEmpty(_selectedDomicileName)
                ? _selectedDomicileName
                : (!string.IsNullOrEmpty(_selectedCommitteeName)
                    ? _selectedCommitteeName
                    : (!string.IsNullOrEmpty(_selectedOtherCostCenterName)
                        ? _selectedOtherCostCenterName
                        : _selectedDepartmentName)));

        /// <summary>
        /// Set only around the remote fetch in GetCostCentersAsync. While it is true, another call
        /// returns false at once.
        /// </summary>
        public bool CostCenterIsInProgress { get; set; }


        private List<Committee> _committees;
        /// <summary>
        /// Lazy-created when empty. GetCostCentersAsync replaces it only when the fetched list
        /// contains group 3.
        /// </summary>
        public List<Committee> Committees
        {
            get => _committees ?? (_committees = new List<Committee>());
            set
            {
                if (_committees != value)
                {
                    _committees = value;
                    OnPropertyChanged(nameof(Committees));
                }
            }
        }

        private string _selectedCommitteeName = string.Empty;
        /// <summary>
        /// One of four cost center names. Setting it does not clear the others, so when several are
        /// non-empty the priority getters above decide which one is used. CanSaveExpenseClaim needs
        /// at least one of the four to be non-blank.
        /// </summary>
        public string SelectedCommitteeName
        {
            get => _selectedCommitteeName;
            set
            {
                if (_selectedCommitteeName != value)
                {
                    _selectedCommitteeName = value;
                    OnPropertyChanged(nameof(SelectedCommitteeName));
                    OnPropertyChanged(nameof(SelectedCommitteeDepartmentOtherName));
                }
            }
        }

        private Committee _selectedCommittee;
        /// <summary>
        /// Set by GetCostCentersAsync when restoring a loaded claim; the name setter does not set
        /// it.
        /// </summary>
        public Committee SelectedCommittee
        {
            get => _selectedCommittee;
            set
            {
                if (_selectedCommittee != value)
                {
                    _selectedCommittee = value;
                    OnPropertyChanged(nameof(SelectedCommittee));
                }
            }
        }

        private List<Domicile> _domiciles;
        /// <summary>
        /// Replaced from group 2 by GetCostCentersAsync.
        /// </summary>
        public List<Domicile> Domiciles
        {
            get => _domiciles ?? (_domiciles = new List<Domicile>());
            set
            {
                if (_domiciles != value)
                {
                    _domiciles = value;
                    OnPropertyChanged(nameof(Domiciles));
                }
            }
        }

        private string _selectedDomicileName = string.Empty;
        /// <summary>
        /// Last in SelectedCostCenterName's order but first in
        /// SelectedCommitteeDepartmentOtherName's order.
        /// </summary>
        public string SelectedDomicileName
        {
            get => _selectedDomicileName;
            set
            {
                if (_selectedDomicileName != value)
                {
                    _selectedDomicileName = value;
                    OnPropertyChanged(nameof(SelectedDomicileName));
                    OnPropertyChanged(nameof(SelectedCommitteeDepartmentOtherName));
                }
            }
        }

        private Domicile _selectedDomicile;
        /// <summary>
        /// Restored by GetCostCentersAsync when the loaded claim has none of the department,
        /// committee or other names.
        /// </summary>
        public Domicile SelectedDomicile
        {
            get => _selectedDomicile;
            set
            {
                if (_selectedDomicile != value)
                {
                    _selectedDomicile = value;
                    OnPropertyChanged(nameof(SelectedDomicile));
                }
            }
        }

        private List<Department> _departments;
        /// <summary>
        /// Replaced from group 4 by GetCostCentersAsync.
        /// </summary>
        public List<Department> Departments
        {
            get => _departments ?? (_departments = new List<Department>());
            set
            {
                if (_departments != value)
                {
                    _departments = value;
                    OnPropertyChanged(nameof(Departments));
                }
            }
        }

        private string _selectedDepartmentName = string.Empty;
        /// <summary>
        /// Second in SelectedCostCenterName's order and last in the display-name order.
        /// </summary>
        public string SelectedDepartmentName
        {
            get => _selectedDepartmentName;
            set
            {
                if (_selectedDepartmentName != value)
                {
                    _selectedDepartmentName = value;
                    OnPropertyChanged(nameof(SelectedDepartmentName));
                    OnPropertyChanged(nameof(SelectedCommitteeDepartmentOtherName));
                }
            }
        }

        private Department _selectedDepartment;
        /// <summary>
        /// Restored first by GetCostCentersAsync whenever the loaded claim has a department name.
        /// </summary>
        public Department SelectedDepartment
        {
            get => _selectedDepartment;
            set
            {
                if (_selectedDepartment != value)
                {
                    _selectedDepartment = value;
                    OnPropertyChanged(nameof(SelectedDepartment));
                }
            }
        }

        private List<OtherCostCenter> _otherCostCenters;
        /// <summary>
        /// GetCostCentersAsync sets this to a new list on every call, then appends groups 1 and
        /// 1008 to it.
        /// </summary>
        public List<OtherCostCenter> OtherCostCenters
        {
            get => _otherCostCenters ?? (_otherCostCenters = new List<OtherCostCenter>());
            set
            {
                if (_otherCostCenters != value)
                {
                    _otherCostCenters = value;
                    OnPropertyChanged(nameof(OtherCostCenters));
                }
            }
        }

        private string _selectedOtherCostCenterName = string.Empty;
        /// <summary>
        /// Third in both priority getters.
        /// </summary>
        public string SelectedOtherCostCenterName
        {
            get => _selectedOtherCostCenterName;
            set
            {
                if (_selectedOtherCostCenterName != value)
                {
                    _selectedOtherCostCenterName = value;
                    OnPropertyChanged(nameof(SelectedOtherCostCenterName));
                    OnPropertyChanged(nameof(SelectedCommitteeDepartmentOtherName));
                }
            }
        }

        private OtherCostCenter _selectedOtherCostCenter;
        /// <summary>
        /// Restored by GetCostCentersAsync when the loaded claim has an other cost center name but
        /// no department or committee name.
        /// </summary>
        public OtherCostCenter SelectedOtherCostCenter
        {
            get => _selectedOtherCostCenter;
            set
            {
                if (_selectedOtherCostCenter != value)
                {
                    _selectedOtherCostCenter = value;
                    OnPropertyChanged(nameof(SelectedOtherCostCenter));
                }
            }
        }

        /// <summary>
        /// UTC time of the last save, written into LastServerUpdatedDate.
        /// </summary>
        private DateTime? _lastUpdatedDate;

        #endregion Expense Claim Data Members

        #region Calculated Properties

        /// <summary>
        /// Recomputed on each read; for example, 20 + 5.50 + 0 gives 25.50. Each total setter
        /// raises it.
        /// </summary>
        public decimal TotalAmount => TotalBusinessMealAmount + TotalOtherExpenseAmount + TotalDailyAllowanceExpenseAmount;

        /// <summary>
        /// Taken from claim.Signature on load. CheckSignatureImageExists sets it to the signature
        /// file path, or to empty when the file is missing.
        /// </summary>
        public string SignatureUri { get; set; }

        /// <summary>
        /// PerformClaimSubmissionTaskAsync sets this to true, and SubmitExpenseClaimAsync returns
        /// false at once while it is true.
        /// </summary>
        public bool ClaimSubmissionIsInProgress { get; set; }

        /// <summary>
        /// Short user-facing outcome text such as cancel or retry hints. It is cleared at the start
        /// of every submit.
        /// </summary>
        public string SubmissionValidationMessage { get; private set; }

        /// <summary>
        /// Holds CanSaveExpenseClaim's messages joined by blank lines, or the error text from a
        /// failed submission. SerializeReceipts puts any existing value in front of its
        /// missing-receipt message.
        /// </summary>
        public string ValidationErrors { get; private set; }

        /// <summary>
        /// The initial text matches the Reset outcome of OnClaimSubmissionProgressed.
        /// </summary>
        private string _submitClaimButtonText = "Submit Expense Claim";
        public string SubmitClaimButtonText
        {
            get => _submitClaimButtonText;
            set
            {
                if (_submitClaimButtonText != value)
                {
                    _submitClaimButtonText = value;
                    OnPropertyChanged(nameof(SubmitClaimButtonText));
                }
            }
        }

        /// <summary>
        /// Starts with the same colors that the Reset outcome sets.
        /// </summary>
        private Color _submitClaimButtonColor = ConstantColors.DisabledColor;
        public Color SubmitClaimButtonColor
        {
            get => _submitClaimButtonColor;
            set
            {
                if (_submitClaimButtonColor != value)
                {
                    _submitClaimButtonColor = value;
                    OnPropertyChanged(nameof(SubmitClaimButtonColor));
                }
            }
        }

        private Color _submitClaimTextColor = ConstantColors.SecondaryColor;
        public Color SubmitClaimTextColor
        {
            get => _submitClaimTextColor;
            set
            {
                if (_submitClaimTextColor != value)
                {
                    _submitClaimTextColor = value;
                    OnPropertyChanged(nameof(SubmitClaimTextColor));
                }
            }
        }

        /// <summary>
        /// Filled from the stored claim's offline messages on load. SaveExpenseClaimAsync clears
        /// both to null, and the saved row gets null offline messages too.
        /// </summary>
        public string SubmissionErrors { get; set; }
        public string SubmissionWarnings { get; set; }
        /// <summary>
        /// Cleared by every header edit, by a change in expense count, and after offline queuing.
        /// It is stored on the claim, and the offline drain skips daily allowance prevalidation for
        /// a claim saved with this true.
        /// </summary>
        public bool WarningConsentGiven { get; set; }

        #endregion Calculated Properties


        #region Constructors

        /// <summary>
        /// Builds concrete ExpenseService, AlertService and ClaimGroupViewModel instances, and
        /// takes the global helper instances from DependencyService. The static offline drain uses
        /// this form with no claim.
        /// </summary>
        public ExpenseClaimViewModel(ExpenseClaimDto claim = null) :
            this(new ExpenseService(), DependencyService.Get<IFileHelper>(DependencyFetchTarget.GlobalInstance), DependencyService.Get<INativeHelper>(DependencyFetchTarget.GlobalInstance), new AlertService(), new ClaimGroupViewModel(), claim)
        { }

        /// <summary>
        /// With a null claim, it sets defaults and returns early. Otherwise it copies the DTO's
        /// fields through the public setters, so their change notifications and edit tracking fire
        /// during construction.
        /// </summary>
        public ExpenseClaimViewModel(
            IExpenseService expenseService,
            IFileHelper fileHelper,
            INativeHelper nativeHelper,
            IAlertService alertService,
            ClaimGroupViewModel claimGrpViewModel,
            ExpenseClaimDto claim) : base(alertService)
        {
            _expenseService = expenseService;
            _nativeHelper = nativeHelper;
            _fileHelper = fileHelper;
            _claimGrpViewModel = claimGrpViewModel;

            // Cleared here so the string checks in SerializeReceipts and the submit paths never
            // see null.
            SubmissionValidationMessage = string.Empty;
            ValidationErrors = string.Empty;

            Claim = claim;
            if (claim == null)
            {
                // The setters that follow assign the same values the backing fields already hold
                // for the strings and dates, so a new claim does not start out marked as edited.
                ClaimInDb = false;

                /* If we're passing null, then we're creating a new expense
                claim and this should be its constructor call. Just initialize
                and return. */
                ExpenseClaimId = 0;
                // Every new claim gets its own identity before its first save.
                Guid = Guid.NewGuid();
                EmployeeNumber = string.Empty;
                Purpose = string.Empty;
                HasValidationErrors = false;
                TotalBusinessMealAmount = decimal.Zero;
                TotalOtherExpenseAmount = decimal.Zero;
                PeriodOfExpenseEndDate = null;
                PeriodOfExpenseStartDate = null;
                SelectedCostCenterNodeId = string.Empty;
                SelectedDomicileName = string.Empty;
                SelectedCommitteeName = string.Empty;
                SelectedDepartmentName = string.Empty;
                SelectedOtherCostCenterName = string.Empty;
                SubmissionErrors = string.Empty;
                SubmissionWarnings = string.Empty;
                return;
            }

            // A claim passed in is taken to exist in the database; the constructor does not read
            // the repository to check.
            ClaimInDb = true;

            // An empty stored Guid is replaced, so this instance always has a non-empty Guid.
            Guid = claim.Guid == Guid.Empty ? Guid.NewGuid() : claim.Guid;
            ExpenseClaimId = claim.Id;
            // These go through the edit-tracking setters. Loading a claim whose employee id or
            // purpose is non-empty therefore leaves ExpenseIsEdited true and WarningConsentGiven
            // false once construction ends.
            EmployeeNumber = claim.EmployeeId;
            Purpose = claim.PurposeOfExpense;
            SignatureUri = claim.Signature;
            HasValidationErrors = claim.HasValidationErrors;
            TotalBusinessMealAmount = claim.TotalBusinessMealAmount;
            TotalOtherExpenseAmount = claim.TotalOtherExpenseAmount;
            // DateTime.MinValue is the stored marker for "no date". SaveExpenseClaimAsync writes
            // MinValue for a null date, so a save and reload gives null back.
            PeriodOfExpenseStartDate = claim.PeriodOfExpenseStartDate == DateTime.MinValue
                ? (DateTime?) null
                : claim.PeriodOfExpenseStartDate.Date;
            PeriodOfExpenseEndDate = claim.PeriodOfExpenseEndDate == DateTime.MinValue
                ? (DateTime?) null
                : claim.PeriodOfExpenseEndDate.Date;
            // Node id and type come first so that GetCostCentersAsync can later find the matching
            // item.
            SelectedCostCenterNodeId = claim.DomicileCommitteeNodeId;
            SelectedCostCenterType = claim.DomicileCommitteeType;
            SelectedDomicileName = claim.Domicile;
            SelectedCommitteeName = claim.CommitteeName;
            SelectedDepartmentName = claim.Department;
            SelectedOtherCostCenterName = claim.OtherCostCenter;
            // Errors are loaded from OfflineError and warnings from OfflineWarning, where the
            // offline DEA check stores its messages.
            SubmissionErrors = claim.OfflineError;
            SubmissionWarnings = claim.OfflineWarning;
        }

        #endregion Constructors

        #region DB Interactions

        /// <summary>
        /// Clears the collection first, then adds each row with the current claim id. Between the
        /// clear and the refill, the UI sees an empty list.
        /// </summary>
        public async Task GetBusinessMealExpensesAsync()
        {
            BusinessMealExpenses.Clear(); // It's an ObservableCollection and items need to be removed in the viewmodel also after deleting in the DB.

            var list = await App.BusinessMealExpenseRepo.GetAsync<BusinessMealExpenseDto>(expense =>
                expense.ExpenseClaimId == _expenseClaimId);
            foreach (var expense in list)
            {
                BusinessMealExpenses.Add(expense);
            }
        }

        /// <summary>
        /// Only deletes the stored row. The item stays in BusinessMealExpenses until one of the
        /// loaders runs again.
        /// </summary>
        public async Task DeleteBusinessMealExpenseAsync(BusinessMealExpenseDto bizMeal)
        {
            await DataHelpers.DeleteBusinessMealExpenseAsync(bizMeal);
        }

        /// <summary>
        /// Same clear-then-reload pattern for other expenses, keyed on _expenseClaimId.
        /// </summary>
        public async Task GetOtherExpensesAsync()
        {
            OtherExpenses.Clear(); // It's an ObservableCollection and items need to be removed in the viewmodel also after deleting in the DB.

            var list = await App.OtherExpenseRepo.GetAsync<OtherExpenseDto>(expense =>
                expense.ExpenseClaimId == _expenseClaimId);
            foreach (var expense in list)
            {
                OtherExpenses.Add(expense);
            }
        }

        /// <summary>
        /// Like the meal delete, this leaves the in-memory collection untouched.
        /// </summary>
        public async Task DeleteOtherExpenseAsync(OtherExpenseDto otherExpense)
        {
            await DataHelpers.DeleteOtherExpenseAsync(otherExpense);
        }

        /// <summary>
        /// Excludes rows with IsClaim set, the same filter used by the totals, the refresh and both
        /// submit paths.
        /// </summary>
        public async Task GetDailyAllowanceExpensesAsync()
        {
            DailyAllowanceExpenses.Clear(); // It's an ObservableCollection and items need to be removed in the viewmodel also after deleting in the DB.

            var list = await App.DailyAllowanceRepo.GetAsync<DailyAllowanceExpenseDto>(expense =>
                expense.ExpenseClaimId == _expenseClaimId && !expense.IsClaim);
            foreach (var expense in list)
            {
                DailyAllowanceExpenses.Add(expense);
            }
        }

        /// <summary>
        /// Deletes through the repository directly, whereas the meal and other deletes go through
        /// DataHelpers.
        /// </summary>
        public async Task DeleteDailyAllowanceExpenseAsync(DailyAllowanceExpenseDto allowanceExpense)
        {
            await App.DailyAllowanceRepo.DeleteAsync(allowanceExpense);
        }

        /// <summary>
        /// Collects every problem instead of stopping at the first one. It returns true when none
        /// are found; otherwise it stores them in ValidationErrors and returns false. It reads only
        /// the in-memory collections, so a loader or refresh must run first for the checks to
        /// reflect the database.
        /// </summary>
        public bool CanSaveExpenseClaim()
        {
            ValidationErrors = string.Empty;
            var validationStringBuilder = new List<string> { };

            // A cost center counts as missing only when all four names are blank or whitespace.
            if (string.IsNullOrWhiteSpace(SelectedCommitteeName) && string.IsNullOrWhiteSpace(SelectedDepartmentName)
                                                                && string.IsNullOrWhiteSpace(SelectedDomicileName) && string.IsNullOrWhiteSpace(SelectedOtherCostCenterName))
            {
                validationStringBuilder.Add("You must choose a Cost Center.");
            }

            if (string.IsNullOrWhiteSpace(Purpose))
            {
                validationStringBuilder.Add("The purpose of the expense must be entered.");
            }

            // When either date is missing, no expense date checks run, because there is no period
            // to compare against.
            if (PeriodOfExpenseStartDate == null || PeriodOfExpenseEndDate == null)
            {
                if (PeriodOfExpenseStartDate == null)
                {
                    validationStringBuilder.Add("You must choose a Period Start date.");
                }

                if (PeriodOfExpenseEndDate == null)
                {
                    validationStringBuilder.Add("You must choose a Period End date.");
                }
            }
            else
            {
                var claimStartDate = PeriodOfExpenseStartDate.Value.Date;
                var claimEndDate = PeriodOfExpenseEndDate.Value.Date;

                // A reversed period is reported, but the per-expense checks below still run
                // against both boundaries.
                if (claimStartDate > claimEndDate)
                {
                    validationStringBuilder.Add("The Period Start date field must be on or before the Period End date field.");
                }

                // Check if business meal and other expenses are inside the claim period
                foreach (var bizMealExpense in BusinessMealExpenses)
                {
                    // Only date parts are compared. A date before the start skips the after-end
                    // check, so each meal yields at most one range message plus any
                    // validation-error message.
                    if (bizMealExpense.Date.Date < claimStartDate)
                    {
                        validationStringBuilder.Add($"Your selected Business Meal Expense's Date value, from {bizMealExpense.Date:MMMM d, yyyy}, is before this Expense Claim's Period Start date.");
                    }
                    else if (bizMealExpense.Date.Date > claimEndDate)
                    {
                        validationStringBuilder.Add($"Your selected Business Meal Expense's Date value, from {bizMealExpense.Date:MMMM d, yyyy}, is after this Expense Claim's Period End date.");
                    }

                    if (bizMealExpense.HasValidationErrors)
                    {
                        validationStringBuilder.Add($"Your selected Business Meal Expense, from {bizMealExpense.Date:MMMM d, yyyy}, appears to have validation errors that must be corrected.");
                    }
                }

                foreach (var otherExpense in OtherExpenses)
                {
                    // A multi-day expense checks StartDate against the period start and EndDate
                    // against the period end. If the start is already too early, the end is not
                    // checked.
                    if (otherExpense.MultipleDays)
                    {
                        if (otherExpense.StartDate.Date < claimStartDate)
                        {
                            validationStringBuilder.Add($"Your selected Other Expense's Start Date value, from {otherExpense.StartDate:MMMM d, yyyy}, is before this Expense Claim's Period Start field.");
                        }
                        else if (otherExpense.EndDate.Date > claimEndDate)
                        {
                            validationStringBuilder.Add($"Your selected Other Expense's End Date value, from {otherExpense.EndDate:MMMM d, yyyy}, is after this Expense Claim's Period End field.");
                        }
                    }
                    else
                    {
                        // A single-day expense compares StartDate against both ends of the period.
                        if (otherExpense.StartDate.Date < claimStartDate)
                        {
                            validationStringBuilder.Add($"Your selected Other Expense's Date value, from {otherExpense.StartDate:MMMM d, yyyy}, is before this Expense Claim's Period Start field.");
                        }
                        else if (otherExpense.StartDate.Date > claimEndDate)
                        {
                            validationStringBuilder.Add($"Your selected Other Expense's Date value, from {otherExpense.StartDate:MMMM d, yyyy}, is after this Expense Claim's Period End field.");
                        }
                    }

                    if (otherExpense.HasValidationErrors)
                    {
                        validationStringBuilder.Add($"Your selected Other Expense, from Start Date {otherExpense.StartDate:MMMM d, yyyy}, appears to have validation errors that must be corrected.");
                    }
                }

                // Check if daily allowance expenses are inside the claim period
                foreach (var dailyAllowance in DailyAllowanceExpenses)
                {
                    // Reported whether or not the allowance has any selected dates.
                    if (dailyAllowance.HasValidationErrors)
                    {
                        validationStringBuilder.Add($"Your selected Daily Expense Allowance, from {dailyAllowance.ExpenseMonthYear:MMMM yyyy}, appears to have validation errors that must be corrected.");
                    }

                    // An allowance without serialized dates is skipped for range checks. Otherwise
                    // the dates are parsed, sorted and stored back on the DTO's SelectedDateDtos,
                    // so this check changes the item.
                    if (string.IsNullOrEmpty(dailyAllowance.SerializedSelectedDateDtos)) continue;
                    dailyAllowance.SelectedDateDtos = JsonConvert.DeserializeObject<List<DailyAllowanceExpenseDateDto>>(dailyAllowance.SerializedSelectedDateDtos).OrderBy(dt => dt.Date).ToList();
                    var firstDate = dailyAllowance.SelectedDateDtos.FirstOrDefault();
                    var lastDate = dailyAllowance.SelectedDateDtos.LastOrDefault();

                    // Only the earliest and latest dates are compared. With days 3, 10 and 25
                    // against a period of days 5 to 30, only day 3 is reported, as before the
                    // start.
                    if (firstDate != null)
                    {
                        if (firstDate.Date.Date < claimStartDate)
                        {
                            validationStringBuilder.Add($"One of your selected Daily Expense Allowance's Date values, from {firstDate.Date:MMMM d, yyyy}, is before this Expense Claim's Period Start field.");
                        }
                    }

                    if (lastDate != null)
                    {
                        if (lastDate.Date.Date > claimEndDate)
                        {
                            validationStringBuilder.Add($"One of your selected Daily Expense Allowance's Date values, from {lastDate.Date:MMMM d, yyyy}, is after this Expense Claim's Period End field.");
                        }
                    }
                }
            }

            // An empty list means all checks passed.
            if (validationStringBuilder.IsNullOrEmpty()) return true;
            // Two messages "A" and "B" become "A\n\nB".
            ValidationErrors = string.Join("\n\n", validationStringBuilder);
            return false;
        }

        /// <summary>
        /// Takes the claim id as a parameter instead of using the field. It zeroes all three totals
        /// first, then sums each table; for example, meals of 12.00 and 8.50 give 20.50. Each
        /// total's setter raises its notifications twice, once for the zero and once for the sum.
        /// </summary>
        public async Task RefreshTotalValuesAsync(int expenseClaimId)
        {
            TotalBusinessMealAmount = decimal.Zero;
            TotalOtherExpenseAmount = decimal.Zero;
            TotalDailyAllowanceExpenseAmount = decimal.Zero;

            decimal businessMealAmount = default;
            var bizList = await App.BusinessMealExpenseRepo.GetAsync<BusinessMealExpenseDto>(expense =>
                expense.ExpenseClaimId == expenseClaimId);
            foreach (var biz in bizList)
            {
                businessMealAmount += biz.BusinessMealExpenseAmount;
            }
            TotalBusinessMealAmount = businessMealAmount;

            decimal otherAmount = default;
            var otherList = await App.OtherExpenseRepo.GetAsync<OtherExpenseDto>(expense =>
                expense.ExpenseClaimId == expenseClaimId);
            foreach (var other in otherList)
            {
                otherAmount += other.OtherExpenseAmount;
            }
            TotalOtherExpenseAmount = otherAmount;

            decimal allowanceAmount = default;
            var allowanceList = await App.DailyAllowanceRepo.GetAsync<DailyAllowanceExpenseDto>(expense =>
                expense.ExpenseClaimId == expenseClaimId && !expense.IsClaim);
            foreach (var allowance in allowanceList)
            {
                allowanceAmount += allowance.ExpenseAmount;
            }
            TotalDailyAllowanceExpenseAmount = allowanceAmount;
        }

        /// <summary>
        /// Reloads all three collections for the current claim id. When determineChanges is true,
        /// it compares the item count before and after. For example, 3 items before and 2 after
        /// marks the claim as edited and clears warning consent. A count of 0 before never marks
        /// it, even if items appear.
        /// </summary>
        public async Task RefreshObjectCollectionsAsync(bool determineChanges)
        {
            var collectionCount = 0;
            // Check if any expenses were added/removed since we don't retrieve object collections into DTOs.
            if (determineChanges)
            {
                // The count is taken before the clears, because clearing would reset it to zero.
                collectionCount = BusinessMealExpenses.Count + OtherExpenses.Count + DailyAllowanceExpenses.Count;
            }

            // These are ObservableCollections and items need to be removed in the viewmodel also after deleting in the DB.
            BusinessMealExpenses.Clear();
            OtherExpenses.Clear();
            DailyAllowanceExpenses.Clear();

            var list = await App.BusinessMealExpenseRepo.GetAsync<BusinessMealExpenseDto>(expense =>
                expense.ExpenseClaimId == _expenseClaimId);
            foreach (var expense in list)
            {
                BusinessMealExpenses.Add(expense);
            }

            var others = await App.OtherExpenseRepo.GetAsync<OtherExpenseDto>(expense =>
                expense.ExpenseClaimId == _expenseClaimId);
            foreach (var expense in others)
            {
                OtherExpenses.Add(expense);
            }

            var daeList = await App.DailyAllowanceRepo.GetAsync<DailyAllowanceExpenseDto>(expense =>
                expense.ExpenseClaimId == _expenseClaimId && !expense.IsClaim);
            foreach (var expense in daeList)
            {
                DailyAllowanceExpenses.Add(expense);
            }

            /* Now that we have refreshed to check any difference, if there
             was a different count and we didn't just set it to zero, then
             we'll say the expense was edited and set warning consent to false. */
            if (!determineChanges || collectionCount == 0 || collectionCount == BusinessMealExpenses.Count + OtherExpenses.Count + DailyAllowanceExpenses.Count) return;
            // Consent is withdrawn so the next submit prevalidates the allowances and can show
            // their warnings again.
            ExpenseIsEdited = true;
            WarningConsentGiven = false;
        }

        /// <summary>
        /// Returns the number cached on App when it is non-empty. Otherwise it uses the first
        /// Account row and throws NullReferenceException when there is none. It does not update the
        /// cache; GetAndAssignEmployeeNumberAsync does that.
        /// </summary>
        private static async Task<string> GetEmployeeNumberAsync()
        {
            if (string.IsNullOrEmpty(App.EmployeeNumber))
            {
                var acct = (await App.AccountRepo.AllAsync()).FirstOrDefault();
                if (acct == null)
                {
                    throw new NullReferenceException($"\nIn {nameof(ExpenseClaimViewModel)}.{nameof(GetEmployeeNumberAsync)}() - Unable to find an existing Account record in the DB.\n");
                }
                return acct.EmployeeNumber;
            }
            return App.EmployeeNumber;
        }

        /// <summary>
        /// Writes the number to the App cache and to EmployeeNumber. Because that setter tracks
        /// edits, a different number marks the claim edited and clears consent.
        /// </summary>
        private async Task<string> GetAndAssignEmployeeNumberAsync()
        {
            var employeeNumber = await GetEmployeeNumberAsync();
            App.EmployeeNumber = employeeNumber;
            EmployeeNumber = employeeNumber;

            return employeeNumber;
        }

        /// <summary>
        /// Recomputes the totals from the database first, so the stored totals match the stored
        /// rows rather than the in-memory lists. It then writes a "Draft" row and resets the edit
        /// and offline-message state.
        /// </summary>
        public async Task SaveExpenseClaimAsync()
        {
            await RefreshTotalValuesAsync(ExpenseClaimId); /* Make sure totals are updated for summation below */

            _lastUpdatedDate = DateTime.UtcNow;
            // Object initializer members are evaluated in order. EmployeeId is assigned before
            // WarningConsentGiven, so if the employee number changed, the setter has already
            // cleared consent and false is stored.
            var claim = new ExpenseClaimDto
            {
                Guid = Guid == Guid.Empty ? Guid.NewGuid() : Guid,
                EmployeeId = await GetAndAssignEmployeeNumberAsync(),
                DomicileCommitteeNodeId = SelectedCostCenterNodeId,
                DomicileCommitteeType = SelectedCostCenterType,
                CommitteeName = SelectedCommitteeName,
                Domicile = SelectedDomicileName,
                Department = SelectedDepartmentName,
                OtherCostCenter = SelectedOtherCostCenterName,
                Status = "Draft",
                TotalBusinessMealAmount = _totalBusinessMealAmount,
                TotalOtherExpenseAmount = _totalOtherExpenseAmount,
                TotalDailyAllowanceExpenseAmount = _totalDailyAllowanceExpenseAmount,
                TotalExpenseClaimAmount = TotalAmount,
                PurposeOfExpense = _purpose,
                PeriodOfExpenseStartDate = PeriodOfExpenseStartDate?.Date ?? DateTime.MinValue,
                PeriodOfExpenseEndDate = PeriodOfExpenseEndDate?.Date ?? DateTime.MinValue,
                HasValidationErrors = HasValidationErrors,
                OfflineError = null,
                OfflineWarning = null,
                WarningConsentGiven = WarningConsentGiven,
                LastServerUpdatedDate = _lastUpdatedDate
            };
            // The claim id alone decides between update and insert, so a loaded claim with a
            // positive id always updates its row.
            if (_expenseClaimId > 0) // Existing
            {
                claim.Id = _expenseClaimId;
                await App.ExpenseClaimRepo.ExecuteSafeAsync(async () => await App.ExpenseClaimRepo.UpdateAsync(claim),
                    nameof(SaveExpenseClaimAsync));
            }
            else // New
            {
                await App.ExpenseClaimRepo.ExecuteSafeAsync(async () => await App.ExpenseClaimRepo.InsertAsync(claim),
                    nameof(SaveExpenseClaimAsync));
            }

            // ExpenseClaimId is taken from claim.Id after the repository call, and the claim is
            // then marked as stored and unedited.
            ExpenseClaimId = claim.Id;
            SavedExpenseClaim = claim;
            ExpenseIsEdited = false;
            ClaimInDb = true;
            SubmissionErrors = null;
            SubmissionWarnings = null;
        }

        /// <summary>
        /// Guards against a second run. Without a connection it can queue the claim for later; with
        /// one, it prevalidates each daily allowance, builds the full DTO and submits it on a
        /// background task. True means queued or accepted. False leaves the reason in
        /// SubmissionValidationMessage or ValidationErrors.
        /// </summary>
        public async Task<bool> SubmitExpenseClaimAsync()
        {
            ValidationErrors = string.Empty;
            SubmissionValidationMessage = string.Empty;

            if (ClaimSubmissionIsInProgress)
            {
                SubmissionValidationMessage = "The Expense Claim submission is already in progress.";
                return false;
            }

            // The alert resolves true for "Yes". "No" cancels the submit and returns false without
            // changing the stored row.
            if (!App.IsConnected)
            {
                if (!await AlertService.DisplayAlert("ERROR",
                    "Network connectivity issues were detected. Would you like for the claim to be sent automatically when a connection is detected? If you select the No option, this claim submission will be canceled and you will return to your claim.",
                    "Yes", "No"))
                {
                    SubmissionValidationMessage = "Please try submitting again when a good internet connection is available.";
                    return false;
                }

                // Reads the stored row by _expenseClaimId, so the claim must already have been
                // saved. CommitteeName receives the priority-chosen cost center name; the
                // department and other cost center fields of the stored row are left as they were.
                var originalExpenseClaim = await App.ExpenseClaimRepo.GetAsync(_expenseClaimId);

                originalExpenseClaim.DomicileCommitteeNodeId = SelectedCostCenterNodeId;
                originalExpenseClaim.DomicileCommitteeType = SelectedCostCenterType;
                originalExpenseClaim.CommitteeName = SelectedCostCenterName;
                originalExpenseClaim.Domicile = SelectedDomicileName;
                originalExpenseClaim.PurposeOfExpense = Purpose;
                // Both period dates are read with .Value here.
                originalExpenseClaim.PeriodOfExpenseStartDate = PeriodOfExpenseStartDate.Value.Date;
                originalExpenseClaim.PeriodOfExpenseEndDate = PeriodOfExpenseEndDate.Value.Date;
                originalExpenseClaim.HasValidationErrors = false;
                originalExpenseClaim.WarningConsentGiven = WarningConsentGiven;
                originalExpenseClaim.OfflineError = null;
                originalExpenseClaim.OfflineWarning = null;
                // "Pending Submission" is the status that OfflineExpenseClaimSubmissionAsync
                // queries for.
                originalExpenseClaim.Status = "Pending Submission";

                await App.ExpenseClaimRepo.ExecuteSafeAsync(async () => await App.ExpenseClaimRepo.UpdateAsync(originalExpenseClaim),
                    nameof(SubmitExpenseClaimAsync));

                /* If we haven't already, attach the event handler that monitors connectivity to submit offline claims. */
                if (!ExpenseDashboardViewModel.AttachedOfflineExpenseHandler)
                {
                    // Removing before adding keeps this handler subscribed at most once, even if
                    // the static flag was false while a subscription already existed.
                    Connectivity.ConnectivityChanged -= ExpenseDashboardViewModel.OnOfflineExpenseSubmissionConnectivityChanged;

                    Connectivity.ConnectivityChanged += ExpenseDashboardViewModel.OnOfflineExpenseSubmissionConnectivityChanged;

                    // The flag is static on the dashboard view model, so all claims share a single
                    // connectivity subscription.
                    ExpenseDashboardViewModel.AttachedOfflineExpenseHandler = true;
                }

                // Reset this since the next time the user edits the claim and tries to resubmit it, they should receive the heads-up warning alert message again.
                WarningConsentGiven = false;
                // Marks this instance as queued so callers can tell a queued result from a
                // submitted one.
                ExpenseSetForOfflineSubmission = true;
                await AlertService.DisplayAlert("INFO",
                    "Your claim will have it's status changed and will show in the list until it has been resubmitted when the device is online again. The claim can still be deleted until then but it cannot edited.",
                    "OK");

                // True here means the claim was queued, not sent.
                return true;
            }

            /* Makes a new CTS and Token with Expense Claim timeout per instance. */
            ResetCancelTokenSource();

            /* We've already checked/verified 4 elements needed for the below DTO in our CanSaveExpenseClaim()
             method and they'll never be null. */
            if (DailyAllowanceExpenses.IsNotNullOrEmpty())
            {
                foreach (var expenseDto in DailyAllowanceExpenses)
                {
                    try
                    {
                        // Each allowance is prevalidated in order. On an over-limit warning,
                        // "Submit Over Limit" continues to the next allowance and "Edit Claim"
                        // stops with false. Any failure, including a failed validation or a
                        // canceled call, is raised as an exception and becomes ValidationErrors.
                        var result = await PrevalidateDeaAsync(expenseDto);
                        if (result.Result == ValidationResult.ValidResults.WarningMessage && !await AlertService.DisplayAlert("WARNING",
                                $"For your {expenseDto.ExpenseMonthYear:MMMM} DEA:\n{result.ValidationOverCapAmountWarningMessage} Submitting expenses above the limit requires written prior approval by the Secretary Treasurer.",
                                "Submit Over Limit", "Edit Claim"))
                        {
                            SubmissionValidationMessage = "Please correct the issue and try submitting again.";
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        ValidationErrors = e.Message;
                        return false;
                    }
                }
            }

            // Built from the view model's current state, with the signature file path and the
            // current allowance list. Both period dates are read with .Value.
            var fullClaim = new ExpenseClaimDto(Profile, ExpenseClaimId, Guid, SelectedCostCenterNodeId, SelectedCostCenterType,
                SelectedCostCenterName, Purpose, PeriodOfExpenseStartDate.Value, PeriodOfExpenseEndDate.Value, _fileHelper.ExternalStoragePathToFile("ExpenseSignatureImage.png"), TotalBusinessMealAmount, TotalOtherExpenseAmount,
                TotalDailyAllowanceExpenseAmount, TotalAmount, new List<BusinessMealExpenseDto>(), new List<OtherExpenseDto>(),
                DailyAllowanceExpenses.ToList());

            // The three repository reads are awaited before RunAsBackgroundTaskAsync is called, so
            // the lists are loaded on the calling context. The business meal and other lists built
            // into fullClaim just above are empty and are not the ones submitted; the freshly read
            // lists are passed instead. The daily allowance read here filters on IsClaim,
            // like every other daily allowance query in this class.
            _submissionResults = await _nativeHelper.RunAsBackgroundTaskAsync(SubmitExpenseClaimAsync(false, false, Profile, fullClaim,
                CancelTokenSource.Token,
                await App.BusinessMealExpenseRepo.GetAsync<BusinessMealExpenseDto>(exp => exp.ExpenseClaimId == fullClaim.Id),
                await App.OtherExpenseRepo.GetAsync<OtherExpenseDto>(exp => exp.ExpenseClaimId == fullClaim.Id),
                await App.DailyAllowanceRepo.GetAsync<DailyAllowanceExpenseDto>(exp => exp.ExpenseClaimId == fullClaim.Id && !exp.IsClaim)));

            // A null result is treated as a failure, but the message warns that the server may
            // still have accepted the claim.
            if (_submissionResults == null)
            {
                ValidationErrors = "No error was detected while submitting the Expense Claim but the response is empty. The claim could have been successfully submitted though. Please verify this by checking for the expense within the Historical Expense Dashboard and/or by contact the Accounting Admin.";
                return false;
            }

            if (!_submissionResults.Result)
            {
                // A canceled result is shown as a user cancel only when CancelTasks succeeded.
                // Otherwise, for example after a timeout, the service's error text is shown.
                if (_submissionResults.Canceled && _userInitiatedCancel)
                {
                    SubmissionValidationMessage = "The Expense Claim submission has been canceled.";
                }
                else
                {
                    ValidationErrors = _submissionResults.ValidationErrors;
                }

                return false;
            }

            // The profile's new-address flag is cleared and saved only after a successful
            // response.
            if (Profile.NewAddress)
            {
                /* We confirm we got no error exceptions from the service
                 call above before setting and saving this. */
                Profile.NewAddress = false;
                await App.ExpenseProfileRepo.ExecuteSafeAsync(async () => await App.ExpenseProfileRepo.UpdateAsync(Profile),
                    nameof(SubmitExpenseClaimAsync));
            }

            // Always true at this point, since every false result returned earlier.
            return _submissionResults.Result;
        }

        /// <summary>
        /// Deletes the last saved DTO when it has a positive Id, and otherwise the DTO this view
        /// model was built from.
        /// </summary>
        public async Task DeleteSubmittedExpenseClaimAsync()
        {
            await DataHelpers.DeleteClaimAsync(SavedExpenseClaim != null && SavedExpenseClaim.Id > 0 ? SavedExpenseClaim : Claim);
        }

        /// <summary>
        /// Submits every stored claim marked "Pending Submission", one at a time, using one
        /// throwaway view model. A failed claim is marked "Submission Error" with its reason saved.
        /// A successful claim's row is deleted. A toast and an alert then report the counts.
        /// </summary>
        public static async Task OfflineExpenseClaimSubmissionAsync(INativeHelper nativeHelper, IAlertService alertService)
        {
            // This guards against re-entry from repeated ConnectivityChanged events. The flag is
            // set straight after the check, with no await between them, and cleared in finally.
            if (App.OfflineSubmissionInProgress)
            {
                return;
            }
            App.OfflineSubmissionInProgress = true;
            try
            {

            // Any row with this status is picked up, whichever instance queued it.
            var pendingClaims = await App.ExpenseClaimRepo.GetAsync<ExpenseClaimDto>(exp => exp.Status == "Pending Submission");

            if (pendingClaims.IsNotNullOrEmpty())
            {
                // This single instance uses the parameterless constructor. Its cancel token source
                // is reset for each claim, so each claim gets its own timeout.
                var vm = new ExpenseClaimViewModel();

                // When the app is out of date, the loop below is skipped. With a page showing, the
                // user is prompted and the claims stay pending. Without a page, the claims are
                // marked "Submission Error" and saved.
                if (await ExpenseHelpers.CheckIfAppNeedsUpdate(new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token))
                {
                    // Records when the version check found the app out of date.
                    App.AppVersionCheckTimestamp = DateTime.UtcNow;
                    if (Application.Current.MainPage != null)
                    {
                        // The alert resolves true for the store option. SkipPinCheck is set before
                        // the store page opens, and a failed open shows a second alert.
                        if (await alertService.DisplayAlert("ERROR", "The DALVINOR Expense app is out of date. Please update this app in order to submit your offline expenses.", $"To {(App.IsAndroid ? "Google Play Store" : "App Store")}", "Later"))
                        {
                            App.SkipPinCheck = true;
                            if (!nativeHelper.OpenAppStorePage())
                            {
                                await alertService.DisplayAlert("ERROR", ConstantMessages.AppStoreOpenError, "OK");
                            }
                        }
                    }
                    else
                    {
                        foreach (var claim in pendingClaims)
                        {
                            claim.OfflineError = "The DALVINOR Expense app is out of date. Please update this app in order to submit your offline expenses.";
                            claim.Status = "Submission Error";
                        }

                        await App.ExpenseClaimRepo.ExecuteSafeAsync(async () =>
                            await App.ExpenseClaimRepo.UpdateAllAsync(pendingClaims), nameof(OfflineExpenseClaimSubmissionAsync));
                        // Asks the dashboard to reload its list so the changed statuses appear.
                        MessagingCenter.Send("something", "ExpenseDashboardRefreshCollection");
                    }
                    return;
                }

                // The flag is already set on entry. The finally block at the end of this method
                // clears it on every exit path, including an exception inside the loop.

                var failedClaims = 0;
                var succeededClaims = 0;

                foreach (var claimItem in pendingClaims)
                {
                    // The profile is read again for each claim. If it is missing or incomplete,
                    // the whole drain stops, and the remaining claims keep "Pending Submission"
                    // because their rows are not changed.
                    var currentProfile = (await App.ExpenseProfileRepo.AllAsync()).FirstOrDefault();
                    // Required for back-end validation when currentProfile == null
                    if (ExpenseProfile.ProfileIsNullOrIncomplete(currentProfile))
                    {
                        if (Application.Current.MainPage != null)
                        {
                            await alertService.DisplayAlert("ERROR", "Your Expense Profile info is missing or incomplete. Please fill it out before submitting an expense.", "OK");
                        }

                        App.OfflineSubmissionInProgress = false;

                        return;
                    }

                    // The allowance rows are loaded here once and reused both for prevalidation
                    // and for the submission below.
                    var dailyAllowanceList = await App.DailyAllowanceRepo.GetAsync<DailyAllowanceExpenseDto>(exp =>
                        exp.ExpenseClaimId == claimItem.Id && !exp.IsClaim);

                    vm.ResetCancelTokenSource();

                    // Prevalidation runs only when the claim was saved without warning consent and
                    // it has allowances. A claim with consent goes straight to submission, and any
                    // over-limit warning is accepted without a prompt.
                    if (!claimItem.WarningConsentGiven && dailyAllowanceList.IsNotNullOrEmpty())
                    {
                        /* We've already checked/verified 4 elements needed for the below DTO in our CanSaveExpenseClaim()
                         method and they'll never be null. */
                        var allowanceErrors = new List<string>();
                        // Fetched once per claim and stamped on each allowance before
                        // prevalidation.
                        var employeeNumber = await vm.GetAndAssignEmployeeNumberAsync();

                        foreach (var allowance in dailyAllowanceList)
                        {
                            if (!string.IsNullOrEmpty(allowance.SerializedSelectedDateDtos))
                            {
                                // The dates are parsed here but not sorted, unlike in
                                // CanSaveExpenseClaim.
                                allowance.SelectedDateDtos = JsonConvert.DeserializeObject<List<DailyAllowanceExpenseDateDto>>(allowance.SerializedSelectedDateDtos);
                            }
                            allowance.EmployeeId = employeeNumber;

                            try
                            {
                                // No prompt can be shown here, so warnings and exceptions are
                                // collected. For example, two allowances with one over the limit
                                // give one message, and the claim fails.
                                var result = await vm.PrevalidateDeaAsync(allowance);
                                if (result.Result == ValidationResult.ValidResults.WarningMessage)
                                {
                                    allowanceErrors.Add($"For your {allowance.ExpenseMonthYear:MMMM} DEA:\n{result.ValidationOverCapAmountWarningMessage} Submitting expenses above the limit requires written prior approval by the Secretary Treasurer.");
                                }
                            }
                            catch (Exception e)
                            {
                                allowanceErrors.Add(e.Message);
                            }
                        }

                        // Warnings go to OfflineWarning, not OfflineError. The claim is marked
                        // "Submission Error" and skipped without being sent.
                        if (allowanceErrors.Count > 0)
                        {
                            failedClaims++;
                            claimItem.OfflineWarning = String.Join("\n\n", allowanceErrors);
                            claimItem.Status = "Submission Error";
                            await App.ExpenseClaimRepo.ExecuteSafeAsync(async () =>
                                await App.ExpenseClaimRepo.UpdateAsync(claimItem), nameof(OfflineExpenseClaimSubmissionAsync));
                            MessagingCenter.Send("something", "ExpenseDashboardRefreshCollection");
                            continue;
                        }

                        employeeNumber = null;
                        allowanceErrors = null; // Make available for garbage collection
                    }

                    // offlineSubmission is true, so no button progress events fire.
                    // readResponseContent is false, matching the online path.
                    var submissionResults = await vm._nativeHelper.RunAsBackgroundTaskAsync(vm.SubmitExpenseClaimAsync(false, true, currentProfile,
                        claimItem, vm.CancelTokenSource.Token,
                        await App.BusinessMealExpenseRepo.GetAsync<BusinessMealExpenseDto>(exp => exp.ExpenseClaimId == claimItem.Id),
                        await App.OtherExpenseRepo.GetAsync<OtherExpenseDto>(exp => exp.ExpenseClaimId == claimItem.Id),
                        dailyAllowanceList));

                    // A null result counts as a failure, and the saved message says the server may
                    // still have accepted the claim.
                    if (submissionResults == null)
                    {
                        failedClaims++;
                        claimItem.OfflineError = "The returned data from submitting an offline Expense Claim was null. The expense could have been submitted successfully though. Please check your historical expenses or your email to verify this and/or contact the Accounting Admin.";
                        claimItem.Status = "Submission Error";
                        await App.ExpenseClaimRepo.ExecuteSafeAsync(async () =>
                            await App.ExpenseClaimRepo.UpdateAsync(claimItem), nameof(OfflineExpenseClaimSubmissionAsync));
                        MessagingCenter.Send("something", "ExpenseDashboardRefreshCollection");
                        continue;
                    }

                    if (!submissionResults.Result)
                    {
                        // Nobody can cancel this run by hand, so a canceled result is recorded as
                        // a timeout.
                        if (submissionResults.Canceled)
                        {
                            claimItem.OfflineError = "The offline Expense Claim submission timed out.";
                        }
                        else
                        {
                            // An empty service error is replaced with a fixed message, so
                            // OfflineError is never left empty on failure.
                            claimItem.OfflineError = string.IsNullOrEmpty(submissionResults.ValidationErrors)
                                ? "The returned error message is null or empty."
                                : submissionResults.ValidationErrors;
                        }

                        claimItem.Status = "Submission Error";
                        failedClaims++;
                        await App.ExpenseClaimRepo.ExecuteSafeAsync(async () =>
                            await App.ExpenseClaimRepo.UpdateAsync(claimItem), nameof(OfflineExpenseClaimSubmissionAsync));
                        MessagingCenter.Send("something", "ExpenseDashboardRefreshCollection");
                        continue;
                    }

                    // A successful claim's local row is deleted, so it leaves the pending list.
                    await App.ExpenseClaimRepo.DeleteAsync(claimItem);

                    MessagingCenter.Send("something", "ExpenseDashboardRefreshCollection");
                    succeededClaims++;

                    // A null NewAddress is treated like true. The profile flag is cleared only if
                    // the stored profile still has it set.
                    if (claimItem.NewAddress == null || claimItem.NewAddress.Value)
                    {
                        var currentExpenseProfile = (await App.ExpenseProfileRepo.AllAsync()).FirstOrDefault();

                        if (currentExpenseProfile != null && currentExpenseProfile.NewAddress)
                        {
                            currentExpenseProfile.NewAddress = false;
                            await App.ExpenseProfileRepo.ExecuteSafeAsync(async () =>
                                await App.ExpenseProfileRepo.UpdateAsync(currentExpenseProfile), nameof(OfflineExpenseClaimSubmissionAsync));
                        }
                    }
                }

                App.OfflineSubmissionInProgress = false;

                if (succeededClaims > 0)
                {
                    // Success is reported with a toast, which is shown whether or not a page is
                    // present.
                    App.SuccessToastConfig.Message = $"{succeededClaims.ToString()} Expense Claim(s) submitted successfully after detecting a good internet connection.";
                    UserDialogsInstance.Instance.Toast(App.SuccessToastConfig);
                }

                // Failures are reported only when a main page exists; the per-claim errors are
                // already saved on the rows.
                if (failedClaims > 0 && Application.Current.MainPage != null)
                {
                    await alertService.DisplayAlert("ERROR", $"{failedClaims.ToString()} Expense Claim submission(s) failed after detecting a good internet connection. Select each failed claim from the Expense Dashboard to view any errors.", "OK");
                }
            }
            }
            finally
            {
                App.OfflineSubmissionInProgress = false;
            }
        }

        #endregion DB Interactions

        #region Service to DALVINOR API Expense Claims Methods

        /// <summary>
        /// Builds a fresh DTO from the given claim and profile and stamps the current employee
        /// number on it and on every child expense. Receipt and document file lists are replaced in
        /// place with base64 content. The DTOs passed in are changed by this call. Serialization
        /// failures come back as a ServiceResult carrying the exception message instead of being
        /// thrown.
        /// </summary>
        public async Task<ServiceResult> SubmitExpenseClaimAsync(bool readResponseContent, bool offlineSubmission, ExpenseProfile profile, ExpenseClaimDto claim, CancellationToken cancellationToken,
            List<BusinessMealExpenseDto> businessMeals = null,
            List<OtherExpenseDto> others = null,
            List<DailyAllowanceExpenseDto> deas = null)
        {
            // Uses the same priority as SelectedCostCenterName, applied to the claim's stored
            // names. For example, an empty committee with a department of "D" gives "D".
            var expenseComments = string.IsNullOrEmpty(claim.CommitteeName)
                    ? (string.IsNullOrEmpty(claim.Department)
                        ? (string.IsNullOrEmpty(claim.OtherCostCenter)
                            ? claim.Domicile
                            : claim.OtherCostCenter)
                        : claim.Department)
                    : claim.CommitteeName;

            // The child lists start as null and are set only for non-empty inputs, so a claim with
            // no meals sends a null meal list, not an empty one.
            var expenseClaimToSubmit = new ExpenseClaimDto(profile, claim.Id, claim.Guid, claim.DomicileCommitteeNodeId, claim.DomicileCommitteeType, expenseComments,
                claim.PurposeOfExpense, claim.PeriodOfExpenseStartDate, claim.PeriodOfExpenseEndDate, _fileHelper.ExternalStoragePathToFile("ExpenseSignatureImage.png"), claim.TotalBusinessMealAmount, claim.TotalOtherExpenseAmount,
                claim.TotalDailyAllowanceExpenseAmount, claim.TotalExpenseClaimAmount, null, null,
                null);

            // This call is outside the try, so an exception from the account lookup is not turned
            // into a ServiceResult here.
            var employeeNumber = await GetAndAssignEmployeeNumberAsync();
            expenseClaimToSubmit.EmployeeId = employeeNumber;

            try
            {
                if (businessMeals.IsNotNullOrEmpty())
                {
                    expenseClaimToSubmit.BusinessMealExpenseDtos = new List<BusinessMealExpenseDto> { };

                    foreach (var business in businessMeals)
                    {
                        business.EmployeeId = expenseClaimToSubmit.EmployeeId;
                        if (!string.IsNullOrEmpty(business.ReceiptUris))
                        {
                            // The meal's receipt, pre-approval and attached-document lists are
                            // each replaced with the joined base64 of their files.
                            business.ReceiptUris = SerializeReceipts(business.ReceiptUris, "Business Meal");
                        }
                        if (!string.IsNullOrEmpty(business.PreApproval))
                        {
                            business.PreApproval = SerializeReceipts(business.PreApproval, "Business Meal");
                        }
                        if (!string.IsNullOrEmpty(business.AttachedDocUris))
                        {
                            business.AttachedDocUris = SerializeReceipts(business.AttachedDocUris, "Business Meal");
                        }

                        expenseClaimToSubmit.BusinessMealExpenseDtos.Add(business);
                    }
                }
                if (others.IsNotNullOrEmpty())
                {
                    expenseClaimToSubmit.OtherExpenseDtos = new List<OtherExpenseDto> { };

                    foreach (var other in others)
                    {
                        other.EmployeeId = expenseClaimToSubmit.EmployeeId;
                        // Other expenses serialize only receipts and attached documents.
                        if (!string.IsNullOrEmpty(other.ReceiptUris))
                        {
                            other.ReceiptUris = SerializeReceipts(other.ReceiptUris, "Other");
                        }
                        if (!string.IsNullOrEmpty(other.AttachedDocUris))
                        {
                            other.AttachedDocUris = SerializeReceipts(other.AttachedDocUris, "Other");
                        }
                        expenseClaimToSubmit.OtherExpenseDtos.Add(other);
                    }
                }
                if (deas.IsNotNullOrEmpty())
                {
                    expenseClaimToSubmit.DailyAllowanceExpenseDtos = new List<DailyAllowanceExpenseDto> { };

                    foreach (var allowance in deas)
                    {
                        allowance.EmployeeId = expenseClaimToSubmit.EmployeeId;
                        if (!string.IsNullOrEmpty(allowance.SerializedSelectedDateDtos))
                        {
                            // Allowance dates are parsed onto SelectedDateDtos so they travel with
                            // the DTO.
                            allowance.SelectedDateDtos = JsonConvert.DeserializeObject<List<DailyAllowanceExpenseDateDto>>(allowance.SerializedSelectedDateDtos);
                        }
                        expenseClaimToSubmit.DailyAllowanceExpenseDtos.Add(allowance);
                    }
                }
            }
            catch (Exception e)
            {
                var exceptionResult = new ServiceResult { ValidationErrors = e.Message, ExpenseType = ServiceResult.ExpenseEnum.ExpenseClaim };
                return exceptionResult;
            }

            // Only reached when every receipt was found and serialized.
            return await PerformClaimSubmissionTaskAsync(readResponseContent, offlineSubmission, expenseClaimToSubmit, cancellationToken);
        }

        /// <summary>
        /// Converts every unsuccessful outcome into an exception: a null response, a failed or
        /// canceled call, empty content, or a ValidationFailed result. A warning result is
        /// returned, and the caller decides what to do with it. It uses whatever CancelTokenSource
        /// is current; both callers reset it first.
        /// </summary>
        public async Task<ValidationResult> PrevalidateDeaAsync(DailyAllowanceExpenseDto dea)
        {
            var response = await _expenseService.PrevalidateDeaClaimAsync(dea, CancelTokenSource.Token);
            if (response == null)
            {
                throw new Exception("No error was detected while pre-validating the DEA Claim but the response is empty. Try again and contact the IT Help Desk if the problem persists.");
            }

            if (!response.Result)
            {
                // The cancel message is used only for a user cancel; otherwise the service's error
                // text becomes the exception message.
                if (response.Canceled && _userInitiatedCancel)
                {
                    throw new Exception("The DEA Claim pre-validation has been canceled.");
                }
                throw new Exception(response.ValidationErrors);
            }

            if (string.IsNullOrEmpty(response.JsonResponse))
            {
                throw new Exception("No error was detected while pre-validating the DEA Claim but the response content is empty. Try again and contact the IT Help Desk if the problem persists.");
            }

            // Any result other than ValidationFailed is returned as is.
            var validation = JsonConvert.DeserializeObject<ValidationResult>(response.JsonResponse);
            if (validation.Result == ValidationResult.ValidResults.ValidationFailed)
            {
                throw new Exception(validation.ValidationFailedMessage);
            }

            return validation;
        }

        /* NOTE: Only used in SubmitExpenseClaimAsync method above. */

        private async Task<ServiceResult> PerformClaimSubmissionTaskAsync(bool readResponseContent, bool offlineSubmission, ExpenseClaimDto fullClaim, CancellationToken cancellationToken)
        {
            // The flag is set even for offline submissions. Start, success and failure events fire
            // only for online ones, which keeps the drain from changing a page's button.
            ClaimSubmissionIsInProgress = true;
            if (!offlineSubmission)
            {
                OnClaimSubmissionProgressed(Outcomes.Started);
            }

            try
            {
                /* See if the claim submission is already canceled. */
                if (cancellationToken.IsCancellationRequested)
                {
                    if (!offlineSubmission)
                    {
                        OnClaimSubmissionProgressed(Outcomes.Failure);
                    }
                    return new ServiceResult { Result = false, Canceled = true, ValidationErrors = "The claim submission has been canceled or timed out." };
                }


                var response = await _expenseService.SubmitExpenseClaimAsync(readResponseContent, fullClaim, cancellationToken);

                if (!offlineSubmission)
                {
                    // Success moves the button to Reset and failure moves it to Failure.
                    if (response.Result)
                    {
                        OnClaimSubmissionProgressed(Outcomes.Reset);
                    }
                    else
                    {
                        OnClaimSubmissionProgressed(Outcomes.Failure);
                    }
                }

                return response;
            }
            catch (Exception ex)
            {
                if (!offlineSubmission)
                {
                    OnClaimSubmissionProgressed(Outcomes.Failure);
                }
                // Exceptions become a non-canceled failed result whose text includes inner
                // exception details through the helper.
                return new ServiceResult { Result = false, Canceled = false, ValidationErrors = ex.GetInnerExceptionsForDebugOrQa("An exception occurred while attempting to submit the claim.", "Contact the IT Help Desk if the problem persists.") };
            }
        }

        /// <summary>
        /// Resolves each name in a ", "-delimited list to a document storage path and returns the
        /// base64 images joined by ", ". Any missing file raises an exception. The catch then wraps
        /// it, so the outer message is the generic one and the specific message is kept as the
        /// inner exception.
        /// </summary>
        private string SerializeReceipts(string delimitedReceiptUris, string expenseType, string receiptType = null)
        {
            var base64StringList = new List<string> { };

            try
            {
                // "a.jpg, b.jpg" gives two names. Empty entries are dropped, so ", " alone gives
                // none.
                var receiptFilenames = delimitedReceiptUris.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var receiptUri in receiptFilenames)
                {
                    var receiptFileUri = _fileHelper.ExternalDocumentStoragePathToFile(receiptUri);
                    if (_fileHelper.Exists(receiptFileUri))
                    {
                        base64StringList.Add(ModelHelpers.SerializeReceiptImage(receiptFileUri));
                    }
                    else
                    {
                        throw new Exception($"{(string.IsNullOrEmpty(ValidationErrors) ? $"{expenseType} Expense Error(s):\n\n" : $"{ValidationErrors}\n")}Unable to find the{receiptType ?? string.Empty} Receipt Image for your {expenseType} Expense. Please reattach it before submitting.");
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception($"An exception occurred while attempting to locate or serialize your {expenseType} Expense{(receiptType == null ? string.Empty : $"'s {receiptType}")} receipt(s). Please try reattaching them to the expense.", e);
            }

            // Some will not have serialized receipt images because they can be emailed (or had a dependency not met (i.e.: Parking))
            if (base64StringList.Count >= 1)
            {
                // Each image's base64 becomes one entry, joined with the same ", " delimiter as
                // the input.
                return string.Join(", ", base64StringList);
            }
            // Reached only when the split yielded no names, since a missing file throws. The input
            // is returned unchanged.
            return delimitedReceiptUris;
        }

        #endregion Service to DALVINOR API Expense Claims Methods

        /// <summary>
        /// Looks for the signature image in external storage and records its path in SignatureUri
        /// when it exists, or an empty string when it doesn't.
        /// </summary>
        public bool CheckSignatureImageExists()
        {
            var imageFile = _fileHelper.ExternalStoragePathToFile("ExpenseSignatureImage.png");
            if (_fileHelper.Exists(imageFile))
            {
                SignatureUri = imageFile;
                return true;
            }

            SignatureUri = string.Empty;
            return false;
        }

        /// <summary>
        /// When the base cancel succeeds, the cancel is recorded as user-initiated and the button
        /// goes to the Failure state. That state offers a new submit for the current total.
        /// </summary>
        public override bool CancelTasks()
        {
            var status = base.CancelTasks();
            if (status)
            {
                _userInitiatedCancel = true;
                OnClaimSubmissionProgressed(Outcomes.Failure);
            }
            return status;
        }

        /// <summary>
        /// Sets the button text and colors for each outcome and then raises
        /// ClaimSubmissionProgressed. Unknown outcomes return without raising it.
        /// </summary>
        public void OnClaimSubmissionProgressed(Outcomes outcome)
        {
            switch (outcome)
            {
                case Outcomes.Started:
                    SubmitClaimButtonColor = ConstantColors.DalvinorRedColor;
                    SubmitClaimTextColor = Color.White;
                    SubmitClaimButtonText = "Cancel Expense Claim Submission";
                    break;
                case Outcomes.Reset:
                    SubmitClaimButtonColor = ConstantColors.DisabledColor;
                    SubmitClaimTextColor = ConstantColors.SecondaryColor;
                    SubmitClaimButtonText = "Submit Expense Claim";
                    break;
                case Outcomes.Failure:
                    SubmitClaimButtonColor = ConstantColors.DalvinorBlueColor;
                    SubmitClaimTextColor = Color.White;
                    // For example, a total of 25.5 on an Android phone gives "Submit Claim for
                    // $25.50" under en-US. Other devices get "Submit Expense Claim for $25.50".
                    SubmitClaimButtonText = $"Submit {(App.IsPhone && App.IsAndroid ? string.Empty : "Expense ")}Claim for {TotalAmount:C}";
                    break;
                default:
                    return;
            }

            ClaimSubmissionProgressed?.Invoke(this, outcome);
        }

        /// <summary>
        /// Exposes the native helper's store-page call; it returns false when the page could not be
        /// opened.
        /// </summary>
        public bool OpenAppStorePage()
        {
            return _nativeHelper.OpenAppStorePage();
        }

        #region General public methods

        /// <summary>
        /// Checks only the in-memory collections, so it reflects the state after the last load or
        /// refresh.
        /// </summary>
        public bool HasExpenseTypes()
        {
            return BusinessMealExpenses.Count > 0 ||
                   OtherExpenses.Count > 0 ||
                   DailyAllowanceExpenses.Count > 0;
        }
        #endregion

        #region Cost Centers

          /// <summary>
          /// Returns false only when another fetch is running. With a connection and a stale or
          /// unset refresh time, it fetches remotely and alerts on a reported error while still
          /// using the returned list; otherwise it reads the local copy. It then fills the four
          /// cost center lists and, for a loaded claim, restores the selected object.
          /// </summary>
          public async Task<bool> GetCostCentersAsync()
        {
            if (CostCenterIsInProgress)
            {
                return false;
            }

            // These group ids are passed unchanged to both the remote and local loaders.
            var claimTypeList = new List<int> { 1, 2, 3, 4, 1008 };
            List<BaseClaimGroup> costCenterList;
            if (App.IsConnected)
            {
                /* Only refreshing if it's been ConstantNetworkSettings.GeneralRefreshTimeout mins */
                if (App.CostCenterRefreshTimeStamp == DateTime.MinValue || App.CostCenterRefreshTimeStamp <= DateTime.UtcNow.Subtract(ConstantNetworkSettings.GeneralRefreshTimeout))
                {
                    CostCenterIsInProgress = true;
                    var claimGroupReturn = await _claimGrpViewModel.GetCostCentersAsync(claimTypeList);
                    CostCenterIsInProgress = false;
                    if (!string.IsNullOrEmpty(claimGroupReturn.ErrorMessage))
                    {
                        // Whitespace and periods are trimmed from both ends before exactly one
                        // period is added. For example, "Request failed.." becomes "Request
                        // failed. Showing previously saved…".
                        await AlertService.DisplayAlert("ERROR", $"{claimGroupReturn.ErrorMessage.Trim().Trim('.')}. Showing previously saved Committees, Departments, and National Officers.", "OK");
                    }
                    costCenterList = claimGroupReturn.ItemList;
                }
                else
                {
                    costCenterList = await _claimGrpViewModel.GetLocalCostCentersAsync(claimTypeList);
                }
            }
            else
            {
                costCenterList = await _claimGrpViewModel.GetLocalCostCentersAsync(claimTypeList);
            }

            // The other cost centers are rebuilt on every call. The ProcessOthersAsync flag is
            // true only for the first of groups 1 and 1008 in GroupBy's order.
            OtherCostCenters = new List<OtherCostCenter> { };
            var hasOtherBeenCleared = false;

            // Only group ids named in the switch are used. A list with no group for domiciles,
            // committees or departments keeps that list as it was.
            var groupedClaimGroups = costCenterList.GroupBy(grp => grp.GroupId);
            foreach (var grouped in groupedClaimGroups)
            {
                switch (grouped.Key)
                {
                    case 2:
                        Domiciles = await _claimGrpViewModel.ProcessDomicilesAsync(grouped.ToList());
                        break;
                    case 3:
                        Committees = await _claimGrpViewModel.ProcessCommitteesAsync(grouped.ToList());
                        break;
                    case 4:
                        Departments = await _claimGrpViewModel.ProcessDepartmentsAsync(grouped.ToList());
                        break;
                    case 1:
                    case 1008:
                        OtherCostCenters.AddRange(await _claimGrpViewModel.ProcessOthersAsync(grouped.ToList(), !hasOtherBeenCleared));
                        hasOtherBeenCleared = true;
                        break;
                }
            }

            // A new claim has nothing to restore. For a loaded claim, the stored names are checked
            // in the order department, committee, other, domicile, and the matching list is
            // searched by node id. FirstOrDefault gives null when no item has that id.
            if (Claim == null) return true;
            if (!string.IsNullOrEmpty(Claim.Department))
            {
                SelectedDepartment = Departments.FirstOrDefault(dept => dept.Id == SelectedCostCenterNodeId);
            }
            else if (!string.IsNullOrEmpty(Claim.CommitteeName))
            {
                SelectedCommittee = Committees.FirstOrDefault(committee => committee.Id == SelectedCostCenterNodeId);
            }
            else if (!string.IsNullOrEmpty(Claim.OtherCostCenter))
            {
                SelectedOtherCostCenter = OtherCostCenters.FirstOrDefault(committee => committee.Id == SelectedCostCenterNodeId);
            }
            else
            {
                SelectedDomicile = Domiciles.FirstOrDefault(dom => dom.Id == SelectedCostCenterNodeId);
            }

            return true;
        }
        #endregion
    }
}
