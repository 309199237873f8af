/*
 * Shows a read-only page for a rejected expense record. It presents the record as a claim when it
 * carries a claim number and otherwise as a cash advance event. The constructor fills the header
 * and date labels, creates the view model and adds a Delete toolbar command, then shows the
 * activity popup. OnAppearing fills in the amount and rejection reason, builds the help content,
 * and dismisses that popup. The subscription to the modal cancel message lasts only from appearing
 * to disappearing.
 */
using System;
using System.Linq;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using DALVINOR.MAP.Views.ExpenseViews;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages.ExpensePages
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class RejectClaimsPage : BaseCreateEditExpensePage
  {
    #region private variables

    // Used to identify what type of Expense we are showing in the View
    private readonly string _expenseTypeText;

    private enum ExpenseType { Claim, Event }

    #endregion

    // Page View Model
    private readonly ExpenseRejectedClaimsExpensesViewModel _viewModel;

    public RejectClaimsPage(RejectClaimDto rejectedClaim)
    {
      InitializeComponent();
      // This only stores a lambda. HelpStackLayout is not built until OnAppearing, and the lambda
      // reads it when it is invoked, not now.
      AssignModalActions();

      // Setting the ActivityPopup Reference
      ActivityPopupItem = ActivityPopup;

      _viewModel = new ExpenseRejectedClaimsExpensesViewModel(rejectedClaim);

      // Format what we see in depending on if the rejected header is a claim or an event
      if (!string.IsNullOrEmpty(rejectedClaim.ExpenseClaimNum))
      {
        Title = "Rejected Expense Claim";
        _expenseTypeText = ExpenseType.Claim.ToString();
        ExpenseClaimNumLabel.Text = $"Expense {ExpenseType.Claim} Number";
        ExpenseClaimNumText.Text = rejectedClaim.ExpenseClaimNum;
        // The end date counts as absent when it is null or DateTime.MinValue. In that case a
        // single "Date" label is used and the end-date row is hidden. Dates use the format "MMM
        // dd, yyyy", with a three-letter month and a two-digit day.
        if (rejectedClaim.EndDate == null || rejectedClaim.EndDate == DateTime.MinValue)
        {
          StartDateLabel.Text = $"Expense {ExpenseType.Claim} Date";
          StartDateText.Text = rejectedClaim.StartDate.Date.ToString("MMM dd, yyyy");
          EndDateStackLayout.IsVisible = false;
        }
        else
        {
          StartDateLabel.Text = $"Expense {ExpenseType.Claim} Start Date";
          StartDateText.Text = rejectedClaim.StartDate.Date.ToString("MMM dd, yyyy");
          EndDateStackLayout.IsVisible = true;
          // Calling .Value cannot throw here, because the condition above already excluded null.
          EndDateText.Text = rejectedClaim.EndDate.Value.Date.ToString("MMM dd, yyyy");
        }
      }
      else 
      {
        // Else we present it as an event
        Title = "Rejected Cash Advance Event Details";
        _expenseTypeText = ExpenseType.Event.ToString();
        ExpenseClaimNumLabel.Text = $"Cash Advance ID";
        ExpenseClaimNumText.Text = rejectedClaim.EventId.ToString();
        if (rejectedClaim.EndDate == null || rejectedClaim.EndDate == DateTime.MinValue)
        {
          StartDateLabel.Text = $"Expense {ExpenseType.Event} Date";
          StartDateText.Text = rejectedClaim.StartDate.Date.ToString("MMM dd, yyyy");
          EndDateStackLayout.IsVisible = false;
        }
        else
        {
          StartDateLabel.Text = $"Expense {ExpenseType.Event} Start Date";
          StartDateText.Text = rejectedClaim.StartDate.Date.ToString("MMM dd, yyyy");
          EndDateStackLayout.IsVisible = true;
          EndDateText.Text = rejectedClaim.EndDate.Value.Date.ToString("MMM dd, yyyy");
        }
      }

      ToolbarItems.Add(new ToolbarItem
      {
        Text = "Delete",
        IsDestructive = true,
        Command = new Command(async () =>
        {
          // The popup is shown before the delete starts, and both the failure path and the success
          // path dismiss it.
          Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());

          var wasDeleteSuccessful = await _viewModel.DeleteDbRejectedClaimExpenseAsync(rejectedClaim);

          if (!wasDeleteSuccessful)
          {
            // When ServiceErrors is null or empty, the alert falls back to a generic message that
            // names the expense type.
            await _viewModel.AlertService.DisplayAlert("ALERT",
              string.IsNullOrEmpty(_viewModel.ServiceErrors)
                ? $"Deletion of the Rejected {_expenseTypeText} failed for unknown reasons."
                : _viewModel.ServiceErrors, "OK");
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
            return;
          }

          Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
          
          // The page is popped first, and then the page now on top is checked. The refresh message
          // is sent only when that page is an ExpenseDashboard.
          await Navigation.PopAsync();

          if (App.AppNavPage.CurrentPage.GetType() == typeof(ExpenseDashboard))
          {
            MessagingCenter.Send("something", "ExpenseDashboardRefreshCollection");
          }

        })
      });

      // This popup stays up until the end of OnAppearing, after the amount and reason are filled.
      Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();
      // Unsubscribe from previous one and Resubscribe to ExpenseGeneralModalCancel Event
      MessagingCenter.Unsubscribe<ExpenseGeneralModalView>(this, "ExpenseGeneralModalCancel");
      MessagingCenter.Subscribe<ExpenseGeneralModalView>(this, "ExpenseGeneralModalCancel", view =>
      {
        Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
        // Cancelling a modal dismisses the popup and resets VisibleModalViewType to None.
        VisibleModalViewType = ModalViewType.None;
      }, null);

      // The help content is rebuilt on each appearance. The help modal action reads this property
      // whenever it runs.
      HelpStackLayout = new StackLayout
      {
        Children =
        {
          new Label
          {
            Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
            Text = $"The Rejected {_expenseTypeText} information should be used to identify the " +
                   $"{_expenseTypeText} that was rejected. With this information you can contact the Accounting Expense " +
                   $"Admin with any questions and/or you can attempt to submit a new claim and correct any issues that " +
                   "were identified."
          }
        }
      };
      
      // The "C" format renders the amount as currency in the current culture.
      AmountText.Text = _viewModel.CurrentRejectedClaim.Amount.ToString("C");
      RejectedReasonText.Text = _viewModel.CurrentRejectedClaim.ReasonForRejection;
      // Forces the scroll view to re-measure after the label texts change.
      RejectedClaimScrollView.ForceLayout();

      Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
    }

    protected override void OnDisappearing()
    {
      base.OnDisappearing();
      MessagingCenter.Unsubscribe<ExpenseGeneralModalView>(this, "ExpenseGeneralModalCancel");
      Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
    }

    private void AssignModalActions()
    {
      CreateHelpModalAction = () =>
      {
        // The modal is 80% of the page's width and height on a phone and 50% otherwise. For
        // example, a 400-wide phone page gives a modal 320 wide.
        CurrentCustomModalContentView = new ExpenseGeneralModalView(App.IsPhone ? Width * .8 : Width * .5,
          App.IsPhone ? Height * .8 : Height * .5, HelpStackLayout);
      };
    }
  }
}
