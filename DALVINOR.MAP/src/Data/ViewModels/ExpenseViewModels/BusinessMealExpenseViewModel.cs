/*
 * Backs the business meal expense form: it holds the date, meal and tip amounts, meal type,
 * attendees, comments and three document lists (receipts, pre-approval images and attached
 * documents), and raises change notifications for binding. Each document list pairs an
 * ObservableCollection shown in the view with a List of file names. That list is joined with ", "
 * on save and split again by InitExistingDocs when an existing expense is loaded. GetDocCollection
 * and GetUriCollection pick the pair for a document type, and the add, remove, open and refresh
 * methods keep both sides in step. CanSaveBusinessMealExpense only validates and
 * SaveBusinessMealExpenseAsync writes without validating, so the check runs first; the cap and
 * pre-approval checks read the dynamic property set for the expense date and the user's profile
 * roles.
 */
namespace DALVINOR.MAP.Data.ViewModels.ExpenseViewModels
{
    using DALVINOR.MAP.Data.Models.ExpenseModels;
    using DALVINOR.MAP.Framework;
    using DALVINOR.MAP.Infrastructure.Services;
    using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
    using DALVINOR.MAP.Interfaces.Service_Interfaces;
    using DALVINOR.MAP.Helpers;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    /// <summary>
    /// Derives from ViewModelExpenseBase, which supplies ExpenseIsEdited, HasValidationErrors,
    /// MaximumDate, AlertService and OnPropertyChanged as used throughout this class.
    /// </summary>
    public class BusinessMealExpenseViewModel : ViewModelExpenseBase
    {
        /// <summary>
        /// The expense passed to the constructor, or null when the form starts a new expense; its
        /// Id is used for updates until SavedBusinessMealExpense is set.
        /// </summary>
        public readonly BusinessMealExpenseDto CurrentBusinessMealExpense;

        private readonly ExpenseProfileSettingsViewModel _profileSettingsVm;

        private readonly IFileHelper _fileHelper;

        private readonly INativeHelper _nativeHelper;

        /// <summary>
        /// Set to the DTO built at the end of SaveBusinessMealExpenseAsync; once set, later saves
        /// take the update path with its Id, even for an expense that began as new.
        /// </summary>
        public BusinessMealExpenseDto SavedBusinessMealExpense = null;

        /// <summary>
        /// Claim this expense belongs to; copied into every saved DTO and passed to the media
        /// helpers when a photo is taken or picked.
        /// </summary>
        public readonly int ExpenseClaimId;

        // Entry Widths
        private double _attendeeEntryWidthHeightValue;

        // Values for binding to the view
        private DateTime? _date;

        /// <summary>
        /// Raw text of the meal amount without the tip, as typed or as formatted with "C"; it is
        /// only turned into a number through MealDecimal or during validation.
        /// </summary>
        private string _mealAmount = string.Empty;

        /// <summary>
        /// Raw text of the tip amount, handled the same way as the meal text and read through
        /// TipDecimal.
        /// </summary>
        private string _tipAmount = string.Empty;

        /// <summary>
        /// File names of attached documents, kept in step with Docs and joined into AttachedDocUris
        /// on save.
        /// </summary>
        public readonly List<string> DocUris;

        private ObservableCollection<ListViewDocument> _docs;

        private string _attachedDocCount;

        /// <summary>
        /// File names of receipts, kept in step with Receipts and joined into ReceiptUris on save.
        /// </summary>
        public readonly List<string> Uris;

        /// <summary>
        /// File names of pre-approval images, kept in step with PreapprovalImages and joined into
        /// PreApproval on save.
        /// </summary>
        public readonly List<string> PreapprovalUris;

        private ObservableCollection<ListViewDocument> _receipts;

        private string _receiptCount;

        private ObservableCollection<ListViewDocument> _preapprovalImages;

        private string _preapprovalImageCount;

        /// <summary>
        /// Not set anywhere in this class; CanSaveBusinessMealExpense reads it to decide whether a
        /// pre-approval image is required.
        /// </summary>
        private bool _preapprovalImageNeeded;

        private string _comments = string.Empty;

        /// <summary>
        /// -1 means no meal type is chosen; 0 to 2 follow the values in MealCategoryDict.
        /// </summary>
        private int _mealCategoryIndex;

        private string _attendeeEntry = string.Empty;

        private string _attendeeLabel = string.Empty;

        /// <summary>
        /// Attendee names, saved as one ", "-joined string and split back on the same separator
        /// when loading, so a name containing ", " comes back as two entries.
        /// </summary>
        private ObservableCollection<String> _attendees;

        // For Pickers
        private static readonly Dictionary<string, int> MealCategoryDict = new Dictionary<string, int>
        {
            { "Breakfast", 0 },
            { "Lunch", 1 },
            { "Dinner", 2 }
        };

        #region Entry Width/Height Constructor

        /// <summary>
        /// Size value for the attendee entry, exposed for binding; it only notifies and does not
        /// mark the expense as edited.
        /// </summary>
        public double AttendeeEntryWidthHeightValue
        {
            get
            {
                return this._attendeeEntryWidthHeightValue;
            }

            set
            {
                if (this._attendeeEntryWidthHeightValue != value)
                {
                    this._attendeeEntryWidthHeightValue = value;

                    this.OnPropertyChanged(nameof(this.AttendeeEntryWidthHeightValue));
                }
            }
        }

        #endregion Entry Width/Height Constructor

