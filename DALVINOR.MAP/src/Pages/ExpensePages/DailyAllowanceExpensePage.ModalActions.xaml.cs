/*
 * Builds the popup views for the daily allowance expense page and handles cancelling them.
 * AssignModalActions stores lambdas in the page's modal-creation action fields, and each lambda
 * sets CurrentCustomModalContentView when invoked. OnCancelSelectedCostCenterAsync later passes
 * that view to ActivityPopup.ShowCustomPopup. The two date modals send cancel to
 * OnCancelSelectedDateAsync or OnCancelSelectedDatesAsync. These clear the view model's cost
 * center selection, mark unprocessed dates through DateToUnset and DateToColorOverride, reset the
 * temporary save fields, dismiss the popup and set VisibleModalViewType to None.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using DALVINOR.MAP.Framework;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Views;
using DALVINOR.MAP.Views.ExpenseViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    public partial class DailyAllowanceExpensePage
    {
        #region Non Visual Helper Methods
        
        /// <summary>
        /// Only assigns lambdas and builds no view itself. Each lambda reads Width, Height and
        /// _viewModel when it is invoked, so a modal is sized to the page as it is at that moment.
        /// CreateSignatureModalAction is assigned only if SubmitAsClaim is true when this method
        /// runs.
        /// </summary>
        private void AssignModalActions()
        {
            // Phones get 80% of the page in each direction and other devices 50%. For example, a
            // 400 by 700 page on a phone gives a 320 by 560 modal.
            CreateHelpModalAction = () =>
            {
                CurrentCustomModalContentView = new ExpenseGeneralModalView(App.IsPhone ? Width * 0.8 : Width * 0.5,
                                                                            App.IsPhone ? Height * 0.8 : Height * 0.5,
                                                                            HelpStackLayout);

            };

            // Passes the view model's departments, committees, domiciles and other cost centers,
            // then four null arguments, then the current SelectedCostCenter, using the same
            // phone/other sizing as the help modal.
            CreateCommitteeDeptOtherModalAction = () =>
            {
                CurrentCustomModalContentView = new ExpenseGeneralGroupModalView(App.IsPhone ? Width * 0.8 : Width * 0.5,
                                                                                 App.IsPhone ? Height * 0.8 : Height * 0.5,
                                                                                 _viewModel.Departments,
                                                                                 _viewModel.Committees,
                                                                                 _viewModel.Domiciles,
                                                                                 _viewModel.OtherCostCenters,
                                                                                 null,
                                                                                 null,
                                                                                 null,
                                                                                 null,
                                                                                 _viewModel.SelectedCostCenter);
            };

            // Single-date variant: the first argument is false, and saving goes through
            // SaveSelectedDateCommand. It uses the full page Width and Height rather than a scaled
            // size, and binds to the view model.
            CreateDeaDateSelectedModalAction = () =>
            {
                CurrentCustomModalContentView = new DeaSelectedDateModalView(false,
                                                                             _viewModel.SubmitAsClaim,
                                                                             Width,
                                                                             Height,
                                                                             _viewModel.TempSelectedDates)
                                                {
                                                    BindingContext = _viewModel,
                                                    CanceledCommand = new Command(async void () =>
                                                    {
                                                        // Cancel clears the pending selection for the one
                                                        // SelectedDate and closes the modal.
                                                        await OnCancelSelectedDateAsync();
                                                    }),
                                                    SaveSelectedDateCommand = _viewModel.SaveSelectedDateCommand,
                                                    CostCenterTappedCommand = new Command(async void () =>
                                                    {
                                                        // SelectedDate is read when the cost center is
                                                        // tapped, not when the modal is built, so the tap
                                                        // uses whatever date the modal currently has
                                                        // selected.
                                                        await OnCostCenterTappedAsync(_viewModel.SelectedDate.Date,
                                                                               _viewModel.SelectedDate.LocationType,
                                                                               _viewModel.SelectedDate.LocationValue,
                                                                               _viewModel.SelectedDate.CostCenterId);
                                                    })
                                                };
            };

            // Multi-date variant, built like the single-date one except for three things: the
            // first argument is true, cancel goes to OnCancelSelectedDatesAsync, and saving goes
            // through SaveSelectedMultiDateCommand.
            CreateDeaMultiDateSelectedModalAction = () =>
            {
                CurrentCustomModalContentView = new DeaSelectedDateModalView(true,
                    _viewModel.SubmitAsClaim,
                    Width,
                    Height,
                    _viewModel.TempSelectedDates)
                    {
                        BindingContext = _viewModel,
                        CanceledCommand = new Command(async void () =>
                        {
                            await OnCancelSelectedDatesAsync();
                        }),
                        SaveSelectedDateCommand = _viewModel.SaveSelectedMultiDateCommand,
                        CostCenterTappedCommand = new Command(async void () =>
                        {
                            await OnCostCenterTappedAsync(_viewModel.SelectedDate.Date,
                                                          _viewModel.SelectedDate.LocationType,
                                                          _viewModel.SelectedDate.LocationValue,
                                                          _viewModel.SelectedDate.CostCenterId);
                        })
                    };
            };

            // The claim flag is checked once, here. If it is false, the signature action stays
            // whatever it was before this method ran.
            if (_viewModel.SubmitAsClaim)
            {
                CreateSignatureModalAction = () =>
                {
                    // Certification switch. Its Toggled handler below is the only code that turns
                    // the Submit button on.
                    var popupSubmitButtonToggleSwitch = new Switch
                    {
                        HorizontalOptions = LayoutOptions.Start,
                    };

                    // Starts disabled with the secondary colors, so a claim cannot be submitted
                    // until the switch is on.
                    var popupSubmitButton = new Button
                    {
                        Style = (Style)Xamarin.Forms.Application.Current.Resources["BaseBorderedButtonStyle"],
                        TextColor = ConstantColors.SecondaryColor,
                        BorderColor = ConstantColors.SecondaryColor,
                        IsEnabled = false,
                        Text = "Submit",
                        Command = new Command(async void () =>
                        {
                            // Replaces the signature popup with the busy indicator before awaiting
                            // the submission.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ActivityPopup.DismissPopup();
                                ActivityPopup.ShowIndicatorPopup();
                            });

                            // A true result runs the success path (toast, navigation, cleanup);
                            // false runs the error alerts.
                            if (await _viewModel.SubmitExpenseClaimsAsync())
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ActivityPopup.DismissPopup();
                                });

                                // The success toast is shown only when the claim was actually
                                // sent. The amount uses currency formatting under the current
                                // culture, so 45.5 becomes "$45.50" under en-US.
                                if (!_viewModel.ExpenseSetForOfflineSubmission)
                                {
                                    App.SuccessToastConfig.Message = $@"Your Daily Expense Allowance, for {_viewModel.ExpenseAmount:C}, was submitted to the server successfully.";
                                    UserDialogsInstance.Instance.Toast(App.SuccessToastConfig);
                                }

                                // Set before the pop to root, so it is already true when this page
                                // leaves the navigation stack.
                                _skipAutoSave = true;
                                await App.AppNavPage.Navigation.PopToRootAsync();

                                // Runs after navigation. A claim queued offline only has its flag
                                // reset, while a claim that was sent has its local record removed
                                // through DeleteSubmittedDeaAsync.
                                if (_viewModel.ExpenseSetForOfflineSubmission)
                                {
                                    _viewModel.ExpenseSetForOfflineSubmission = false;
                                }
                                else
                                {
                                    await _viewModel.DeleteSubmittedDeaAsync();
                                }

                                // The in-progress flag is cleared on both the success and failure
                                // paths.
                                _viewModel.ClaimSubmissionIsInProgress = false;
                                // The sender is a string, so only subscribers registered for
                                // string senders with this message name receive the dashboard
                                // refresh.
                                MessagingCenter.Send("something", "ExpenseDashboardRefreshCollection");
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ActivityPopup.DismissPopup();
                                });

                                // A non-empty SubmissionValidationMessage gives an ALERT showing
                                // that message. Otherwise an ERROR alert shows ValidationErrors,
                                // or a generic message when that is also empty.
                                if (string.IsNullOrEmpty(_viewModel.SubmissionValidationMessage))
                                {
                                    Device.BeginInvokeOnMainThread(async void () =>
                                    {
                                        await DisplayAlert("ERROR",
                                            string.IsNullOrEmpty(_viewModel.ValidationErrors)
                                                ? "An unknown error occurred while attempting to submit the Daily Expense Allowance. Try again and contact the IT Help Desk if the problem persists."
                                                : _viewModel.ValidationErrors, "OK");
                                    });
                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(async void () => { await DisplayAlert("ALERT", _viewModel.SubmissionValidationMessage, "OK"); });
                                }

                                // Clearing the flag lets the user try submitting again after the
                                // alert.
                                _viewModel.ClaimSubmissionIsInProgress = false;
                            }
                        })
                    };

                    // Keeps the button's enabled state and colors in step with the switch: blue
                    // and enabled when on, secondary and disabled when off.
                    popupSubmitButtonToggleSwitch.Toggled += (o, args) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            popupSubmitButton.IsEnabled = args.Value;
                            popupSubmitButton.TextColor = args.Value ? ConstantColors.DalvinorBlueColor : ConstantColors.SecondaryColor;
                            popupSubmitButton.BorderColor = args.Value ? ConstantColors.DalvinorBlueColor : ConstantColors.SecondaryColor;
                        });
                    };

                    // Contents from top to bottom: the saved signature image loaded from
                    // SignatureUri, the switch beside the certification text, the Submit button,
                    // and a button that pushes ExpenseSignaturePage to create a new signature.
                    CurrentCustomModalContentView = new ExpenseGeneralModalView(App.IsPhone ? Width * 0.8 : Width * 0.5,
                                                                                App.IsPhone ? Height * 0.8 : Height * 0.5,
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
                                                                                                popupSubmitButtonToggleSwitch,
                                                                                                new Label
                                                                                                {
                                                                                                    Style = (Style) Xamarin.Forms.Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                                                                                                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                                                                                    Text = "By including my electronic signature, I certify that all the information reported in this claim and any attachments, to the best of my knowledge and belief, are true, correct, and complete."
                                                                                                }
                                                                                            }
                                                                                        },
                                                                                        popupSubmitButton,
                                                                                        new Button
                                                                                        {
                                                                                            Style = (Style)Xamarin.Forms.Application.Current.Resources["BaseBorderedButtonStyle"],
                                                                                            Text = "Create New Signature",
                                                                                            Command = new Command(async void () => { await Navigation.PushAsync(new ExpenseSignaturePage(false)); })
                                                                                        }
                                                                                    }
                                                                                });

                    // Queued on the main thread after the view is built, so the button shows as
                    // disabled and in secondary colors even if something ran in between.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        popupSubmitButton.TextColor = ConstantColors.SecondaryColor;
                        popupSubmitButton.BorderColor = ConstantColors.SecondaryColor;
                        popupSubmitButton.IsEnabled = false;
                    });
                };
            }
        }

        /// <summary>
        /// Cancel handler for the single-date modal. It is reached through that modal's
        /// CanceledCommand.
        /// </summary>
        private async Task OnCancelSelectedDateAsync()
        {
            //All cleanup...
            //Unselect and clean up so saving does not occur, etc...
            _viewModel.SelectedCostCenterNodeId = string.Empty;
            _viewModel.SelectedCostCenterType = ClaimGroupSource.None;
            _viewModel.SelectedCostCenterName = string.Empty;

            // Compares only calendar days, ignoring time of day. Dates already in ProcessedDates
            // keep their marking, and only an unprocessed date is unset.
            if (_viewModel.ProcessedDates.FirstOrDefault(dt => dt.Date.Date == _viewModel.SelectedDate.Date.Date) == null)
            {
                // After each assignment to DateToUnset or DateToColorOverride the method waits 100
                // ms before the next one. With three Afterpm processed dates this makes four
                // assignments and at least 400 ms of waiting.
                _viewModel.DateToUnset = _viewModel.SelectedDate.Date.Date;
                await Task.Delay(100);

                //If the main costcenter was set as the after pm, we need to check if any prior dates should be unset as well.
                foreach (var priorDate in _viewModel.ProcessedDates.Where(pd => pd.LocationType == DeaLocationType.Afterpm).ToList())
                {
                    // Each processed date whose location type is Afterpm is re-marked. ToList
                    // takes a snapshot of the matches before the loop starts awaiting.
                    _viewModel.DateToColorOverride = priorDate.Date.Date;
                    await Task.Delay(100);
                }
            }

            // Resets the temporary save fields to their empty markers: MinValue, None and an empty
            // string.
            _tempDateSave = DateTime.MinValue;
            _tempLocationTypeSave = DeaLocationType.None;
            _tempLocationValueSave = string.Empty;

            // Dismissing is queued on the main thread. VisibleModalViewType is then set right
            // away, without waiting for the dismiss to run.
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });

            //Close the modal...
            VisibleModalViewType = ModalViewType.None;
        }

        /// <summary>
        /// Cancel handler for the multi-date modal. It applies the single-date unset logic to every
        /// entry in SelectedDates.
        /// </summary>
        private async Task OnCancelSelectedDatesAsync()
        {
            _viewModel.SelectedCostCenterNodeId = string.Empty;
            _viewModel.SelectedCostCenterType = ClaimGroupSource.None;
            _viewModel.SelectedCostCenterName = string.Empty;

            // A null or empty SelectedDates skips the unset pass, but the selection, temp fields
            // and popup are still reset.
            if (_viewModel.SelectedDates.IsNotNullOrEmpty())
            {
                foreach (var date in _viewModel.SelectedDates)
                {
                    // The Afterpm pass repeats for every unprocessed selected date. With two
                    // unprocessed dates and three Afterpm dates this makes 2 + 6 = 8 assignments
                    // and at least 800 ms of waiting.
                    if (_viewModel.ProcessedDates.FirstOrDefault(dt => dt.Date.Date == date.Date.Date) == null)
                    {
                        _viewModel.DateToUnset = date.Date.Date;
                        await Task.Delay(100);

                        //If the main costcenter was set as the after pm, we need to check if any prior dates should be unset as well.
                        foreach (var priorDate in _viewModel.ProcessedDates.Where(pd => pd.LocationType == DeaLocationType.Afterpm).ToList())
                        {
                            _viewModel.DateToColorOverride = priorDate.Date.Date;
                            await Task.Delay(100);
                        }
                    }
                }
            }

            // Same reset of the temporary save fields as in the single-date handler.
            _tempDateSave = DateTime.MinValue;
            _tempLocationTypeSave = DeaLocationType.None;
            _tempLocationValueSave = string.Empty;

            // Dismissing is queued on the main thread, as in the single-date handler.
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });

            //Close the modal...
            VisibleModalViewType = ModalViewType.None;
        }

        /// <summary>
        /// The cost center list replaced the date modal, so cancelling it brings the date modal
        /// back with the earlier choice unchanged.
        /// </summary>
        private Task OnCancelSelectedCostCenterAsync()
        {
            // Once the multi-date save is complete, the single-date modal is rebuilt even if the
            // user started from the multi-date one.
            if (_viewModel.IsMultiDateModalSaveComplete)
            {
                _multiDateSelectedModal = false;
            }

            // Invoking the action rebuilds a new modal view with the current view model state,
            // rather than reusing the view shown before.
            if (_multiDateSelectedModal)
            {
                CreateDeaMultiDateSelectedModalAction?.Invoke();
            }
            else
            {
                CreateDeaDateSelectedModalAction?.Invoke();
            }

            // Shows the rebuilt view full page, from the origin (0,0) at the page's current Width
            // and Height.
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.ShowCustomPopup(CurrentCustomModalContentView, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(Width), Constraint.Constant(Height));
            });

            // The work is synchronous, so a completed task is returned and callers can still await
            // the method.
            return Task.CompletedTask;
        }

        #endregion
    }
}
