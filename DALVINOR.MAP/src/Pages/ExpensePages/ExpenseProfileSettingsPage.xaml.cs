#region NameSpaces

using System;

using DALVINOR.MAP.Helpers;

using Xamarin.Forms;

#endregion

namespace DALVINOR.MAP.Pages.ExpensePages
{
  public partial class ExpenseProfileSettingsPage : BaseContentPage
  {
    #region Private Members
    private readonly Data.ViewModels.ExpenseViewModels.ExpenseProfileSettingsViewModel _viewModel;

    /// <summary>
    /// Indicates whether the page has a cancel button.
    /// </summary>
    private readonly bool _hasParentContainer;
    #endregion

    /// <summary>
    /// Create an instance of the Page.
    /// </summary>
    public ExpenseProfileSettingsPage(bool hasParentContainer = false)
    {
      // The binding context is set before InitializeComponent, so bindings in the markup resolve
      // against this view model.
      BindingContext = _viewModel = new Data.ViewModels.ExpenseViewModels.ExpenseProfileSettingsViewModel();
      InitializeComponent();
      _hasParentContainer = hasParentContainer;
      CancelButton.IsVisible = _hasParentContainer;
      if (_hasParentContainer)
      {
        // Without a parent container the cancel button is hidden and Clear takes the first column.
        Grid.SetRow(ClearButton, 0);
        Grid.SetColumn(ClearButton, 1);
      }
      else
      {
        Grid.SetRow(ClearButton, 0);
        Grid.SetColumn(ClearButton, 0);
      }
    }

    protected override async void OnAppearing()
    {
      base.OnAppearing();
      Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());

      // Get expense profile settings.
      await _viewModel.GetExpenseProfileSettingsAsync();

      // A fetch already under way leaves the fields as loaded so far; the network refresh is
      // skipped this time rather than started alongside it.
      if (_viewModel.IsInProgress)
      {
        // The expense profile settings are already in progress of
        // being retrieved.  Because of this do nothing--simply
        // wait until they are retrieved from persisted storage.
      }
      else if (App.IsConnected)
      {
        // We are connected to the internet.
        if (App.UserInfoRefreshTimeStamp == DateTime.MinValue || App.UserInfoRefreshTimeStamp <= DateTime.UtcNow.Subtract(ConstantNetworkSettings.GeneralRefreshTimeout))
        {
          // The time to refresh the user info has been hit--go and get the
          // new user info.
          App.UserInfoRefreshTimeStamp = DateTime.UtcNow;
          // The timestamp is set before the call, so a failed fetch still waits a full
          // GeneralRefreshTimeout before the next try.
          var userInfoRetrieved = await _viewModel.GetUserInfoAsync();
          if (userInfoRetrieved == false)
          {
            // Error retrieving user info.  Display error.
            await _viewModel.AlertService.DisplayAlert("ERROR", _viewModel.ServiceErrors, "OK");
          }
          else
          {
            // User info retrieved.
            if (_viewModel.CompareNewProfilesInfo() == false)
            {
              // The new and old expense profiles are different.
              // Would the user like to apply the new profile
              // information/settings?
              var results =
                  await DisplayAlert("ALERT",
                      "New user profile information has been retrieved. Would you like to apply the new user profile information?",
                      "Yes", "No");
              // Declining keeps the current values; the next prompt comes only after the refresh
              // timeout has passed again.
              if (results)
              {
                // Apply the new profile information/settings.
                await _viewModel.ApplyNewPropertiesAsync();
              }
            }
          }
        }
      }

      // Assign the fields on the screen.
      FirstName.Text = _viewModel.FirstName;
      // The screen is filled after any applied profile, so accepted server values show at once.
      MiddleInitial.Text = _viewModel.MiddleInitial;
      LastName.Text = _viewModel.LastName;
      Address.Text = _viewModel.Address;
      City.Text = _viewModel.City;
      State.Text = _viewModel.State;
      ZipCode.Text = _viewModel.ZipCode;
      Email.Text = _viewModel.Email;

      // The dismissal is queued on the main thread, so it runs after the show queued at the start.
      Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
    }

    private void OnClearClicked(object sender, EventArgs e)
    {
      // Clear out the expense profile settings.
      _viewModel.FirstName = string.Empty;
      _viewModel.MiddleInitial = string.Empty;
      _viewModel.LastName = string.Empty;
      _viewModel.Address = string.Empty;
      _viewModel.City = string.Empty;
      _viewModel.State = string.Empty;
      _viewModel.ZipCode = string.Empty;
      _viewModel.Email = string.Empty;
      // Only the view model is cleared here; the entries show the empty values only through their
      // bindings.
      FirstName?.Focus();
    }

    private async void OnCancel(object sender, EventArgs e)
    {
      // Go back a page.
      await Navigation.PopAsync();
    }

    protected override void OnDisappearing()
    {
      base.OnDisappearing();
      // Leaving the page mid-load would otherwise leave the indicator popup up, because
      // OnAppearing dismisses it only after its awaits finish.
      Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
    }
  }
}
