using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using DALVINOR.MAP.Framework;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Views.ExpenseViews;
using System;
using DynamicProperty = DALVINOR.MAP.Framework.DynamicProperty;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    public partial class DailyAllowanceExpensePage : BaseCreateEditExpensePage
    {
        protected override async void OnAppearing()
        {
            await OnAppearingEditWindowCheckAsync();

            // The list is copied first because the awaits below give other code a chance to change
            // ProcessedDates mid-loop. The override holds one date at a time, so each Away date is
            // set in turn and held for 100 ms before the next one replaces it.
            foreach (var pd in _viewModel.ProcessedDates.Where(pd => pd.LocationType == DeaLocationType.Away).ToList())
            {
                _viewModel.DateToColorOverride = pd.Date.Date;
                await Task.Delay(100);
            }

            await _viewModel.CheckIsAdminAsync();

            // OnAppearing runs every time the page comes back into view. Unsubscribing before
            // subscribing keeps exactly one handler attached, so a change attempt is never handled
            // twice.
            _viewModel.ProcessedDatesChangeAttempted -= OnProcessedDatesChanged;
            _viewModel.ProcessedDatesChangeAttempted += OnProcessedDatesChanged;
            // Runs the size handler once with the current Width and Height, because no SizeChanged
            // event may follow if the size has not changed since the last appearance.
            OnSizeChanged(null, null);
            SizeChanged -= OnSizeChanged;
            SizeChanged += OnSizeChanged;

            // Each MessagingCenter subscription is removed and added again for the same reason as
            // the events above. A second subscription would run the callback once per
            // registration.
            MessagingCenter.Unsubscribe<ExpenseGeneralModalView>(this, "ExpenseGeneralModalCancel");
            MessagingCenter.Subscribe<ExpenseGeneralModalView>(this, "ExpenseGeneralModalCancel", async (o) => await OnCancelSelectedDateAsync());

            MessagingCenter.Unsubscribe<ExpenseGeneralGroupModalView>(this, "ExpenseModalCancel");
            MessagingCenter.Subscribe<ExpenseGeneralGroupModalView>(this, "ExpenseModalCancel", async (o) => await OnCancelSelectedCostCenterAsync());

            MessagingCenter.Unsubscribe<ExpenseGeneralGroupModalView>(this, "ExpenseGroupModalItemSelected");
            // Fired when a cost centre is picked in the group modal. The date modal is then
            // rebuilt and reopened with that choice applied.
            MessagingCenter.Subscribe<ExpenseGeneralGroupModalView>(this, "ExpenseGroupModalItemSelected", (expenseGroupModalView) =>
            {
                _viewModel.SelectedCostCenter = expenseGroupModalView.SelectedCostCenter;
                _viewModel.SelectedCostCenterName = expenseGroupModalView.SelectedCostCenter?.Name;
                _viewModel.SelectedCostCenterNodeId = expenseGroupModalView.SelectedCostCenter?.Id;
                // A null selection falls back to the enum default, so CostCenterType always holds
                // a value.
                _viewModel.SelectedCostCenterType = expenseGroupModalView.SelectedCostCenter?.Type ?? default(ClaimGroupSource);
                // The date, location type and location value come from the fields saved before the
                // cost centre modal replaced the date modal. Using them means the reopened modal
                // shows the date being edited, not whatever SelectedDate held before.
                _viewModel.SelectedDate = new DailyAllowanceExpenseDateDto
                {
                    Date = _tempDateSave,
                    LocationType = _tempLocationTypeSave,
                    LocationValue = _tempLocationValueSave,
                    CostCenterId = _viewModel.SelectedCostCenterNodeId,
                    CostCenterName = _viewModel.SelectedCostCenterName,
                    CostCenterType = _viewModel.SelectedCostCenterType,
                    Purpose = _viewModel.Purpose,
                    OverlapBusinessMeal = _viewModel.IsOverlappedBusinessMeal
                };
                // From here on the modal is titled as an edit, even if the date was being added
                // when the cost centre picker opened.
                _viewModel.SelectedDateModalTitle = "Edit Date Info";

                // Once the multi-date save has finished, any later reopening uses the single-date
                // modal.
                if (_viewModel.IsMultiDateModalSaveComplete)
                {
                    _multiDateSelectedModal = false;
                }

                if (_multiDateSelectedModal)
                {
                    CreateDeaMultiDateSelectedModalAction();
                }
                else
                {
                    CreateDeaDateSelectedModalAction();
                }

                // The popup is shown through the main thread because this runs inside a message
                // callback. It covers the whole page: origin 0,0, sized to the current Width and
                // Height.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ActivityPopup.ShowCustomPopup(CurrentCustomModalContentView, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(Width), Constraint.Constant(Height));
                });
            });

            // These flags are reset on every appearance so that state from a previous visit, such
            // as a skipped auto-save after submission, does not carry over.
            _preventEvents = false;
            _viewModel.ExpenseIsEdited = false;
            _skipAutoSave = false;

            // If the page appears again while a claim with dates was set to be submitted, that
            // submission did not finish on this page, so it is reported as a failure.
            if (_viewModel.SubmitAsClaim && _viewModel.ProcessedDates.IsNotNullOrEmpty())
            {
                _viewModel.OnClaimSubmissionProgressed(null, Outcomes.Failure);
            }

            // The validation alert is not shown while App.SkipPinCheck is set. Otherwise it
            // appears only when there are errors and saving is blocked.
            if (!App.SkipPinCheck)
            {
                if (_viewModel.HasValidationErrors && !_viewModel.CanSaveExpense)
                {
                    await DisplayAlert("ALERT", _viewModel.ValidationErrors, "OK");
                }
            }

            // The help text is rebuilt from the latest dynamic property set on each appearance, so
            // the limits and rates shown match the newest values. "C" formats the rates in the
            // device's current culture.
            DynamicProperty dyn = App.GetLatestDynamicPropertySet();
            HelpStackLayout = new StackLayout
            {
                Children =
                {
                    new Label
                    {
                        Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                        Text = "1. Maximum number of days per month that can be claimed: " + dyn.DeaNormalMonthlyLimit
                    },
                    new Label
                    {
                        Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                        Text = "2. Current Local rate: " + dyn.DeaLocalRate.ToString("C")
                    },
                    new Label
                    {
                        Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                        Text = "3. Current Away rate: " + dyn.DeaAwayRate.ToString("C")
                    },
                    new Label
                    {
                        Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                        Text = "4. DALVINOR Staff may claim mileage under Other Expenses, while pilots do not claim mileage."
                    },
                    new Label
                    {
                        Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                        Margin = new Thickness(0,5,0,0),
                        Text = string.Format("{0}", dyn.StartDate.Date == DateTime.MinValue.Date ? "Effective until the next time your device is online again." : "Effective from " + dyn.StartDate.ToString("MMMM d, yyyy") + " to " + dyn.EndDate.ToString("MMMM d, yyyy")),
                    }
                }
            };

            await _viewModel.GetUserProfile();
            await new ProfileSyncingHelper().CheckForNewProfileInfoAndPromptToUpdateLocalDB(this);
        }