        /// <summary>
        /// The day of the business meal.
        /// </summary>
        public DateTime? Date
        {
            get
            {
                // The time part is dropped on both get and set, so only the calendar day is ever
                // stored or returned.
                return this._date?.Date;
            }

            set
            {
                // The comparison is made after truncating to the day, so setting the same day with
                // another time raises no notification and does not mark the expense as edited.
                if (this._date != value?.Date)
                {
                    this.ExpenseIsEdited = true;

                    this._date = value?.Date;

                    this.OnPropertyChanged(nameof(this.Date));
                    // FormattedDate is computed from Date and has no setter, so it has to be
                    // notified here.
                    this.OnPropertyChanged(nameof(this.FormattedDate));
                }
            }
        }

        public string FormattedDate
        {
            get
            {
                // An empty date and DateTime.MinValue both give null; any other date becomes a
                // two-digit month/day/year string.
                return this.Date.HasValue && this.Date.Value > DateTime.MinValue ? this.Date.Value.Date.ToString("MM/dd/yy") : null;
            }
        }

        private decimal MealDecimal
        {
            get
            {
                // The raw text, not the stripped text, is parsed with NumberStyles.Currency under
                // the current culture. Input the parser rejects reads as zero; the save check
                // reports it.
                return this._mealAmount.TryParseCurrency(out var meal) ? meal : decimal.Zero;
            }
        }

        public string MealAmount
        {
            get
            {
                return this._mealAmount;
            }

            set
            {
                if (this._mealAmount != value)
                {
                    // Any change to the text, including reformatting the same amount, marks the
                    // expense as edited.
                    this.ExpenseIsEdited = true;

                    this._mealAmount = value;

                    this.OnPropertyChanged(nameof(this.MealAmount));
                }
            }
        }

        private decimal TipDecimal
        {
            get
            {
                // Same parsing rule as MealDecimal: an empty or unparseable tip counts as zero, so
                // the saved total and the cap checks treat it as no tip.
                return this._tipAmount.TryParseCurrency(out var tip) ? tip : decimal.Zero;
            }
        }

        public string TipAmount
        {
            get
            {
                return this._tipAmount;
            }

            set
            {
                if (this._tipAmount != value)
                {
                    this.ExpenseIsEdited = true;

                    this._tipAmount = value;

                    this.OnPropertyChanged(nameof(this.TipAmount));
                }
            }
        }

        public ObservableCollection<ListViewDocument> Docs
        {
            get
            {
                // Created on first read, so this getter never returns null. The setter only fires
                // when a different instance is assigned; adding or removing items through the
                // getter does not set ExpenseIsEdited.
                return this._docs ?? (this._docs = new ObservableCollection<ListViewDocument>());
            }

            set
            {
                if (this._docs != value)
                {
                    this.ExpenseIsEdited = true;

                    this._docs = value;

                    this.OnPropertyChanged(nameof(this.Docs));
                }
            }
        }

        /// <summary>
        /// Display text in the "(n)" form written by RefreshDocumentCount; it is not saved, so
        /// changing it leaves ExpenseIsEdited alone.
        /// </summary>
        public string AttachedDocCount
        {
            get
            {
                return this._attachedDocCount;
            }

            set
            {
                if (this._attachedDocCount != value)
                {
                    this._attachedDocCount = value;

                    this.OnPropertyChanged(nameof(this.AttachedDocCount));
                }
            }
        }

        public ObservableCollection<ListViewDocument> Receipts
        {
            get
            {
                // Created on first read like Docs; edits to the items go through the instance and
                // do not pass this setter.
                return this._receipts ?? (this._receipts = new ObservableCollection<ListViewDocument>());
            }

            set
            {
                if (this._receipts != value)
                {
                    this.ExpenseIsEdited = true;

                    this._receipts = value;

                    this.OnPropertyChanged(nameof(this.Receipts));
                }
            }
        }

        /// <summary>
        /// Receipt count text in the "(n)" form, written by RefreshDocumentCount.
        /// </summary>
        public string ReceiptCount
        {
            get
            {
                return this._receiptCount;
            }

            set
            {
                if (this._receiptCount != value)
                {
                    this._receiptCount = value;

                    this.OnPropertyChanged(nameof(this.ReceiptCount));
                }
            }
        }

        public ObservableCollection<ListViewDocument> PreapprovalImages
        {
            get
            {
                // Created on first read like Docs; CanSaveBusinessMealExpense checks the backing
                // field, so an instance that was never read counts as empty.
                return this._preapprovalImages ?? (this._preapprovalImages = new ObservableCollection<ListViewDocument>());
            }

            set
            {
                if (this._preapprovalImages != value)
                {
                    this.ExpenseIsEdited = true;

                    this._preapprovalImages = value;

                    this.OnPropertyChanged(nameof(this.PreapprovalImages));
                }
            }
        }

        /// <summary>
        /// Pre-approval image count text in the "(n)" form, written by RefreshDocumentCount.
        /// </summary>
        public string PreapprovalImageCount
        {
            get
            {
                return this._preapprovalImageCount;
            }

            set
            {
                if (this._preapprovalImageCount != value)
                {
                    this._preapprovalImageCount = value;

                    this.OnPropertyChanged(nameof(this.PreapprovalImageCount));
                }
            }
        }

