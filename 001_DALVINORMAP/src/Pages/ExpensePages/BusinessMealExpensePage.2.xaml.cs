using DALVINOR.MAP.Data;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Views.ExpenseViews;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    public partial class BusinessMealExpensePage : BaseCreateEditExpensePage
    {
        private void ExpenseOptionModalView_ModalViewClicked()
        {
            ActivityPopup.DismissPopup();
        }
        private void ExpenseGeneralModalView_ModalViewClicked()
        {
            ActivityPopup.DismissPopup();
        }

        private void ExpenseGeneralModalView_CancelButtonClicked(ExpenseGeneralModalView view)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });
            VisibleModalViewType = ModalViewType.None;
        }

        private void CalendarModalView_ModalViewClicked(CalendarModalView expensdeDate)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });
            VisibleModalViewType = ModalViewType.None;
        }
        private void CalendarModalView_SelectedDateChanged(CalendarModalView calendarModalView)
        {
            
            // Assign only on a real change so that setting the same date does not trigger a
            // property change.
            if(_viewModel.Date != calendarModalView.SelectedDate)
            {
                _viewModel.Date = calendarModalView.SelectedDate;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });

            VisibleModalViewType = ModalViewType.None;
        }
        private void ExpenseGeneralModalView_AttachedDocListClicked(ExpenseAttachedDocListModalView expenseDocCollections, Data.Models.ExpenseModels.DocumentTypes.Types docType)
        {
            _viewModel.RefreshImageCollections(docType, expenseDocCollections.ViewModel.Docs, expenseDocCollections.ViewModel.Uris);
            // Count refresh touches bound UI state, so it runs on the main thread together with
            // the dismiss.
            Device.BeginInvokeOnMainThread(() =>
            {
                _viewModel.RefreshDocumentCount(docType);
                ActivityPopup.DismissPopup();
            });

            VisibleModalViewType = ModalViewType.None;
        }
        private async void ExpenseGeneralModalView_DocButtonClicked(ExpenseAttachedDocListModalView expenseDocCollections, Data.Models.ExpenseModels.DocumentTypes.Types docType)
        {
            // Ignores taps while a document operation is still running, so that two pickers cannot
            // open at once.
            if (_uploadingDocIsInProgress)
            {
                return;
            }
            _viewModel.RefreshImageCollections(docType, expenseDocCollections.ViewModel.Docs, expenseDocCollections.ViewModel.Uris);
            // Read before the modal is hidden, while the selection still holds.
            var selectedItem = expenseDocCollections.SelectedItem;
            Device.BeginInvokeOnMainThread(() =>
            {
                _viewModel.RefreshDocumentCount(docType);
                ActivityPopup.DismissPopup();
            });

            VisibleModalViewType = ModalViewType.None;
            if (docType == Data.Models.ExpenseModels.DocumentTypes.Types.BusinessDoc)
            {
                await AttachedDocOptionAsync(selectedItem);
            }
            else
            {
                await PhotoButtonOptionAsync(docType, selectedItem);
            }
            // The flag is cleared only on normal completion; an exception from the awaited option
            // would leave it set.
            _uploadingDocIsInProgress = false;
        }

        private void ExpenseGeneralModalView_ClearButtonTapped()
        {
            ActivityPopup.DismissPopup();
        }
    }
}
