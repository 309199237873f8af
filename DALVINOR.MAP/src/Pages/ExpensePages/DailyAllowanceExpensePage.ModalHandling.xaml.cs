/*
 * Attaches close handlers to the two modal views inside the main content view: closing the general
 * modal dismisses the activity popup and clears VisibleModalViewType, while closing the group
 * modal cancels the date selection. Each call adds another pair of handlers, so it should run
 * once.
 */
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Helpers.Exceptions;
using DALVINOR.MAP.ViewModels.ExpenseViewModels;
using DALVINOR.MAP.Views;
using DALVINOR.MAP.Views.ExpenseViews;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    public partial class DailyAllowanceExpensePage : BaseCreateEditExpensePage
    {
        private void InitializeModalHandling()
        {
            ExpenseGeneralModalView expenseGeneralModalView = ExpenseTrackerMainContentView.FindByName<ExpenseGeneralModalView>("ExpenseGeneralModalView");
            expenseGeneralModalView.ClosedModal += view =>
            {
                // The dismissal is only queued to the main thread, so it may run after
                // VisibleModalViewType is reset below.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ActivityPopup.DismissPopup();
                });
                VisibleModalViewType = ModalViewType.None;
            };

            ExpenseGeneralGroupModalView expenseGeneralGroupModalView = ExpenseTrackerMainContentView.FindByName<ExpenseGeneralGroupModalView>("ExpenseGeneralGroupModalView");
            expenseGeneralGroupModalView.ClosedModal += async view =>
            {
                // The flag picks multi-date or single-date cancellation.
                if (_multiDateSelectedModal)
                {
                    await OnCancelSelectedDatesAsync();
                }
                else
                {
                    await OnCancelSelectedDateAsync();
                }
            };
        }
    }
}