        public bool PreapprovalImageNeeded
        {
            get
            {
                return this._preapprovalImageNeeded;
            }

            set
            {
                if (this._preapprovalImageNeeded != value)
                {
                    this._preapprovalImageNeeded = value;

                    this.OnPropertyChanged(nameof(this.PreapprovalImageNeeded));
                }
            }
        }

        public string Comments
        {
            get
            {
                return this._comments;
            }

            set
            {
                if (this._comments != value)
                {
                    this.ExpenseIsEdited = true;

                    this._comments = value;

                    this.OnPropertyChanged(nameof(this.Comments));
                }
            }
        }

        /// <summary>
        /// Reverse lookup in MealCategoryDict from the picker index. -1 gives an empty string and 0
        /// to 2 give the name; any other index finds no pair, so FirstOrDefault returns the default
        /// pair whose Key is null. The result is what gets saved and what CheckBusinessMealCapAsync
        /// switches on.
        /// </summary>
        public string MealCategory
        {
            get
            {
                string @string = string.Empty;

                if (this.MealCategoryIndex != -1)
                {
                    @string = BusinessMealExpenseViewModel.MealCategoryDict.FirstOrDefault(x => x.Value == this.MealCategoryIndex).Key;
                }

                return @string;
            }
        }

        public int MealCategoryIndex
        {
            get
            {
                return this._mealCategoryIndex;
            }

            set
            {
                if (this._mealCategoryIndex != value)
                {
                    this.ExpenseIsEdited = true;

                    this._mealCategoryIndex = value;

                    this.OnPropertyChanged(nameof(this.MealCategoryIndex));
                    // MealCategory is computed from the index, so it is notified along with it.
                    this.OnPropertyChanged(nameof(this.MealCategory));
                }
            }
        }

        /// <summary>
        /// Text being typed for a new attendee; only the Attendees collection is saved, so changing
        /// this is not an edit.
        /// </summary>
        public string AttendeeEntry
        {
            get
            {
                return this._attendeeEntry;
            }

            set
            {
                if (this._attendeeEntry != value)
                {
                    this._attendeeEntry = value;

                    this.OnPropertyChanged(nameof(this.AttendeeEntry));
                }
            }
        }

        /// <summary>
        /// Label text for binding; it is not saved and not counted as an edit.
        /// </summary>
        public string AttendeeLabel
        {
            get
            {
                return this._attendeeLabel;
            }

            set
            {
                if (this._attendeeLabel != value)
                {
                    this._attendeeLabel = value;

                    this.OnPropertyChanged(nameof(this.AttendeeLabel));
                }
            }
        }

        public ObservableCollection<string> Attendees
        {
            get
            {
                return this._attendees ?? (this._attendees = new ObservableCollection<string>());
            }

            set
            {
                if (this._attendees != value)
                {
                    this.ExpenseIsEdited = true;

                    this._attendees = value;

                    this.OnPropertyChanged(nameof(this.Attendees));
                }
            }
        }

        /// <summary>
        /// Newline-separated messages from the last CanSaveBusinessMealExpense call, or empty when
        /// that call passed.
        /// </summary>
        public string ValidationErrors { get; private set; }

        /// <summary>
        /// Resolves the file and native helpers from the Xamarin.Forms DependencyService and
        /// creates a fresh AlertService and ExpenseProfileSettingsViewModel, then defers to the
        /// constructor that takes them directly.
        /// </summary>
        public BusinessMealExpenseViewModel(int expenseClaimId, DateTime? startDate, BusinessMealExpenseDto currentBusinessMealExpense = null)
            : this(DependencyService.Get<IFileHelper>(), DependencyService.Get<INativeHelper>(), new AlertService(), new ExpenseProfileSettingsViewModel(), expenseClaimId, startDate, currentBusinessMealExpense)
        {
        }