#if false // repeats of the modal actions that AssignModalActions (.2) builds, left out (README, "Not built here")
        private void GetHelpStackLayout()
        {
            // Modals take 80% of the page on a phone and 50% on a tablet. For example, a 400 x 800
            // phone page gives a 320 x 640 modal.
            CurrentCustomModalContentView = new ExpenseGeneralModalView(App.IsPhone ? Width * .8 : Width * .5,
                                                                        App.IsPhone ? Height * .8 : Height * .5,
                                                                        HelpStackLayout
            );
        }

        #region Modal Actions
        /// <summary>
        /// Passing the current selection lets the picker open with the previous cost centre already
        /// chosen.
        /// </summary>
        private void CreateDeaAllowanceSelectedCostCenterModalAction()
        {
            CurrentCustomModalContentView = new ExpenseGeneralGroupModalView(App.IsPhone ? Width * .8 : Width * .5,
                                                                            App.IsPhone ? Height * .8 : Height * .5,
                                                                            _viewModel.Departments,
                                                                            _viewModel.Committees,
                                                                            _viewModel.Domiciles,
                                                                            _viewModel.OtherCostCenters,
                                                                            cachedSelection: _viewModel.SelectedCostCenter
            );
        }

        /// <summary>
        /// This is the single-date modal (first argument false). Cancel clears only the selected
        /// date, and saving uses SaveSelectedDateCommand.
        /// </summary>
        private void CreateDeaDateSelectedModalAction()
        {
            CurrentCustomModalContentView = new DeaSelectedDateModalView(false,
                                                                        _viewModel.SubmitAsClaim,
                                                                        Width,
                                                                        Height,
                                                                        _viewModel.TempSelectedDates)
            {
                BindingContext = _viewModel,
                CanceledCommand = new Command(async () => await OnCancelSelectedDateAsync()),
                SaveSelectedDateCommand = _viewModel.SaveSelectedDateCommand,
                CostCenterTappedCommand = new Command(async () => await OnCostCenterTappedAsync(_viewModel.SelectedDate.Date,
                                                                                                _viewModel.SelectedDate.LocationType,
                                                                                                _viewModel.SelectedDate.LocationValue,
                                                                                                _viewModel.SelectedDate.CostCenterId)
            )};
        }

        /// <summary>
        /// This is the multi-date variant (first argument true). It has its own cancel handler and
        /// saves through SaveSelectedMultiDateCommand.
        /// </summary>
        private void CreateDeaMultiDateSelectedModalAction()
        {
            CurrentCustomModalContentView = new DeaSelectedDateModalView(true,
                                                                        _viewModel.SubmitAsClaim,
                                                                        Width, Height,
                                                                        _viewModel.TempSelectedDates)
            {
                BindingContext = _viewModel,
                CanceledCommand = new Command(async () => await OnCancelSelectedDatesAsync()),
                SaveSelectedDateCommand = _viewModel.SaveSelectedMultiDateCommand,
                CostCenterTappedCommand = new Command(async () => await OnCostCenterTappedAsync(_viewModel.SelectedDate.Date,
                                                                                                _viewModel.SelectedDate.LocationType,
                                                                                                _viewModel.SelectedDate.LocationValue,
                                                                                                _viewModel.SelectedDate.CostCenterId)
            )};
        }

        /// <summary>
        /// Builds the signature confirmation modal. Submit stays disabled until the certification
        /// switch is on.
        /// </summary>
        private void CreateDeaSubmitConfirmationModalAction()
        {
            Switch signatureConfirmationSwitch = new Switch
            {
                HorizontalOptions = LayoutOptions.Start,
            };

            Button popupSubmitButton;
            popupSubmitButton = new Button
            {
                Style = (Style)Application.Current.Resources["BaseBorderedButtonStyle"],
                TextColor = ConstantColors.SecondaryColor,
                BorderColor = ConstantColors.SecondaryColor,
                IsEnabled = false,
                Text = "Submit",
                Command = new Command(async () =>
                {
                    // Swaps the confirmation modal for the busy indicator before the submission
                    // call, so the modal cannot be tapped again while it runs.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ActivityPopup.DismissPopup();
                        ActivityPopup.ShowIndicatorPopup();
                    });
                    var submitSuccessful = await _viewModel.SubmitExpenseClaimsAsync();

                    if (submitSuccessful)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ActivityPopup.DismissPopup();
                        });

                        // No success toast is shown when the claim was queued for offline
                        // submission, since nothing has reached the server yet.
                        if (!_viewModel.ExpenseSetForOfflineSubmission)
                        {
                            App.SuccessToastConfig.Message = string.Format("Your Daily Expense Allowance, for {0:C}, was submitted to the server successfully.", _viewModel.ExpenseAmount);
                            UserDialogsInstance.Instance.Toast(App.SuccessToastConfig);
                        }

                        // Set before navigating away, so that leaving the page does not auto-save
                        // the claim that was just submitted.
                        _skipAutoSave = true;

                        // The page is popped before the local record is handled, so the clean-up
                        // below never runs against the visible page.
                        await App.AppNavPage.Navigation.PopToRootAsync();
                        
                        // A queued claim keeps its local record so it can be sent later; only the
                        // flag is cleared. A claim sent online has its local copy deleted.
                        if (_viewModel.ExpenseSetForOfflineSubmission)
                        {
                            _viewModel.ExpenseSetForOfflineSubmission = false;
                        }
                        else
                        {
                            await _viewModel.DeleteSubmittedDeaAsync();
                        }

                        _viewModel.ClaimSubmissionIsInProgress = false;

                        // The dashboard only listens for the message name. The sender string
                        // carries no meaning.
                        MessagingCenter.Send("something", "ExpenseDashboardRefreshCollection");
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ActivityPopup.DismissPopup();
                        });

                        // A submission validation message, when present, is shown as an alert.
                        // Otherwise the general validation errors are shown, or a generic error if
                        // there are none.
                        if (string.IsNullOrEmpty(_viewModel.SubmissionValidationMessage))
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await DisplayAlert("ERROR", string.IsNullOrEmpty(_viewModel.ValidationErrors) ? "An unknown error occurred while attempting to submit the Daily Expense Allowance. Try again and contact the IT Help Desk if the problem persists." : _viewModel.ValidationErrors, "OK");
                            });
                        } else
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await DisplayAlert("ALERT", _viewModel.SubmissionValidationMessage, "OK");
                            });
                        }

                        // Clearing the in-progress flag after a failure lets the user try
                        // submitting again.
                        _viewModel.ClaimSubmissionIsInProgress = false;
                    }
                })
            };

            // The switch state drives whether Submit is enabled and its colours: blue when on, the
            // secondary colour when off.
            signatureConfirmationSwitch.Toggled += (o, args) =>
            {
                Device.BeginInvokeOnMainThread(() => {
                    popupSubmitButton.IsEnabled = args.Value;
                    popupSubmitButton.TextColor = args.Value ? ConstantColors.DalvinorBlueColor : ConstantColors.SecondaryColor;
                    popupSubmitButton.BorderColor = args.Value ? ConstantColors.DalvinorBlueColor : ConstantColors.SecondaryColor;
                });
            };

            CurrentCustomModalContentView = new ExpenseGeneralModalView(App.IsPhone ? Width * .8 : Width * .5,
                                                                        App.IsPhone ? Height * .8 : Height * .5,
                                                                        new StackLayout
                                                                        {
                                                                            Spacing = 10,
                                                                            Children =
                                                                            {
                                                                                new Frame
                                                                                {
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
                                                                                        signatureConfirmationSwitch,
                                                                                        new Label
                {
                    Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    Text = "By including my electronic signature, I certify that all the information reported in this claim and any attachments, to the best of my knowledge and belief, are true, correct, and complete."
                }
                                                                                    }
                                                                                },
                                                                                popupSubmitButton,
                                                                                new Button
                                                                                {
                                                                                    Style = (Style)Application.Current.Resources["BaseBorderedButtonStyle"],
                                                                                    Text = "Create New Signature",
                                                                                    Command = new Command(async () => await Navigation.PushAsync(new ExpenseSignaturePage(false)))
                                                                                }
                                                                            }
                                                                        }
            );

            // Sets the disabled look again on the main thread, so every newly built modal opens
            // with Submit disabled.
            Device.BeginInvokeOnMainThread(() => {
                popupSubmitButton.TextColor = ConstantColors.SecondaryColor;
                popupSubmitButton.BorderColor = ConstantColors.SecondaryColor;
                popupSubmitButton.IsEnabled = false;
            });
        }
        #endregion
#endif
    }
}
