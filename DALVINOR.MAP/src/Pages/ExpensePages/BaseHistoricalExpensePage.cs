/*
 * Base page for viewing a past expense claim. It binds a HistoricalExpenseViewModel holding the
 * given claim and adds a destructive Clear toolbar item. Clear asks for storage write permission,
 * then deletes the claim through the view model behind a busy indicator. It then either returns to
 * the previous page and signals the historical dashboard to refresh, or reports the failure.
 * ActivityPopupItem is only ever used through null-conditional calls.
 */
using System;
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    public  class BaseHistoricalExpensePage : BaseContentPage
    {
        protected readonly HistoricalExpenseViewModel ViewModel;
        protected ActivityIndicatorPopup ActivityPopupItem;

        /// <summary>
        /// The claim defaults to null and is stored on the view model unchanged.
        /// </summary>
        public BaseHistoricalExpensePage(Data.Models.ExpenseModels.ExpenseClaimDto claim = null)
        {
            ViewModel = ViewModel = new HistoricalExpenseViewModel {Claim = claim};
            BindingContext = ViewModel;

            ToolbarItems.Add(new ToolbarItem
            {
                Text = "Clear",
                IsDestructive = true,
                Command = new Command(async () =>
                {
                    var grantedPermission = false;
                    // An exception from the permission request leaves grantedPermission false, so
                    // it is handled like a denial and the command returns without deleting.
                    try
                    {
                        grantedPermission = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>();
                    }
                    catch (Exception)
                    {
                    }

                    if (!grantedPermission)
                    {
                        return;
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ActivityPopupItem?.ShowIndicatorPopup();
                    });

                    // The indicator is dismissed before PopAsync on success and after the alert on
                    // failure, so it covers the whole delete call.
                    if (await ViewModel.DeleteExpenseAsync(ViewModel.Claim))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ActivityPopupItem?.DismissPopup();
                        });
                        await Navigation.PopAsync();
                        // After the pop, CurrentPage is the page that was underneath. The refresh
                        // message, sent with this page as sender, goes out only when that page is
                        // a HistoricalExpenseDashboard.
                        if (App.AppNavPage.CurrentPage.GetType() == typeof(HistoricalExpenseDashboard))
                        {
                            MessagingCenter.Send(this, "HistoricalExpDashRefreshCollection");
                        }
                    }
                    else
                    {
                        // The alert is awaited first, so the indicator stays up until the user
                        // closes it. The message names the page Title.
                        await DisplayAlert("ERROR", "Clearing the " + Title + " failed for unknown reasons.", "OK");
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ActivityPopupItem?.DismissPopup();
                        });
                    }
                })
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            Device.BeginInvokeOnMainThread(() =>
            {
                // Null-conditional, because the popup field may never have been assigned on this
                // page.
                ActivityPopupItem?.DismissPopup();
            });
        }
    }
}
