/*
 * Lists the expense claims stored in the local database and lets the user fetch claims from the
 * server by count or by date range, refresh the stored claims, clear them, and open the help,
 * calendar and settings views. The constructor wires the messaging handlers, the toolbar menu and
 * the help legend, and shows the busy indicator. OnAppearing reloads the list from the database,
 * may start a background refresh of every stored claim, registers the modal messages and finally
 * dismisses the indicator. OnDisappearing removes those registrations and cancels the view model's
 * tasks. Most actions follow one pattern: show the activity popup, call the view model, reset the
 * search button and retrieval flags, then reload from the database. _updateCheckIsRunning and
 * _lastUpdateCheckUtc are shared by the menu's "Update All" and the automatic refresh, so checks
 * don't overlap and don't run too often.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Views.ExpenseViews;
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoricalExpenseDashboard : BaseCreateEditExpensePage
    {
        /// <summary>
        /// Set when the user chooses to open the store page from the out-of-date prompt, and
        /// cleared again at the end of the same OnAppearing call.
        /// </summary>
        private bool _skipVersionCheck = false;
        private readonly HistoricalExpenseDashboardViewModel _viewModel;
        /// <summary>
        /// Holds the StyleId of the tapped date view, "StartDateType" or "EndDateType". It decides
        /// which view-model date receives the calendar's selection.
        /// </summary>
        private string _selectedDateType;
        /// <summary>
        /// Holds the date the calendar opens on and the last date it returned. The date-selected
        /// handler compares against it so that an unchanged date is not written back.
        /// </summary>
        private DateTime _selectedDate;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first appearance with loaded claims always passes
        /// the refresh-timeout test in OnAppearing.
        /// </summary>
        private DateTime _lastUpdateCheckUtc;
        /// <summary>
        /// Guards against starting a manual or automatic update check while another one is still
        /// marked as running.
        /// </summary>
        private bool _updateCheckIsRunning;

        public HistoricalExpenseDashboard()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            // The same instance serves as the binding source and as _viewModel, so XAML bindings
            // and the code-behind read and write the same state.
            BindingContext = _viewModel = new HistoricalExpenseDashboardViewModel();

            // Must run before any Help or date tap. Both paths invoke these actions with ?., so an
            // unassigned action silently creates no modal.
            AssignModalActions();

            App.AppNavPage.BarBackgroundColor = ConstantColors.DalvinorBlueColor;
            App.AppNavPage.BarTextColor = Color.White;

            // Hands the ActivityPopup from the XAML to the inherited ActivityPopupItem property.
            ActivityPopupItem = ActivityPopup;

            // The cast throws if the resource key is missing or does not hold a Style, so this key
            // must exist in the application resources.
            var expenseHorizontalStartLabelStyle = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"];

            // Unsubscribing first means this page holds at most one handler for the message.
            MessagingCenter.Unsubscribe<BaseHistoricalExpensePage>(this, "HistoricalExpDashRefreshCollection");
            // Any BaseHistoricalExpensePage can send this message to make the dashboard reload
            // from the database behind the busy indicator. OnDisappearing does not remove this
            // subscription, so it lasts as long as the page instance.
            MessagingCenter.Subscribe<BaseHistoricalExpensePage>(this, "HistoricalExpDashRefreshCollection", async expenseListModalView =>
            {
                Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowIndicatorPopup(); });
                await RefreshCollectionAsync();
                Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
            });

            // Handles the view model's notice that a request was cancelled. It dismisses the
            // indicator, restores the Search button's text and colour, and clears the cancel flag.
            // RetrievalInProgress is not touched here.
            MessagingCenter.Unsubscribe<HistoricalExpenseDashboardViewModel>(this, "CancelledAsyncRequest");
            MessagingCenter.Subscribe<HistoricalExpenseDashboardViewModel>(this, "CancelledAsyncRequest",
                historicalViewModel =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ActivityPopup.DismissPopup();
                        _viewModel.SearchButtonText = "Search";
                        _viewModel.SearchButtonColor = ConstantColors.DalvinorBlueColor;
                        _viewModel.UserInitiatedCancel = false;
                    });
                });

            // Adds a text-only toolbar item with priority 1 and no command on every platform
            // except Android.
            if (!App.IsAndroid)
            {
                ToolbarItems.Add(new ToolbarItem
                {
                    Text = "DalvinorImage",
                    Priority = 1,
                    Order = ToolbarItemOrder.Default
                });
            }

            // The icon comes from a glyph in the MaterialIconsRound font. DisplayActionSheet
            // returns the text of the chosen button: "Cancel", the destructive "Clear All", one of
            // the other four options, or null if the sheet is dismissed. "Cancel" and null match
            // no case.
            ToolbarItems.Add(new ToolbarItem
            {
                Text = "Settings",
                IconImageSource = new FontImageSource
                {
                    Glyph = "\uE5D4", FontFamily = "MaterialIconsRound"
                },
                Command = new Command(async () =>
                {
                    var result = await DisplayActionSheet("Historical Expense Dashboard Menu", "Cancel",
                        "Clear All", new[] { "Update All", "Help", "Settings", "Feedback" });
                    switch (result)
                    {
                        case "Update All":
                        {
                            // With no claims loaded there are no claim numbers to check, so
                            // "Update All" then does nothing at all.
                            if (_viewModel.ExpenseClaims.IsNotNullOrEmpty())
                            {
                                if (_updateCheckIsRunning)
                                {
                                    await DisplayAlert("WARNING", "An update check is already running in the background.", "OK");
                                    return;
                                }

                                if (_viewModel.RetrievalInProgress)
                                {
                                    await DisplayAlert("WARNING", "An search is already running. Please try again once that has completed.", "OK");
                                    return;
                                }

                                // The flag is set before the first await, so a second tap during
                                // the check is rejected by the guard above.
                                _updateCheckIsRunning = true;

                                Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowIndicatorPopup(); });

                                // ValidationErrors is tested before the returned value, so an
                                // error message takes precedence even when the check returned
                                // true. If the check returned true but listed no numbers, no
                                // branch below runs and no message is shown.
                                var checkUpdates = await _viewModel.CheckForClaimsNeedingUpdates();
                                if (!string.IsNullOrEmpty(_viewModel.ValidationErrors))
                                {
                                    await DisplayAlert("ERROR", _viewModel.ValidationErrors, "OK");
                                }
                                else if (!checkUpdates)
                                {
                                    await DisplayAlert("SUCCESS", "No updates were needed.", "OK");
                                }
                                else if (_viewModel.ExpenseClaimNumbersNeedingUpdate.IsNotNullOrEmpty())
                                {
                                    // The count is taken before the retrieval and drives the
                                    // wording. For example, 3 numbers give "3 claims were updated
                                    // successfully" and 1 gives "1 claim was updated
                                    // successfully".
                                    var claimsToUpdateCount = _viewModel.ExpenseClaimNumbersNeedingUpdate.Count;

                                    //Should only be updating historical claims by number
                                    var updated = await _viewModel.GetRemoteExpenseClaimsAsync(new ExpenseCriteria
                                    {
                                        DeliminitedClaimNumbers = string.Join(", ",
                                            _viewModel.ExpenseClaimNumbersNeedingUpdate.Select(i => i.ToString()).ToArray())
                                    });
                                    if (!updated)
                                    {
                                        await DisplayAlert("ERROR",
                                            string.IsNullOrEmpty(_viewModel.ValidationErrors)
                                                ? "Updating Historical Expense Claims failed for an unknown reason."
                                                : _viewModel.ValidationErrors, "OK");
                                    }

                                    // As in UpdateAllClaims: the list is reloaded from the
                                    // database, where the retrieval stored the updated claims.
                                    await RefreshCollectionAsync();

                                    // These four lines return the search button and retrieval
                                    // flags to their idle state, the same reset the search
                                    // handlers perform.
                                    _viewModel.SearchButtonText = "Search";
                                    _viewModel.SearchButtonColor = ConstantColors.DalvinorBlueColor;
                                    _viewModel.RetrievalInProgress = false;
                                    _viewModel.UserInitiatedCancel = false;

                                    // This success alert is shown only when the retrieval above
                                    // returned true.
                                    if (updated) await DisplayAlert("SUCCESS", (claimsToUpdateCount > 1
                                        ? claimsToUpdateCount + " claims were"
                                        : claimsToUpdateCount + " claim was")
                                        + " updated successfully", "OK");
                                }

                                // This reset runs only inside the non-empty branch, after a
                                // success or a failure. It also stamps the check time that
                                // OnAppearing's timeout compares against.
                                _updateCheckIsRunning = false;
                                _lastUpdateCheckUtc = DateTime.UtcNow;
                                Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
                            }

                            break;
                        }
                        case "Clear All":
                        {
                            // Any exception from the permission request is swallowed and treated
                            // as a refusal. Clearing proceeds only when storage-write permission
                            // is granted.
                            var grantedPermission = false;
                            try
                            {
                                grantedPermission = await NetworkHelper
                                    .CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>();
                            }
                            catch (Exception)
                            {
                                // ignored
                            }

                            if (!grantedPermission) return;
                            await ClearAll();

                            break;
                        }
                        case "Help":
                        {
                            // Builds the help modal from the current page size, shows it as a
                            // custom popup covering the whole page, then records Help as the
                            // visible modal. The general-modal cancel handler resets that value to
                            // None.
                            CreateHelpModalAction?.Invoke();
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ActivityPopup.ShowCustomPopup(CurrentCustomModalContentView,
                                    Constraint.Constant(0),
                                    Constraint.Constant(0),
                                    Constraint.Constant(Width),
                                    Constraint.Constant(Height));
                            });
                            VisibleModalViewType = ModalViewType.Help;
                            break;
                        }
                        case "Feedback":
                        {
                            // Asks for confirmation and opens the device email composer; see
                            // SendFeedbackAsync.
                            await SendFeedbackAsync();
                            break;
                        }
                        case "Settings":
                        {
                            // The settings page is pushed first, and ToExpenseProfileSettings is
                            // called only after the push has completed.
                            var settingsPage = new ApplicationSettingsTabbedPage();
                            await Navigation.PushAsync(settingsPage);
                            settingsPage.ToExpenseProfileSettings();
                            break;
                        }
                    }
                })
            });

            // Builds the status legend shown in the help modal. Each label pairs a status name,
            // coloured by ExpenseHelpers.GetStatusColor, with a plain description span.
            HelpStackLayout = new StackLayout
            {
                Children =
                {
                    new Label {Text = "Expense Status Descriptions:", Style = expenseHorizontalStartLabelStyle},

                    new Label
                    {
                        Style = expenseHorizontalStartLabelStyle,
                        FormattedText = new FormattedString
                        {
                            Spans =
                            {
                                new Span
                                    {Text = "Submitted", ForegroundColor = ExpenseHelpers.GetStatusColor("Submitted")},
                                new Span
                                {
                                    Text =
                                        " - The expense is in the first step of the expense approval process and is waiting on a decision by the Expense Admin"
                                }
                            }
                        }
                    },
                    new Label
                    {
                        Style = expenseHorizontalStartLabelStyle,
                        FormattedText = new FormattedString
                        {
                            Spans =
                            {
                                new Span
                                {
                                    Text = "Under Review",
                                    ForegroundColor = ExpenseHelpers.GetStatusColor("Under Review")
                                },
                                new Span
                                {
                                    Text =
                                        " - The expense has been sent to the Committee/Domicile Approver or the expense has been rejected by either the Committee/Domicile Approver or the Treasurer and is waiting on a decision by the Expense Admin"
                                }
                            }
                        }
                    },
                    new Label
                    {
                        Style = expenseHorizontalStartLabelStyle,
                        FormattedText = new FormattedString
                        {
                            Spans =
                            {
                                new Span
                                {
                                    // The displayed text differs from the colour key:
                                    // "Approved/1st Approved" is coloured with the "Approved" key.
                                    Text = "Approved/1st Approved",
                                    ForegroundColor = ExpenseHelpers.GetStatusColor("Approved")
                                },
                                new Span
                                {
                                    Text =
                                        " - The expense has been approved by the Committee/Domicile Approver and is waiting on a decision by the Expense Admin or the expense is waiting on a decision by the Treasurer"
                                }
                            }
                        }
                    },
                    new Label
                    {
                        Style = expenseHorizontalStartLabelStyle,
                        FormattedText = new FormattedString
                        {
                            Spans =
                            {
                                new Span
                                    {Text = "Rejected", ForegroundColor = ExpenseHelpers.GetStatusColor("Rejected")},
                                new Span
                                {
                                    Text =
                                        " - The expense has received a final rejection by the Committee/Domicile Approver, the Treasurer, and/or the Expense Admin"
                                }
                            }
                        }
                    },
                    new Label
                    {
                        Style = expenseHorizontalStartLabelStyle,
                        FormattedText = new FormattedString
                        {
                            Spans =
                            {
                                new Span
                                {
                                    // Likewise, "Closed/Ready To Pay" is coloured with the
                                    // "Closed" key.
                                    Text = "Closed/Ready To Pay",
                                    ForegroundColor = ExpenseHelpers.GetStatusColor("Closed")
                                },
                                new Span
                                {
                                    Text =
                                        " - The expense has received a final approval by the Committee/Domicile Approver, the Treasurer, and/or the Expense Admin, in same cases, and is waiting to be processed before being paid"
                                }
                            }
                        }
                    },
                    new Label
                    {
                        Style = expenseHorizontalStartLabelStyle,
                        FormattedText = new FormattedString
                        {
                            Spans =
                            {
                                new Span
                                    {Text = "Posted", ForegroundColor = ExpenseHelpers.GetStatusColor("Posted")},
                                new Span
                                {
                                    Text =
                                        " - The expense has completed processing and has been paid or is in the process of being paid"
                                }
                            }
                        }
                    }
                }
            };

            // The indicator shown here stays up until the dismissal at the end of OnAppearing.
            Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowIndicatorPopup(); });
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();

            // Called with nulls to set the padding for the current orientation before the
            // SizeChanged handler is attached below. OnSizeChanged ignores both arguments.
            OnSizeChanged(null, null);

            // The reload must come before the refresh test, because that test requires
            // ExpenseClaims to be non-empty.
            await RefreshCollectionAsync();

            // An automatic refresh starts only when no check or retrieval is running, claims are
            // loaded, and more than MediumRefreshTimeout has passed since the last check.
            if (!_updateCheckIsRunning && !_viewModel.RetrievalInProgress &&
                _viewModel.ExpenseClaims.IsNotNullOrEmpty() &&
                DateTime.UtcNow - _lastUpdateCheckUtc > ConstantNetworkSettings.MediumRefreshTimeout)
            {
                // Not awaited, so appearing continues at once. UpdateAllClaims posts its UI and
                // retrieval work to the main thread itself.
                Task.Run(UpdateAllClaims);
            }

            // Attached here and detached in OnDisappearing, so repeated appear and disappear
            // cycles leave exactly one handler.
            SizeChanged += OnSizeChanged;

            // The modal messages are subscribed on each appearance and removed in OnDisappearing.
            // Unsubscribing first avoids duplicate handlers if OnAppearing runs twice without a
            // disappearance in between.
            MessagingCenter.Unsubscribe<ExpenseGeneralModalView>(this, "ExpenseGeneralModalCancel");
            MessagingCenter.Subscribe<ExpenseGeneralModalView>(this, "ExpenseGeneralModalCancel",
                view =>
                {
                    Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
                    VisibleModalViewType = ModalViewType.None;
                });

            MessagingCenter.Unsubscribe<CalendarModalView>(this, "ExpenseCalendarModalCancel");
            MessagingCenter.Subscribe<CalendarModalView>(this, "ExpenseCalendarModalCancel",
                expensdeDate =>
                {
                    Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
                    VisibleModalViewType = ModalViewType.None;
                });

            MessagingCenter.Unsubscribe<CalendarModalView>(this, "ExpenseCalendarModalDateSelected");
            MessagingCenter.Subscribe<CalendarModalView>(this, "ExpenseCalendarModalDateSelected",
                calendarModalView =>
                {
                    // A changed date is written to StartDate or EndDate according to
                    // _selectedDateType. Any other type writes nothing. The popup is dismissed and
                    // the modal type reset either way.
                    if (_selectedDate != calendarModalView.SelectedDate)
                    {
                        _selectedDate = calendarModalView.SelectedDate;
                        switch (_selectedDateType)
                        {
                            case "StartDateType":
                                _viewModel.StartDate = _selectedDate;
                                break;
                            case "EndDateType":
                                _viewModel.EndDate = _selectedDate;
                                break;
                        }
                    }

                    Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
                    VisibleModalViewType = ModalViewType.None;
                });

            // DisplayAlert returns true only for the store button, so the store is opened only on
            // that choice, and "Later" skips it. SkipPinCheck is set before the app is left for
            // the store.
            if (!_skipVersionCheck && App.DoesAppNeedUpdate && await DisplayAlert("ERROR",
                "The DALVINOR Expense app is out of date. Please update this app in order to submit your expenses.",
                $"To {(App.IsAndroid ? "Google Play Store" : "App Store")}", "Later"))
            {
                App.SkipPinCheck = true;
                _skipVersionCheck = true;
                // A false result means the store page could not be opened, and the user sees the
                // standard error message instead.
                if (!_viewModel.OpenAppStorePage())
                {
                    await DisplayAlert("ERROR", ConstantMessages.AppStoreOpenError, "OK");
                }
            }

            _skipVersionCheck = false;

            // Dismisses the indicator shown by the constructor, or by any earlier step that left
            // it visible.
            Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Reverses each registration made in OnAppearing, except the constructor's two
            // subscriptions, which stay.
            SizeChanged -= OnSizeChanged;
            MessagingCenter.Unsubscribe<ExpenseGeneralModalView>(this, "ExpenseGeneralModalCancel");
            MessagingCenter.Unsubscribe<CalendarModalView>(this, "ExpenseCalendarModalCancel");
            MessagingCenter.Unsubscribe<CalendarModalView>(this, "ExpenseCalendarModalDateSelected");
            Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
            // Cancels whatever work the view model still has running when the page is left.
            _viewModel.CancelTasks();
        }

        /// <summary>
        /// Thickness(h, v) sets horizontal and vertical padding. A phone gets 15,3 in landscape and
        /// 5,3 in portrait; other devices get 30,5 and 15,5. Landscape means Width &gt; Height, so
        /// a square page counts as portrait.
        /// </summary>
        private void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            var landscape = Width > Height;
            if (App.IsPhone)
            {
                _viewModel.PaddingValue = landscape ? new Thickness(15, 3) : new Thickness(5, 3);
                return;
            }

            _viewModel.PaddingValue = landscape ? new Thickness(30, 5) : new Thickness(15, 5);
        }

        /// <summary>
        /// Refreshes every stored claim from the server by its claim number and then reloads the claims collection.
        /// </summary>
        private void UpdateAllClaims()
        {
            // Runs on a thread-pool thread from OnAppearing. Only the pending validation error
            // check and the list of claim numbers run here; everything else is posted to the main
            // thread.
            _updateCheckIsRunning = true;

            if (!string.IsNullOrEmpty(_viewModel.ValidationErrors))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("ERROR", _viewModel.ValidationErrors, "OK");
                });
            }
            else
            {
                // Every loaded claim's number is queued for refresh, not only those the update
                // check would flag. For example, claims 101, 102 and 103 become the criteria
                // string "101, 102, 103".
                _viewModel.ExpenseClaimNumbersNeedingUpdate =
                    _viewModel.ExpenseClaims.Select(claim => claim.ExpenseClaimNumber).ToList();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowIndicatorPopup(); });

                    // The retrieval stores the fetched claims, and RefreshCollectionAsync then
                    // reloads them from the database. A failure shows ValidationErrors, or a
                    // generic message when that is empty.
                    if (!await _viewModel.GetRemoteExpenseClaimsAsync(new ExpenseCriteria
                    {
                        DeliminitedClaimNumbers = string.Join(", ",
                            _viewModel.ExpenseClaimNumbersNeedingUpdate.Select(i => i.ToString()).ToArray())
                    }))
                    {
                        await DisplayAlert("ERROR",
                            string.IsNullOrEmpty(_viewModel.ValidationErrors)
                                ? "Retrieving Expense Claims failed for an unknown reason."
                                : _viewModel.ValidationErrors, "OK");
                    }

                    await RefreshCollectionAsync();

                    _viewModel.SearchButtonText = "Search";
                    _viewModel.SearchButtonColor = ConstantColors.DalvinorBlueColor;
                    _viewModel.RetrievalInProgress = false;
                    _viewModel.UserInitiatedCancel = false;

                    Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
                });
            }

            // Stamps the check time, so OnAppearing waits another MediumRefreshTimeout before it
            // starts the next automatic refresh.
            _updateCheckIsRunning = false;
            _lastUpdateCheckUtc = DateTime.UtcNow;
        }

        /// <summary>
        /// The OnCurrentExpenseClicked for the historical expense dashboard which will do a pop async action to destroy the current page and navigate back to the normal expense dashboard.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnCurrentExpenseClicked(object sender, EventArgs e)
        {
            //Handle our button clicks.
            if (!((Button) sender).Text.Contains("Historical"))
            {
                //If we aren't already displaying the historicalExpenseClaimPage, then go back to the previous page.
                await Navigation.PopAsync(false);
            }
        }

        /// <summary>
        /// Context-menu handler that removes one claim. It requires storage-write permission,
        /// deletes the claim through the view model, removes it from the bound collection, then
        /// reloads from the database.
        /// </summary>
        private async void OnClear(object sender, EventArgs args)
        {
            var grantedPermission = false;
            try
            {
                grantedPermission = await NetworkHelper
                    .CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>();
            }
            catch (Exception)
            {
                // ignored
            }

            if (!grantedPermission) return;

            // The as cast gives null when the parameter is not an ExpenseClaimDto. In that case
            // nothing is deleted and only the reload runs.
            var claim = ((MenuItem) sender).CommandParameter as ExpenseClaimDto;

            Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowIndicatorPopup(); });

            if (claim != null)
            {
                await _viewModel.ClearClaimAsync(claim);
                _viewModel.ExpenseClaims.Remove(claim);
            }

            await RefreshCollectionAsync();

            Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
        }

        /// <summary>
        /// ListView item tapped action to get the associated expense claim with the selected item.
        /// </summary>
        /// <param name="viewCell"></param>
        private async void OnListViewTextCellTapped(ViewCell viewCell)
        {
            // Taps on cells whose binding context is not a claim are ignored.
            if (!(viewCell.BindingContext is ExpenseClaimDto receivedClaim)) return;
            // The full claim is fetched before the detail page is created, so the page is pushed
            // only after that fetch completes.
            await Navigation.PushAsync(new HistoricalExpenseClaimPage(await _viewModel.GetFullExpenseClaimAsync(receivedClaim)));
            // Clearing the selection after navigation lets the same row be tapped again.
            ExpenseClaimListView.SelectedItem = null;
        }

        /// <summary>
        /// This OnAmountToPullSearchClicked event handler is called when the amount to pull button is tapped in the Historical Expense Dashboard.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private async void OnAmountToPullSearchClicked(object sender, EventArgs e)
        {
            // The button works as a toggle driven by its text. "Cancel" during a retrieval
            // requests cancellation and switches to a disabled "Canceling" state. Taps in that
            // state match neither branch and are ignored.
            if (_viewModel.RetrievalInProgress && _viewModel.SearchButtonText == "Cancel")
            {
                _viewModel.UserInitiatedCancel = true;
                _viewModel.CancelTasks();
                _viewModel.SearchButtonText = "Canceling";
                _viewModel.SearchButtonColor = ConstantColors.DisabledColor;
            }
            else if (_viewModel.SearchButtonText == "Search")
            {
                // The amount must parse as a positive int. For example, "25" gives 25, while "0",
                // "-3", "abc" and an out-of-range "99999999999" all fall through to "Invalid
                // amount entered."
                if (!string.IsNullOrWhiteSpace(_viewModel.AmountToPull) && int.TryParse(_viewModel.AmountToPull, out var amountToPull) && amountToPull > 0)
                {
                    if (_viewModel.RetrievalInProgress)
                    {
                        await DisplayAlert("ALERT", "Retrieval is already in progress.", "OK");
                        return;
                    }

                    // Deletes every stored claim from the database and the list before pulling, so
                    // the list afterwards holds only the newly retrieved claims.
                    await ClearAll();

                    Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowIndicatorPopup(); });

                    var criteria = new ExpenseCriteria {AmountToPull = amountToPull};
                    if (!await _viewModel.GetRemoteExpenseClaimsAsync(criteria))
                    {
                        await DisplayAlert("ERROR",
                            string.IsNullOrEmpty(_viewModel.ValidationErrors)
                                ? "Retrieving Expense Claims failed for an unknown reason."
                                : _viewModel.ValidationErrors, "OK");
                    }
                }
                else
                {
                    await DisplayAlert("ALERT", "Invalid amount entered.", "OK");
                }

                // This reset also runs after an invalid amount, which just re-applies the idle
                // state.
                _viewModel.SearchButtonText = "Search";
                _viewModel.SearchButtonColor = ConstantColors.DalvinorBlueColor;
                _viewModel.RetrievalInProgress = false;
                _viewModel.UserInitiatedCancel = false;

                Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
            }
        }

        /// <summary>
        /// This OnDateRangeSearchClicked event handler is called from when the search button is tapped in the Historical Expense Dashboard for searching by date range.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private async void OnDateRangeSearchClicked(object sender, EventArgs e)
        {
            // Uses the same Search/Cancel toggle as the amount search. The indicator is shown
            // before the branch is chosen.
            Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowIndicatorPopup(); });

            if (_viewModel.RetrievalInProgress && _viewModel.SearchButtonText == "Cancel")
            {
                _viewModel.UserInitiatedCancel = true;
                _viewModel.CancelTasks();
                _viewModel.SearchButtonText = "Canceling";
                _viewModel.SearchButtonColor = ConstantColors.DisabledColor;
            }
            else if (_viewModel.SearchButtonText == "Search")
            {
                if (_viewModel.RetrievalInProgress)
                {
                    await DisplayAlert("ALERT", "Retrieval is already in progress.", "OK");
                    return;
                }

                Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowIndicatorPopup(); });
                // StartDate and EndDate are the values written by the calendar modal's
                // date-selected handler.
                var criteria = new ExpenseCriteria {StartDate = _viewModel.StartDate, EndDate = _viewModel.EndDate};
                if (!await _viewModel.GetRemoteExpenseClaimsAsync(criteria))
                {
                    await DisplayAlert("ERROR",
                        string.IsNullOrEmpty(_viewModel.ValidationErrors)
                            ? "Retrieving Expense Claims failed for an unknown reason."
                            : _viewModel.ValidationErrors, "OK");
                }

                _viewModel.SearchButtonText = "Search";
                _viewModel.SearchButtonColor = ConstantColors.DalvinorBlueColor;
                _viewModel.RetrievalInProgress = false;
                _viewModel.UserInitiatedCancel = false;
                Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
            }
        }

        /// <summary>
        /// This SendFeedbackAsync function is used as a way to send the feedback email.
        /// </summary>
        /// <returns></returns>
        private async Task SendFeedbackAsync()
        {
            // Returns without sending anything unless the user confirms with "Yes".
            if (!await DisplayAlert("INFO", "Are you sure that you want to send a feedback email to DALVINOR?", "Yes",
                "No")) return;

            await Task.Delay(200);
            // SendEmail returns true when the composer was opened, which ends the method. The
            // message body is the view model's build and OS description.
            if (NetworkHelper.SendEmail("DALVINOR Expense Feedback", _viewModel.GetBuildOsString(), false,
                "Mobile-Feedback@union.example")) return;

            await DisplayAlert("ERROR",
                "This device seems to be unable to send emails at this time or an error occurred.", "OK");
        }

        /// <summary>
        /// This OnSelectDateTapped handler is used for when the user taps a date displayed in the StartDate or EndDate
        /// entry field so that a calendar modal view is presented to select a date.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectDateTapped(object sender, EventArgs e)
        {
            // The StyleId set in XAML identifies which date field was tapped.
            _selectedDateType = ((ContentView) sender).StyleId;

            switch (_selectedDateType)
            {
                case "StartDateType":
                    _selectedDate = _viewModel.StartDate;
                    break;
                case "EndDateType":
                    _selectedDate = _viewModel.EndDate;
                    break;
                // An unknown id opens the calendar on today, and the selection later matches
                // neither date case.
                default:
                    _selectedDate = DateTime.Today;
                    break;
            }

            // The calendar view is built after _selectedDate is set, because the modal reads that
            // field for its starting date.
            CreateCalendarModalAction?.Invoke();

            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.ShowCustomPopup(CurrentCustomModalContentView,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.Constant(Width),
                    Constraint.Constant(Height));
            });

            // Recording Calendar as the visible modal pairs with the calendar cancel and
            // date-selected handlers, which reset it to None.
            VisibleModalViewType = ModalViewType.Calendar;
        }

        /// <summary>
        /// Cell tapped that will be used for the list view when clicking on an item to update that ExpenseClaim.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnCellTapped(object sender, EventArgs eventArgs)
        {
            var cell = (ViewCell) sender;
            // Highlights the cell for about 300 ms, then resets its colour on the main thread.
            // Navigation starts at once without waiting for the highlight to end.
            cell.View.BackgroundColor = ConstantColors.HeaderColor;
            Task.Run(async () =>
            {
                await Task.Delay(300);
                Device.BeginInvokeOnMainThread(() => { cell.View.BackgroundColor = Color.Default; });
            });
            OnListViewTextCellTapped(cell);
        }

        /// <summary>
        /// This RefreshCollectionAsync will refresh the claims collection list view by pulling in all claims that are already in the database.
        /// This will NOT pull in any claims that are available as remote claims.
        /// </summary>
        /// <returns></returns>
        private async Task RefreshCollectionAsync()
        {
            // Reads only the local database, so claims that exist only on the server do not appear
            // until a retrieval stores them.
            await _viewModel.GetDbExpenseClaimsAsync();
        }


        private void AssignModalActions()
        {
            // Sizes are read when the action runs, not when it is assigned, so the modal matches
            // the current page. A phone gets 80% of the page and other devices 50%; for example, a
            // 1000x800 page gives a 500x400 modal.
            CreateHelpModalAction = () =>
            {
                CurrentCustomModalContentView = new ExpenseGeneralModalView((App.IsPhone ? Width * .8 : Width * .5), (App.IsPhone ? Height * .8 : Height * .5), HelpStackLayout);
            };
            CreateCalendarModalAction = () =>
            {
                // The calendar covers the whole page, is limited to MaximumDate, and opens on
                // _selectedDate.
                CurrentCustomModalContentView =
                    new CalendarModalView(Width, Height,
                        _viewModel.MaximumDate, _selectedDate);
            };
        }

        /// <summary>
        /// ClearAll will clear the database of all expense claims to remove expenses, and it will clear out the ExpenseClaims collection as well.
        /// </summary>
        /// <returns></returns>
        private async Task ClearAll()
        {
            Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowIndicatorPopup(); });

            // Each claim is deleted from the database one at a time. The collection itself is left
            // untouched during the loop, because changing it while enumerating would throw.
            foreach (var claim in _viewModel.ExpenseClaims)
            {
                await _viewModel.ClearClaimAsync(claim);
            }

            // Empties the bound collection only after every database delete has finished. With no
            // claims loaded, only the counters below change.
            _viewModel.ExpenseClaims.Clear();

            // The beta-test counters are reset as well, since no claims remain.
            _viewModel.NumberOfBetaTestClaims = 0;
            _viewModel.HasBetaTestClaims = false;

            Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
        }
    }
}
