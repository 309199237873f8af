/*
 * Lets the user attach the document at DocUri to one expense in a draft claim.
 * GetExpenseClaimsAsync rebuilds GroupedGroups with one group per draft claim, holding that
 * claim's business meal and other expenses. Selecting an expense runs ExpenseTypeSelectedCommand,
 * which copies the file into external document storage under a generated name and deletes the
 * source. It then appends the new name to the expense's AttachedDocUris, saves the expense through
 * its own view model and broadcasts a refresh message. DeleteDocUri removes the document when the
 * user discards it instead.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Model_Interfaces;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels.ExpenseViewModels
{
    /// <summary>
    /// AttachedDocChooserPageViewModel -- This page view model contains all bindings and required methods for the AttachedDocChooserPage.
    /// </summary>
    public class AttachedDocChooserPageViewModel : ViewModelExpenseBase
    {
        #region Fields
        private readonly IFileHelper _fileHelper;
        private ObservableCollection<ListViewGroupedItems<IExpenseType>> _groupedGroups;
        #endregion

        #region Properties
        /// <summary>
        /// Path of the incoming document; its last '/' segment becomes the tail of the stored file
        /// name.
        /// </summary>
        public string DocUri { get; private set; }

        public ObservableCollection<ListViewGroupedItems<IExpenseType>> GroupedGroups
        {
            // Created lazily on first read, so the getter never returns null.
            get => _groupedGroups ?? (_groupedGroups = new ObservableCollection<ListViewGroupedItems<IExpenseType>>());
            set
            {
                // Reassigning the same instance raises no change notification.
                if (_groupedGroups != value)
                {
                    _groupedGroups = value;
                    OnPropertyChanged(nameof(GroupedGroups));
                }
            }
        }
        #endregion

        /// <summary>
        /// Resolves the platform file helper and a new AlertService; the other constructor accepts
        /// both directly.
        /// </summary>
        public AttachedDocChooserPageViewModel(string docUri) : this(DependencyService.Get<IFileHelper>(), new AlertService(), docUri) { }

        public AttachedDocChooserPageViewModel(IFileHelper fileHelper, IAlertService alertService, string docUri) : base(alertService)
        {
            _fileHelper = fileHelper;
            DocUri = docUri;

            ExpenseTypeSelectedCommand = new Command<IExpenseType>(async (expType) =>
            {
                string expenseName = string.Empty;
                // Only business meal and other expenses are handled; any other type skips both
                // branches and reaches the success alert with an empty expense name.
                switch (expType.ExpenseType)
                {
                    case ExpenseTypes.BusinessMealExpense:
                        BusinessMealExpenseDto bizMeal = await App.BusinessMealExpenseRepo.GetAsync(x => x.Id == expType.Id);
                        if (bizMeal != null)
                        {
                            var nameSuffix = "BusinessMealExpense";
                            // For claim 42 and DocUri ".../scan.pdf", this yields
                            // "ExpenseDoc_42_BusinessMealExpense_" + UTC time (12-hour with AM/PM)
                            // + "scan.pdf", with no separator before the original name.
                            var fileName = string.Format("ExpenseDoc_{0}_{1}{2}_{3}{4}", bizMeal.ExpenseClaimId, nameSuffix, string.Empty, System.DateTime.UtcNow.ToString("yyyy-MM-dd_hh-mm-ss-tt"), DocUri.Split('/').Last());

                            string toFile = _fileHelper.ExternalDocumentStoragePathToFile(fileName);
                            // The copy overwrites any existing target, and the source is deleted
                            // only after the copy and backup flag are applied.
                            _fileHelper.CopyFile(DocUri, toFile, true);
                            _fileHelper.SetSkipBackupAttribute(toFile, true);
                            _fileHelper.DeleteFile(DocUri);
                            // Names form a comma-plus-space list: an empty value becomes "a", and
                            // a second attach turns it into "a, b".
                            bizMeal.AttachedDocUris = string.IsNullOrEmpty(bizMeal.AttachedDocUris) ? fileName : bizMeal.AttachedDocUris + ", " + fileName;
                            BusinessMealExpenseViewModel bizMealVm = new BusinessMealExpenseViewModel(bizMeal.ExpenseClaimId, bizMeal.Date, bizMeal);
                            // Validity is computed before saving so the save reflects whether the
                            // expense is complete.
                            bizMealVm.HasValidationErrors = !bizMealVm.CanSaveBusinessMealExpense();
                            await bizMealVm.SaveBusinessMealExpenseAsync();
                        }
                        expenseName = "Business Meal";
                        // The refresh is sent even when no expense matched the id.
                        MessagingCenter.Send(this, "AttachedDocumentRefresh", DocumentTypes.Types.BusinessDoc);
                        break;
                    case ExpenseTypes.OtherExpense:
                        OtherExpenseDto otherExp = await App.OtherExpenseRepo.GetAsync(x => x.Id == expType.Id);
                        if (otherExp != null)
                        {
                            var nameSuffix = "OtherExpense";
                            // The expense Type is stripped of spaces and listed punctuation before
                            // going into the name; for example "Food & Drink" becomes "FoodDrink".
                            var fileName = string.Format("ExpenseDoc_{0}_{1}{2}_{3}{4}", otherExp.ExpenseClaimId, nameSuffix, otherExp.Type.Replace(" ", string.Empty).Replace("&", string.Empty).Replace("/", string.Empty).Replace("\\", string.Empty).Replace("\\", string.Empty).Replace(",", string.Empty).Replace(".", string.Empty).Replace("(", string.Empty).Replace(")", string.Empty), System.DateTime.UtcNow.ToString("yyyy-MM-dd_hh-mm-ss-tt"), DocUri.Split('/').Last());
                   
                            string toFile = _fileHelper.ExternalDocumentStoragePathToFile(fileName);
                            _fileHelper.CopyFile(DocUri, toFile, true);
                            _fileHelper.SetSkipBackupAttribute(toFile, true);
                            _fileHelper.DeleteFile(DocUri);
                            otherExp.AttachedDocUris = string.IsNullOrEmpty(otherExp.AttachedDocUris) ? fileName : otherExp.AttachedDocUris + ", " + fileName;
                            OtherExpenseViewModel otherExpVm = new OtherExpenseViewModel(otherExp.ExpenseClaimId, otherExp.StartDate, otherExp);
                            otherExpVm.HasValidationErrors = !otherExpVm.CanSaveOtherExpense;
                            await otherExpVm.SaveOtherExpenseAsync();
                        }
                        expenseName = "Other";
                        MessagingCenter.Send(this, "AttachedDocumentRefresh", DocumentTypes.Types.OtherExpenseDoc);
                        break;
                }

                // Shown after either branch, whether or not an expense was found and saved.
                await AlertService.DisplayAlert("SUCCESS", $"The document was attached to your {expenseName} Expense successfully.", "OK");
            });
        }

        public ICommand ExpenseTypeSelectedCommand { get; }

        public async Task GetExpenseClaimsAsync()
        {
            // Clearing first means the list stays empty when there are no drafts.
            GroupedGroups.Clear();

            // Only claims whose Status is exactly "Draft" are offered as targets.
            var expenseClaimList = await App.ExpenseClaimRepo.GetAsync<ExpenseClaimDto>(claim => claim.Status == "Draft");
            if (expenseClaimList.IsNullOrEmpty()) return;

            foreach (ExpenseClaimDto claim in expenseClaimList)
            {
                // create expense group for this expense claim
                ListViewGroupedItems<IExpenseType> groupedExpenses = new ListViewGroupedItems<IExpenseType>();

                // Business meals are added before other expenses, so each group lists them first.
                var bizMealList = await App.BusinessMealExpenseRepo.GetAsync<BusinessMealExpenseDto>(x => x.ExpenseClaimId == claim.Id);
                foreach (BusinessMealExpenseDto expense in bizMealList)
                {
                    groupedExpenses.Add((IExpenseType)expense);
                }

                var otherList = await App.OtherExpenseRepo.GetAsync<OtherExpenseDto>(x => x.ExpenseClaimId == claim.Id);
                foreach (OtherExpenseDto expense in otherList)
                {
                    groupedExpenses.Add((IExpenseType)expense);
                }

                // Claims without any expenses get no group.
                if (!groupedExpenses.IsNullOrEmpty())
                {
                    // Group headers fall back to empty strings when the claim values are null.
                    groupedExpenses.LongName = claim.PurposeOfExpense ?? string.Empty;
                    groupedExpenses.ShortName = claim.FormattedDatesAmountHours ?? string.Empty;

                    GroupedGroups.Add(groupedExpenses);
                }
            }

            // Raised explicitly so bindings on the property itself refresh after the groups are
            // rebuilt.
            OnPropertyChanged(nameof(GroupedGroups));
        }
        public void DeleteDocUri(string docUri)
        {
            // Deletes the file at the given path through the file helper; it changes no expense
            // records.
            _fileHelper.DeleteFile(docUri);
        }
    }
}
