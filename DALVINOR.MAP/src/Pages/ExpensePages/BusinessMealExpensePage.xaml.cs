/*
 * Drives the create/edit screen for a business meal expense, with a BusinessMealExpenseViewModel
 * as both binding context and the store every handler reads and writes. The constructor adds a
 * Save toolbar command that runs a chain of checks: field validation, claim-period date, date
 * warnings, then the meal cap. It then saves through the view model and pops the page. It also
 * subscribes to a refresh message that reloads business documents from the repository. Attendee,
 * date and document handlers change view model state and open modals whose content comes from
 * actions set in AssignModalActions and shown through ActivityPopup. SaveInProgress guards against
 * overlapping saves, and _uploadingDocIsInProgress guards against overlapping document taps.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using DALVINOR.MAP.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using static DALVINOR.MAP.Data.Models.ExpenseModels.DocumentTypes;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    public partial class BusinessMealExpensePage : BaseCreateEditExpensePage
    {
        /// <summary>
        /// Created once in the constructor and also set as BindingContext, so XAML bindings and the
        /// code-behind share the same state.
        /// </summary>
        readonly BusinessMealExpenseViewModel _viewModel;
        /// <summary>
        /// Holds the text of the last picked meal category; it changes only when the picker has a
        /// real selection that differs from it.
        /// </summary>
        string _selectedMealCategory;
        /// <summary>
        /// Set to true by AttachedDocOptionAsync, and reset to false by the tap handlers once their
        /// awaited option call finishes; a tap that arrives while it is true is ignored.
        /// </summary>
        bool _uploadingDocIsInProgress;

        public BusinessMealExpensePage(int expenseClaimId = 0,
                                       DateTime? startDate = null,
                                       BusinessMealExpenseDto currentBusinessMealExpense = null,
                                       bool expenseIsEdited = false)
        {
            SaveInProgress = false;
            // The view model is assigned before InitializeComponent so XAML bindings resolve
            // against it as soon as the controls are built.
            BindingContext = _viewModel = new BusinessMealExpenseViewModel(expenseClaimId, startDate, currentBusinessMealExpense);
            InitializeComponent();
            // ActivityPopup exists only after InitializeComponent, so handing it to the base page
            // has to come after that call.
            ActivityPopupItem = ActivityPopup;
            // The modal factories are only stored here; Width and Height are read when each action
            // runs, not at construction time.
            AssignModalActions();

            // Unsubscribing this page first keeps at most one handler for the message per page
            // instance.
            MessagingCenter.Unsubscribe<AttachedDocChooserPageViewModel, Types>(this, "AttachedDocumentRefresh");
            MessagingCenter.Subscribe<AttachedDocChooserPageViewModel, Types>(this, "AttachedDocumentRefresh",
                                                                async (view, type) =>
                                                                {
                                                                    // A refresh is possible only once an expense exists;
                                                                    // one saved during this visit wins over the one
                                                                    // passed in, through the ?? below.
                                                                    if (_viewModel.SavedBusinessMealExpense is not null || _viewModel.CurrentBusinessMealExpense is not null)
                                                                    {
                                                                        // Re-reads the expense from the repository so the
                                                                        // document list reflects URIs stored after any save,
                                                                        // not the copy held by the view model.
                                                                        var expense = await App.BusinessMealExpenseRepo.GetAsync((_viewModel.SavedBusinessMealExpense ?? _viewModel.CurrentBusinessMealExpense).Id);
                                                                        if (expense is not null)
                                                                        {
                                                                            // Only BusinessDoc refreshes are applied; a message
                                                                            // carrying any other document type is ignored.
                                                                            if (type is Types.BusinessDoc)
                                                                            {
                                                                                _viewModel.InitExistingDocs(type, expense.AttachedDocUris);

                                                                                _viewModel.RefreshDocumentCount(type);
                                                                            }
                                                                        }
                                                                    }
                                                                });

            ToolbarItems.Add(new ToolbarItem
            {
                Text = "Save",
                Command = new Command(async () =>
                {
                    // A second tap while a save chain is still running only shows this alert and
                    // leaves the running save alone.
                    if (SaveInProgress)
                    {
                        await DisplayAlert("ALERT", "The information is already in the process of " +
                                           "being validated and saved.", "OK");
                        return;
                    }

                    // Popup work is sent to the main thread because the command body resumes after
                    // awaits.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ActivityPopup.ShowIndicatorPopup();
                    });

                    SaveInProgress = true;

                    // Text left in the attendee box is offered for adding. With a null sender the
                    // handler skips all focus calls, and because it returns void the save steps
                    // below do not wait for any alert it shows.
                    if (!string.IsNullOrEmpty(_viewModel.AttendeeEntry))
                    {
                        if (await DisplayAlert("WARNING", $"It looks like you did not add {_viewModel.AttendeeEntry} to the Attendee list, would you like to?", "Yes", "No"))
                        {
                            OnSaveAttendeeTapped(null, null);
                        }
                    }
                    // When validation fails, the else branch shows the errors and then still saves
                    // the expense, with HasValidationErrors set.
                    if (_viewModel.CanSaveBusinessMealExpense())
                    {
                        // A date outside the claim period does not block saving; it only keeps the
                        // page open after the save so the date can be corrected.
                        bool canExitPage = true;

                        //Checking if date chosen within expenseclaim period
                        if (!await ExpenseHelpers.IsDateInPeriodAsync(_viewModel.ExpenseClaimId, _viewModel.Date.Value))
                        {
                            await DisplayAlert("ALERT", $"The {"Business Meal Date"} is not within the Expense Claim's Period Start and End Date Range.", "OK");
                            canExitPage = false;
                        }

                        // Validation has passed at this point, so the flag is cleared before the
                        // record is saved.
                        _viewModel.HasValidationErrors = false;

                        // Admin users skip the date-warning prompt entirely.
                        if (!_viewModel.IsAdmin)
                        {
                            var results = _viewModel.DateValidationHelper.ValidateDateWarnings(_viewModel.Date.Value.Date);
                            // Only a Warn result followed by Cancel stops the save; Continue or
                            // any other result goes on to the cap check.
                            if (results.Result == ValidationResultsEnum.Warn && !await DisplayAlert("WARNING", results.SuggestedMessage, "Continue", "Cancel"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ActivityPopup.DismissPopup();
                                });
                                SaveInProgress = false;
                                return;
                            }
                        }

                        // A null or empty string means the cap check raised nothing; a message is
                        // shown and the user can still continue past it.
                        var canContinueBusinessMealCap = await _viewModel.CheckBusinessMealCapAsync();
                        if (!string.IsNullOrEmpty(canContinueBusinessMealCap) && !await DisplayAlert("WARNING", canContinueBusinessMealCap, "Continue", "Cancel"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ActivityPopup.DismissPopup();
                            });
                            // Each early return has to dismiss the popup and clear SaveInProgress,
                            // or the page would stay blocked behind the busy indicator.
                            SaveInProgress = false;
                            return;
                        }

                        await _viewModel.SaveBusinessMealExpenseAsync();
                        SaveInProgress = false;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ActivityPopup.DismissPopup();
                        });

                        App.SuccessToastConfig.Message = "The expense has been saved successfully.";
                        UserDialogsInstance.Instance.Toast(App.SuccessToastConfig);

                        // The success toast shows even when the date fell outside the period; only
                        // navigation back is held off in that case.
                        if (canExitPage)
                        {
                            await Navigation.PopAsync();
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ActivityPopup.DismissPopup();
                        });

                        await DisplayAlert("ERROR", _viewModel.ValidationErrors, "OK");

                        // Persists the invalid expense with its error flag so the errors stay on
                        // record; the return value is not used here.
                        await SaveClaimErrorsOrNotAsync();
                        SaveInProgress = false;
                    }
                })
            });

            _viewModel.ExpenseIsEdited = expenseIsEdited;
        }

        void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            // Sizes the attendee entry from the page width; for example, a 500-unit-wide page
            // gives 300.
            _viewModel.AttendeeEntryWidthHeightValue = Width * 0.6d;
        }

        async void OnImageTapped(object sender, EventArgs e)
        {
            // Ignores the tap while a document option is still in progress.
            if (_uploadingDocIsInProgress is not true)
            {
                await PhotoButtonOptionAsync(DocumentTypes.Types.BusinessReceipt, null);
                _uploadingDocIsInProgress = false;
            }
        }

        async void OnAttachDocTapped(object sender, EventArgs e)
        {
            // Saves the current state first, flagging errors if invalid, before showing the
            // attach-document instructions.
            await SaveClaimErrorsOrNotAsync();

            CreateAttachDocInstructionModalAction?.Invoke();

            Device.BeginInvokeOnMainThread(() =>
            {
                // The popup spans the whole page, from origin 0,0 to Width by Height.
                ActivityPopup.ShowCustomPopup(CurrentCustomModalContentView, Constraint.Constant(0.0), Constraint.Constant(0.0), Constraint.Constant(Width), Constraint.Constant(Height));
            });

            // Records which modal is showing so the base page can tell what is open.
            VisibleModalViewType = ModalViewType.AttachDocInstructions;
        }

        async void OnViewAttachedDocTapped(object sender, EventArgs e)
        {
            if (_uploadingDocIsInProgress is not true)
            {
                await AttachedDocOptionAsync();
                _uploadingDocIsInProgress = false;
            }
        }

        async void OnPreapprovalImageTapped(object sender, EventArgs e)
        {
            if (_uploadingDocIsInProgress is not true)
            {
                await PhotoButtonOptionAsync(DocumentTypes.Types.BusinessPreApprovalImage, null);
                _uploadingDocIsInProgress = false;
            }
        }

        void OnDeleteAttendeeTapped(object sender, EventArgs e)
        {
            // The sender is expected to be a context MenuItem whose binding context is the
            // attendee string; an empty value does nothing.
            var selectedAttendee = (sender as MenuItem).BindingContext as string;
            if (string.IsNullOrEmpty(selectedAttendee))
            {
                return;
            }
            // Removes the first matching entry; the label then reads "Attendees" at zero and, for
            // example, "Attendees (2)" at two.
            _viewModel.Attendees.Remove(selectedAttendee);
            _viewModel.ExpenseIsEdited = true;
            // Update count of attendees
            _viewModel.AttendeeLabel = _viewModel.Attendees.Count < 1
                                      ? "Attendees"
                                      : $"Attendees ({_viewModel.Attendees.Count})";
        }

        async void OnSaveAttendeeTapped(object sender, EventArgs e)
        {
            // Apostrophes, hyphens and periods are stripped before the blank check, so an entry
            // such as "-." is silently ignored.
            if (!string.IsNullOrWhiteSpace(_viewModel.AttendeeEntry.Replace("'", string.Empty).Replace("-", string.Empty).Replace(".", string.Empty)))
            {
                Entry attendeeEntry = sender as Entry;

                // Validate Attendee Entry as Employee Number or Name
                if (_viewModel.AttendeeEntry.ToCharArray().Any(char.IsNumber))
                {
                    // Any digit marks the entry as an employee number, which must be exactly 6
                    // letters or digits. For example, "AB1234" passes, while "12345" or "AB-123"
                    // fails.
                    if (!((_viewModel.AttendeeEntry.Length == 6) && _viewModel.AttendeeEntry.ToCharArray().All((character) => char.IsNumber(character) || char.IsLetter(character))))
                    {
                        // Focus is dropped before the alert and restored after it, so the user can
                        // retype at once.
                        if (attendeeEntry != null && attendeeEntry.IsFocused)
                        {
                            attendeeEntry.Unfocus();
                        }
                        await DisplayAlert("ERROR", "Your Attendee's employee number can only contain 6 characters of letters and number.", "OK");
                        attendeeEntry?.Focus();
                        return;
                    }
                    else if (_viewModel.Attendees.Contains(_viewModel.AttendeeEntry))
                    {
                        // Duplicates are rejected only for employee numbers; the same name can be
                        // added more than once.
                        await DisplayAlert("ERROR", "Your Attendee's employee number is a duplicate.", "OK");
                        attendeeEntry?.Focus();
                        return;
                    }
                }
                else if (!(_viewModel.AttendeeEntry.Replace(" ", string.Empty).ToCharArray().All((character) => character == ' ' || character == '\'' || character == '-' || character == '.' || char.IsLetter(character))))
                {
                    // Name entries have their spaces removed first, and every remaining character
                    // must be a letter, apostrophe, hyphen or period. For example, "Mary-Ann
                    // O'Neil" passes and "J_Smith" fails.
                    if (attendeeEntry != null && attendeeEntry.IsFocused)
                    {
                        attendeeEntry.Unfocus();
                    }
                    await DisplayAlert("ERROR", "Your Attendee's name can only contain letters, spaces, hyphens, periods, and apostrophes.", "OK");
                    attendeeEntry?.Focus();
                    return;
                }

                // Add it to our list, and get rid of placeholder
                _viewModel.ExpenseIsEdited = true;
                // Trims leading and trailing spaces and commas from the stored value; the space
                // appears twice in the array.
                _viewModel.Attendees.Add(_viewModel.AttendeeEntry.Trim(new char[] { ' ', ',', ' ' }));
                // Clearing the entry also stops the Save command from asking about unadded text.
                _viewModel.AttendeeEntry = string.Empty;
                // Update our label to show count
                _viewModel.AttendeeLabel = $"Attendees ({_viewModel.Attendees.Count})";

                // Focus is returned to the entry only after the first attendee is added and only
                // if it is not already focused.
                if (attendeeEntry != null && _viewModel.Attendees.Count is < 2 && !attendeeEntry.IsFocused)
                {
                    attendeeEntry.Focus();
                }
            }
        }

        void OnSelectDateTapped(object sender, EventArgs e)
        {
            // The calendar modal is built from the view model's current Date and MaximumDate at
            // the moment of the tap.
            CreateCalendarModalAction?.Invoke();
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.ShowCustomPopup(CurrentCustomModalContentView, Constraint.Constant(0.0), Constraint.Constant(0.0), Constraint.Constant(Width), Constraint.Constant(Height));
            });
            VisibleModalViewType = ModalViewType.Calendar;
        }

        void OnMealCategoryPickerChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            // SelectedIndex is -1 when nothing is selected; that case and reselecting the current
            // value both return early.
            if (picker.SelectedIndex < 0 || _selectedMealCategory == picker.Items[picker.SelectedIndex])
            {
                return;
            }
            _selectedMealCategory = picker.Items[picker.SelectedIndex];
        }

        /// <summary>
        /// Saves whatever state is present and returns whether it passed validation, with IsBusy
        /// and SaveInProgress held true for the duration.
        /// </summary>
        async Task<bool> SaveClaimErrorsOrNotAsync()
        {
            IsBusy = true;
            SaveInProgress = true;
            // saving claim to display errors
            var canSave = _viewModel.CanSaveBusinessMealExpense();
            _viewModel.HasValidationErrors = !canSave;
            await _viewModel.SaveBusinessMealExpenseAsync();
            SaveInProgress = false;
            IsBusy = false;
            return canSave;
        }

        async Task AttachedDocOptionAsync(ListViewDocument doc = null)
        {
            // Set here and left set on every path, including the early returns; the calling tap
            // handler clears it.
            _uploadingDocIsInProgress = true;

            string choice;
            // With no document, the sheet offers actions on the whole list; with a document, it
            // offers actions on that one item.
            if (doc == null)
            {
                choice = await DisplayActionSheet("View Attached PDF(s)", "Cancel", "Delete All", "View All");
            }
            else
            {
                choice = await DisplayActionSheet("View Attached PDF(s)", "Cancel", "Delete PDF", "Open with...");
            }

            await Task.Delay(200);

            bool grantedStoragePermission = false;

            switch (choice)
            {
                case "View All":
                    // The list modal receives the view model's document and URI collections for
                    // BusinessDoc.
                    CreateReceiptListModalAction?.Invoke(DocumentTypes.Types.BusinessDoc);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ActivityPopup.ShowCustomPopup(CurrentCustomModalContentView, Constraint.Constant(0.0), Constraint.Constant(0.0), Constraint.Constant(Width), Constraint.Constant(Height));
                    });
                    VisibleModalViewType = ModalViewType.BusinessDocList;
                    break;
                case "Delete All":
                    if (await DisplayAlert("INFO", "Are you sure?", "Continue", "Cancel"))
                    {
                        try
                        {
                            // Any exception from the permission check is swallowed and leaves the
                            // flag false, so deletion is abandoned.
                            grantedStoragePermission = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>();
                        }
                        catch (Exception)
                        {
                        }

                        if (!grantedStoragePermission)
                        {
                            return;
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ActivityPopup.ShowIndicatorPopup();
                        });

                        if (_viewModel.Docs.IsNotNullOrEmpty())
                        {
                            // Looping over a ToList copy means changes RemoveDocument makes to
                            // Docs cannot break the enumeration.
                            foreach (var document in _viewModel.Docs.ToList())
                            {
                                _viewModel.RemoveDocument(Types.BusinessDoc, document);
                            }
                        }

                        // The count refresh and popup dismissal run together on the main thread
                        // after all removals.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _viewModel.RefreshDocumentCount(Types.BusinessDoc);
                            ActivityPopup.DismissPopup();
                        });
                        _viewModel.ExpenseIsEdited = true;
                    }
                    break;
                case "Delete PDF":
                    if (await DisplayAlert("INFO", "Are you sure?", "Continue", "Cancel"))
                    {
                        try
                        {
                            grantedStoragePermission = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>();
                        }
                        catch (Exception)
                        {
                        }

                        if (!grantedStoragePermission)
                        {
                            return;
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ActivityPopup.ShowIndicatorPopup();
                        });
                        _viewModel.RemoveDocument(Types.BusinessDoc, doc);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _viewModel.RefreshDocumentCount(Types.BusinessDoc);
                            ActivityPopup.DismissPopup();
                        });
                        _viewModel.ExpenseIsEdited = true;
                    }
                    break;
                case "Open with...":
                    // Opening goes through the view model for the chosen BusinessDoc entry.
                    await _viewModel.OpenDocumentAsync(Types.BusinessDoc, doc);
                    break;
                // Cancel, and any other result, does nothing.
                case "Cancel":
                default:
                    break;
            }
        }

        void AssignModalActions()
        {
            CreateHelpModalAction = () =>
            {
                // The help modal is square: 80% of the width on phones and 50% otherwise, so a
                // 400-wide phone gets 320 by 320.
                CurrentCustomModalContentView = new Views.ExpenseViews.ExpenseGeneralModalView((App.IsPhone ? Width * 0.80d : Width * 0.50d), (App.IsPhone ? Width * 0.80d : Width * 0.50d), HelpStackLayout);
            };
            CreateReceiptListModalAction = (DocumentTypes.Types docType) =>
            {
                CurrentCustomModalContentView = new Views.ExpenseViews.ExpenseAttachedDocListModalView(docType, (App.IsPhone ? Width * 0.80d : Width * 0.50d), (App.IsPhone ? Width * 0.80d : Width * 0.50d), _viewModel.GetDocCollection(docType), _viewModel.GetUriCollection(docType));
            };
            CreateCalendarModalAction = () =>
            {
                // The calendar modal gets the full page size plus the current date limits.
                CurrentCustomModalContentView = new Views.ExpenseViews.CalendarModalView(Width, Height, _viewModel.MaximumDate, _viewModel.Date);
            };
            CreateAttachDocInstructionModalAction = () =>
            {
                // Unlike the help modal, the instruction modal's second dimension comes from
                // Height, as 80% on phones and 50% otherwise.
                CurrentCustomModalContentView = new Views.ExpenseViews.ExpenseGeneralModalView((App.IsPhone ? Width * 0.80d : Width * 0.50d), (App.IsPhone ? Height * 0.80d : Height * 0.50d), AttachedDocStackLayout);
            };
        }

        /// <summary>
        /// Only stores the viewer factory. A BusinessReceipt type gives a "Receipt" title, and any
        /// other type gives "Pre-Approval Image", such as "Business Meal Expense Receipt taken on "
        /// followed by the supplied time text.
        /// </summary>
        void AssignReceiptViewerModalAction(DocumentTypes.Types docType, string receiptViewerDateTime, string imagePath)
        {
            CreateReceiptViewerModalAction = () =>
            {
                CurrentCustomModalContentView = new Views.ExpenseViews.ImageViewerModalView("Business Meal Expense " + (docType is DocumentTypes.Types.BusinessReceipt ? "Receipt" : "Pre-Approval Image") +
                                                                                            " taken on " + receiptViewerDateTime, imagePath, Width, Height);
            };
        }
    }
}
