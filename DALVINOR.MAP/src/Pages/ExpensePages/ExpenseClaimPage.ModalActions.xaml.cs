/*
 * Builds the modal contents the expense claim page shows and routes a tapped expense item to its
 * detail page. AssignModalActions stores five delegates, and each one, when invoked, replaces
 * CurrentCustomModalContentView with a freshly built view. Most of these views are sized to 80% of
 * the page on phones and 50% otherwise; the calendar uses the full page size. The signature
 * delegate links a confirmation switch to a Submit button that submits through the view model,
 * then either returns to the root page and cleans up or reloads the claim and shows an alert.
 * HandleNavigationAsync matches the item's ExpenseType code and pushes the matching page; the
 * business meal and other expense pages first need storage write permission.
 */
using DALVINOR.MAP.Views.ExpenseViews;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Acr.UserDialogs;
    using Data.Models;
    using Data.Models.ExpenseModels;
    using Data.ViewModels.ExpenseViewModels;
    using Xamarin.Essentials;
    using Helpers;
    using Infrastructure.Data.Dashboard;
    using Interfaces.Model_Interfaces;
    using Microsoft.AppCenter.Crashes;
    using Newtonsoft.Json;
    using Plugin.Media;
    using Services;
    using Views;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Switch = Xamarin.Forms.Switch;

    public partial class ExpenseClaimPage : BaseCreateEditExpensePage
    {
        /// <summary>
        /// Only assigns the delegates; their bodies run later, so they read _viewModel,
        /// _selectedDate, Width and Height at the moment each modal is opened, not when this method
        /// runs.
        /// </summary>
        private void AssignModalActions()
        {
            // The flag passed to the dashboard data is true only when the selected cost center
            // node is the one returned by GetPbsCostCenter. The items are sorted by ascending
            // Priority.
            CreateExpenseTypeSelectModalAction = () =>
            {
                //send expense type group item list and ref obj to display
                var dashboardItemList = DashBoardData.GetExpenseItemDashBoardData(_viewModel.SelectedCostCenterNodeId == OtherCostCenter.GetPbsCostCenter().Id)
                    .OrderBy(sq => sq.Priority).ToList();
                // Sizing example: a phone page of 400 x 800 gives a 320 x 640 view, and a tablet
                // page of 1000 x 600 gives 500 x 300. Search is turned off for this list.
                CurrentCustomModalContentView = new ExpenseListModalView(App.IsPhone ? Width * 0.8 : Width * 0.5,
                    App.IsPhone ? Height * 0.8 : Height * 0.5, null, dashboardItemList, null, ExpenseListTypes.ExpenseTypes)
                {
                    ShowSearch = false
                };
            };

            // Passes the four option lists along with the four current selections, so the view
            // opens with the claim's existing choices.
            CreateCommitteeDeptOtherModalAction = () =>
            {
                CurrentCustomModalContentView = new ExpenseGeneralGroupModalView(App.IsPhone ? Width * 0.8 : Width * 0.5,
                    App.IsPhone ? Height * 0.8 : Height * 0.5, _viewModel.Departments, _viewModel.Committees, _viewModel.Domiciles, _viewModel.OtherCostCenters,
                    _viewModel.SelectedCommittee, _viewModel.SelectedDomicile, _viewModel.SelectedDepartment, _viewModel.SelectedOtherCostCenter);
            };

            CreateSignatureModalAction = () =>
            {
                // The switch is the signature certification. The Submit button below stays
                // disabled until the switch is turned on.
                var confirmationSwitch = new Switch { HorizontalOptions = LayoutOptions.Start };
                var popupSubmitButton = new Button
                {
                    Style = (Style)Application.Current.Resources["BaseBorderedButtonStyle"],
                    TextColor = ConstantColors.SecondaryColor,
                    BorderColor = ConstantColors.SecondaryColor,
                    IsEnabled = false,
                    Text = "Submit",
                    Command = new Command(async () =>
                    {
                        // The command runs asynchronously, so popup changes are queued to the main
                        // thread. They are not awaited, which means submission can start before
                        // the busy indicator appears.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ActivityPopup.DismissPopup();
                            ActivityPopup.ShowIndicatorPopup();
                        });

                        // A true result covers both a server submission and a claim that was set
                        // aside for offline submission; ExpenseSetForOfflineSubmission tells the
                        // two apart.
                        if (await _viewModel.SubmitExpenseClaimAsync())
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ActivityPopup.DismissPopup();
                            });
                            // Only a claim that actually reached the server gets the success toast
                            // showing the total as currency. An offline-queued claim shows no
                            // toast.
                            if (!_viewModel.ExpenseSetForOfflineSubmission)
                            {
                                App.SuccessToastConfig.Message =
                                    $"Your Expense Claim, for {_viewModel.TotalAmount:C}, was submitted to the server successfully.";
                                UserDialogsInstance.Instance.Toast(App.SuccessToastConfig);
                            }

                            // The flag is set before PopToRootAsync so it is already in place
                            // while this page is being removed.
                            _skipAutoSave = true;
                            await App.AppNavPage.Navigation.PopToRootAsync();
                            // An offline-queued claim only has its flag reset. Otherwise the
                            // submitted claim is deleted through the view model after navigation
                            // has finished.
                            if (_viewModel.ExpenseSetForOfflineSubmission)
                                _viewModel.ExpenseSetForOfflineSubmission = false;
                            else
                                await _viewModel.DeleteSubmittedExpenseClaimAsync();

                            _viewModel.ClaimSubmissionIsInProgress = false;
                            // Tells subscribers of this message key to refresh the expense
                            // dashboard. The string sent as the sender carries no data.
                            MessagingCenter.Send("something", "ExpenseDashboardRefreshCollection");
                        }
                        else
                        {
                            // On failure, the claim's collections and totals are reloaded so the
                            // page reflects the current state before the alert is shown.
                            await _viewModel.RefreshObjectCollectionsAsync(true);
                            await _viewModel.RefreshTotalValuesAsync(_viewModel.ExpenseClaimId);
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ActivityPopup.DismissPopup();
                            });
                            // A submission validation message takes priority and is shown as an
                            // ALERT. Otherwise an ERROR shows ValidationErrors, or a generic
                            // message when that is empty.
                            if (string.IsNullOrEmpty(_viewModel.SubmissionValidationMessage))
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await DisplayAlert("ERROR",
                                        string.IsNullOrEmpty(_viewModel.ValidationErrors)
                                            ? "An unknown error occurred while attempting to submit the Expense Claim. Try again and contact the IT Help Desk if the problem persists."
                                            : _viewModel.ValidationErrors, "OK");
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await DisplayAlert("ALERT",
                                        _viewModel.SubmissionValidationMessage, "OK");
                                });
                            }

                            // The progress flag is cleared on the failure path too, so that, like
                            // the success path, it does not stay set after the attempt.
                            _viewModel.ClaimSubmissionIsInProgress = false;
                        }
                    })
                };

                // Turning the switch on enables Submit and colors it blue. Turning it off disables
                // it and restores the secondary color.
                confirmationSwitch.Toggled +=
                    (o, args) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            popupSubmitButton.IsEnabled = args.Value;
                            popupSubmitButton.TextColor = args.Value
                                ? ConstantColors.DalvinorBlueColor
                                : ConstantColors.SecondaryColor;
                            popupSubmitButton.BorderColor = args.Value
                                ? ConstantColors.DalvinorBlueColor
                                : ConstantColors.SecondaryColor;
                        });
                    };

                // The modal stacks four elements: the framed signature image loaded from
                // SignatureUri, the switch with the certification text, Submit, and a button for
                // capturing a new signature.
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
                                    confirmationSwitch,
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
                                Style = (Style) Application.Current.Resources["BaseBorderedButtonStyle"],
                                Text = "Create New Signature",
                                Command = new Command(async () =>
                                {
                                    // Opens the signature capture page. The image in this modal
                                    // was read from SignatureUri when the modal was built.
                                    await Navigation.PushAsync(new ExpenseSignaturePage(false));
                                })
                            }
                        }
                    });
                // Resets Submit to its disabled look each time the modal is built, which matches
                // the new switch starting in the off position.
                Device.BeginInvokeOnMainThread(() =>
                {
                    popupSubmitButton.TextColor = ConstantColors.SecondaryColor;
                    popupSubmitButton.BorderColor = ConstantColors.SecondaryColor;
                    popupSubmitButton.IsEnabled = false;
                });
            };

            CreateSubmitterInfoModalAction = () =>
            {
                // Shows submitter information using the same phone and tablet sizing rule as the
                // other modals.
                CurrentCustomModalContentView = new SubmitterInfoModalView(App.IsPhone ? Width * 0.8 : Width * 0.5,
                    App.IsPhone ? Height * 0.8 : Height * 0.5);
            };

            CreateCalendarModalAction = () =>
            {
                // The calendar fills the page, limits selection to dates up to three years from
                // today, and starts on _selectedDate.
                CurrentCustomModalContentView = new CalendarModalView(Width, Height, DateTime.Today.AddYears(3),
                    _selectedDate);
            };
        }

        private async Task HandleNavigationAsync(IExpenseType item)
        {
            // Casts the numeric ExpenseType to the enum. Any value other than the three cases
            // below is ignored.
            switch ((Data.Enumerations.ExpenseType) item.ExpenseType)
            {
                case Data.Enumerations.ExpenseType.BusinessMeal:
                    // If the item's runtime type does not match its declared expense type, the
                    // method returns quietly without navigating.
                    if (item is not BusinessMealExpenseDto businessMealItem) return;
                    await NavigateToBusinessMealExpenseDetailAsync(businessMealItem);
                    break;
                case Data.Enumerations.ExpenseType.Other:
                    if (item is not OtherExpenseDto otherExpenseItem) return;
                    await NavigateToOtherExpenseDetailAsync(otherExpenseItem);
                    break;
                case Data.Enumerations.ExpenseType.DailyAllowance:
                    if (item is not DailyAllowanceExpenseDto dailyAllowanceExpenseItem) return;
                    await NavigateToDailyAllowanceExpenseDetailAsync(dailyAllowanceExpenseItem);
                    break;
            }
        }

        private async Task NavigateToBusinessMealExpenseDetailAsync(BusinessMealExpenseDto meal)
        {
            var grantedPermission = false;
            try
            {
                // Any exception from the permission check is swallowed, which leaves
                // grantedPermission false.
                grantedPermission = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>();
            }
            catch (Exception)
            {
            }

            // Without storage write permission the detail page is not opened; any message to the
            // user comes from the helper named for it.
            if (!grantedPermission) return;

            // The meal page receives the claim id, the meal's date and the existing item, so it
            // opens that entry for editing.
            await Navigation.PushAsync(new BusinessMealExpensePage(_viewModel.ExpenseClaimId, meal.Date, meal));
        }

        private async Task NavigateToOtherExpenseDetailAsync(OtherExpenseDto otherExpense)
        {
            var grantedPermission = false;
            try
            {
                grantedPermission = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>();
            }
            catch (Exception)
            {
            }

            if (!grantedPermission) return;

            // Same permission gate as the meal page. Here the expense's StartDate is passed as the
            // date.
            await Navigation.PushAsync(new OtherExpensePage(_viewModel.ExpenseClaimId, otherExpense.StartDate, otherExpense));
        }

        private async Task NavigateToDailyAllowanceExpenseDetailAsync(DailyAllowanceExpenseDto allowanceExpense)
        {
            // Needs no permission check. Passes the expense's month and year along with false for
            // the page's last parameter.
            await Navigation.PushAsync(new DailyAllowanceExpensePage(_viewModel.ExpenseClaimId,
                allowanceExpense.ExpenseMonthYear, allowanceExpense, false));
        }
    }
}
