/*
 * Partial of the expense claim page that reacts to its modal views closing and to submission
 * progress, writing the user's choices back into the shared _viewModel and _profile. Every
 * dismissal handler ends the same way: it closes the activity popup on the main thread and sets
 * VisibleModalViewType to None, so the page treats no modal as open. The cost-center handler picks
 * one selection by precedence and clears the names of the others. For one special cost center it
 * may delete the claim's business-meal expenses after a confirmation. The date handler uses
 * _selectedDateType to decide which end of the expense period to change.
 */
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using DALVINOR.MAP.Framework;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Helpers.Controls;
using DALVINOR.MAP.Views;
using DALVINOR.MAP.Views.ExpenseViews;
using Microsoft.AppCenter.Crashes;
using System;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    public partial class ExpenseClaimPage : BaseCreateEditExpensePage
    {
        /// <summary>
        /// The string argument is ignored. Collections are reloaded before the save so the claim is
        /// saved from current data, and HasExpenseTypes then runs on that refreshed state; when it
        /// returns true the view model is told the submission failed.
        /// </summary>
        private async void HandleOnSubmissionProgessChanged(string pointlessString)
        {
            await _viewModel.RefreshObjectCollectionsAsync(true);
            await _viewModel.SaveExpenseClaimAsync();       
            if (_viewModel.HasExpenseTypes())
                _viewModel.OnClaimSubmissionProgressed(Outcomes.Failure);
            // Rebinds the button text to the SubmitClaimButtonText property of the binding
            // context, replacing any binding or text set on TextProperty before.
            SubmitClaimButton.SetBinding(Button.TextProperty, "SubmitClaimButtonText");
        }
        #region "Eventhandler Methods"
        private void HandleOnExpenseGeneralModalViewDismissed(ExpenseGeneralModalView expenseGeneralModalView)
        {
            // Queued through the dispatcher so the popup change runs on the main thread whatever
            // thread raised the event; the view passed in is not read.
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
            VisibleModalViewType = ModalViewType.None;
        }
        private void HandleOnExpenseListModalViewDismissed(ExpenseListModalView expenseListModalView)
        {
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
            VisibleModalViewType = ModalViewType.None;
        }
        private void HandleOnExpenseGeneralGroupModalViewDismissed(ExpenseGeneralGroupModalView expenseGeneralGroupModalView)
        {
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
            VisibleModalViewType = ModalViewType.None;
        }
        /// <summary>
        /// The committee, department and domicile selections are copied, then one cost center is
        /// picked by precedence: committee, department, domicile, other, else none. The winner
        /// supplies node id, type and its own name field, and the other three name fields are
        /// emptied, so at most one name stays non-empty. For example, with both a committee and a
        /// department chosen, the committee's Id becomes SelectedCostCenterNodeId and
        /// SelectedDepartmentName is cleared.
        /// </summary>
        private async void HandleExpenseGroupModalViewDismissed(ExpenseGeneralGroupModalView expenseGroupModalView)
        {
            // These three are copied as they are, even when a higher-precedence choice wins below.
            _viewModel.SelectedDomicile = expenseGroupModalView.SelectedDomicile;
            _viewModel.SelectedCommittee = expenseGroupModalView.SelectedCommittee;
            _viewModel.SelectedDepartment = expenseGroupModalView.SelectedDepartment;
            if (expenseGroupModalView.SelectedCommittee != null)
            {
                _viewModel.SelectedCostCenterNodeId = expenseGroupModalView.SelectedCommittee.Id;
                _viewModel.SelectedCostCenterType = expenseGroupModalView.SelectedCommittee.Type;
                _viewModel.SelectedCommitteeName = expenseGroupModalView.SelectedCommittee.Name;
                _viewModel.SelectedDomicileName = string.Empty;
                _viewModel.SelectedDepartmentName = string.Empty;
                _viewModel.SelectedOtherCostCenterName = string.Empty;
            }
            else if (expenseGroupModalView.SelectedDepartment != null)
            {
                _viewModel.SelectedCostCenterNodeId = expenseGroupModalView.SelectedDepartment.Id;
                _viewModel.SelectedCostCenterType = expenseGroupModalView.SelectedDepartment.Type;
                _viewModel.SelectedDepartmentName = expenseGroupModalView.SelectedDepartment.Name;
                _viewModel.SelectedDomicileName = string.Empty;
                _viewModel.SelectedCommitteeName = string.Empty;
                _viewModel.SelectedOtherCostCenterName = string.Empty;
            }
            else if (expenseGroupModalView.SelectedDomicile != null)
            {
                _viewModel.SelectedCostCenterNodeId = expenseGroupModalView.SelectedDomicile.Id;
                _viewModel.SelectedCostCenterType = expenseGroupModalView.SelectedDomicile.Type;
                _viewModel.SelectedDomicileName = expenseGroupModalView.SelectedDomicile.Name;
                _viewModel.SelectedDepartmentName = string.Empty;
                _viewModel.SelectedCommitteeName = string.Empty;
                _viewModel.SelectedOtherCostCenterName = string.Empty;
            }
            else if (expenseGroupModalView.SelectedOther != null)
            {
                // Choosing the cost center whose Id matches OtherCostCenter.GetPbsCostCenter()
                // triggers a check for business-meal expenses on the claim.
                if (expenseGroupModalView.SelectedOther.Id == OtherCostCenter.GetPbsCostCenter().Id)
                {
                    // Collections and totals are reloaded first so BusinessMealExpenses reflects
                    // what is stored for this claim before it is counted.
                    await _viewModel.RefreshObjectCollectionsAsync(true);
                    await _viewModel.RefreshTotalValuesAsync(_viewModel.ExpenseClaimId);
                    // yesIntent ends true only when meals exist and the user picks Cancel, because
                    // DisplayAlert returns false and is negated. With no meals it stays false, and
                    // with meals plus the delete choice it becomes false, so both of those cases
                    // lead to the delete-and-apply branch.
                    bool yesIntent = _viewModel.BusinessMealExpenses.Count > 0;
                    if (yesIntent)
                    {
                        yesIntent = !await DisplayAlert("WARNING", $"'{expenseGroupModalView.SelectedOther.Name}' related Expense Claims can only contain Daily Expense Allowances and Other Expenses, all other expense types will be deleted. Do you want to continue?", "Delete Non-PBS Expenses", "Cancel");
                    }
                    if(yesIntent)
                    {
                        // Cancelling clears every cost-center field to empty and the enum default
                        // instead of keeping the PBS choice.
                        _viewModel.SelectedCostCenterNodeId = string.Empty;
                        _viewModel.SelectedCostCenterType = default(ClaimGroupSource);
                        _viewModel.SelectedCommitteeName = string.Empty;
                        _viewModel.SelectedDomicileName = string.Empty;
                        _viewModel.SelectedDepartmentName = string.Empty;
                        _viewModel.SelectedOtherCostCenterName = string.Empty;
                    }
                    else
                    {
                        // Removes this claim's business-meal rows, with the claim id bound to the
                        // ? placeholder; with no meals it deletes nothing. Collections and totals
                        // are reloaded afterwards so they no longer hold the deleted rows when the
                        // PBS center is applied.
                        await App.BusinessMealExpenseRepo.ExecuteAsync("DELETE FROM BusinessMealExpenseDto" +
                                                                          " WHERE ExpenseClaimId = ?", _viewModel.ExpenseClaimId);
                        await _viewModel.RefreshObjectCollectionsAsync(true);
                        await _viewModel.RefreshTotalValuesAsync(_viewModel.ExpenseClaimId);                                         
                        _viewModel.SelectedCostCenterNodeId = expenseGroupModalView.SelectedOther.Id;
                        _viewModel.SelectedCostCenterType = expenseGroupModalView.SelectedOther.Type;
                        _viewModel.SelectedOtherCostCenterName = expenseGroupModalView.SelectedOther.Name;
                        _viewModel.SelectedDomicileName = string.Empty;
                        _viewModel.SelectedCommitteeName = string.Empty;
                        _viewModel.SelectedDepartmentName = string.Empty;
                    }                   
                }
                else
                {
                    // Any other 'other' cost center is applied directly, without the meal check.
                    _viewModel.SelectedCostCenterNodeId = expenseGroupModalView.SelectedOther.Id;
                    _viewModel.SelectedCostCenterType = expenseGroupModalView.SelectedOther.Type;
                    _viewModel.SelectedOtherCostCenterName = expenseGroupModalView.SelectedOther.Name;
                    _viewModel.SelectedDomicileName = string.Empty;
                    _viewModel.SelectedCommitteeName = string.Empty;
                    _viewModel.SelectedDepartmentName = string.Empty;
                }
            }
            else
            {
                // Nothing selected: the cost center becomes empty with the ClaimGroupSource
                // default type.
                _viewModel.SelectedCostCenterNodeId = string.Empty;
                _viewModel.SelectedCostCenterType = default(ClaimGroupSource);
                _viewModel.SelectedCommitteeName = string.Empty;
                _viewModel.SelectedDomicileName = string.Empty;
                _viewModel.SelectedDepartmentName = string.Empty;
                _viewModel.SelectedOtherCostCenterName = string.Empty;
            }
            // Reached only after the awaits above, so the popup stays until any confirmation and
            // deletion have finished.
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
            VisibleModalViewType = ModalViewType.None;
        }
        private async void HandleExpenseListModalViewDismissed(ExpenseListModalView expenseListModalView)
        {
            // Only the expense-type list opens a page; other list types just close the popup.
            if (expenseListModalView.ListType == ExpenseListTypes.ExpenseTypes)
            {
                // The selected item must be a DashBoardSquare, otherwise the cast throws
                // InvalidCastException.
                DashBoardSquare expenseType = (DashBoardSquare)expenseListModalView.ViewModel.SelectedItem;
                // Creates the type named by NavigateType through a constructor taking claim id,
                // start date, null and false; Activator throws MissingMethodException if no such
                // constructor exists. An unset start date, DateTime.MinValue, is passed as null,
                // and any other start date is passed unchanged.
                await Navigation.PushAsync(Activator.CreateInstance(expenseType.NavigateType, _viewModel.ExpenseClaimId,
                    _viewModel.PeriodOfExpenseStartDate == DateTime.MinValue ? (DateTime?)null : _viewModel.PeriodOfExpenseStartDate, null, false) as Page);
            }
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
            VisibleModalViewType = ModalViewType.None;
        }
        private void HandleOnCalendarModalViewDismissed(CalendarModalView expensdeDate)
        {
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
            VisibleModalViewType = ModalViewType.None;
        }
        private void HandleCalendarModalViewDismissed(CalendarModalView calendarModalView)
        {
            // Only a date that differs from the last one applied updates state. Because one
            // _selectedDate serves both period ends, choosing for the end the same date just
            // chosen for the start changes nothing.
            if (_selectedDate != calendarModalView.SelectedDate)
            {
                _selectedDate = calendarModalView.SelectedDate;
                // 'StartDateType' sets PeriodOfExpenseStartDate and 'EndDateType' sets
                // PeriodOfExpenseEndDate; any other value updates only _selectedDate.
                switch (_selectedDateType)
                {
                    case "StartDateType":
                        _viewModel.PeriodOfExpenseStartDate = _selectedDate;
                        break;
                    case "EndDateType":
                        _viewModel.PeriodOfExpenseEndDate = _selectedDate;
                        break;
                }
            }
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
            VisibleModalViewType = ModalViewType.None;
        }

        /// <summary>
        /// Runs as the submitter form starts to dismiss: the employee number goes to the view
        /// model, while name, address, email and bid status are copied onto _profile before the
        /// popup closes.
        /// </summary>
        private void HandleOnSubmitterInfoModalViewDismissStarted(SubmitterInfoModalView sender, SubmitterProfile submitterProfile)
        {
            _viewModel.EmployeeNumber = submitterProfile.EmployeeNumber;
            _profile.FirstName = submitterProfile.FirstName;
            _profile.MiddleInitial = submitterProfile.MiddleInitial;
            _profile.LastName = submitterProfile.LastName;
            _profile.Address = submitterProfile.Address;
            _profile.City = submitterProfile.City;
            _profile.State = submitterProfile.State;
            _profile.ZipCode = submitterProfile.ZipCode;
            _profile.EmailAddress = submitterProfile.EmailAddress;
            // The new-address flag is taken from the submitter form as well.
            _profile.NewAddress = submitterProfile.NewAddress;
            _profile.BidStatus = submitterProfile.BidStatus;
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
            VisibleModalViewType = ModalViewType.None;
        }
        private void HandleOnSubmitterViewModalViewDismissed(SubmitterInfoModalView submitterInfoModalView)
        {
            // Plain dismissal: it closes the popup and clears the modal type, and nothing from the
            // form is read.
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
            VisibleModalViewType = ModalViewType.None;
        }
        #endregion "Eventhandler Methods"
    }
}
