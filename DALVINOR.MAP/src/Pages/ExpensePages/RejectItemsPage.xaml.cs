/*
 * Shows one rejected expense item read-only, with a Delete toolbar action and a help modal. The
 * constructor fills the fixed labels from the DTO, subscribes to the modal cancel message, adds
 * the Delete item, builds the help content and shows the busy popup. OnAppearing then fills the
 * amount, the rejection reason and, when needed, the other expense type name, and dismisses that
 * popup. OnDisappearing removes the cancel subscription and dismisses the popup again.
 */
using System;
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DALVINOR.MAP.Views.ExpenseViews;
using DALVINOR.MAP.Views;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RejectItemsPage : BaseCreateEditExpensePage
    {
        /// <summary>
        /// Supplies CurrentRejectedItem, the other expense type list, the alert service and service
        /// errors used across the constructor, OnAppearing and the Delete command.
        /// </summary>
        private readonly ExpenseRejectedItemsViewModel _viewModel;
        /// <summary>
        /// Set true only for an item with a claim number, type "Other Expense" and a sub type;
        /// OnAppearing loads and looks up the type name only when it is true.
        /// </summary>
        private readonly bool _loadOtherExpenseTypes;

        public RejectItemsPage(Data.Models.ExpenseModels.RejectItemDto rejectedItem)
        {
            InitializeComponent();
            ActivityPopupItem = ActivityPopup;
            _loadOtherExpenseTypes = false;
            _viewModel = new ExpenseRejectedItemsViewModel(rejectedItem);
            // The help action reads HelpStackLayout only when it is invoked, so it can be assigned
            // before that layout is built further down.
            AssignModalActions();

            //set display data
            if (!string.IsNullOrEmpty(rejectedItem.ExpenseClaimNum))
            {
                ExpenseClaimNumLabel.Text = "Expense Claim Number";
                ExpenseClaimNumText.Text = rejectedItem.ExpenseClaimNum;
                ExpenseTypeStackLayout.IsVisible = true;
                ExpenseTypeText.Text = rejectedItem.ExpenseType;
                // The type check is an exact, case-sensitive match; without a sub type code there
                // is nothing to look up, so the section stays hidden.
                if (rejectedItem.ExpenseType == "Other Expense" && !string.IsNullOrEmpty(rejectedItem.SubExpenseType))
                {
                    OtherExpenseTypeStackLayout.IsVisible = true;
                    _loadOtherExpenseTypes = true;
                }
                else OtherExpenseTypeStackLayout.IsVisible = false;
            }
            // A missing or MinValue end date means a single-day item: only the start date shows,
            // labelled as the item date, e.g. "Mar 05, 2021".
            if (rejectedItem.EndDate is null || rejectedItem.EndDate == DateTime.MinValue)
            {
                StartDateLabel.Text = "Expense Item Date";
                StartDateText.Text = rejectedItem.StartDate.Date.ToString("MMM dd, yyyy");
                EndDateStackLayout.IsVisible = false;
            }
            else
            {
                StartDateLabel.Text = "Expense Item Start Date";
                StartDateText.Text = rejectedItem.StartDate.Date.ToString("MMM dd, yyyy");
                EndDateStackLayout.IsVisible = true;
                EndDateText.Text = rejectedItem.EndDate.Value.Date.ToString("MMM dd, yyyy");
            }
            // Unsubscribing first leaves this page with a single handler for the cancel message.
            MessagingCenter.Unsubscribe<ExpenseGeneralModalView>
                (this, "ExpenseGeneralModalCancel");
            MessagingCenter.Subscribe<ExpenseGeneralModalView>(this,
                                                               "ExpenseGeneralModalCancel",
                                                               (view) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ActivityPopup.DismissPopup();
                });
                // Cancelling closes the modal, so the visible modal type is reset to none.
                VisibleModalViewType = ModalViewType.None;
            });
            ToolbarItems.Add(new ToolbarItem
            {
                Text = "Delete",
                Command = new Command(async () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ActivityPopup.ShowIndicatorPopup();
                    });
                    // Deletes the same DTO the page was built from; a false result means the view
                    // model recorded why in ServiceErrors or failed without detail.
                    if (await _viewModel.DeleteDbRejectedItemAsync(rejectedItem))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ActivityPopup.DismissPopup();
                        });
                        await Navigation.PopAsync();
                        // The refresh message is sent only when the page now on top after the pop
                        // is the dashboard.
                        if (App.AppNavPage.CurrentPage.GetType() == typeof(ExpenseDashboard))
                        {
                            MessagingCenter.Send("something", "ExpenseDashboardRefreshCollection");
                        }
                    }
                    else
                    {
                        // Uses a fixed message when ServiceErrors is empty; the popup is dismissed
                        // only after the user closes the alert.
                        await _viewModel.AlertService.DisplayAlert("ALERT",
                                                                   string.IsNullOrEmpty(_viewModel.ServiceErrors) ?
                                                                        "Deletion of the Rejected Item failed for unknown reasons." :
                                                                        _viewModel.ServiceErrors,
                                                                   "OK");
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ActivityPopup.DismissPopup();
                        });
                    }
                })
            });
            HelpStackLayout = new StackLayout
            {
                Children =
                {
                    new Label
                    {
                        Style = (Style)Xamarin.Forms.Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                        Text = "The rejected item information should be used to identify the expense claim and the item in that expense claim that was rejected. " +
                            "With this information you can contact the Expense Claim Admin with any questions and/or you can attempt to submit a new claim and correct any issues that were identified."
                    }
                }
            };
            // This indicator stays up until OnAppearing has finished filling the page.
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.ShowIndicatorPopup();
            });
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            AmountText.Text = _viewModel.CurrentRejectedItem.Amount.ToString("C");
            // A reason holding "_-_" or "_+_" is a list of entries split on "_-_", each as text
            // "_+_" tag; only text whose tag starts with "user" (any case) is shown. For "No
            // receipt_+_user_-_R12_+_system" the label shows "No receipt". If several match, the
            // last wins; if none match, the label keeps its earlier text.
            if (_viewModel.CurrentRejectedItem.ReasonForRejection.Contains("_-_")
                || _viewModel.CurrentRejectedItem.ReasonForRejection.Contains("_+_"))
            {
                string[] reasons = _viewModel.CurrentRejectedItem.ReasonForRejection
                                                        .Split(new string[] { "_-_" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var reason in reasons)
                {
                    string[] segments = reason.Split(new string[] { "_+_" }, StringSplitOptions.RemoveEmptyEntries);
                    if (segments.Length > 1 && segments[1].StartsWith("user", StringComparison.OrdinalIgnoreCase))
                        RejectedReasonText.Text = segments[0];
                }
            }
            else RejectedReasonText.Text = _viewModel.CurrentRejectedItem.ReasonForRejection;
            if (_loadOtherExpenseTypes == true)
            {
                if (App.IsConnected)
                {
                    // The list is fetched from the service when it was never refreshed or the
                    // stamp is older than GeneralRefreshTimeout; otherwise, and whenever offline,
                    // the locally stored list is used.
                    if (App.OtherExpenseTypeRefreshTimeStamp == default(DateTime) ||
                            App.OtherExpenseTypeRefreshTimeStamp <= DateTime.Now.Subtract(ConstantNetworkSettings.GeneralRefreshTimeout))
                    {
                        await _viewModel.GetOtherExpenseTypeInfoAsync();
                    }
                    else
                    {
                        await _viewModel.GetLocalOtherExpenseTypesAsync();
                    }
                }
                else await _viewModel.GetLocalOtherExpenseTypesAsync();
                // Find returns null when no type has the item's SubExpenseType code; the name is
                // then left empty so the dismiss below still runs.
                OtherExpenseTypeText.Text = _viewModel.OtherExpenseTypes.Find(expenseType => expenseType.OtherExpenseTypeCode ==
                                                                                        _viewModel.CurrentRejectedItem.SubExpenseType)?.Name;
            }
            // Re-lays out the scroll view after the texts above changed their sizes.
            RejectedItemScrollView.ForceLayout();
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The subscription is made only in the constructor, so after this call the page no
            // longer reacts to modal cancels, even if it appears again.
            MessagingCenter.Unsubscribe<ExpenseGeneralModalView>
                (this, "ExpenseGeneralModalCancel");
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });
        }

        #region - Modal Actions Methods -
        private void AssignModalActions()
        {
            CreateHelpModalAction = () =>
            {
                // The modal takes 80% of the page's width and height on a phone and 50% elsewhere,
                // measured when the action runs; a 400 by 700 phone page gives 320 by 560.
                CurrentCustomModalContentView = new ExpenseGeneralModalView(App.IsPhone ? Width * 0.8 : Width * 0.5,
                                                                            App.IsPhone ? Height * 0.8 : Height * 0.5,
                                                                            HelpStackLayout);
            };
        }
        #endregion
    }
}
