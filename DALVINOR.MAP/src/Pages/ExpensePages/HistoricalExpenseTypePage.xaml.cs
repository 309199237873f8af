/*
 * Shows a read-only detail view of one past expense, built in code from whichever DTO the
 * constructor receives: business meal, other expense or daily allowance. Business and other
 * expenses get label rows and tile rows for receipts, pre-approvals and attached documents. Each
 * tile's Image StyleId holds either a download request or a local file, and one shared tap handler
 * reads it to download, open, view or save the file. Download callbacks kept in
 * _fileDownloadedAction refresh tiles through AssignFileInfo, and OnAppearing and OnDisappearing
 * attach and detach that handler and dismiss the activity popup the constructor shows.
 */
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using DALVINOR.MAP.Framework;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Helpers.Controls;
using DALVINOR.MAP.Views;
using DALVINOR.MAP.Views.ExpenseViews;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    public partial class HistoricalExpenseTypePage : BaseCreateEditExpensePage
    {
        /// <summary>
        /// Also the page's BindingContext, so string binding paths such as "ImageOutlineColor" and
        /// "DownloadButtonColor" set on the generated views resolve against it.
        /// </summary>
        private readonly HistoricalExpenseTypeViewModel _viewModel;
        /// <summary>
        /// Set only for an other expense whose Type is empty; OnAppearing then looks the code up to
        /// fill the sub-type label, otherwise it stays null and that lookup is skipped.
        /// </summary>
        private readonly string _otherExpenseTypeCode;
        /// <summary>
        /// Font size for value labels: the platform Default named size on phones, Medium on other
        /// devices.
        /// </summary>
        private readonly double _valueFontSize;

        /// <summary>
        /// First StyleId segment of a tile whose file is not stored locally; the tap handler treats
        /// such tiles as download requests.
        /// </summary>
        private const string EmptyFileKey = "Empty";
        /// <summary>
        /// First StyleId segment of a tile whose file is already stored locally.
        /// </summary>
        private const string DownloadedFileKey = "Downloaded";
        /// <summary>
        /// StyleId of a local file: expense type, document type name and file URI joined by _+_,
        /// e.g. "Downloaded_+_Other_+_{name}_+_{uri}", which the tap handler splits back into
        /// exactly four parts.
        /// </summary>
        private const string FileDownloadStateFormat = "Downloaded_+_{0}_+_{1}_+_{2}";
        /// <summary>
        /// StyleId of a missing file: the marker followed by a serialized ExpenseFileRequestDto,
        /// which the tap handler splits into two parts and deserializes.
        /// </summary>
        private const string FileEmptyStateFormat = "Empty_+_{0}";

        /// <summary>
        /// Callback handed to the view model with each download request; it is replaced on every
        /// single-file or download-all request so the response updates the tiles that request was
        /// about.
        /// </summary>
        private Action<ExpenseFileRequestDto> _fileDownloadedAction;

        /// <summary>
        /// Keyed by expense type ("Business Meal" or "Other"); each list holds the receipt Image
        /// tiles that were placeholders at build time, in the order CreateFileStacks created them.
        /// The constructor builds one expense, so at most one key is added.
        /// </summary>
        private readonly Dictionary<string, List<Image>> _receiptImages;
        /// <summary>
        /// Pre-approval placeholder tiles, filled only for business meals.
        /// </summary>
        private readonly Dictionary<string, List<Image>> _preapprovalImages;
        /// <summary>
        /// Attached-document placeholder tiles, keyed the same way as the receipts.
        /// </summary>
        private readonly Dictionary<string, List<Image>> _attachedDocs;
        /// <summary>
        /// Working lists that CreateFileStacks fills with placeholder tiles;
        /// CreateBusinessOrOtherExpenseControls creates them just before building the stacks, so
        /// the business lists exist only for a business meal and the other lists only for an other
        /// expense.
        /// </summary>
        private List<Image> _businessImages;
        private List<Image> _businessDocs;
        private List<Image> _businessPreapprovalImages;
        private List<Image> _otherImages;
        private List<Image> _otherDocs;

        /// <summary>
        /// One recognizer shared by every file tile; subscribing its Tapped event once in
        /// OnAppearing covers all tiles, and the sender tells which tile was tapped.
        /// </summary>
        private readonly TapGestureRecognizer _individualFileTapGestureRecognizer;
        
        /// <summary>
        /// The three DTOs are checked in the order business, other, allowance, so if several are
        /// passed only the first non-null one is shown, and with none only the XAML content
        /// remains.
        /// </summary>
        public HistoricalExpenseTypePage(string expenseClaimNumber, BusinessMealExpenseDto business = null, OtherExpenseDto other = null, DailyAllowanceExpenseDto allowance = null)
        {
            // The collections and recognizer must exist before the control builders below run,
            // since those builders add tiles to them and attach the recognizer.
            _receiptImages = new Dictionary<string, List<Image>>();
            _preapprovalImages = new Dictionary<string, List<Image>>();
            _attachedDocs = new Dictionary<string, List<Image>>();
            _individualFileTapGestureRecognizer = new TapGestureRecognizer();
            BindingContext = _viewModel = new HistoricalExpenseTypeViewModel();
            _valueFontSize = Device.GetNamedSize(App.IsPhone ? NamedSize.Default : NamedSize.Medium, typeof(Label));
            InitializeComponent();
            ActivityPopupItem = ActivityPopup;
            // Unsubscribing first leaves a single handler for this page under this message key;
            // the cancel message hides the popup and clears the visible modal type.
            MessagingCenter.Unsubscribe<ExpenseGeneralModalView>(this, "ExpenseGeneralModalCancel");
            MessagingCenter.Subscribe<ExpenseGeneralModalView>(this, "ExpenseGeneralModalCancel", view =>
            {
                Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
                VisibleModalViewType = ModalViewType.None;
            });

            // The date is formatted here for business meals, while other expenses supply an
            // already formatted string.
            if (business != null)
            {
                CreateBusinessOrOtherExpenseControls(
                    isBusiness: true,
                    mealType: "Business Meal",
                    dates: business.Date.ToString(ConstantFormats.HistoricalDateTimeFormat),
                    expenseAmount: business.BusinessMealExpenseAmount,
                    comments: business.Comments,
                    serviceId: business.ServiceId,
                    expenseClaimNumber: expenseClaimNumber,
                    tipAmount: business.TipAmount,
                    expenseSubType: business.MealCategory,
                    business.ReceiptUris,
                    business.AttachedDocUris,
                    business.PreApproval,
                    business.Attendees);
            }
            else if (other != null)
            {
                // Passing a zero tip makes the amount label read "(No Tip)"; pre-approval and
                // attendee arguments stay at their null defaults.
                CreateBusinessOrOtherExpenseControls(
                    isBusiness: false,
                    mealType: "Other",
                    dates: other.HistoricalFormattedDate,
                    expenseAmount: other.OtherExpenseAmount,
                    comments: other.Comments,
                    serviceId: other.ServiceId,
                    expenseClaimNumber: expenseClaimNumber,
                    tipAmount: decimal.Zero,
                    expenseSubType: other.Type,
                    other.ReceiptUris,
                    other.AttachedDocUris);
                _otherExpenseTypeCode = string.IsNullOrEmpty(other.Type) ? other.OtherExpenseTypeCode : null;
            }
            else if (allowance != null)
            {
                // Selected dates may arrive serialized; when that string is present its content
                // replaces SelectedDateDtos before the controls are built from it.
                if (!string.IsNullOrEmpty(allowance.SerializedSelectedDateDtos))
                {
                    allowance.SelectedDateDtos = JsonConvert.DeserializeObject<List<DailyAllowanceExpenseDateDto>>(allowance.SerializedSelectedDateDtos);
                }

                CreateDailyAllowanceExpenseControls(allowance.ExpenseMonthYear, allowance.SelectedDateDtos, allowance.ExpenseAmount, allowance.ListCommentsDtos);
            }

            // The indicator stays up until OnAppearing finishes its optional expense-type lookup
            // and dismisses it.
            Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Subscribed on every appearance and removed in OnDisappearing, so the view model's
            // cancel notification is handled only while the page is visible; it hides the popup
            // and resets the user-cancel flag on the main thread.
            MessagingCenter.Unsubscribe<HistoricalExpenseTypeViewModel>(this, "CancelledAsyncRequest");
            MessagingCenter.Subscribe<HistoricalExpenseTypeViewModel>(this, "CancelledAsyncRequest", historicalViewModel =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ActivityPopup.DismissPopup();
                    _viewModel.UserInitiatedCancel = false;
                });
            });

            // Update Historical OtherExpenseTypes if needed
            if (!string.IsNullOrEmpty(_otherExpenseTypeCode))
            {
                // Fetches from the network when connected and the types were never refreshed
                // (MinValue) or the last refresh is at least GeneralRefreshTimeout old; otherwise
                // the locally stored types are read. With a one-hour timeout and a refresh 30
                // minutes ago, for example, the local list is used.
                if (App.IsConnected && 
                   (App.OtherExpenseTypeRefreshTimeStamp == DateTime.MinValue || 
                    App.OtherExpenseTypeRefreshTimeStamp <= DateTime.Now.Subtract(ConstantNetworkSettings.GeneralRefreshTimeout)))
                {
                    await _viewModel.GetOtherExpenseTypeInfoAsync();
                }
                else
                {
                    await _viewModel.GetLocalOtherExpenseTypesAsync();
                }

                // Falls back to showing the raw code when the loaded types contain no matching
                // entry.
                var otherExpenseTypeModel = _viewModel.OtherExpenseTypes.FirstOrDefault(expenseType => expenseType.OtherExpenseTypeCode == _otherExpenseTypeCode);
                if (otherExpenseTypeModel != null)
                {
                    SubExpenseTypeLabel.Text = otherExpenseTypeModel.Name;
                }
                else
                {
                    SubExpenseTypeLabel.Text = "Other Expense Type Code: " + _otherExpenseTypeCode;
                }
            }

            // Paired with the removal in OnDisappearing so repeated appearances do not stack
            // handlers on the shared recognizer.
            _individualFileTapGestureRecognizer.Tapped += OnIndividualReceiptTapped;

            // Forces a re-layout after the sub-type label text may have changed, then hides the
            // indicator shown by the constructor.
            ExpenseTypeScrollView.ForceLayout();
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _individualFileTapGestureRecognizer.Tapped -= OnIndividualReceiptTapped;
            MessagingCenter.Unsubscribe<HistoricalExpenseTypeViewModel>(this, "CancelledAsyncRequest");
            // Hides any popup still shown, such as a download indicator, when the page leaves.
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
        }

        /// <summary>
        /// Tap handler for every file tile. The recognizer sits on the inner ContentView and the
        /// Image is input-transparent, so the sender is that ContentView and its Content is the
        /// tile's Image. The Image's StyleId decides the action: cancel a running download,
        /// download one missing file, or offer menus for a local file.
        /// </summary>
        private async void OnIndividualReceiptTapped(object s, EventArgs e)
        {
            var frameInnerContentView = (ContentView)s;

            var image = (Image)frameInnerContentView.Content;
            var styleId = image.StyleId;

            // Tapping any placeholder while a download is running cancels it instead of starting
            // another, and restores the button text, button colour and tile outline.
            if (!string.IsNullOrEmpty(styleId) && styleId.StartsWith(EmptyFileKey) && _viewModel.ImageDownloadIsInProgress)
            {
                _viewModel.UserInitiatedCancel = true;
                _viewModel.CancelTasks();

                _viewModel.DownloadAllButtonText = "Download All Files";
                _viewModel.DownloadButtonColor = ConstantColors.DalvinorBlueColor;
                _viewModel.ImageOutlineColor = Color.Black;
            }
            else if (!string.IsNullOrEmpty(styleId) && styleId.Contains("_+_"))
            {
                // Splits the state string: "Downloaded_+_Business Meal_+_{name}_+_{uri}" gives
                // four parts and "Empty_+_{json}" gives two. RemoveEmptyEntries drops empty
                // pieces, which changes the count checked below.
                var styleIdParts = styleId.Split(new[] { "_+_" }, StringSplitOptions.RemoveEmptyEntries);

                if (styleIdParts[0] == EmptyFileKey) // Download File
                {
                    if (styleIdParts.Length != 2)
                    {
                        await DisplayAlert("ERROR", "Invalid file info.", "OK");
                        return;
                    }

                    // Deserialized on a worker thread through Task.Run; the result is the request
                    // that CreateFileStacks built for this tile.
                    var fileRequest = await Task.Run(() => JsonConvert.DeserializeObject<ExpenseFileRequestDto>(styleIdParts[1]));

                    if (fileRequest == null)
                    {
                        await DisplayAlert("ERROR", "Invalid file info model.", "OK");
                        return;
                    }

                    // The readable type name is used in the prompt and, lower-cased, in the result
                    // messages.
                    var fileDescription = DocumentTypes.ToName(fileRequest.FileType);
                    var lowerCaseDescription = fileDescription.ToLowerInvariant();
                    var download = await DisplayAlert(fileDescription + " Download", "Do you want to download this " + lowerCaseDescription + "?", "Yes", "No");
                    
                    if (download)
                    {
                        // The response fills just this tile, reading index 0 of the response list
                        // that matches the response's file type.
                        _fileDownloadedAction = response =>
                        {
                            AssignFileInfo(image, frameInnerContentView, response, 0, response.FileType);
                        };
                        // The indicator is shown before awaiting the request and dismissed after
                        // the result alert, on success and on failure.
                        Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());
                        var successful = await _viewModel.GetExpenseTypeFileAsync(fileRequest, _fileDownloadedAction);

                        if (successful)
                        {
                            await _viewModel.AlertService.DisplayAlert("SUCCESS", "The " + lowerCaseDescription + " downloaded successfully.", "OK");
                        }
                        else
                        {
                            // Prefers the view model's service error text and falls back to a
                            // generic message when it is empty.
                            await _viewModel.AlertService.DisplayAlert("ERROR", string.IsNullOrEmpty(_viewModel.ServiceErrors) ? "Retrieving the " + lowerCaseDescription + " failed for unknown reasons." : _viewModel.ServiceErrors, "OK");
                        }

                        Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
                    }
                }
                else if (styleIdParts[0] == DownloadedFileKey)
                {
                    // parts[1] is the expense type, parts[2] the document type name and parts[3]
                    // the file URI; any other part count is rejected.
                    if (styleIdParts.Length != 4)
                    {
                        await DisplayAlert("ERROR", "Invalid file info.", "OK");
                        return;
                    }

                    // The stored URI is turned into a full local path before the file is opened,
                    // shown or saved.
                    var stylePath = _viewModel.ExternalDocumentStoragePathToFile(styleIdParts[3]);
                    // Attached documents get only an external open option; every other type is
                    // treated as an image.
                    if (styleIdParts[2] == DocumentTypes.ToName(DocumentTypes.Types.BusinessDoc) || 
                        styleIdParts[2] == DocumentTypes.ToName(DocumentTypes.Types.OtherExpenseDoc))
                    {
                        var selection = await DisplayActionSheet(styleIdParts[2] + " Menu", "Cancel", null, "Open with...");
                        // Cancel or dismissal returns a selection that matches no case, so nothing
                        // happens.
                        switch (selection)
                        {
                            case "Open with...":
                                _viewModel.OpenDocument(stylePath);
                                break;
                        }
                    }
                    else
                    {
                        var selection = await DisplayActionSheet(styleIdParts[2] + " Menu", "Cancel", null, "Open in Image Viewer", "Save to Photo Gallery");
                        switch (selection)
                        {
                            case "Open in Image Viewer":
                                // The modal is built through a stored action so it takes the
                                // page's current size, then shown as a custom popup covering the
                                // whole page from (0,0) at Width by Height.
                                AssignReceiptViewerModalAction(styleIdParts[1], styleIdParts[2], stylePath);
                                CreateReceiptViewerModalAction?.Invoke();

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ActivityPopup.ShowCustomPopup(CurrentCustomModalContentView, Constraint.Constant(0), Constraint.Constant(0),
                                        Constraint.Constant(Width), Constraint.Constant(Height));
                                });

                                // Recorded so the modal cancel message can reset it to None.
                                VisibleModalViewType = ModalViewType.ImageViewer;
                                break;
                            case "Save to Photo Gallery":
                                // Reports the gallery save result with a toast rather than an
                                // alert.
                                if (_viewModel.AddPhotoGalleryImage(stylePath))
                                {
                                    App.SuccessToastConfig.Message = "The image was saved successfully.";
                                    UserDialogsInstance.Instance.Toast(App.SuccessToastConfig);
                                }
                                else
                                {
                                    App.WarningToastConfig.Message = "The image was not able to be saved.";
                                    UserDialogsInstance.Instance.Toast(App.WarningToastConfig);
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the body for a business meal or other expense: header labels, optional attendees
        /// and comments rows, then one file section holding a download-all button and tile rows for
        /// receipts, pre-approvals (business only) and attached documents. Each optional block
        /// appends new auto-height grid rows, so the order of these blocks is the order on screen.
        /// </summary>
        private void CreateBusinessOrOtherExpenseControls(bool isBusiness, string mealType, string dates, decimal expenseAmount, string comments,
            int serviceId, string expenseClaimNumber, decimal tipAmount, string expenseSubType,
            string receiptUris = null, string attachedDocUri = null, string preapprovalUris = null, string businessAttendees = null)
        {
            ExpenseTypeLabel.Text = $"{mealType} Expense";
            if (expenseSubType != null)
            {
                SubExpenseTypeLabel.Text = expenseSubType;
                SubExpenseTypeLabel.IsVisible = true;
            }

            StartEndDateLabel.Text = dates;
            // An amount of 42.50 with a 6.00 tip renders, in a US culture, as "$42.50 ($6.00 Tip
            // Included)"; a zero or negative tip renders "(No Tip)".
            ExpenseAmountLabel.Text = expenseAmount.ToString("C") + (tipAmount > decimal.Zero ? $" ({tipAmount.ToString("C")} Tip Included)" : " (No Tip)");

            var stackLayoutStyle = (Style)Resources["ExpenseTypeStackLayoutPropStyle"];
            var boxViewStyle = (Style)Resources["ExpenseTypePropSeparatorStyle"];

            //Added for legacy expenses that included Purpose
            if (!string.IsNullOrEmpty(comments) && !isBusiness && comments.Contains("_+_"))
            {
                // Legacy other-expense comments like "Lunch_+_X, Y" split into "Lunch" as the
                // comment and, because the second part contains ", ", "X, Y" as the attendee list;
                // a second part without that separator is dropped.
                var comparator = comments.Split(new[] { "_+_" }, StringSplitOptions.RemoveEmptyEntries);
                comments = comparator[0];
                if (comparator.Length > 1 && comparator[1].Contains(", "))
                {
                    businessAttendees = comparator[1];
                }
            }

            // For a business meal the attendees come from the DTO; for an other expense only from
            // the legacy split above. "X, Y, Z" gives a header "Attendees (3)" and three value
            // labels.
            if (businessAttendees != null)
            {
                var attendees = businessAttendees.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                var attendeesStackLayout = new StackLayout
                {
                    Style = stackLayoutStyle,
                    Children = { new ExtendedLabel { Text = $"Attendees ({attendees.Length})", FontAttributes = FontAttributes.Bold } }
                };
                foreach (var attendee in attendees)
                {
                    attendeesStackLayout.Children.Add(new Label { Text = attendee, FontSize = _valueFontSize });
                }
                // Each row is appended before its child is placed, so RowDefinitions.Count - 1
                // indexes the row just added; a separator row follows in the same way.
                ExpenseTypeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                ExpenseTypeGrid.Children.Add(attendeesStackLayout, 0, ExpenseTypeGrid.RowDefinitions.Count - 1);

                ExpenseTypeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                ExpenseTypeGrid.Children.Add(new BoxView { Style = boxViewStyle }, 0, ExpenseTypeGrid.RowDefinitions.Count - 1);
            }

            if (!string.IsNullOrEmpty(comments))
            {
                ExpenseTypeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                ExpenseTypeGrid.Children.Add(CreateSimpleLabelStack("Comments", comments), 0, ExpenseTypeGrid.RowDefinitions.Count - 1);

                ExpenseTypeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                ExpenseTypeGrid.Children.Add(new BoxView { Style = boxViewStyle }, 0, ExpenseTypeGrid.RowDefinitions.Count - 1);
            }

            // These lists must exist before CreateFileStacks runs, because it appends placeholder
            // tiles to them.
            if (isBusiness)
            {
                _businessImages = new List<Image>();
                _businessPreapprovalImages = new List<Image>();
                _businessDocs = new List<Image>();
            }
            else
            {
                _otherImages = new List<Image>();
                _otherDocs = new List<Image>();
            }
            // Each call returns rows of up to three tiles, or an empty list when the URI string is
            // null or empty.
            var receiptFileStacks = CreateFileStacks(receiptUris, expenseClaimNumber, mealType, isBusiness ? DocumentTypes.Types.BusinessReceipt : DocumentTypes.Types.OtherExpenseReceipt, serviceId);
            var attachedDocStacks = CreateFileStacks(attachedDocUri, expenseClaimNumber, mealType, isBusiness ? DocumentTypes.Types.BusinessDoc : DocumentTypes.Types.OtherExpenseDoc, serviceId);
            // Left null for other expenses, which never get a pre-approval section.
            List<StackLayout> preApprovalStacks = null;
            if (isBusiness)
            {
                preApprovalStacks = CreateFileStacks(preapprovalUris, expenseClaimNumber, mealType, DocumentTypes.Types.BusinessPreApprovalImage, serviceId);
            }

            var saveAndShareView = new StackLayout
            {
                Style = stackLayoutStyle
            };

            var hasReceiptFiles = receiptFileStacks.IsNotNullOrEmpty();
            var hasPreApprovalFiles = preApprovalStacks.IsNotNullOrEmpty();
            var hasAttachedDocFiles = attachedDocStacks.IsNotNullOrEmpty();

            // The download-all request asks for every file type of this one expense, identified by
            // its service id in either the business-meal or the other-expense id array.
            if (hasReceiptFiles || hasPreApprovalFiles || hasAttachedDocFiles)
            {
                var expenseFileRequestDto = new ExpenseFileRequestDto
                {
                    ExpenseNumber = expenseClaimNumber,
                    ExpenseType = mealType,
                    FileType = DocumentTypes.Types.All
                };
                
                if (isBusiness)
                {
                    expenseFileRequestDto.BusinessMealExpenseIds = new[] { serviceId };
                }
                else
                {
                    expenseFileRequestDto.OtherExpenseIds = new[] { serviceId };
                }
                
                // The button text binds to the view model's DownloadAllButtonText, so starting or
                // cancelling a download can change its label.
                saveAndShareView.Children.Add(CreateDownloadAllButton(expenseFileRequestDto, "DownloadAllButtonText"));
            }

            if (hasReceiptFiles)
            {
                var expenseFileRequestDto = new ExpenseFileRequestDto
                {
                    ExpenseNumber = expenseClaimNumber,
                    ExpenseType = mealType
                };

                if (isBusiness)
                {
                    expenseFileRequestDto.BusinessMealExpenseIds = new[] { serviceId };
                    expenseFileRequestDto.FileType = DocumentTypes.Types.BusinessReceipt;
                }
                else
                {
                    expenseFileRequestDto.OtherExpenseIds = new[] { serviceId };
                    expenseFileRequestDto.FileType = DocumentTypes.Types.OtherExpenseReceipt;
                }

                foreach (var fileStacks in receiptFileStacks)
                {
                    saveAndShareView.Children.Add(fileStacks);
                }

                // Registers the placeholder list under the expense type so the download-all
                // callback can find and update these tiles; Dictionary.Add throws on a repeated
                // key, which the single call per page does not produce.
                _receiptImages.Add(mealType, isBusiness ? _businessImages : _otherImages);
            }

            if (hasPreApprovalFiles)
            {
                var expenseFileRequestDto = new ExpenseFileRequestDto
                {
                    ExpenseNumber = expenseClaimNumber,
                    ExpenseType = mealType,
                    FileType = DocumentTypes.Types.BusinessPreApprovalImage
                };

                if (isBusiness)
                {
                    expenseFileRequestDto.BusinessMealExpenseIds = new[] { serviceId };
                }
                else
                {
                    expenseFileRequestDto.OtherExpenseIds = new[] { serviceId };
                }
                
                foreach (var fileStacks in preApprovalStacks)
                {
                    saveAndShareView.Children.Add(fileStacks);
                }

                // Pre-approval placeholders are registered under the same expense type key for the
                // download-all callback.
                _preapprovalImages.Add(mealType, _businessPreapprovalImages);
            }

            if (hasAttachedDocFiles)
            {
                var expenseFileRequestDto = new ExpenseFileRequestDto
                {
                    ExpenseNumber = expenseClaimNumber,
                    ExpenseType = mealType
                };

                if (isBusiness)
                {
                    expenseFileRequestDto.BusinessMealExpenseIds = new[] { serviceId };
                    expenseFileRequestDto.FileType = DocumentTypes.Types.BusinessDoc;
                }
                else
                {
                    expenseFileRequestDto.OtherExpenseIds = new[] { serviceId };
                    expenseFileRequestDto.FileType = DocumentTypes.Types.OtherExpenseDoc;
                }

                foreach (var fileStacks in attachedDocStacks)
                {
                    saveAndShareView.Children.Add(fileStacks);
                }

                // Document placeholders are registered for the download-all callback, using the
                // list that matches the expense kind.
                _attachedDocs.Add(mealType, isBusiness ? _businessDocs : _otherDocs);
            }

            // The file section gets its own row only when at least one kind of file exists.
            if (hasReceiptFiles || hasPreApprovalFiles || hasAttachedDocFiles)
            {
                ExpenseTypeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                ExpenseTypeGrid.Children.Add(saveAndShareView, 0, ExpenseTypeGrid.RowDefinitions.Count - 1);
            }
        }

        /// <summary>
        /// Builds the body for a daily allowance: month and amount labels, local and away day
        /// counts, optional joined comments and a disabled calendar limited to the expense month
        /// with the claimed days highlighted.
        /// </summary>
        private void CreateDailyAllowanceExpenseControls(DateTime expenseMonthYear, List<DailyAllowanceExpenseDateDto> selectedDateDtos, decimal expenseAmount, List<CommentDto> comments)
        {
            ExpenseTypeLabel.Text = "Daily Expense Allowance";

            // With no selected dates the method stops after the title, leaving the date and amount
            // labels and the grid untouched.
            if (selectedDateDtos.IsNullOrEmpty())
                return;

            StartEndDateLabel.Text = expenseMonthYear.ToString("MMMM yyyy");
            ExpenseAmountLabel.Text = expenseAmount.ToString("C");

            var boxViewStyle = (Style)Resources["ExpenseTypePropSeparatorStyle"];
            // Phones show each count beside its label; larger screens stack them.
            var orientation = App.IsPhone ? StackOrientation.Horizontal : StackOrientation.Vertical;

            // Every date not marked Local counts as away: 7 dates with 2 local give Local Days 2
            // and Away Days 5.
            var locals = selectedDateDtos.Count(dt => dt.LocationType == DeaLocationType.Local);
            var aways = selectedDateDtos.Count - locals;
            var stackLayoutStyle = (Style)Resources["ExpenseTypeStackLayoutPropStyle"];

            ExpenseTypeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            ExpenseTypeGrid.Children.Add(new StackLayout
            {
                Spacing = App.IsPhone ? 3 : 8,
                Children =
                {
                    new StackLayout
                    {
                        Style = stackLayoutStyle,
                        Orientation = orientation,
                        Children =
                        {
                            new ExtendedLabel {Text = "Local Days", FontAttributes = FontAttributes.Bold},
                            new Label {Text = locals.ToString(), FontSize = _valueFontSize}
                        }
                    },
                    new StackLayout
                    {
                        Style = stackLayoutStyle,
                        Orientation = orientation,
                        Children =
                        {
                            new ExtendedLabel {Text = "Away Days", FontAttributes = FontAttributes.Bold},
                            new Label {Text = aways.ToString(), FontSize = _valueFontSize}
                        }
                    }
                }
            }, 0, ExpenseTypeGrid.RowDefinitions.Count - 1);

            if (comments.IsNotNullOrEmpty())
            {
                ExpenseTypeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                ExpenseTypeGrid.Children.Add(new BoxView { Style = boxViewStyle }, 0, ExpenseTypeGrid.RowDefinitions.Count - 1);

                ExpenseTypeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Comments are joined with single spaces and trimmed, so "Trip A" and "Trip B"
                // become "Trip A Trip B".
                var concatenatedComments = "";
                foreach (var comment in comments)
                {
                    concatenatedComments = concatenatedComments + comment.Comments + " ";
                }
                ExpenseTypeGrid.Children.Add(CreateSimpleLabelStack("Comments", concatenatedComments.Trim()), 0, ExpenseTypeGrid.RowDefinitions.Count - 1);
            }

            ExpenseTypeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            ExpenseTypeGrid.Children.Add(new BoxView { Style = boxViewStyle }, 0, ExpenseTypeGrid.RowDefinitions.Count - 1);

            ExpenseTypeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Min and max dates pin the calendar to the expense month, from the given date to the
            // last day of that month, and navigation and input are off so it only displays the
            // highlighted days.
            ExpenseTypeGrid.Children.Add(new CalendarView
            {
                Margin = new Thickness(0, 0, 0, 5),
                Style = (Style)Application.Current.Resources["ExpenseBaseCalendarStyle"],
                ShowNavigationArrows = false,
                IsEnabled = false,
                DisplayedMonth = expenseMonthYear,
                MinDate = expenseMonthYear,
                MaxDate = expenseMonthYear.LastDayOfMonth(),
                HighlightedDays = selectedDateDtos.Select(dt => dt.Date).ToList()
            }, 0, ExpenseTypeGrid.RowDefinitions.Count - 1);
        }

        /// <summary>
        /// Bold header above a value label in the shared property style; used for the comments
        /// rows.
        /// </summary>
        private StackLayout CreateSimpleLabelStack(string header, string body)
        {
            var simpleLabelStack = new StackLayout
            {
                Style = (Style)Resources["ExpenseTypeStackLayoutPropStyle"],
                Children =
                {
                    new ExtendedLabel {Text = header, FontAttributes = FontAttributes.Bold},
                    new Label {Text = body, FontSize = _valueFontSize}
                }
            };

            return simpleLabelStack;
        }

        /// <summary>
        /// The command toggles: a tap while a download runs cancels it, otherwise it prompts and
        /// downloads. Text and colours come from bindings so the view model can restyle the button
        /// during a download.
        /// </summary>
        private Button CreateDownloadAllButton(ExpenseFileRequestDto fileRequest, string downloadButtonBinding)
        {
            var saveAndShareButton = new Button
            {
                HorizontalOptions = LayoutOptions.Start,
                Style = (Style)Application.Current.Resources["BaseButtonStyle"],
                Command = new Command(async () => await DownloadAllExpenseTypeReceiptsAsync(fileRequest))
            };
            saveAndShareButton.SetBinding(Button.TextProperty, downloadButtonBinding);
            saveAndShareButton.SetBinding(Button.TextColorProperty, "DownloadButtonColor");
            saveAndShareButton.SetBinding(Button.BorderColorProperty, "DownloadButtonColor");

            return saveAndShareButton;
        }

        /// <summary>
        /// Turns a ", "-separated URI list into horizontal rows of up to three tiles, e.g. five
        /// URIs give rows of 3 and 2. A URI of "0" or one whose file is not found becomes a grey
        /// placeholder whose StyleId holds a download request; an existing file shows its image or
        /// a document icon and gets a Downloaded StyleId.
        /// </summary>
        private List<StackLayout> CreateFileStacks(string uris, string expenseClaimNumber, string expenseType, DocumentTypes.Types fileType, int serviceId)
        {
            var fileStacks = new List<StackLayout>();
            if (!string.IsNullOrEmpty(uris))
            {
                var fileUris = uris.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);

                var index = 0;
                foreach (var fileUri in fileUris)
                {
                    // A new row starts at index 0, 3, 6 and so on; the same index numbers the file
                    // within its type for the download request.
                    if (index % 3 == 0)
                        fileStacks.Add(new StackLayout { Orientation = StackOrientation.Horizontal });

                    var currentStack = fileStacks.Last();

                    var frameView = new ContentView
                    {
                        Padding = 1,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    
                    // The one-unit padding of this outer view shows the bound outline colour as a
                    // border around the tile.
                    frameView.SetBinding(BackgroundColorProperty, "ImageOutlineColor");

                    var frameContentView = new ContentView
                    {
                        IsClippedToBounds = true,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        Padding = App.IsAndroid ? 10 : 15
                    };

                    var isDoc = fileType == DocumentTypes.Types.BusinessDoc ||
                                fileType == DocumentTypes.Types.OtherExpenseDoc;
                    
                    // Input-transparent so taps reach the recognizer on the surrounding
                    // ContentView.
                    var fileStack = new Image
                    {
                        Aspect = isDoc ? Aspect.AspectFit : Aspect.AspectFill,
                        InputTransparent = true
                    };

                    // Placeholder path: the tile is also added to the matching working list so a
                    // later download-all response can fill it in.
                    if (fileUri == "0" || !_viewModel.DoesFileExist(fileUri))
                    {
                        frameContentView.BackgroundColor = ConstantColors.DisabledColor;
                        fileStack.Source = isDoc ? "document.png" : "camera.png";

                        var fileInfo = new ExpenseFileRequestDto
                        {
                            ExpenseNumber = expenseClaimNumber,
                            ExpenseType = expenseType,
                            FileType = fileType
                        };

                        // The file's position within its type goes into the request field for that
                        // type, so a single-file download asks for just this file.
                        switch (expenseType)
                        {
                            case "Business Meal":
                                fileInfo.BusinessMealExpenseIds = new[] { serviceId };
                                if (fileType == DocumentTypes.Types.BusinessPreApprovalImage)
                                {
                                    fileInfo.BusinessMealPreapprovalImageNumber = index;
                                    _businessPreapprovalImages.Add(fileStack);
                                }
                                else if (fileType == DocumentTypes.Types.BusinessDoc)
                                {
                                    fileInfo.BusinessMealAttachedDocNumber = index;
                                    _businessDocs.Add(fileStack);
                                }
                                else
                                {
                                    fileInfo.BusinessMealReceiptNumber = index;
                                    _businessImages.Add(fileStack);
                                }
                                break;

                            case "Other":
                                fileInfo.OtherExpenseIds = new[] { serviceId };
                                if (fileType == DocumentTypes.Types.OtherExpenseDoc)
                                {
                                    fileInfo.OtherAttachedDocNumber = index;
                                    _otherDocs.Add(fileStack);
                                }
                                else
                                {
                                    fileInfo.OtherReceiptNumber = index;
                                    _otherImages.Add(fileStack);
                                }
                                break;
                        }

                        // Serialized into the StyleId so the tap handler can rebuild the exact
                        // request.
                        fileStack.StyleId = string.Format(FileEmptyStateFormat, JsonConvert.SerializeObject(fileInfo));
                    }
                    else
                    {
                        // Documents keep a generic icon on white; images show the file itself edge
                        // to edge with no padding.
                        if (isDoc)
                        {
                            fileStack.Source = ImageSource.FromFile("document.png");
                            frameContentView.BackgroundColor = Color.White;
                        }
                        else
                        {
                            frameContentView.Padding = 0;
                            fileStack.Source = ImageSource.FromFile(_viewModel.ExternalDocumentStoragePathToFile(fileUri));
                            frameContentView.BackgroundColor = Color.Transparent;
                            frameContentView.SizeChanged += (sender, args) =>
                            {
                                // Width here is the page's width, so on a 400-wide page the image
                                // is 400 * 0.3 - 20 = 100 wide.
                                fileStack.WidthRequest = Width * 0.3 - 20; // 30% of the column width and subtract the padding values
                            };
                        }

                        // Records expense type, type name and URI so the tap handler can open or
                        // save the file without downloading it.
                        fileStack.StyleId = string.Format(FileDownloadStateFormat, expenseType, DocumentTypes.ToName(fileType), fileUri);
                    }

                    frameContentView.Content = fileStack;
                    // Every tile shares the single recognizer, whose handler is attached in
                    // OnAppearing.
                    frameContentView.GestureRecognizers.Add(_individualFileTapGestureRecognizer);
                    frameView.Content = frameContentView;

                    currentStack.Children.Add(frameView);
                    ++index;
                }
            }
            
            return fileStacks;
        }

        /// <summary>
        /// Download-all handler for the button. A tap while a download runs cancels it and restores
        /// the idle styling; otherwise, after confirmation, it requests the files and, through the
        /// stored callback, refreshes the placeholder tiles for the requested file type, or for all
        /// three kinds when FileType is All.
        /// </summary>
        private async Task DownloadAllExpenseTypeReceiptsAsync(ExpenseFileRequestDto fileRequest)
        {
            if (_viewModel.ImageDownloadIsInProgress)
            {
                _viewModel.CancelTasks();
                _viewModel.UserInitiatedCancel = true;

                _viewModel.ImageOutlineColor = Color.Black;
                _viewModel.DownloadAllButtonText = "Download All Files";
                _viewModel.DownloadButtonColor = ConstantColors.DalvinorBlueColor;
                    
                return;
            }

            var download = await DisplayAlert("File Download", "Do you want to download all " + fileRequest.ExpenseType + " Expense files?", "Yes", "No");
            
            if (download)
            {
                _fileDownloadedAction = response =>
                {
                    var expenseType = fileRequest.ExpenseType;
                    Dictionary<string, List<Image>> specifiedFileDictionary = null;
                    var isBusinessExpenseType = fileRequest.ExpenseType == "Business Meal";
                                
                    if (fileRequest.FileType == DocumentTypes.Types.All)
                    {
                        // Each dictionary holds at most the one expense type key, so a non-zero
                        // Count means the indexed key exists. Tiles are filled in list order, tile
                        // i reading entry i of the matching response list.
                        if (_preapprovalImages != null && _preapprovalImages.Count > 0)
                        {
                            for (int i = 0; i < _preapprovalImages[expenseType].Count; i++)
                            {
                                var image = _preapprovalImages[expenseType][i];
                                response.FileType = fileRequest.FileType;
                                AssignFileInfo(image, (ContentView)image.Parent, response, i, DocumentTypes.Types.BusinessPreApprovalImage);
                            }
                        }

                        if (_attachedDocs != null && _attachedDocs.Count > 0)
                        {
                            for (int i = 0; i < _attachedDocs[expenseType].Count; i++)
                            {
                                var image = _attachedDocs[expenseType][i];
                                response.FileType = fileRequest.FileType;
                                AssignFileInfo(image, (ContentView)image.Parent, response, i, isBusinessExpenseType ? DocumentTypes.Types.BusinessDoc : DocumentTypes.Types.OtherExpenseDoc);
                            }
                        }
                                    
                        if (_receiptImages != null && _receiptImages.Count > 0)
                        {
                            for (int i = 0; i < _receiptImages[expenseType].Count; i++)
                            {
                                var image = _receiptImages[expenseType][i];
                                response.FileType = fileRequest.FileType;
                                AssignFileInfo(image, (ContentView)image.Parent, response, i, isBusinessExpenseType ? DocumentTypes.Types.BusinessReceipt : DocumentTypes.Types.OtherExpenseReceipt);
                            }
                        }
                    }
                    else
                    {
                        // Pre-approvals are chosen only for business meals, document types select
                        // the attached docs, and any other type falls back to the receipts.
                        if (isBusinessExpenseType && fileRequest.FileType == DocumentTypes.Types.BusinessPreApprovalImage)
                        {
                            specifiedFileDictionary = _preapprovalImages;
                        }
                        else if (fileRequest.FileType == DocumentTypes.Types.BusinessDoc || fileRequest.FileType == DocumentTypes.Types.OtherExpenseDoc)
                        {
                            specifiedFileDictionary = _attachedDocs;
                        }
                        else
                        {
                            specifiedFileDictionary = _receiptImages;
                        }

                        if (specifiedFileDictionary != null && specifiedFileDictionary.Count > 0)
                        {
                            for (int i = 0; i < specifiedFileDictionary[expenseType].Count; i++)
                            {
                                var image = specifiedFileDictionary[expenseType][i];
                                response.FileType = fileRequest.FileType;
                                AssignFileInfo(image, (ContentView)image.Parent, response, i, response.FileType);
                            }
                        }
                    }
                };
            
                Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());
                // The indicator is shown before the request and dismissed after the result alert
                // on both success and failure.
                var successful = await _viewModel.GetExpenseTypeFileAsync(fileRequest, _fileDownloadedAction);

                if (successful)
                {
                    await _viewModel.AlertService.DisplayAlert("SUCCESS", "The " + fileRequest.ExpenseType + " Expense file(s) downloaded successfully.", "OK");
                }
                else
                {
                    await _viewModel.AlertService.DisplayAlert("ERROR", string.IsNullOrEmpty(_viewModel.ServiceErrors) ? "Retrieving the " + fileRequest.ExpenseType + " Expense file failed for unknown reasons." : _viewModel.ServiceErrors, "OK");
                }

                Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
            }
        }

        /// <summary>
        /// Updates one tile from a download response. The response list is chosen by expense type
        /// and file type; its entry at index becomes the tile's new Downloaded StyleId and, for
        /// images, its source. If that list is empty, the StyleId becomes null and an image tile's
        /// source is cleared.
        /// </summary>
        private void AssignFileInfo(Image image, ContentView frameInnerContentView, ExpenseFileRequestDto response, int index, DocumentTypes.Types fileType)
        {
            List<string> images = null;

            // An expense type other than these two leaves the list null, which the check below
            // handles like an empty list.
            switch (response.ExpenseType)
            {
                case "Business Meal":
                    if (fileType == DocumentTypes.Types.BusinessPreApprovalImage)
                    {
                        images = response.BusinessMealExpensePreapprovalImages;
                    }
                    else if (fileType == DocumentTypes.Types.BusinessReceipt)
                    {
                        images = response.BusinessMealExpenseImages;
                    }
                    else
                    {
                        images = response.BusinessMealExpenseAttachedDocs;
                    }
                    
                    break;

                case "Other":
                    if (fileType == DocumentTypes.Types.OtherExpenseReceipt)
                    {
                        images = response.OtherExpenseImages;
                    }
                    else
                    {
                        images = response.OtherExpenseAttachedDocs;
                    }
                    break;
            }

            ImageSource imageSource = null;
            string styleId = null;
            var isDoc = fileType == DocumentTypes.Types.BusinessDoc ||
                        fileType == DocumentTypes.Types.OtherExpenseDoc;
            
            if (images.IsNotNullOrEmpty())
            {
                imageSource = isDoc ? ImageSource.FromFile("document.png") : ImageSource.FromFile(_viewModel.ExternalDocumentStoragePathToFile(images[index]));
                styleId = string.Format(FileDownloadStateFormat, response.ExpenseType, DocumentTypes.ToName(fileType), images[index]);
            }

            // All view changes for the tile are applied on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                image.StyleId = styleId;

                // Document tiles keep their icon and only turn white; image tiles lose their
                // padding and show the downloaded file.
                if (isDoc)
                {
                    frameInnerContentView.BackgroundColor = Color.White;
                }
                else
                {
                    image.WidthRequest = Width * 0.3 - 20; // 30% of the column width and subtract the padding values
                    frameInnerContentView.BackgroundColor = Color.Transparent;
                    frameInnerContentView.Padding = 0;
                    image.Source = imageSource;
                    // Captured for the size handler, which recomputes the width from the page
                    // width on each resize.
                    var imageInstance = image;
                    frameInnerContentView.SizeChanged += (sender, args) =>
                    {
                        imageInstance.WidthRequest = Width * 0.3 - 20; // 30% of the column width and subtract the padding values
                    };
                }
                
                // Forces the tile to re-measure after its padding and source change.
                frameInnerContentView.ForceLayout();
            });
        }

        /// <summary>
        /// Stores, rather than runs, the modal factory; the tap handler invokes it right after. The
        /// modal title reads "{expense type} Expense {type name}".
        /// </summary>
        private void AssignReceiptViewerModalAction(string expenseType, string imageType, string imagePath)
        {
            CreateReceiptViewerModalAction = () => { CurrentCustomModalContentView = new ImageViewerModalView(expenseType + " Expense " + imageType, imagePath, Width, Height); };
        }
    }
}
