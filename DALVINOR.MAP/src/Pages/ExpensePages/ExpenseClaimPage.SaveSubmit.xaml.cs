/*
 * Saves and submits an expense claim, leaving the work to the view model and turning its results
 * into toasts, alerts and navigation. Saving checks the claim first but saves it either way, so an
 * invalid claim is still stored with HasValidationErrors set. On a successful submit the page
 * returns to the root, then either deletes the local claim or clears the offline flag. On a failed
 * submit it reloads collections and totals, then shows an error chosen by whether a validation
 * message exists.
 */
using DALVINOR.MAP.Exceptions;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Models;
using DALVINOR.MAP.Service;
using DALVINOR.MAP.Services.Web;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DALVINOR.MAP.Framework;
using System.Security.Cryptography.X509Certificates;
using DALVINOR.MAP.Framework.Framework;
using DALVINOR.MAP.ViewModels;

namespace DALVINOR.MAP.Pages.ExpensePages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ExpenseClaimPage : BaseCreateEditExpensePage
    {
        #region View Load and Unload Methods

        async Task LoadExpenseClaimPageValuesAsync(bool showAlerts)
        {
            // Both flags stay raised while the save runs and are lowered only after it returns.
            IsBusy = true;
            SaveInProgress = true;

            // The check does not block the save; it only sets HasValidationErrors and picks which
            // message follows.
            var valid = _viewModel.CanSaveExpenseClaim();
            _viewModel.HasValidationErrors = !valid;
            await _viewModel.SaveExpenseClaimAsync();

            SaveInProgress = false;
            IsBusy = false;

            if (showAlerts)
            {
                if (valid)
                {
                    App.SuccessToastConfig.Message = "The Expense Claim has been saved successfully.";
                    UserDialogsInstance.Instance.Toast(App.SuccessToastConfig);
                }
                else
                {
                    // DisplayAlert returns true for the accept button, so openClaim is true only
                    // for "To Expense Claim Entry".
                    var openClaim = await Application.Current.MainPage.DisplayAlert(
                        "ERROR",
                        "The Expense Claim has been saved, but errors were detected. Please fix the errors before trying to submit this claim.",
                        "To Expense Claim Entry",
                        "OK");

                    if (openClaim)
                    {
                        await Task.Delay(200);
                        // The new page is built from the claim as the view model saved it.
                        await App.AppNavPage.Navigation.PushAsync(new ExpenseClaimPage(_viewModel.SavedExpenseClaim));
                    }
                }
            }
        }

        #endregion

        #region Button Methods

        async void OnSaveClicked(object sender, EventArgs args)
        {
            // The toast appears only when OnSaveClickedAsync reports true.
            var saved = await OnSaveClickedAsync(true);
            if (saved)
            {
                App.SuccessToastConfig.Message = "Expense Claim saved.";
                UserDialogsInstance.Instance.Toast(App.SuccessToastConfig);
            }
        }

        async void OnSubmitClicked(object sender, EventArgs args)
        {
            // UI updates are queued on the main thread, while the submission keeps running in this
            // method.
            Device.BeginInvokeOnMainThread(OnSubmitClickedToBegin);
            var saved = await _viewModel.SubmitExpenseClaimAsync();
            if (saved)
            {
                Device.BeginInvokeOnMainThread(OnSubmitSucceeded);

                if (!_viewModel.ExpenseSetForOfflineSubmission)
                {
                    App.SuccessToastConfig.Message = string.Format("Your Expense Claim, for {0:C}, was submitted to the server successfully.", _viewModel.TotalAmount);
                    UserDialogsInstance.Instance.Toast(App.SuccessToastConfig);
                }

                // The flag is set before the pop, so it is already in place as the page is left.
                _skipAutoSave = true;
                await App.AppNavPage.Navigation.PopToRootAsync();

                //Delete the Expense Claim if we aren't using this claim for submission later.
                if (_viewModel.ExpenseSetForOfflineSubmission)
                    _viewModel.ExpenseSetForOfflineSubmission = false;
                else
                    await _viewModel.DeleteSubmittedExpenseClaimAsync();

                _viewModel.ClaimSubmissionIsInProgress = false;
                // Subscribers listen on the message name; the sender is just a string literal.
                MessagingCenter.Send("something", "ExpenseDashboardRefreshCollection");
            }
            else
            {
                // Collections and totals are reloaded before the error UI, so the page shows the
                // claim's current state.
                await _viewModel.RefreshObjectCollectionsAsync(true);
                await _viewModel.RefreshTotalValuesAsync(_viewModel.ExpenseClaimId);

                Device.BeginInvokeOnMainThread(OnSubmitReceivedErrorsBegin);

                // An empty message gets the developer-support error; any other gets the
                // failed-validation error.
                if (string.IsNullOrEmpty(_viewModel.SubmissionValidationMessage))
                {
                    Device.BeginInvokeOnMainThread(OnSubmitReceivedErrorsDevSupportMessage);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(OnSubmitReceivedErrorsFailedValidation);
                }

                _viewModel.ClaimSubmissionIsInProgress = false;
            }
        }

        #endregion
    }
}
