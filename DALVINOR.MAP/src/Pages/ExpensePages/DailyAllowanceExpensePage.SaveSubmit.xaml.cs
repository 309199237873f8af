/*
 * Handles the save and submit actions of the daily allowance expense page, passing the work to its
 * view model and then updating the UI around the result. Saving shows a success toast and goes
 * back one page only when the save succeeds. Submitting shows a busy indicator. On success it
 * returns to the root page, either clears the offline flag or deletes the submitted record, and
 * broadcasts a dashboard refresh message. On failure it shows an alert and stays on the page, and
 * both outcomes clear the view model's in-progress flag.
 */
using System;
using DALVINOR.MAP.Constants;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Services.ApplicationSettings;
using DALVINOR.MAP.Services.ExpensePageControllers;
using DALVINOR.MAP.Services.GetImageBasedOnClaimType;
using DALVINOR.MAP.Services.OfflineProjects;
using DALVINOR.MAP.ViewModels;
using DALVINOR.MAP.ViewModels.ExpensePageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DailyAllowanceExpensePage : BaseCreateEditExpensePage
    {
        protected override async void PerformSave()
        {
            // A false result leaves the user on this page with no toast or navigation.
            if (await SaveExpenseAsync())
            {
                App.SuccessToastConfig.Message = "The expense has been saved successfully.";
                UserDialogsInstance.Instance.Toast(App.SuccessToastConfig);

                await Navigation.PopAsync();
            }
        }

        protected override async void PerformSubmit()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IndicatorStack.IsVisible = true;
                SelectedLabel.Text = string.Empty;
            });

            if (await _viewModel.SubmitExpenseClaimsAsync())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IndicatorStack.IsVisible = false;
                    SelectedLabel.Text = string.Empty;
                });

                // The toast says the expense reached the server, so it is skipped when the expense
                // was only queued for offline submission.
                if (!_viewModel.ExpenseSetForOfflineSubmission)
                {
                    App.SuccessToastConfig.Message = $"Your Daily Expense Allowance, for {_viewModel.ExpenseAmount:C}, was submitted to the server successfully.";
                    UserDialogsInstance.Instance.Toast(App.SuccessToastConfig);
                }

                // Set before PopToRootAsync so the flag is already true while this page is being
                // left.
                _skipAutoSave = true;
                await App.AppNavPage.Navigation.PopToRootAsync();

                // The flag is read after navigation. A queued expense only has its flag reset so a
                // later submit starts unflagged, while a server-submitted record is deleted
                // instead.
                if (_viewModel.ExpenseSetForOfflineSubmission)
                {
                    _viewModel.ExpenseSetForOfflineSubmission = false;
                }
                else
                {
                    await _viewModel.DeleteSubmittedDeaAsync();
                }

                _viewModel.ClaimSubmissionIsInProgress = false;

                MessagingCenter.Send<string>("something", "ExpenseDashboardRefreshCollection");
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IndicatorStack.IsVisible = false;
                    SelectedLabel.Text = string.Empty;
                });

                // An empty validation message leaves no specific reason to show, so a generic
                // alert is used.
                if (string.IsNullOrEmpty(_viewModel.SubmissionValidationMessage))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        UserDialogsInstance.Instance.AlertAsync($"The expense could not be submitted at this time.", "Please Note!", "Close");
                        IndicatorStack.IsVisible = false;
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ConstantFunctions.DisplayInvalidDataAlert(_viewModel.SubmissionValidationMessage);
                        IndicatorStack.IsVisible = false;
                    });
                }

                _viewModel.ClaimSubmissionIsInProgress = false;
            }
        }
    }
}