        public BusinessMealExpenseViewModel(IFileHelper fileHelper, INativeHelper nativeHelper, IAlertService alertService, ExpenseProfileSettingsViewModel profileSettingsVm, int expenseClaimId, DateTime? startDate, BusinessMealExpenseDto currentBusinessMealExpense = null)
            : base(alertService)
        {
            this.ExpenseClaimId = expenseClaimId;

            this.CurrentBusinessMealExpense = currentBusinessMealExpense;
            this._profileSettingsVm = profileSettingsVm;

            this._fileHelper = fileHelper;
            this._nativeHelper = nativeHelper;

            // The three name lists are created before any property is set because InitExistingDocs
            // below fills them.
            this.Uris = new List<string>();
            this.PreapprovalUris = new List<string>();
            this.DocUris = new List<string>();

            // Date comes from startDate in both branches; the date on currentBusinessMealExpense
            // is not read here. Going through the setter means a non-null startDate also sets
            // ExpenseIsEdited.
            this.Date = startDate;

            if (currentBusinessMealExpense != null)
            {
                this.MealAmount = currentBusinessMealExpense.BusinessMealExpenseAmount.ToString("C");

                this.Comments = currentBusinessMealExpense.Comments;

                // A null or empty category maps to -1. Any other value must match one of the
                // dictionary keys exactly, by case too, or the indexer throws
                // KeyNotFoundException.
                this.MealCategoryIndex = string.IsNullOrEmpty(currentBusinessMealExpense.MealCategory) ? -1 : BusinessMealExpenseViewModel.MealCategoryDict[currentBusinessMealExpense.MealCategory];

                // The stored flag is kept on the view model and copied into the DTO again on save.
                this.HasValidationErrors = currentBusinessMealExpense.HasValidationErrors;

                // The stored amount includes the tip, so with a tip it is split back apart. A
                // stored 60 with a tip of 10 shows 50 as the meal and 10 as the tip, and saving
                // adds them back to 60. "C" formatting follows the current culture.
                if (currentBusinessMealExpense.TipAmount > decimal.Zero)
                {
                    this.TipAmount = currentBusinessMealExpense.TipAmount.ToString("C");
                    this.MealAmount = (currentBusinessMealExpense.BusinessMealExpenseAmount - currentBusinessMealExpense.TipAmount).ToString("C");
                }
                else
                {
                    // With no tip, only the bare symbol is shown, as for a new expense, and the
                    // whole stored amount goes to the meal.
                    this.TipAmount = "$";
                    this.MealAmount = currentBusinessMealExpense.BusinessMealExpenseAmount.ToString("C");
                }

                // Rebuild Doc Collections
                this.InitExistingDocs(DocumentTypes.Types.BusinessReceipt, currentBusinessMealExpense.ReceiptUris);
                // Each call splits the stored ", "-joined names and keeps only the files that
                // still exist on disk.
                this.InitExistingDocs(DocumentTypes.Types.BusinessPreApprovalImage, currentBusinessMealExpense.PreApproval);
                this.InitExistingDocs(DocumentTypes.Types.BusinessDoc, currentBusinessMealExpense.AttachedDocUris);

                // RemoveEmptyEntries drops blank segments. The names are appended to the lazily
                // created collection without marking an edit.
                foreach (var str in currentBusinessMealExpense.Attendees.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries))
                {
                    this.Attendees.Add(str);
                }
            }
            else
            {
                // Showing currency is required even with an empty value
                this.MealAmount = "$";
                this.TipAmount = "$";
                this.Comments = string.Empty;

                // -1 leaves the picker empty, and validation then requires a meal type.
                this.MealCategoryIndex = -1;

                this.HasValidationErrors = false;
            }
        }

        /// <summary>
        /// Takes a photo using the media plugin and adds it to the document collection of the given type,
        /// or replaces the given image with it.
        /// The file name is added to the matching Uri list.
        /// </summary>
        public async Task<string> TakePictureAsync(DocumentTypes.Types imageType, ListViewDocument image = null)
        {
            // The media helper reports failure through Error, and its text is returned in place of
            // a file name. The caller gets either an error message or the new file's name, and the
            // collections change only on success.
            ImageReturn result = await Helpers.Media.TakePictureAsync(this.ExpenseClaimId, "BusinessMealExpense");

            if (!string.IsNullOrEmpty(result.Error))
            {
                return result.Error;
            }

            // When replacing, RemoveDocument puts the new document in the old one's slot, drops
            // the old name and deletes the old file.
            if (image != null)
            {
                this.RemoveDocument(imageType, image, new ListViewDocument() { ImageSource = ImageSource.FromFile(this._fileHelper.ExternalDocumentStoragePathToFile(result.ImageName)), Name = result.ImageName });
            }
            else
            {
                this.GetDocCollection(imageType).Add(new ListViewDocument() { ImageSource = ImageSource.FromFile(this._fileHelper.ExternalDocumentStoragePathToFile(result.ImageName)), Name = result.ImageName });
            }

            // The new name is appended to the end of the name list even when replacing, so the
            // order of the name list can differ from the display order.
            this.GetUriCollection(imageType).Add(result.ImageName);

            return result.ImageName;
        }

        /// <summary>
        /// Picks a photo using the media plugin and adds it to the document collection of the given type,
        /// or replaces the given image with it.
        /// The file name is added to the matching Uri list.
        /// </summary>
        public async Task<string> PickPictureAsync(DocumentTypes.Types imageType, ListViewDocument image = null)
        {
            // Same flow as TakePictureAsync, except that an existing image is picked instead of a
            // new one being captured.
            ImageReturn result = await Helpers.Media.PickPictureAsync(this.ExpenseClaimId, "BusinessMealExpense");

            if (!string.IsNullOrEmpty(result.Error))
            {
                return result.Error;
            }

            if (image != null)
            {
                this.RemoveDocument(imageType, image, new ListViewDocument() { ImageSource = ImageSource.FromFile(this._fileHelper.ExternalDocumentStoragePathToFile(result.ImageName)), Name = result.ImageName });
            }
            else
            {
                this.GetDocCollection(imageType).Add(new ListViewDocument() { ImageSource = ImageSource.FromFile(this._fileHelper.ExternalDocumentStoragePathToFile(result.ImageName)), Name = result.ImageName });
            }

            this.GetUriCollection(imageType).Add(result.ImageName);

            return result.ImageName;
        }

        /// <summary>
        /// Removes a specific document from any of the 3 Lists.
        ///
        /// Removes its Uri, swaps in the replacement image if one is given, removes the document from the Collection
        /// and deletes the actual file.
        /// </summary>
        public void RemoveDocument(DocumentTypes.Types docType, ListViewDocument doc, ListViewDocument replacementImage = null)
        {
            ObservableCollection<ListViewDocument> collection = this.GetDocCollection(docType);
            List<string> uris = this.GetUriCollection(docType);

            // The first stored name ending with the document's name is taken. If none matches, the
            // name list is left unchanged and the document is still removed from the collection.
            string match = uris.Find(uri => uri.EndsWith(doc.Name));

            if (!string.IsNullOrEmpty(match))
            {
                uris.Remove(match);
            }

            if (replacementImage != null)
            {
                // The replacement is inserted at the old document's index before the old one is
                // removed, so it takes the same slot. The document must be in the collection here,
                // since IndexOf returns -1 otherwise and Insert throws.
                collection.Insert(collection.IndexOf(doc), replacementImage);
            }

            collection.Remove(doc);

            // The file is deleted only if it exists, so removing a document whose file is already
            // gone does not fail at this step.
            string file = this._fileHelper.ExternalDocumentStoragePathToFile(doc.Name);
            if (this._fileHelper.Exists(file))
            {
                this._fileHelper.DeleteFile(file);
            }
        }

