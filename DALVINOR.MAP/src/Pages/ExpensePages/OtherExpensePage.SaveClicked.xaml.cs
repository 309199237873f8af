/*
 * Handles the save button for an other-expense entry. It blocks repeat taps with a flag, shows a
 * busy popup, checks the entry's dates against the expense claim's period, and, for non-admin
 * users, may ask for confirmation of a date warning. It then saves through the view model. A date
 * outside the period does not stop the save; it only keeps the page open afterwards. When the view
 * model reports it cannot save, its validation errors are shown instead.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DALVINOR.MAP.Helpers;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OtherExpensePage : BaseCreateEditExpensePage
    {
        async void OnSaveClicked(object sender, EventArgs e)
        {
            // SaveInProgress stops a second tap from starting another save while this one is
            // awaiting. Once set below, it is cleared again on each return path.
            if (SaveInProgress)
            {
                await DisplayAlert("ALERT", "The information is already in the process of being validated and saved.", "OK");
                return;
            }

            Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowIndicatorPopup(); });

            SaveInProgress = true;
            if (_viewModel.CanSaveOtherExpense)
            {
                _viewModel.HasValidationErrors = false;

                var hasValidationResultsToCheckForAlert = true;
                // A multi-day entry checks the whole start-to-end range against the claim period,
                // while a single-day entry checks only the start date. Both read the dates through
                // .Value, so they must already be set.
                if(_viewModel.MultipleDays)
                {
                    var isInExpensePeriod = await ExpenseHelpers.IsDateInPeriodAsync(_viewModel.ExpenseClaimId, _viewModel.StartDate.Value, _viewModel.EndDate.Value);
                    if (!isInExpensePeriod)
                    {
                        var dateString = "Other Expense Date";
                        await DisplayAlert("ALERT", $"The {dateString} is not within the Expense Claim's Period Start and End Date Range.", "OK");
                        // This only records that an alert was shown. The save still goes ahead
                        // below, but the page is not popped afterwards.
                        hasValidationResultsToCheckForAlert = false;
                    }
                }
                else
                {
                    var isInExpensePeriod = await ExpenseHelpers.IsDateInPeriodAsync(_viewModel.ExpenseClaimId, _viewModel.StartDate.Value);
                    if (!isInExpensePeriod)
                    {
                        var dateString = "Other Expense Date";
                        await DisplayAlert("ALERT", $"The {dateString} is not within the Expense Claim's Period Start and End Date Range.", "OK");
                        hasValidationResultsToCheckForAlert = false;
                    }
                }
                
                // Admins skip the date-warning prompt entirely.
                if (!_viewModel.IsAdmin)
                {
                    var dateValidationResults = _viewModel.DateValidationHelper.ValidateDateWarnings(_viewModel.StartDate.Value.Date);
                    var showWarning = dateValidationResults.Result == ValidationResultsEnum.Warn;
                    // Only a Warn result prompts the user. Choosing Cancel dismisses the popup,
                    // clears the flag and returns without saving.
                    if (showWarning && !await DisplayAlert("WARNING", dateValidationResults.SuggestedMessage, "Continue", "Cancel"))
                    {
                        Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
                        SaveInProgress = false;
                        return;
                    }
                }

                await _viewModel.SaveOtherExpenseAsync();

                SaveInProgress = false;
                Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });

                App.SuccessToastConfig.Message = "The expense has been saved successfully.";

                UserDialogsInstance.Instance.Toast(App.SuccessToastConfig);

                // The page returns to the previous screen only when the period check raised no
                // alert.
                if (hasValidationResultsToCheckForAlert)
                {
                    await Navigation.PopAsync(); // go back to Expense Claim since there were no ValidationResult 'alerts' to display
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });

                await DisplayAlert("ERROR", _viewModel.ValidationErrors, "OK");

                await SaveClaimErrorsOrNotAsync();

                SaveInProgress = false;
            }
        }
    }
}
