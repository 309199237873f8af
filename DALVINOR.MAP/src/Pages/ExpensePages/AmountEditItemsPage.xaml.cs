/*
 * Shows one amount edit item read-only and lets the user delete it. The constructor fills the
 * claim, expense type and date rows from the passed item, adds a Delete toolbar command, and shows
 * a busy popup. OnAppearing dismisses that popup after it fills the amounts and comment and, when
 * needed, the other-expense sub-type name. The view model holds the item and does the deleting and
 * type loading. The help modal's cancel message is subscribed only while the page is visible.
 */
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using DALVINOR.MAP.Views;
using DALVINOR.MAP.Views.ExpenseViews;
using System;
using DALVINOR.MAP.Helpers.Controls;
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    public partial class AmountEditItemsPage : BaseCreateEditExpensePage
    {
        #region Fields

        /// <summary>
        /// Created once in the constructor; OnAppearing and the Delete command both read the item
        /// it holds.
        /// </summary>
        private readonly ExpenseAmountEditItemsViewModel _viewModel;
        /// <summary>
        /// Set only in the constructor, and true only when a claim number exists, the type is
        /// "Other Expense" and a sub-type code is present; it tells OnAppearing to load the other
        /// expense type list.
        /// </summary>
        private readonly bool _loadOtherExpenseTypes;

        #endregion Fields

        #region Constructor.

        public AmountEditItemsPage(AmountEditItemDto amountEditItem) : base()
        {
            InitializeComponent();
            // Only stores a factory; HelpStackLayout and the page size are read later, when help
            // is opened, so the help content built in OnAppearing is what gets shown.
            AssignModalActions();
            ActivityPopupItem = ActivityPopup;

            _loadOtherExpenseTypes = false;

            _viewModel = new ExpenseAmountEditItemsViewModel(amountEditItem);

            // The claim and type rows are set only when a claim number exists; otherwise the
            // constructor leaves these controls untouched.
            if (!string.IsNullOrEmpty(amountEditItem.ExpenseClaimNum))
            {
                ExpenseClaimNumLabel.Text = "Expense Claim Number";
                ExpenseClaimNumText.Text = amountEditItem.ExpenseClaimNum;
                ExpenseTypeStackLayout.IsVisible = true;
                ExpenseTypeText.Text = amountEditItem.ExpenseType;

                if (amountEditItem.ExpenseType == "Other Expense" && !string.IsNullOrEmpty(amountEditItem.SubExpenseType))
                {
                    OtherExpenseTypeStackLayout.IsVisible = true;
                    _loadOtherExpenseTypes = true;
                }
                else
                    OtherExpenseTypeStackLayout.IsVisible = false;
            } 


            // A null or MinValue end date marks a single-day item, so the start date is relabelled
            // as the item date and the end-date row is hidden.
            if (amountEditItem.EndDate == null || amountEditItem.EndDate == DateTime.MinValue)
            {
                StartDateLabel.Text = "Expense Item Date";
                StartDateText.Text = amountEditItem.StartDate.Date.ToString("MMM dd, yyyy");

                EndDateStackLayout.IsVisible = false;
            }
            else
            {
                StartDateLabel.Text = "Expense Item Start Date";
                StartDateText.Text = amountEditItem.StartDate.Date.ToString("MMM dd, yyyy");

                EndDateStackLayout.IsVisible = true;
                EndDateText.Text = amountEditItem.EndDate.Value.Date.ToString("MMM dd, yyyy");
            }

            // On a failed delete the popup is dismissed, an alert shows the service error (or a
            // generic message when that is empty), and the page stays open; on success the page is
            // popped.
            ToolbarItems.Add(new ToolbarItem
            {
                Text = "Delete",
                Command = new Command(async () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ActivityPopup.ShowIndicatorPopup();
                    });

                    if (!await _viewModel.DeleteDbAmountEditItemAsync(amountEditItem))
                    {
                        await _viewModel.AlertService.DisplayAlert("ALERT",
                                                       string.IsNullOrEmpty(_viewModel.ServiceErrors)
                                                       ? "Deletion of the Amount Edit Item failed for unknown reasons."
                                                       : _viewModel.ServiceErrors,
                                                       "OK");

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ActivityPopup.DismissPopup();
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ActivityPopup.DismissPopup();
                        });

                        await this.Navigation.PopAsync();

                        // Checked after PopAsync, so CurrentPage is the page now on top; the
                        // refresh message is sent only when that page is the dashboard.
                        if (App.AppNavPage.CurrentPage.GetType() == typeof(ExpenseDashboard))
                            MessagingCenter.Send("something", "ExpenseDashboardRefreshCollection");
                    }
                }),
            });

            // The popup stays up until OnAppearing has filled the fields and dismisses it.
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.ShowIndicatorPopup();
            });
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Unsubscribing first stops a second appearance from registering the handler twice.
            MessagingCenter.Unsubscribe<ExpenseGeneralModalView>(this, "ExpenseGeneralModalCancel");

            MessagingCenter.Subscribe<ExpenseGeneralModalView>(this, "ExpenseGeneralModalCancel", (view) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ActivityPopup.DismissPopup();
                });

                // Resetting the visible modal type is what closes the help modal on cancel.
                VisibleModalViewType = ModalViewType.None;
            });

            this.HelpStackLayout = new StackLayout()
            {
                Children =
                {
                    new Label()
                    {
                        Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                        Text = "The Amount Edit Item information should be used to identify the expense claim and the item in that expense claim that had its amount edited, along with why that amount was edited."
                    }
                }
            };

            // The "C" format uses the current culture's currency; in en-US, 12.5 becomes "$12.50".
            OldAmountText.Text = _viewModel.CurrentAmountEditItem.OldAmount.ToString("C");
            NewAmountText.Text = _viewModel.CurrentAmountEditItem.NewAmount.ToString("C");
            AmountEditCommentText.Text = _viewModel.CurrentAmountEditItem.Comment;

            if (_loadOtherExpenseTypes)
            {
                // Fetches from the service when online and the cached list was never refreshed or
                // is older than GeneralRefreshTimeout; otherwise it reads the local copy. With a
                // one-hour timeout, a two-hour-old timestamp triggers a fetch.
                if (App.IsConnected && (App.OtherExpenseTypeRefreshTimeStamp == DateTime.MinValue ||
                                        App.OtherExpenseTypeRefreshTimeStamp <= DateTime.Now.Subtract(ConstantNetworkSettings.GeneralRefreshTimeout)))
                    await _viewModel.GetOtherExpenseTypeInfoAsync();
                else
                    await _viewModel.GetLocalOtherExpenseTypesAsync();

                // Find returns null when no loaded type has a matching code, and the sub-type name
                // is then left empty.
                OtherExpenseTypeText.Text = _viewModel.OtherExpenseTypes.Find(expenseType => expenseType.OtherExpenseTypeCode == _viewModel.CurrentAmountEditItem.SubExpenseType)?.Name;
            }

            // Forces a relayout because the texts set above can change the row heights.
            AmountEditItemScrollView.ForceLayout();

            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Paired with OnAppearing so the cancel handler runs only while this page is showing.
            MessagingCenter.Unsubscribe<ExpenseGeneralModalView>(this, "ExpenseGeneralModalCancel");

            // Dismisses the popup so it does not stay shown after the page is left.
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });
        }

        private void AssignModalActions()
        {
            CreateHelpModalAction = () =>
            {
                // The modal is 80% of the page's width and height on phones and 50% otherwise; for
                // example, a 400-wide phone page gives a 320-wide modal.
                this.CurrentCustomModalContentView = new ExpenseGeneralModalView((App.IsPhone ? this.Width * 0.8 : this.Width * 0.5),
                                                                                   (App.IsPhone ? this.Height * 0.8 : this.Height * 0.5),
                                                                                   this.HelpStackLayout);
            };
        }

        #endregion Constructor.
    }
}