        /// <summary>
        /// Checks if valid properties to save and returns false if not and sets the ValidationErrors string,
        /// otherwise returns true.
        /// </summary>
        public bool CanSaveBusinessMealExpense()
        {
            // Cleared first, so a passing check leaves no messages from an earlier failure.
            this.ValidationErrors = string.Empty;

            var errorMessages = new List<string>();

            // Reads the backing field: null and DateTime.MinValue both count as no date, and a day
            // after MaximumDate from the base is rejected.
            if (this._date == null || this._date == DateTime.MinValue)
            {
                errorMessages.Add("You must choose an Expense Date.");
            }
            else if (this._date.Value.Date > this.MaximumDate)
            {
                errorMessages.Add("The Expense Date field must be on or before today's date.");
            }

            if (this.MealCategoryIndex == -1)
            {
                errorMessages.Add("A Meal Type must be selected.");
            }

            // Text that strips to nothing counts as a missing amount. Otherwise the meal text must
            // parse. The tip is optional, but if anything is left after stripping it must parse
            // too, and a bad tip reports the same message as a bad meal amount.
            if (string.IsNullOrEmpty(this._mealAmount.StripCurrencyString()))
            {
                errorMessages.Add("Please enter an amount for your Business Meal Expense.");
            }
            else if (!this._mealAmount.TryParseCurrency(out _) ||
                     !string.IsNullOrEmpty(this._tipAmount.StripCurrencyString()) && !this._tipAmount.TryParseCurrency(out _))
            {
                errorMessages.Add("Please enter a valid amount for your Business Meal Expense.");
            }

            // At least two people are required. _attendees is checked for null because only the
            // Attendees getter or the constructor creates it.
            if (this._attendees == null || this._attendees.Count < 2)
            {
                errorMessages.Add("Your Business Meal Expense cannot have fewer than 2 people.");
            }

            // A receipt or an attached document is enough; the error is raised only when both are
            // empty.
            if ((this._receipts == null || this._receipts.Count < 1) && (this._docs == null || this._docs.Count < 1))
            {
                errorMessages.Add("Your Business Meal Expense must include at least one receipt or attached document.");
            }

            // The pre-approval image is demanded only while PreapprovalImageNeeded is true.
            if (this.PreapprovalImageNeeded)
            {
                if (this._preapprovalImages == null || this._preapprovalImages.Count < 1)
                {
                    errorMessages.Add("Your Business Meal Expense must include at least a pre-approval image.");
                }
            }

            // True when there are no errors, so the entry can be saved.
            bool canSave = errorMessages.Count < 1;

            if (!canSave)
            {
                // Messages are joined in the order the checks ran.
                this.ValidationErrors = string.Join("\n", errorMessages);
            }

            return canSave;
        }

        /// <summary>
        /// Constructs a new BusinessMealExpenseDto setting the properties with attributes from the ViewModel and sends the 
        /// new BusinessMealExpenseDto either to Insert or Update within the DB depending on if this is an existing BusinessMealExpense or not.
        /// 
        /// CurrentBusinessMealExpense and SavedBusinessMealExpense were NULL, so this is a new BusinessMealExpense.
        /// Otherwise this is an edit for an existing BusinessMealExpense.
        /// </summary>
        public async Task SaveBusinessMealExpenseAsync()
        {
            // A fresh DTO is built from the current fields on each call. The stored amount is meal
            // plus tip, and the tip is also kept on its own. Each name list and the attendees are
            // joined with ", ", the separator the constructor and InitExistingDocs split on. A
            // missing date is written as DateTime.MinValue.
            BusinessMealExpenseDto meal = new BusinessMealExpenseDto
            {
                ExpenseClaimId = this.ExpenseClaimId,
                Date = this._date ?? DateTime.MinValue,
                BusinessMealExpenseAmount = this.MealDecimal + this.TipDecimal,
                AttachedDocUris = this.DocUris?.Count > 0 ? string.Join(", ", this.DocUris) : string.Empty,
                ReceiptUris = this.Uris?.Count > 0 ? string.Join(", ", this.Uris) : string.Empty,
                PreApproval = this.PreapprovalUris?.Count > 0 ? string.Join(", ", this.PreapprovalUris) : string.Empty,
                Attendees = this._attendees?.Count > 0 ? string.Join(", ", this._attendees) : string.Empty,
                Comments = this._comments,
                MealCategory = this.MealCategory,
                DuplicateEntryComment = string.Empty,
                Status = string.Empty,
                HasValidationErrors = this.HasValidationErrors,
                PassedCapLimits = string.Empty,
                TipAmount = this.TipDecimal
            };

            // The employee number is cached on App, so only a save made while it is empty reads
            // the account table; the first account record found is used.
            if (string.IsNullOrEmpty(App.EmployeeNumber))
            {
                // Get Employee Number
                var account = (await App.AccountRepo.AllAsync()).FirstOrDefault();

                if (account == null)
                {
                    // With no account record the method throws here, before the DTO is written.
                    throw new NullReferenceException("In BusinessMealExpenseViewModel.SaveBusinessMealExpenseAsync() - Unable to find an existing Account record in the DB.");
                }

                App.EmployeeNumber = account.EmployeeNumber;
            }

            meal.EmployeeId = App.EmployeeNumber;

            // SavedBusinessMealExpense takes priority over CurrentBusinessMealExpense, so after
            // the first save of a new expense, later saves update that record instead of inserting
            // again.
            if (this.CurrentBusinessMealExpense != null || this.SavedBusinessMealExpense != null)
            {
                // Existing - Update
                meal.Id = (this.SavedBusinessMealExpense ?? this.CurrentBusinessMealExpense).Id;

                await App.BusinessMealExpenseRepo.ExecuteSafeAsync(async () => await App.BusinessMealExpenseRepo.UpdateAsync(meal), nameof(this.SaveBusinessMealExpenseAsync));
            }
            else
            {
                // New - Insert
                await App.BusinessMealExpenseRepo.ExecuteSafeAsync(async () => await App.BusinessMealExpenseRepo.InsertAsync(meal), nameof(this.SaveBusinessMealExpenseAsync));
            }

            // Kept so the next save takes the update path; the edit flag is cleared because the
            // fields now match what was written.
            this.SavedBusinessMealExpense = meal;
            this.ExpenseIsEdited = false;
        }

