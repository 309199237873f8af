/*
 * Runs when the save button is clicked: it shows a busy popup and disables the buttons, then
 * checks the view model's CanSaveExpenseProfileSettings flag. If saving is allowed it awaits the
 * save and either shows a toast or moves on to the signature page; if not, it focuses the
 * first-name field and shows the validation errors.
 */
using System;
using DALVINOR.MAP.Data.Models;
using Xamarin.Forms;
using DALVINOR.MAP.Helpers;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    public partial class ExpenseProfileSettingsPage
    {
        /// <summary>
        /// Validate the expense profile settings, then save them.
        /// </summary>
        /// <param name="sender">Save Button click</param>
        private async void OnSaveClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());
            
            ((Button)sender).IsEnabled = false;

            // With all three buttons disabled, no second save, clear or cancel can start while the
            // save is awaited.
            ClearButton.IsEnabled = false;
            CancelButton.IsEnabled = false;

            if (_viewModel.CanSaveExpenseProfileSettings)
            {
                await _viewModel.SaveExpenseProfileSettingsAsync();

                ((Button)sender).IsEnabled = true;
                ClearButton.IsEnabled = true;
                CancelButton.IsEnabled = true;

                Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());

                // Inside a parent container the page stays where it is and only shows a toast; a
                // standalone page instead sends a navigation message.
                if (_hasParentContainer)
                {
                    App.SuccessToastConfig.Message =
                        "The Expense Profile changes have been saved successfully.";
                    UserDialogsInstance.Instance.Toast(App.SuccessToastConfig);
                }
                else
                {
                    //Goto Expense Signature page
                    MessagingCenter.Send(new NavMessage { Page = "Signature", ViewType = NavMessage.Type.PushAsync }, "Expense");
                }
            }
            else
            {
                ((Button)sender).IsEnabled = true;
                ClearButton.IsEnabled = true;
                CancelButton.IsEnabled = true;

                FirstName?.Focus();
                
                Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
                // The popup dismissal is queued before the alert is awaited.
                await DisplayAlert("ERROR", _viewModel.ValidationErrors, "OK");
            }
        }
    }
}
