/*
 * Handles the save action on the business meal expense page. It first blocks repeat taps, shows a
 * busy popup and offers to add a typed but unadded attendee. It then asks the view model whether
 * the expense can be saved. If so, it checks the claim period, date warnings for non-admins and
 * the meal cap, letting the user cancel at each warning, then saves, shows a success toast and may
 * close the page. Otherwise it shows the validation errors and calls SaveClaimErrorsOrNotAsync.
 */
using DALVINOR.MAP.Extensions;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.MAPService;
using DALVINOR.MAP.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class BusinessMealExpensePage : BaseCreateEditExpensePage
    {
        private async void OnSaveTapped(object sender, EventArgs e)
        {
            // SaveInProgress is set only below this check and cleared before each later return, so
            // a tap while dialogs or the save are awaited gets this alert.
            if (SaveInProgress)
            {
                await DisplayAlert("ALERT", "The information is already in the process of being validated and saved.", "OK");

                return;
            }

            Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());

            SaveInProgress = true;

            // Runs before the validation check, so anything OnSaveAttendeeTapped changes is seen
            // by it.
            if (!string.IsNullOrEmpty(_viewModel.AttendeeEntry) && await DisplayAlert("WARNING", $"It looks like you did not add {_viewModel.AttendeeEntry} to the Attendee list, would you like to?", "Yes", "No"))
            {
                OnSaveAttendeeTapped(null, null);
            }

            if (_viewModel.CanSaveBusinessMealExpense())
            {
                // This flag only controls closing the page: a date outside the claim period still
                // saves, but the page stays open.
                bool canExitPage = true;

                if (!await ExpenseHelpers.IsDateInPeriodAsync(_viewModel.ExpenseClaimId, _viewModel.Date.Value))
                {
                    await DisplayAlert("ALERT", "The Business Meal Date is not within the Expense Claim's Period Start and End Date Range.", "OK");

                    canExitPage = false;
                }

                _viewModel.HasValidationErrors = false;

                if (_viewModel.IsAdmin == false)
                {
                    // Only the date part is passed, so the time of day cannot affect the warning.
                    var dateValidationResults = _viewModel.DateValidationHelper.ValidateDateWarnings(_viewModel.Date.Value.Date);

                    if (dateValidationResults.Result == ValidationResultsEnum.Warn)
                    {
                        // Cancelling dismisses the popup and clears the flag so the user can edit
                        // and tap save again.
                        if (!await DisplayAlert("WARNING", dateValidationResults.SuggestedMessage, "Continue", "Cancel"))
                        {
                            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());

                            SaveInProgress = false;

                            return;
                        }
                    }
                }

                // A null or empty result means no cap warning; any other text is shown as-is.
                var valueFromModel = await _viewModel.CheckBusinessMealCapAsync();
                if (!string.IsNullOrEmpty(valueFromModel))
                {
                    var answer = await DisplayAlert("WARNING", $"{valueFromModel}", "Continue", "Cancel");
                    if (answer == false)
                    {
                        Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());

                        SaveInProgress = false;

                        return;
                    }
                }

                await _viewModel.SaveBusinessMealExpenseAsync();

                SaveInProgress = false;
                Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());

                App.SuccessToastConfig.Message = "The expense has been saved successfully.";

                UserDialogsInstance.Instance.Toast(App.SuccessToastConfig);

                if (canExitPage)
                {
                    await Navigation.PopAsync();
                }

                return;
            }

            // Reached only when CanSaveBusinessMealExpense fails; the flag stays set until the
            // errors are shown and SaveClaimErrorsOrNotAsync completes.
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());

            await DisplayAlert("ERROR", _viewModel.ValidationErrors, "OK");

            await SaveClaimErrorsOrNotAsync();

            SaveInProgress = false;
        }
    }
}
