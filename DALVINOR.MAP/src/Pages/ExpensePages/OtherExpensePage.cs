/*
 * Handles the other-expense page as it leaves the screen and drives its popup and document-count
 * updates. It drops the page's MessagingCenter subscriptions, and if the expense has unsaved edits
 * it asks the user whether to save. Before saving it checks the start date for warnings, then
 * saves through SaveClaimErrorsOrNotAsync and reports the outcome; it may also push a fresh
 * OtherExpensePage. The small helpers show or dismiss the shared ActivityPopup, and some refresh
 * the receipt count first. OnAttachedDocsChosen reloads the stored expense after documents are
 * picked, and it and the save flow both read and update the state held in _viewModel.
 */
using System;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Services;
using DALVINOR.MAP.Views.ExpenseViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static DALVINOR.MAP.Data.Models.ExpenseModels.DocumentTypes;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OtherExpensePage : BaseCreateEditExpensePage
    {
        /// <summary>
        /// The method is async void, so the navigation that triggers it does not wait for the save
        /// prompts below to finish.
        /// </summary>
        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

            // While App.SkipPinCheck is set, the unsubscribing and the save prompt are both
            // skipped, and only the popup dismissal at the end runs.
            if (!App.SkipPinCheck)
            {
                // Each Unsubscribe is matched by sender type, argument type and message name, so
                // the pairs here must match the page's subscriptions exactly or the page keeps
                // receiving modal callbacks after it leaves.
                MessagingCenter.Unsubscribe<ExpenseGeneralModalView>(this,
                    "ExpenseGeneralModalCancel");
                MessagingCenter.Unsubscribe<ExpenseAttachedDocListModalView, Types>(this,
                    "ExpenseModalCancel");
                MessagingCenter.Unsubscribe<ExpenseAttachedDocListModalView, Types>(this,
                    "ExpenseModalItemSelected");
                MessagingCenter.Unsubscribe<ExpenseListModalView>(this,
                    "ExpenseModalCancel");
                MessagingCenter.Unsubscribe<ExpenseListModalView>(this,
                    "ExpenseModalItemSelected");
                MessagingCenter.Unsubscribe<CalendarModalView>(this,
                    "ExpenseCalendarModalCancel");
                MessagingCenter.Unsubscribe<CalendarModalView>(this,
                    "ExpenseCalendarModalDateSelected");

                // If the attached-document chooser was opened, the expense is saved here first,
                // whatever the result of that save.
                if (App.AttachedDocChoosePageOpened)
                    await SaveClaimErrorsOrNotAsync();

                // SaveInProgress stops the prompt from appearing while a save started elsewhere is
                // still running.
                if (_viewModel.ExpenseIsEdited && !SaveInProgress)
                {
                    // A logged-out user gets no prompt, and the edits are saved silently in the
                    // else branch.
                    if (App.LoggedIn)
                    {
                        var result = await Application.Current.MainPage.DisplayAlert("ALERT",
                            "You did not save your expense. Would you like to save it now?", "Yes", "No");

                        if (result)
                        {
                            // The && chain stops early, so admins and expenses with a null or
                            // minimum StartDate skip the date check. On a Warn result,
                            // DisplayAlert returns false for "To Other Expense Entry", and that
                            // choice saves and reopens the entry. "Continue To Save" instead falls
                            // through to the normal save below.
                            if (!_viewModel.IsAdmin && _viewModel.StartDate != null &&
                            _viewModel.StartDate > DateTime.MinValue &&
                            _viewModel.DateValidationHelper.ValidateDateWarnings(_viewModel.StartDate.Value.Date)
                            is {Result: ValidationResultsEnum.Warn} ret &&
                            !await DisplayAlert("WARNING", ret.SuggestedMessage, "Continue To Save",
                                    "To Other Expense Entry"))
                            {
                                await  SaveClaimErrorsOrNotAsync();

                               
                                // This uses SavedOtherExpense with the null-forgiving operator, so
                                // it relies on the save above having set it. The page is reopened
                                // with the final argument true.
                                await App.AppNavPage.Navigation.PushAsync(new OtherExpensePage(_viewModel.SavedOtherExpense!.ExpenseClaimId, _viewModel.SavedOtherExpense.StartDate,  _viewModel.SavedOtherExpense, true));
                                // Returning here skips the popup dismissal at the end of the
                                // method.
                                return;
                            }

                            // A true result means the save found no errors. A false result means
                            // the expense was saved but errors were found, as the alert below
                            // reports.
                            var saveSuccess = await SaveClaimErrorsOrNotAsync();
                            if (saveSuccess)
                            {
                                // The claim list is told to refresh in both branches, because the
                                // expense is stored either way.
                                MessagingCenter.Send("something", "ExpenseClaimPageRefreshCollection");
                                App.SuccessToastConfig.Message = "The expense has been saved successfully.";
                                UserDialogsInstance.Instance.Toast(App.SuccessToastConfig);
                            }
                            else
                            {
                                MessagingCenter.Send("something", "ExpenseClaimPageRefreshCollection");
                                // "To Other Expense Entry" is the accept button, so result2 is
                                // true only when the user wants to go back and fix the errors.
                                var result2 = await Application.Current.MainPage.DisplayAlert("ERROR",
                                    "The expense has been saved, but errors were detected. Please fix the errors before trying to submit this Expense Claim.",
                                    "To Other Expense Entry", "OK");


                                if (result2)
                                {
                                    // A 200 ms pause comes before the push, after the alert has
                                    // closed.
                                    await Task.Delay(200);
                                    await App.AppNavPage.PushAsync(new OtherExpensePage(_viewModel.SavedOtherExpense!.ExpenseClaimId,_viewModel.SavedOtherExpense.StartDate,_viewModel.SavedOtherExpense, false));
                                }

                            }
                        }
                    }
                    else
                    {
                        await SaveClaimErrorsOrNotAsync();
                    }
                }
            }

            // The dismissal is queued on the main thread, since this code may resume off it after
            // the awaits above.
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
        }

        #region Declarations        

        /// <summary>
        /// All the Show and Hide helpers call the same ActivityPopup methods; they differ only in
        /// name, plus a count refresh in some.
        /// </summary>
        private void ShowBusyIndicator()
        {
            ActivityPopup.ShowIndicatorPopup();
        }
        private void HideBusyIndicator()
        {
            ActivityPopup.DismissPopup();
        }

        private void HideOnModalCancel()
        {
            ActivityPopup.DismissPopup();
        }

        private void HideOnModalItemSelected()
        {
            ActivityPopup.DismissPopup();
        }

        private void HideOnCalendarClosed()
        {
            ActivityPopup.DismissPopup();
        }

        private void ShowCustomModal()
        {
            // The popup covers the page from (0,0) at the page's current Width and Height. These
            // are taken as constants, so a later resize does not change the popup.
            ActivityPopup.ShowCustomPopup(CurrentCustomModalContentView, Constraint.Constant(0d),
                Constraint.Constant(0d), Constraint.Constant(Width), Constraint.Constant(Height));
        }

        private void ShowBusyIndicatorForReceipt()
        {
            ActivityPopup.ShowIndicatorPopup();
        }

        private void HideBusyIndicatorForReceipt()
        {
            ActivityPopup.DismissPopup();
        }

        private void RefreshReceiptCountAndHide()
        {
            // The receipt count is refreshed before the indicator is dismissed, so the updated
            // count is already shown when the popup closes.
            _viewModel.RefreshDocumentCount(Types.OtherExpenseReceipt);
            ActivityPopup.DismissPopup();
        }

        private void ShowBusyIndicatorForGallery()
        {
            ActivityPopup.ShowIndicatorPopup();
        }

        private void HideBusyIndicatorForGallery()
        {
            ActivityPopup.DismissPopup();
        }

        private void RefreshGalleryReceiptCountAndHide()
        {
            _viewModel.RefreshDocumentCount(Types.OtherExpenseReceipt);
            ActivityPopup.DismissPopup();
        }

        private void ShowCustomModalForReceipt()
        {
            ActivityPopup.ShowCustomPopup(CurrentCustomModalContentView, Constraint.Constant(0d),
                Constraint.Constant(0d), Constraint.Constant(Width), Constraint.Constant(Height));
        }

        private void ShowBusyIndicatorForDocuments()
        {
            ActivityPopup.ShowIndicatorPopup();
        }

        private void RefreshDocumentReceiptCountAndHide()
        {
            _viewModel.RefreshDocumentCount(Types.OtherExpenseReceipt);
            ActivityPopup.DismissPopup();
        }

        /// <summary>
        /// The saved expense's Id is used first, falling back to the current expense's Id. Nothing
        /// happens when neither expense exists.
        /// </summary>
        private async void OnAttachedDocsChosen(AttachedDocChooserPageViewModel view, Types type)
        {
            if (_viewModel.SavedOtherExpense != null || _viewModel.CurrentOtherExpense != null)
            {
                var document = await App.OtherExpenseRepo.GetAsync(_viewModel.SavedOtherExpense?.Id ?? _viewModel.CurrentOtherExpense!.Id);

                // Only OtherExpenseDoc picks are handled, and any other document type is ignored.
                if (document != null && type == Types.OtherExpenseDoc)
                {
                    // The document URIs are loaded before the count is refreshed, so the count
                    // reflects the newly loaded documents.
                    _viewModel.InitExistingDocs(type, document.AttachedDocUris);
                    _viewModel.RefreshDocumentCount(type);
                }
            }
        }
        #endregion
    }
}
