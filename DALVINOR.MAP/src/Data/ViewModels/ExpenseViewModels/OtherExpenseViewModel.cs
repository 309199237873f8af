/*
 * Backs a form for creating or editing one other-expense record, holding the expense type, start
 * and end dates, amount, comments, and two attachment sets: receipt images and attached documents.
 * Each set is a pair kept side by side: an ObservableCollection of ListViewDocument for display,
 * and a list of stored file names, which GetDocCollection and GetUriCollection return for a
 * DocumentTypes value. On save the file-name lists are joined with ", ", and InitExistingDocs
 * splits them the same way when an existing record is loaded. Read CanSaveOtherExpense before
 * calling SaveOtherExpenseAsync, because only that getter parses the amount text into the decimal
 * that is saved. Setters mark ExpenseIsEdited, and a completed save clears it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Framework;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using Xamarin.Forms;
using DALVINOR.MAP.Interfaces.Service_Interfaces;

namespace DALVINOR.MAP.Data.ViewModels.ExpenseViewModels
{
    public class OtherExpenseViewModel : ViewModelExpenseBase
    {

        #region Public Fields

        /// <summary>
        /// Assigned at the end of every SaveOtherExpenseAsync call, so later saves from the same
        /// view model take the update branch using this object's Id.
        /// </summary>
        public OtherExpenseDto SavedOtherExpense;
        /// <summary>
        /// The record passed in for editing; null when the form starts a new expense.
        /// </summary>
        public readonly OtherExpenseDto CurrentOtherExpense;

        #endregion

        #region Private Fields

        private readonly IFileHelper _fileHelper;
        private readonly INativeHelper _nativeHelper;

        /// <summary>
        /// Copied into every saved record and passed to the media calls that capture or pick
        /// receipt images.
        /// </summary>
        public readonly int ExpenseClaimId;

        private List<OtherExpenseTypeDto> _otherExpenseTypes;
        private string _selectedOtherExpenseTypeName;
        private OtherExpenseTypeDto _selectedOtherExpenseType;
        private DateTime? _startDate;
        private DateTime? _endDate;
        private bool _multipleDays;
        /// <summary>
        /// Written only as the out argument of TryParseCurrency in CanSaveOtherExpense, so it keeps
        /// the amount from the last validation (zero before any) and that is what
        /// SaveOtherExpenseAsync stores.
        /// </summary>
        private decimal _expenseDecimal;
        /// <summary>
        /// Stored file names of attached documents, kept beside Docs; entries are matched to a
        /// document by EndsWith(doc.Name) rather than by position.
        /// </summary>
        public readonly List<string> DocUris;
        private ObservableCollection<ListViewDocument> _docs;
        private string _docCount;
        /// <summary>
        /// Stored file names of receipt images, kept beside Receipts and matched the same way.
        /// </summary>
        public readonly List<string> Uris;
        private ObservableCollection<ListViewDocument> _receipts;
        private string _receiptCount;
        #endregion

        #region Properties

        /// <summary>
        /// True only while the server request in GetOtherExpenseTypeInfoAsync is awaited; its
        /// setter raises no change notification.
        /// </summary>
        public bool OtherExpenseTypeIsInProgress { get; private set; }

        public List<OtherExpenseTypeDto> OtherExpenseTypes
        {
            // Creates an empty list on first read, so callers never get null.
            get => _otherExpenseTypes ?? (_otherExpenseTypes = new List<OtherExpenseTypeDto>());
            set
            {
                if (_otherExpenseTypes == value) return;
                _otherExpenseTypes = value;
                OnPropertyChanged(nameof(OtherExpenseTypes));
            }
        }
        public string SelectedOtherExpenseTypeName
        {
            get => _selectedOtherExpenseTypeName;
            set
            {
                if (_selectedOtherExpenseTypeName == value) return;
                _selectedOtherExpenseTypeName = value;
                OnPropertyChanged(nameof(SelectedOtherExpenseTypeName));
            }
        }
        public string SelectedOtherExpenseTypeCode { get; set; }
        public OtherExpenseTypeDto SelectedOtherExpenseType
        {
            get => _selectedOtherExpenseType;
            set
            {
                if (_selectedOtherExpenseType == value) return;
                _selectedOtherExpenseType = value;
                OnPropertyChanged(nameof(SelectedOtherExpenseType));
            }
        }
        /// <summary>
        /// Only the date part is kept, and while MultipleDays is false every assignment is copied
        /// into EndDate, so a single-day expense always has matching start and end dates.
        /// </summary>
        public DateTime? StartDate
        {
            get => _startDate?.Date;
            set
            {
                // Comparing date parts means a value that differs only by time of day neither
                // marks the expense edited nor raises notifications.
                if (_startDate?.Date == value?.Date) return;
                ExpenseIsEdited = true;
                _startDate = value?.Date;
                if (!MultipleDays)
                {
                    EndDate = value?.Date;
                }
                OnPropertyChanged(nameof(StartDate));
                OnPropertyChanged(nameof(FormattedStartDate));
            }
        }
        /// <summary>
        /// Null when there is no date or it is DateTime.MinValue, the value used here to mean
        /// unset.
        /// </summary>
        public string FormattedStartDate
        {
            get => StartDate.HasValue && StartDate.Value > DateTime.MinValue ? StartDate.Value.Date.ToString("MM/dd/yy") : null;
        }
        public DateTime? EndDate
        {
            get => _endDate?.Date;
            set
            {
                if (_endDate?.Date == value?.Date) return;
                ExpenseIsEdited = true;
                _endDate = value?.Date;
                OnPropertyChanged(nameof(EndDate));
                OnPropertyChanged(nameof(FormattedEndDate));
            }
        }
        public string FormattedEndDate
        {
            get => EndDate.HasValue && EndDate.Value > DateTime.MinValue ? EndDate.Value.Date.ToString("MM/dd/yy") : null;
        }
        /// <summary>
        /// Switching this does not change EndDate; only later StartDate assignments copy into
        /// EndDate while it is false.
        /// </summary>
        public bool MultipleDays
        {
            get => _multipleDays;
            set
            {
                if (_multipleDays == value) return;
                ExpenseIsEdited = true;
                _multipleDays = value;
                OnPropertyChanged(nameof(MultipleDays));
            }
        }
        /// <summary>
        /// Raw text as typed, including any currency symbol; it is parsed only inside
        /// CanSaveOtherExpense.
        /// </summary>
        public string ExpenseAmount
        {
            get => _expenseAmount;
            set
            {
                if (_expenseAmount == value) return;
                ExpenseIsEdited = true;
                _expenseAmount = value;
                OnPropertyChanged(nameof(ExpenseAmount));
            }
        }
        public string Comments
        {
            get => _comments;
            set
            {
                if (_comments == value) return;
                ExpenseIsEdited = true;
                _comments = value;
                OnPropertyChanged(nameof(Comments));
            }
        }
        /// <summary>
        /// Replacing the collection marks the expense edited, but adding or removing items through
        /// it does not; RefreshDocCollections sets the flag for those changes.
        /// </summary>
        public ObservableCollection<ListViewDocument> Docs
        {
            get => _docs ?? (_docs = new ObservableCollection<ListViewDocument>());
            set
            {
                if (_docs == value) return;
                ExpenseIsEdited = true;
                _docs = value;
                OnPropertyChanged(nameof(Docs));
            }
        }
        /// <summary>
        /// Not kept in step with Docs automatically; RefreshDocumentCount writes it as "(n)".
        /// </summary>
        public string DocCount
        {
            get => _docCount;
            set
            {
                if (_docCount == value) return;
                _docCount = value;
                OnPropertyChanged(nameof(DocCount));
            }
        }
        public ObservableCollection<ListViewDocument> Receipts
        {
            get => _receipts ?? (_receipts = new ObservableCollection<ListViewDocument>());
            set
            {
                if (_receipts == value) return;
                ExpenseIsEdited = true;
                _receipts = value;
                OnPropertyChanged(nameof(Receipts));
            }
        }
        public string ReceiptCount
        {
            get => _receiptCount;
            set
            {
                if (_receiptCount == value) return;
                _receiptCount = value;
                OnPropertyChanged(nameof(ReceiptCount));
            }
        }
        public string ValidationErrors { get; private set; }
        /// <summary>
        /// Validates the whole form every time it is read: it clears ValidationErrors, collects one
        /// message per failed rule, joins them with newlines into ValidationErrors, and returns
        /// true only when no rule failed. As a side effect it parses ExpenseAmount into
        /// _expenseDecimal.
        /// </summary>
        public bool CanSaveOtherExpense
        {
            get
            {
                ValidationErrors = string.Empty;
                var valErrors = new List<string>();
                // A missing or MinValue start date and a start date after MaximumDate, which the
                // constructor sets to today, give different messages.
                if (StartDate == null || StartDate == DateTime.MinValue || StartDate.Value.Date > MaximumDate)
                {
                    if (StartDate == null || StartDate == DateTime.MinValue)
                    {
                        valErrors.Add($"You must provide an Expense {(MultipleDays ? "Start " : string.Empty)}Date.");
                    }
                    else if (StartDate.Value.Date > MaximumDate)
                    {
                        valErrors.Add(
                            $"The Expense {(MultipleDays ? "Start " : string.Empty)}Date field must be on or before today's date.");
                    }
                }
                // The end date is only checked for multi-day expenses; a single-day EndDate
                // mirrors StartDate. If StartDate is null the lifted comparison is false, so only
                // the missing-start message appears.
                if (MultipleDays)
                {
                    if(EndDate == null || EndDate == DateTime.MinValue)
                    {
                        valErrors.Add("You must provide an Expense End Date.");
                    }
                    else if(StartDate?.Date > EndDate?.Date)
                    {
                        valErrors.Add("The Expense Start Date field must be before or the same as the Expense End Date field.");
                    }
                }
                if (string.IsNullOrEmpty(SelectedOtherExpenseTypeName))
                {
                    valErrors.Add("You must select an Expense Type.");
                }
                // Text that is empty once StripCurrencyString is applied counts as missing;
                // anything else must also pass TryParseCurrency.
                if (string.IsNullOrEmpty(_expenseAmount.StripCurrencyString()))
                {
                    valErrors.Add("Please enter an Expense Amount for your Other Expense.");
                }
                else
                {
                    if (!_expenseAmount.TryParseCurrency(out _expenseDecimal))
                    {
                        valErrors.Add("Please enter a valid Expense Amount for your Other Expense.");
                    }
                }
                // Either a receipt or an attached document satisfies this rule; both are not
                // required.
                if (!(Receipts != null && Receipts.Count >= 1 || Docs != null && Docs.Count >= 1))
                {
                    valErrors.Add("Your Other Expense must include at least one receipt or attached document.");
                }

                var canSave = valErrors.Count < 1;
                if (!canSave)
                {
                    ValidationErrors = string.Join("\n", valErrors);
                }
                return canSave;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Both start empty, so the constructor's first assignments through the setters count as
        /// changes.
        /// </summary>
        string _expenseAmount = string.Empty;
        string _comments = string.Empty;

        /// <summary>
        /// Resolves the file and native helpers from the Xamarin.Forms DependencyService and
        /// creates a new AlertService, then defers to the main constructor.
        /// </summary>
        public OtherExpenseViewModel(int expenseClaimId, DateTime? startDate, OtherExpenseDto currentOtherExpense = null): this(
            DependencyService.Get<IFileHelper>(), DependencyService.Get<INativeHelper>(), new AlertService(),
            expenseClaimId, startDate, currentOtherExpense) {}

        /// <summary>
        /// Assignments here go through the property setters, so they raise notifications and set
        /// ExpenseIsEdited like user edits. StartDate is assigned while MultipleDays is still
        /// false, so it is first copied into EndDate. For an existing record, EndDate is then
        /// replaced by the record's value. The start date always comes from the startDate argument,
        /// not from the record. Uris and DocUris must exist before InitExistingDocs fills them.
        /// </summary>
        public OtherExpenseViewModel(IFileHelper fileHelper, INativeHelper nativeHelper, IAlertService alertService, int expenseClaimId,
            DateTime? startDate, OtherExpenseDto currentOtherExpense = null) : base(alertService)
        {
            ExpenseClaimId = expenseClaimId;
            CurrentOtherExpense = currentOtherExpense;
            _fileHelper = fileHelper;
            _nativeHelper = nativeHelper;
            Uris = new List<string>();
            DocUris = new List<string>();
            MaximumDate = DateTime.Now;
            StartDate = startDate;
            if (currentOtherExpense != null)
            {
                SelectedOtherExpenseTypeCode = currentOtherExpense.OtherExpenseTypeCode;
                SelectedOtherExpenseTypeName = currentOtherExpense.Type;
                MultipleDays = currentOtherExpense.MultipleDays;
                // A single-day record saved by SaveOtherExpenseAsync has MinValue here, which
                // FormattedEndDate shows as null.
                EndDate = currentOtherExpense.EndDate.Date;
                Comments = currentOtherExpense.Comments;
                HasValidationErrors = currentOtherExpense.HasValidationErrors;
                // Formatted as currency in the current culture so the text shows the symbol and
                // reads back through TryParseCurrency.
                ExpenseAmount = currentOtherExpense.OtherExpenseAmount.ToString("C");
                InitExistingDocs(DocumentTypes.Types.OtherExpenseReceipt, currentOtherExpense.ReceiptUris);
                InitExistingDocs(DocumentTypes.Types.OtherExpenseDoc, currentOtherExpense.AttachedDocUris);
            }
            else
            {
                SelectedOtherExpenseTypeCode = string.Empty;
                SelectedOtherExpenseTypeName = string.Empty;
                MultipleDays = false;
                EndDate = startDate;
                // Prefills the currency symbol; StripCurrencyString decides whether that alone
                // counts as an empty amount.
                ExpenseAmount = "$";
                Comments = string.Empty;
                HasValidationErrors = false;
            }
        }
        #endregion

        /// <summary>
        /// Requests the expense types from the server with a token cancelled after
        /// ConstantNetworkSettings.RequestTimeout. On success the list is sorted by Name and true
        /// is returned. A null result or an error message is put in ValidationErrors, the locally
        /// stored types are loaded instead, and false is returned.
        /// </summary>
        public async Task<bool> GetOtherExpenseTypeInfoAsync()
	    {
            ValidationErrors = string.Empty;
		    OtherExpenseTypeIsInProgress = true;
            var otherExpenseTypeResults = await ExpenseHelpers.GetOtherExpenseTypeInfoAsync(new System.Threading.CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token);

			// Cleared before the result is checked, so it is false on every path that returns
			// normally; if the awaited call throws, it stays true.
			OtherExpenseTypeIsInProgress = false;
            if (otherExpenseTypeResults == null)
            {
                ValidationErrors = "The results for Other Expense Type data is empty";
                await GetLocalOtherExpenseTypesAsync();
                return false;
            }
            if (!string.IsNullOrEmpty(otherExpenseTypeResults.ErrorMessage))
            {
                ValidationErrors = otherExpenseTypeResults.ErrorMessage;
                await GetLocalOtherExpenseTypesAsync();
                return false;
            }

            OtherExpenseTypes = otherExpenseTypeResults.ItemList
                .OrderBy(type => type.Name)
                .ToList();

            return true;
	    }

        /// <summary>
        /// Uses the types stored in App.OtherExpenseTypeRepo sorted by Name, or
        /// OtherExpenseTypeDto.GetDefaultOtherExpenseTypeList when the repository is empty.
        /// </summary>
        public async Task GetLocalOtherExpenseTypesAsync()
        {
            var ls = await App.OtherExpenseTypeRepo.AllAsync();
            // Empties the list instance currently exposed before the property is pointed at a new
            // list.
            OtherExpenseTypes.Clear();
            OtherExpenseTypes = ls.Count < 1 ? OtherExpenseTypeDto.GetDefaultOtherExpenseTypeList() : ls.OrderBy(type => type.Name).ToList();
        }

        /// <summary>
        /// Captures a receipt photo and builds a file-name suffix from the selected type name with
        /// spaces and the listed punctuation removed; for example "Meals &amp; Tips (Misc.)" gives
        /// "_MealsTipsMisc". When a receipt is passed, the new image takes its place instead of
        /// being appended.
        /// </summary>
        public async Task<string> TakePictureAsync(ListViewDocument receipt = null)
        {
            var takePictureResult = await Media.TakePictureAsync(ExpenseClaimId, "OtherExpense", "_" + SelectedOtherExpenseTypeName
                .Replace(" ", string.Empty)
                .Replace("&", string.Empty)
                .Replace("/", string.Empty)
                .Replace(@"\", string.Empty)
                .Replace(@"\\", string.Empty)
                .Replace(",", string.Empty)
                .Replace(".", string.Empty)
                .Replace("(", string.Empty)
                .Replace(")", string.Empty)
                );

            // Returns the error text from the capture if there is one, otherwise the new image's
            // file name.
            return ProcessReceivedImage(takePictureResult, receipt);
        }

        /// <summary>
        /// Same as TakePictureAsync, but the image comes from the device gallery.
        /// </summary>
        public async Task<string> PickPictureAsync(ListViewDocument receipt = null)
        {
            var pickPictureResult = await Media.PickPictureAsync(ExpenseClaimId, "OtherExpense", "_" +
                SelectedOtherExpenseTypeName
                    .Replace(" ", string.Empty)
                    .Replace("&", string.Empty)
                    .Replace("/", string.Empty)
                    .Replace(@"\", string.Empty)
                    .Replace(@"\\", string.Empty)
                    .Replace(",", string.Empty)
                    .Replace(".", string.Empty)
                    .Replace("(", string.Empty)
                    .Replace(")", string.Empty));

            return ProcessReceivedImage(pickPictureResult, receipt);
        }

        /// <summary>
        /// Removes one document from both halves of a pair and deletes its file from external
        /// storage if it exists. Neither counts nor ExpenseIsEdited are updated here, so callers
        /// use RefreshDocumentCount and RefreshDocCollections for those.
        /// </summary>
        public void RemoveDocument(DocumentTypes.Types docType, ListViewDocument doc, ListViewDocument replacementImage = null)
        {
            var docColl = GetDocCollection(docType);
            var uriColl = GetUriCollection(docType);

            // The first stored name ending with the document's name is removed; if none matches,
            // Find gives null and the list is left unchanged.
            string uri = uriColl.Find(u => u.EndsWith(doc.Name));
            uriColl.Remove(uri);

            if(replacementImage != null)
            {
                // The replacement is inserted before doc is removed, so IndexOf still finds doc;
                // the insert moves doc up one slot and the replacement ends up exactly where doc
                // was.
                docColl.Insert(docColl.IndexOf(doc), replacementImage);  // place these in the correct place.
            }

            docColl.Remove(doc);
            string fileUri = _fileHelper.ExternalDocumentStoragePathToFile(doc.Name);
            if (_fileHelper.Exists(fileUri))
            {
                _fileHelper.DeleteFile(fileUri);
            }
        }

        /// <summary>
        /// For example, two receipts give ReceiptCount "(2)"; document types other than the two
        /// handled here change nothing.
        /// </summary>
        public void RefreshDocumentCount(DocumentTypes.Types docType)
        {
            switch (docType)
            {
                case DocumentTypes.Types.OtherExpenseReceipt:
                    ReceiptCount = "(" + (Receipts?.Count ?? 0) + ")";
                    break;
                case DocumentTypes.Types.OtherExpenseDoc:
                    DocCount = "(" + (Docs?.Count ?? 0) + ")";
                    break;
            }
        }

        /// <summary>
        /// Builds a record from the form state and either updates an existing row or inserts a new
        /// one through App.OtherExpenseRepo, then keeps the record in SavedOtherExpense and clears
        /// ExpenseIsEdited. The amount comes from _expenseDecimal, so CanSaveOtherExpense must run
        /// first. If no employee number is cached, the first stored account supplies it, and an
        /// exception is thrown when there is none.
        /// </summary>
        public async Task SaveOtherExpenseAsync()
        {
            if (!MultipleDays)
            {
                // This also changes the view model's own EndDate, so after a single-day save
                // EndDate reads MinValue and FormattedEndDate returns null.
                EndDate = DateTime.MinValue; 
            }
            OtherExpenseDto expense = new OtherExpenseDto
            {
                ExpenseClaimId = ExpenseClaimId,
                OtherExpenseTypeCode = SelectedOtherExpenseTypeCode,
                Type = SelectedOtherExpenseTypeName,
                MultipleDays = MultipleDays,
                StartDate = StartDate?.Date ?? DateTime.MinValue,
                EndDate = EndDate?.Date ?? DateTime.MinValue,
                OtherExpenseAmount = _expenseDecimal,
                AttachedDocUris = (DocUris.Count > 0) ? string.Join(", ", DocUris) : string.Empty,
                ReceiptUris = (Uris.Count > 0) ? string.Join(", ", Uris) : string.Empty,
                Comments = _comments,
                DuplicateEntryComment = string.Empty,
                Status = string.Empty,
                HasValidationErrors = HasValidationErrors
            };
            

            // Set the employee number
            if (string.IsNullOrEmpty(App.EmployeeNumber))
            {
                // Caches the employee number on App so later saves skip this lookup.
                var acct = (await App.AccountRepo.AllAsync()).FirstOrDefault();
                if (acct == null)
                {
                    throw new NullReferenceException("In OtherExpenseViewModel.SaveOtherExpenseAsync() - Unable to find an existing Account record in the DB.");
                }
                App.EmployeeNumber = acct.EmployeeNumber;
            }

            expense.EmployeeId = App.EmployeeNumber;
            
            // Either update or create a new one
            if (CurrentOtherExpense != null || SavedOtherExpense != null)
            {
                // SavedOtherExpense is checked first, so after a new expense has been saved once,
                // later saves take the update branch using that object's Id.
                expense.Id = (SavedOtherExpense ?? CurrentOtherExpense).Id;
                await App.OtherExpenseRepo.ExecuteSafeAsync(async () =>
                {
                    return await App.OtherExpenseRepo.UpdateAsync(expense);
                }, "SaveOtherExpenseAsync");
            }
            else
            {
                await App.OtherExpenseRepo.ExecuteSafeAsync(async () =>
                {
                    return await App.OtherExpenseRepo.InsertAsync(expense);
                }, "SaveOtherExpenseAsync");
            }

            // Setting this before clearing the flag makes the next save of this view model an
            // update.
            SavedOtherExpense = expense;
            ExpenseIsEdited = false;
        }

        /// <summary>
        /// Resolves a stored file name to its full external-storage path.
        /// </summary>
        public string ExternalDocumentStoragePathToFile(string filename)
        {
            return _fileHelper.ExternalDocumentStoragePathToFile(filename);
        }

        /// <summary>
        /// Passes the path to the native helper and returns its result.
        /// </summary>
        public bool AddPhotoGalleryImage(string filePath)
        {
            return _nativeHelper.AddPhotoGalleryImage(filePath);
        }

        /// <summary>
        /// Finds the stored name by suffix match, shows an error alert if none matches, and
        /// otherwise opens the full path in another app. The opening call is queued on the main
        /// thread and not awaited, so this method returns before it runs.
        /// </summary>
        public async Task OpenDocumentAsync(DocumentTypes.Types docType, ListViewDocument doc)
        {
            var uris = GetUriCollection(docType);

            var docUri = uris.Find(uri => uri.EndsWith(doc.Name));
            if (string.IsNullOrEmpty(docUri))
            {
                await AlertService.DisplayAlert("ERROR", "The document directory could not be found.", "OK", null);
                return;
            }
            else
            {
                docUri = _fileHelper.ExternalDocumentStoragePathToFile(docUri);
            }

            // On Android the file is opened with the "application/pdf" type; other platforms let
            // the user pick an app.
            if (App.IsAndroid)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await _fileHelper.OpenIn3RdPartyAppAsync(docUri, "application/pdf");
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await _fileHelper.OpenWith3RdPartyAppsAsync(docUri);
                });
            }
        }

        /// <summary>
        /// Copies collections edited elsewhere into the internal pair for docType. Each half is
        /// replaced only when its count differs, so a list with the same count but different items
        /// is ignored. Incoming paths keep only the text after the last '/', for example
        /// "a/b/receipt1.jpg" becomes "receipt1.jpg".
        /// </summary>
        public void RefreshDocCollections(DocumentTypes.Types docType, ObservableCollection<ListViewDocument> docCollection, List<string> uris)
        {
            var _docCollection = GetDocCollection(docType);
            var _uriCollection = GetUriCollection(docType);

            if (_docCollection.Count != docCollection.Count)
            {
                ExpenseIsEdited = true;
                _docCollection.Clear();
                foreach (var d in docCollection)
                {
                    _docCollection.Add(d);
                }
            }

            if (_uriCollection.Count != uris.Count)
            {
                ExpenseIsEdited = true;
                _uriCollection.Clear();
                foreach (var u in uris)
                {
                    _uriCollection.Add(u.Split('/').Last());
                }

            }
        }

        /// <summary>
        /// Splits a stored ", "-joined string and rebuilds the pair only when the count differs
        /// from what is already shown. Names whose files are missing from external storage are
        /// skipped, so both lists hold only files that exist.
        /// </summary>
        public void InitExistingDocs(DocumentTypes.Types docType, string uris)
        {
            if (!string.IsNullOrEmpty(uris))
            {
                var docColl = GetDocCollection(docType);
                var uriColl = GetUriCollection(docType);
                var allUris = uris.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                if (docColl.Count != allUris.Length)
                {
                    docColl.Clear();
                    uriColl.Clear();
                    foreach (var doc in allUris)
                    {
                        var filePath = _fileHelper.ExternalDocumentStoragePathToFile(doc);
                        if (_fileHelper.Exists(filePath))
                        {
                            var lvDoc = new ListViewDocument(){ Name = doc };
                            // Attached documents show a display name, while receipts show a
                            // preview image loaded from the file.
                            if (docType == DocumentTypes.Types.OtherExpenseDoc)
                            {
                                lvDoc.DisplayName = DocumentTypes.GetDocDisplayName(doc);
                            }
                            else
                            {
                                lvDoc.ImageSource = ImageSource.FromFile(filePath);
                            }

                            docColl.Add(lvDoc);
                            uriColl.Add(doc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any other document type gets a new empty collection that nothing keeps, so changes made
        /// to it are lost.
        /// </summary>
        public ObservableCollection<ListViewDocument> GetDocCollection(DocumentTypes.Types docType)
        {
            switch (docType)
            {
                case DocumentTypes.Types.OtherExpenseReceipt:
                    return Receipts;
                case DocumentTypes.Types.OtherExpenseDoc:
                    return Docs;
                default:
                    return new ObservableCollection<ListViewDocument>();
            }
        }

        /// <summary>
        /// As with GetDocCollection, other types get a new empty list that nothing keeps.
        /// </summary>
        public List<string> GetUriCollection(DocumentTypes.Types docType)
        {
            switch (docType)
            {
                case DocumentTypes.Types.OtherExpenseReceipt:
                    return Uris;
                case DocumentTypes.Types.OtherExpenseDoc:
                    return DocUris;
                default:
                    return new List<string>();
            }
        }

        /// <summary>
        /// Returns the capture error text unchanged when one is set. Otherwise it builds a preview
        /// item for the new image, either replacing the given receipt in place through
        /// RemoveDocument or appending it to Receipts, and returns the image name.
        /// </summary>
        string ProcessReceivedImage(ImageReturn imageResult, ListViewDocument receipt = null)
        {
            if (!string.IsNullOrEmpty(imageResult.Error))
            {
                return imageResult.Error;
            }

            var tmpDoc = new ListViewDocument
            {
                ImageSource = ImageSource.FromFile(_fileHelper.ExternalDocumentStoragePathToFile(imageResult.ImageName)),
                Name = imageResult.ImageName
            };

            if (receipt != null)
            {
                RemoveDocument(DocumentTypes.Types.OtherExpenseReceipt, receipt, tmpDoc);
            }
            else
            {
                Receipts.Add(tmpDoc);
            }

            // The name is appended to the end of Uris even when the image took an earlier slot in
            // Receipts; lookups match by name, so the two lists need not share an order.
            Uris.Add(imageResult.ImageName);

            return imageResult.ImageName;
        }
    }
}