        public async Task<string> CheckBusinessMealCapAsync()
        {
            string warningMessage = null;

            // Only the meal part is compared with the caps; the tip is checked separately against
            // a percentage of this amount.
            decimal businessAmount = this.MealDecimal;

            // _attendees is used directly, so the collection must already exist when this runs. An
            // empty collection makes every limit zero, so any positive amount is over.
            var attendeeCount = this._attendees.Count;

            // Get cap limits
            DynamicProperty prop = App.GetEffectiveDynamicPropertySet(this._date ?? DateTime.Now);

            var profile = await this._profileSettingsVm.GetExpenseProfileUserInfoAsync();

            decimal cap = decimal.Zero;
            // Role-based caps apply only when the property holds cap JSON and the profile has at
            // least one role.
            if (!string.IsNullOrEmpty(prop.BusinessMealCaps) && profile != null && profile.Roles.IsNotNullOrEmpty())
            {
                var caps = JsonConvert.DeserializeObject<List<BusinessMealCaps>>(prop.BusinessMealCaps);

                foreach (var item in caps)
                {
                    foreach (ExpenseProfileRole role in profile.Roles)
                    {
                        // NOTE: We must exclude the Expense Administrator role or breakfast - but not expense administrator - will never be triggered 
                        if (item.RoleName.ToLowerInvariant().Contains(role.RoleName.ToLowerInvariant()) && !item.RoleName.ToLowerInvariant().Contains("expense administrator"))
                        {
                            // Keeps the largest cap among matching entries. The match is
                            // case-insensitive and one-way: a cap entry named "Regional Manager"
                            // matches a user role "Manager", but not the reverse. Caps of zero or
                            // less never replace the starting zero.
                            if (item.Cap > cap)
                            {
                                cap = item.Cap;
                            }
                        }
                    }
                }

                // A role cap above zero replaces the category and tip checks entirely. With a cap
                // of 25 and 3 attendees the limit is 75, so a meal of 80 returns the warning and
                // 70 returns null. With no positive cap, the code falls through to the
                // per-category limits.
                if (cap > decimal.Zero)
                {
                    if (businessAmount > (cap * attendeeCount))
                    {
                        warningMessage = $"Your meal expense is over the {cap:C} per day cap (tip not included) when the number of attendees is taken into account.\n\nWith {this._attendees.Count} attendees, the cap limit is {(cap * attendeeCount):C}.";
                    }

                    return warningMessage;
                }
            }

            // Do math on prefetched numbers for speed.
            decimal tipCap = businessAmount * prop.TipMaxPercent;

            // The per-person limit is chosen by meal type, and an empty or null category matches
            // no case and returns null. The tip limit is a share of the meal: with a meal of 50
            // and TipMaxPercent of 0.2, the tip may be up to 10, so a tip of 12 is over.
            switch (this.MealCategory)
            {
                case "Breakfast":
                    // Per-person limit times attendees: 15 for 4 people gives 60. Over that, the
                    // gratuity text is appended when the tip is also over its limit. With only the
                    // tip over, just the gratuity message is returned.
                    decimal breakfastTotalCap = prop.BreakfastMaxAmount * attendeeCount;

                    if (businessAmount > breakfastTotalCap)
                    {
                        if (this.TipDecimal > tipCap)
                        {
                            warningMessage = $"Your meal expense is over the {prop.BreakfastMaxAmount:C} per day cap (tip not included) when the number of attendees is taken into account.\n\nWith {this._attendees.Count} attendees, the breakfast cap limit is {breakfastTotalCap:C}.";
                            warningMessage += $"\n\nYour meal expense is over the gratuity cap of {prop.TipMaxPercent:0%} per the policy manual. {"Submitting expenses above the limit requires written prior approval by the Secretary Treasurer."}";
                        }
                        else
                        {
                            warningMessage = $"Your meal expense is over the {prop.BreakfastMaxAmount:C} per day cap (tip not included) when the number of attendees is taken into account.\n\nWith {this._attendees.Count} attendees, the breakfast cap limit is {breakfastTotalCap:C}. {"Submitting expenses above the limit requires written prior approval by the Secretary Treasurer."}";
                        }
                    }
                    else if (this.TipDecimal > tipCap)
                    {
                        warningMessage = $"Your meal expense is over the gratuity cap of {prop.TipMaxPercent:0%} per the policy manual. {"Submitting expenses above the limit requires written prior approval by the Secretary Treasurer."}";
                    }

                    break;
                case "Lunch":
                    // Same structure as breakfast, using the lunch limit.
                    decimal lunchTotalCap = prop.LunchMaxAmount * attendeeCount;

                    if (businessAmount > lunchTotalCap)
                    {
                        if (this.TipDecimal > tipCap)
                        {
                            warningMessage = $"Your meal expense is over the {prop.LunchMaxAmount:C} per day cap (tip not included) when the number of attendees is taken into account.\n\nWith {this._attendees.Count} attendees, the lunch cap limit is {lunchTotalCap:C}.";
                            warningMessage += $"\n\nYour meal expense is over the gratuity cap per the policy manual. {"Submitting expenses above the limit requires written prior approval by the Secretary Treasurer."}";
                        }
                        else
                        {
                            warningMessage = $"Your meal expense is over the {prop.LunchMaxAmount:C} per day cap (tip not included) when the number of attendees is taken into account.\n\nWith {this._attendees.Count} attendees, the lunch cap limit is {lunchTotalCap:C}. {"Submitting expenses above the limit requires written prior approval by the Secretary Treasurer."}";
                        }
                    }
                    else if (this.TipDecimal > tipCap)
                    {
                        warningMessage = $"Your meal expense is over the gratuity cap of {prop.TipMaxPercent:0%} per the policy manual. {"Submitting expenses above the limit requires written prior approval by the Secretary Treasurer."}";
                    }

                    break;
                case "Dinner":
                    // Same structure as breakfast, using the dinner limit.
                    decimal dinnerTotalCap = prop.DinnerMaxAmount * attendeeCount;

                    if (businessAmount > dinnerTotalCap)
                    {
                        if (this.TipDecimal > tipCap)
                        {
                            warningMessage = $"Your meal expense is over the {prop.DinnerMaxAmount:C} per day cap (tip not included) when the number of attendees is taken into account.\n\nWith {this._attendees.Count} attendees, the dinner cap limit is {dinnerTotalCap:C}.";
                            warningMessage += $"\n\nYour meal expense is over the gratuity cap per the policy manual. {"Submitting expenses above the limit requires written prior approval by the Secretary Treasurer."}";
                        }
                        else
                        {
                            warningMessage = $"Your meal expense is over the {prop.DinnerMaxAmount:C} per day cap (tip not included) when the number of attendees is taken into account.\n\nWith {this._attendees.Count} attendees, the dinner cap limit is {dinnerTotalCap:C}. {"Submitting expenses above the limit requires written prior approval by the Secretary Treasurer."}";
                        }
                    }
                    else if (this.TipDecimal > tipCap)
                    {
                        warningMessage = $"Your meal expense is over the gratuity cap of {prop.TipMaxPercent:0%} per the policy manual. {"Submitting expenses above the limit requires written prior approval by the Secretary Treasurer."}";
                    }

                    break;
            }

            // Null means no warning.
            return warningMessage;
        }

