/*
 * Sets up the expense claim page each time it appears and opens its modal pickers and its submit
 * popup. OnAppearing checks admin status and hooks size and tap handlers. It then re-registers
 * MessagingCenter callbacks through which the modal views report a pick or a cancel, refreshes the
 * claim's collections and totals, and shows any stored submission errors or warnings. Each picker
 * method assigns a new view to CurrentCustomModalContentView, and its result comes back through
 * one of those callbacks. The submit popup keeps its Submit button disabled until the
 * certification switch is on, then either leaves the page or refreshes the claim and reports why
 * submission failed.
 */
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Helpers.Controls;
using DALVINOR.MAP.Infrastructure.Data.Dashboard;
using DALVINOR.MAP.Views;
using DALVINOR.MAP.Views.ExpenseViews;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    public partial class ExpenseClaimPage : BaseCreateEditExpensePage
    {
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Awaited first, so everything below runs only after the admin check has completed.
            await _viewModel.CheckIsAdminAsync();

            // Runs the size handler once by hand with null arguments so the current size is laid
            // out before any SizeChanged event arrives; the handler must accept a null sender and
            // args.
            OnSizeChanged(null, null);
            SizeChanged += OnSizeChanged;
            ExpenseListView.ItemTapped += OnExpenseListViewItemTapped;

            // Each Subscribe is preceded by an Unsubscribe with the same subscriber, sender type
            // and message, so repeated appearances keep one callback per message rather than
            // stacking duplicates.
            MessagingCenter.Unsubscribe<ExpenseGeneralModalView>(this, "ExpenseGeneralModalCancel");
            MessagingCenter.Subscribe<ExpenseGeneralModalView>(this, "ExpenseGeneralModalCancel", (sender) => { HandleOnExpenseGeneralModalViewDismissed(sender); });

            MessagingCenter.Unsubscribe<ExpenseListModalView>(this, "ExpenseModalCancel");
            MessagingCenter.Subscribe<ExpenseListModalView>(this, "ExpenseModalCancel", (sender) => { HandleOnExpenseListModalViewDismissed(sender); });

            // The message name "ExpenseModalCancel" is shared with ExpenseListModalView above;
            // MessagingCenter also matches on the sender type, so each view's cancel reaches its
            // own handler.
            MessagingCenter.Unsubscribe<ExpenseGeneralGroupModalView>(this, "ExpenseModalCancel");
            MessagingCenter.Subscribe<ExpenseGeneralGroupModalView>(this, "ExpenseModalCancel", (sender) => { HandleOnExpenseGeneralGroupModalViewDismissed(sender); });

            MessagingCenter.Unsubscribe<ExpenseGeneralGroupModalView>(this, "ExpenseGroupModalItemSelected");
            MessagingCenter.Subscribe<ExpenseGeneralGroupModalView>(this, "ExpenseGroupModalItemSelected", (sender) => { HandleExpenseGroupModalViewDismissed(sender); });

            MessagingCenter.Unsubscribe<ExpenseListModalView>(this, "ExpenseModalItemSelected");
            MessagingCenter.Subscribe<ExpenseListModalView>(this, "ExpenseModalItemSelected", (sender) => { HandleExpenseListModalViewDismissed(sender); });

            MessagingCenter.Unsubscribe<CalendarModalView>(this, "ExpenseCalendarModalCancel");
            MessagingCenter.Subscribe<CalendarModalView>(this, "ExpenseCalendarModalCancel", (sender) => { HandleOnCalendarModalViewDismissed(sender); });

            MessagingCenter.Unsubscribe<CalendarModalView>(this, "ExpenseCalendarModalDateSelected");
            MessagingCenter.Subscribe<CalendarModalView>(this, "ExpenseCalendarModalDateSelected", (sender) => { HandleCalendarModalViewDismissed(sender); });

            // This form carries a SubmitterProfile payload with the message, and the Unsubscribe
            // needs the same two type arguments to match the Subscribe.
            MessagingCenter.Unsubscribe<SubmitterInfoModalView, SubmitterProfile>(this, "ExpenseSubmitterInfoModalFilled");
            MessagingCenter.Subscribe<SubmitterInfoModalView, SubmitterProfile>(this, "ExpenseSubmitterInfoModalFilled", (sender, input) => { HandleOnSubmitterInfoModalViewDismissStarted(sender, input); });

            MessagingCenter.Unsubscribe<SubmitterInfoModalView>(this, "ExpenseSubmitterInfoModalCancel");
            MessagingCenter.Subscribe<SubmitterInfoModalView>(this, "ExpenseSubmitterInfoModalCancel", (sender) => { HandleOnSubmitterViewModalViewDismissed(sender); });

            // Clears both flags on every appearance; the submit path sets _skipAutoSave to true
            // before it navigates away.
            _viewModel.ExpenseIsEdited = false;
            _skipAutoSave = false;

            // Collections are refreshed before the totals, and the totals are read for the current
            // ExpenseClaimId.
            await _viewModel.RefreshObjectCollectionsAsync(true);
            await _viewModel.RefreshTotalValuesAsync(_viewModel.ExpenseClaimId);

            if (_viewModel.HasExpenseTypes())
                _viewModel.OnClaimSubmissionProgressed(Outcomes.Failure);

            // Binds the button text to SubmitClaimButtonText on the page's binding context.
            SubmitClaimButton.SetBinding(Button.TextProperty, "SubmitClaimButtonText", BindingMode.Default, null, null);

            // Errors are shown before warnings, and each dialog is awaited, so at most one is on
            // screen at a time.
            if (!string.IsNullOrEmpty(_viewModel.SubmissionErrors))
                await DisplayAlert("ERROR", $"Submission error(s):\n{_viewModel.SubmissionErrors}", "OK");

            if (!string.IsNullOrEmpty(_viewModel.SubmissionWarnings))
            {
                // The two-button DisplayAlert returns true for the accept button ("Submit Over
                // Limit") and false for "Edit Claim".
                var answer = await DisplayAlert("WARNING", $"Submission warning(s):\n{_viewModel.SubmissionWarnings}", "Submit Over Limit", "Edit Claim");
                if (answer)
                {
                    // Only records consent; the claim is not resubmitted here, so the user has to
                    // press submit again, as the next message says.
                    _viewModel.WarningConsentGiven = true;
                    await DisplayAlert("INFO", "Your answer to the warnings has been saved. Please submit the claim again.", "OK");
                }
            }

            await new ProfileSyncingHelper().CheckForNewProfileInfoAndPromptToUpdateLocalDB(this);

            // The last step, after all dialogs and refreshes, closes the activity popup on the
            // main thread.
            Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
        }

        private void ExpenseTypePickerInvoked()
        {
            // Modal size is 80% of the page on phones and 50% otherwise, so a 400 by 700 phone
            // page gives a 320 by 560 modal. The expense items are fetched according to whether
            // the selected cost center is the PBS cost center, sorted by ascending Priority, and
            // shown without search. A pick comes back through "ExpenseModalItemSelected".
            CurrentCustomModalContentView = new ExpenseListModalView(App.IsPhone ? Width * .8 : Width * .5, App.IsPhone ? Height * .8 : Height * .5, null, DashBoardData.GetExpenseItemDashBoardData(_viewModel.SelectedCostCenterNodeId == OtherCostCenter.GetPbsCostCenter().Id).OrderBy(sq => sq.Priority).ToList(), null, ExpenseListTypes.ExpenseTypes) { ShowSearch = false };
        }

        private void ExpenseGeneralGroupPickerInvoked()
        {
            // Passes the four collections and the current selection in each, so the modal can show
            // what is already chosen; a pick comes back through "ExpenseGroupModalItemSelected".
            CurrentCustomModalContentView = new ExpenseGeneralGroupModalView(
                 App.IsPhone ? Width * .8 : Width * .5,
                 App.IsPhone ? Height * .8 : Height * .5,
                 _viewModel.Departments,
                 _viewModel.Committees,
                 _viewModel.Domiciles,
                 _viewModel.OtherCostCenters,
                 _viewModel.SelectedCommittee,
                 _viewModel.SelectedDomicile,
                 _viewModel.SelectedDepartment,
                 _viewModel.SelectedOtherCostCenter,
                 null);
        }

        /// <summary>
        /// Builds the submit popup in code, with the Submit button and the switch created first so
        /// the toggle handler and the layout can refer to them.
        /// </summary>
        private void SubmitClaimButtonClicked()
        {
            var submitterSwitch = new Switch { HorizontalOptions = LayoutOptions.Start };
            var popupSubmitButton = new Button();
            popupSubmitButton.Style = (Style) Application.Current.Resources["BaseBorderedButtonStyle"];
            popupSubmitButton.TextColor = ConstantColors.SecondaryColor;
            popupSubmitButton.BorderColor = ConstantColors.SecondaryColor;
            // Starts disabled; only the switch's Toggled handler enables it.
            popupSubmitButton.IsEnabled = false;
            popupSubmitButton.Text = "Submit";
            popupSubmitButton.Command = new Command(async () =>
            {
                // Replaces the certification popup with the busy indicator while submission runs.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ActivityPopup.DismissPopup();
                    ActivityPopup.ShowIndicatorPopup();
                });

                // A true result means the claim was accepted, either sent to the server or queued
                // for offline submission.
                if (await _viewModel.SubmitExpenseClaimAsync())
                {
                    Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });

                    if (!_viewModel.ExpenseSetForOfflineSubmission)
                    {
                        // The success toast appears only for a claim sent online; the amount is
                        // formatted as currency by the C format.
                        App.SuccessToastConfig.Message = $"Your Expense Claim, for {_viewModel.TotalAmount:C}, was submitted to the server successfully.";
                        UserDialogsInstance.Instance.Toast(App.SuccessToastConfig);
                    }

                    // Set before PopToRootAsync, so the flag is already true while the page is
                    // being left.
                    _skipAutoSave = true;

                    await App.AppNavPage.Navigation.PopToRootAsync();

                    // A queued offline claim keeps its local copy and only has its flag cleared; a
                    // claim sent online has its local copy deleted after navigation.
                    if (_viewModel.ExpenseSetForOfflineSubmission)
                    {
                        _viewModel.ExpenseSetForOfflineSubmission = false;
                    }
                    else
                    {
                        await _viewModel.DeleteSubmittedExpenseClaimAsync();
                    }

                    _viewModel.ClaimSubmissionIsInProgress = false;

                    // The string "something" is only the sender object; the message name tells the
                    // dashboard to refresh its collection.
                    MessagingCenter.Send("something", "ExpenseDashboardRefreshCollection");
                }
                else
                {
                    // On failure the page stays open and reloads its collections and totals before
                    // the reason is shown.
                    await _viewModel.RefreshObjectCollectionsAsync(true);
                    await _viewModel.RefreshTotalValuesAsync(_viewModel.ExpenseClaimId);

                    Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });

                    // SubmissionValidationMessage takes precedence and is shown as an ALERT;
                    // otherwise ValidationErrors is shown, or a generic message when that is empty
                    // too.
                    if (string.IsNullOrEmpty(_viewModel.SubmissionValidationMessage))
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert("ERROR", string.IsNullOrEmpty(_viewModel.ValidationErrors) ? "An unknown error occurred while attempting to submit the Expense Claim. Try again and contact the IT Help Desk if the problem persists." : _viewModel.ValidationErrors, "OK");
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert("ALERT", _viewModel.SubmissionValidationMessage, "OK");
                        });
                    }

                    // Cleared on the failure path as well, so an in-progress flag is not left set
                    // whether submission succeeds or fails.
                    _viewModel.ClaimSubmissionIsInProgress = false;
                }
            });

            // The switch drives the button: on enables it in DalvinorBlueColor, off disables it in
            // SecondaryColor.
            submitterSwitch.Toggled += (o, args) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    popupSubmitButton.IsEnabled = args.Value;
                    popupSubmitButton.TextColor = args.Value ? ConstantColors.DalvinorBlueColor : ConstantColors.SecondaryColor;
                    popupSubmitButton.BorderColor = args.Value ? ConstantColors.DalvinorBlueColor : ConstantColors.SecondaryColor;

                });
            };

            // The popup stacks the signature image, the switch with its certification text, the
            // Submit button and a button that opens ExpenseSignaturePage to draw a new signature.
            CurrentCustomModalContentView = new ExpenseGeneralModalView(App.IsPhone ? Width * .8 : Width * .5, App.IsPhone ? Height * .8 : Height * .5,
                new StackLayout()
                {
                    Spacing = 10,
                    Children =
                    {
                        new Frame
                        {
                            // A bordered frame around the signature image, which is loaded from
                            // the file path in SignatureUri.
                            BackgroundColor = Color.Transparent,
                            Padding = 3,
                            HasShadow = false,
                            BorderColor = ConstantColors.PrimaryTextColor,

                            Content = new Image
                            {
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Start,
                                Source = ImageSource.FromFile(_viewModel.SignatureUri)

                            }
                        },
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Start,

                            Children =
                            {
                                submitterSwitch,
                                new Label
                                {
                                    Style = (Style) Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                    Text = "By including my electronic signature, I certify that all the information reported in this claim and any attachments, to the best of my knowledge and belief, are true, correct, and complete."
                                }
                            }
                        },
                        popupSubmitButton,
                        new Button
                        {
                            Style = (Style) Application.Current.Resources["BaseBorderedButtonStyle"],
                            Text = "Create New Signature",
                            Command = new Command(async () => { await Navigation.PushAsync(new ExpenseSignaturePage(false)); })
                        }
                    }
                });

            // Resets the button to its disabled colors on the main thread after the popup has been
            // assigned.
            Device.BeginInvokeOnMainThread(() =>
            {
                popupSubmitButton.TextColor = ConstantColors.SecondaryColor;
                popupSubmitButton.BorderColor = ConstantColors.SecondaryColor;
                popupSubmitButton.IsEnabled = false;
            });
        }

        private void ShowSubmitterInfoModal()
        {
            // Filled details come back with a SubmitterProfile through
            // "ExpenseSubmitterInfoModalFilled", and a cancel through
            // "ExpenseSubmitterInfoModalCancel".
            CurrentCustomModalContentView = new SubmitterInfoModalView(App.IsPhone ? Width * .8 : Width * .5, App.IsPhone ? Height * .8 : Height * .5);
        }

        private void ShowCalendarModal()
        {
            // Unlike the other modals this one is given the full page size; it also receives today
            // plus three years and the current _selectedDate, and a chosen date comes back through
            // "ExpenseCalendarModalDateSelected".
            CurrentCustomModalContentView = new CalendarModalView(Width, Height, DateTime.Today.AddYears(3), _selectedDate);
        }
    }
}