        /// <summary>
        /// Returns false as soon as any entry in the not-required list matches one of the user's
        /// roles, using the same one-way, case-insensitive containment and administrator exclusion
        /// as the cap check. When the setting is empty, the profile is missing or it has no roles,
        /// an image is required.
        /// </summary>
        public async Task<bool> CheckPreApprovalImageNeededAsync()
        {
            // Get roles that do not require a pre-approval image
            DynamicProperty prop = App.GetEffectiveDynamicPropertySet(this._date ?? DateTime.Now);

            var profile = await this._profileSettingsVm.GetExpenseProfileUserInfoAsync();

            if (!string.IsNullOrEmpty(prop.PreApprovalImageNotRequired) && profile != null && profile.Roles.IsNotNullOrEmpty())
            {
                var requiredItems = JsonConvert.DeserializeObject<List<PreApprovalImageNotRequired>>(prop.PreApprovalImageNotRequired);
                
                foreach (var item in requiredItems)
                {
                    foreach (ExpenseProfileRole role in profile.Roles)
                    {
                        if (item.RoleName.ToLowerInvariant().Contains(role.RoleName.ToLowerInvariant()) && !item.RoleName.ToLowerInvariant().Contains("expense administrator"))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Pass-through to the file helper's resolution of a stored name to a full path.
        /// </summary>
        public string ExternalDocumentStoragePathToFile(string filename)
        {
            return this._fileHelper.ExternalDocumentStoragePathToFile(filename);
        }

        /// <summary>
        /// Pass-through to the native helper; its result is returned unchanged.
        /// </summary>
        public bool AddPhotoGalleryImage(string filePath)
        {
            return this._nativeHelper.AddPhotoGalleryImage(filePath);
        }

        public async Task OpenDocumentAsync(DocumentTypes.Types docType, ListViewDocument doc)
        {
            List<string> uris = this.GetUriCollection(docType);

            // The document is found by suffix as in RemoveDocument. When no name matches, an alert
            // is shown and nothing is opened.
            string docUri = uris.Find(uri => uri.EndsWith(doc.Name));

            if (string.IsNullOrEmpty(docUri))
            {
                await this.AlertService.DisplayAlert("ERROR", "The document directory could not be found.", "OK");
                return;
            }

            docUri = this._fileHelper.ExternalDocumentStoragePathToFile(docUri);

            // Both branches queue the open on the main thread and do not wait for it, so this task
            // completes before the document is shown. Android opens the file with the PDF type;
            // other platforms use the helper's general open.
            if (App.IsAndroid)
            {
                // The Pdf viewer on Android will not display the file unless running from the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this._fileHelper.OpenIn3RdPartyAppAsync(docUri, "application/pdf");
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this._fileHelper.OpenWith3RdPartyAppsAsync(docUri);
                });
            }
        }

        /// <summary>
        /// Writes the count in "(n)" form, so three receipts give "(3)". The counts are not updated
        /// when the collections change, so this must be called after each change to the matching
        /// collection.
        /// </summary>
        public void RefreshDocumentCount(DocumentTypes.Types docType)
        {
            switch (docType)
            {
                case DocumentTypes.Types.BusinessReceipt:
                    this.ReceiptCount = "(" + (this.Receipts?.Count ?? 0).ToString() + ")";
                    break;
                case DocumentTypes.Types.BusinessDoc:
                    this.AttachedDocCount = "(" + (this.Docs?.Count ?? 0).ToString() + ")";
                    break;
                case DocumentTypes.Types.BusinessPreApprovalImage:
                    this.PreapprovalImageCount = "(" + this.PreapprovalImages.Count.ToString() + ")";
                    break;
            }
        }

        /// <summary>
        /// Copies a document list and a name list edited elsewhere back into this view model's pair
        /// for the given type.
        /// </summary>
        public void RefreshImageCollections(DocumentTypes.Types docType, ObservableCollection<ListViewDocument> docCollection, List<string> uris)
        {
            ObservableCollection<ListViewDocument> collection = this.GetDocCollection(docType);
            List<string> collectionUris = this.GetUriCollection(docType);

            // Contents are replaced only when the counts differ, so a list of the same length with
            // different entries is left as it is. The existing instance is cleared and refilled
            // rather than replaced, so views bound to it stay attached. ExpenseIsEdited is set by
            // hand because the setter is bypassed.
            if (collection.Count != docCollection.Count)
            {
                this.ExpenseIsEdited = true;

                collection.Clear();

                foreach (ListViewDocument doc in docCollection)
                {
                    collection.Add(doc);
                }
            }

            if (collectionUris.Count != uris.Count)
            {
                this.ExpenseIsEdited = true;

                collectionUris.Clear();

                foreach (var uri in uris)
                {
                    // Only the part after the last '/' is kept, so "docs/claim/receipt1.jpg"
                    // becomes "receipt1.jpg".
                    collectionUris.Add(uri.Split('/').Last());
                }
            }
        }

        public void InitExistingDocs(DocumentTypes.Types docType, string uris)
        {
            // A null or empty string leaves both lists as they were.
            if (!string.IsNullOrEmpty(uris))
            {
                ObservableCollection<ListViewDocument> collection = this.GetDocCollection(docType);
                List<string> outerUris = this.GetUriCollection(docType);

                var splitUris = uris.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);

                // Rebuilds only when the count differs, clearing both the collection and the name
                // list before refilling them.
                if (collection.Count != splitUris.Length)
                {
                    collection.Clear();
                    outerUris.Clear();

                    foreach (var uri in splitUris)
                    {
                        var path = this._fileHelper.ExternalDocumentStoragePathToFile(uri);

                        // Names whose file no longer exists are skipped, so both lists can end up
                        // shorter than the stored string, and the next save writes the shorter
                        // list.
                        if (this._fileHelper.Exists(path))
                        {
                            var doc = new ListViewDocument()
                            {
                                Name = uri
                            };

                            // Title and Icon are different for Docs vs Receipts & PreApproval
                            if (docType == DocumentTypes.Types.BusinessDoc)
                            {
                                doc.DisplayName = DocumentTypes.GetDocDisplayName(uri);
                            }
                            else
                            {
                                doc.ImageSource = ImageSource.FromFile(path);
                            }

                            collection.Add(doc);
                            outerUris.Add(uri);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a document type to its bound collection. Any other type gets a new empty collection
        /// that is not kept, so items added to it are lost.
        /// </summary>
        public ObservableCollection<ListViewDocument> GetDocCollection(DocumentTypes.Types docType)
        {
            switch (docType)
            {
                case DocumentTypes.Types.BusinessDoc:
                    return this.Docs;
                case DocumentTypes.Types.BusinessReceipt:
                    return this.Receipts;
                case DocumentTypes.Types.BusinessPreApprovalImage:
                    return this.PreapprovalImages;
                default:
                    return new ObservableCollection<ListViewDocument>();
            }
        }

        /// <summary>
        /// Same mapping for the name lists, with the same throwaway empty list for any other type.
        /// </summary>
        public List<string> GetUriCollection(DocumentTypes.Types docType)
        {
            switch (docType)
            {
                case DocumentTypes.Types.BusinessDoc:
                    return this.DocUris;
                case DocumentTypes.Types.BusinessReceipt:
                    return this.Uris;
                case DocumentTypes.Types.BusinessPreApprovalImage:
                    return this.PreapprovalUris;
                default:
                    return new List<string>();
            }
        }
    }
}
