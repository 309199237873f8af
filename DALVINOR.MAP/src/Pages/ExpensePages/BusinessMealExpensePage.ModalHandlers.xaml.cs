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
        private async void AttachedDocsView_ListViewDocTapped(AttachedDocChooserPageViewModel view, DocumentTypes.Types type)
        {
            if (_viewModel.SavedBusinessMealExpense != null || _viewModel.CurrentBusinessMealExpense != null)
            {
                // Saved expense is preferred over current when both exist; the entity is re-read
                // so the doc list reflects what was last persisted, not the in-memory copy.
                var updatedFromDb = await App.BusinessMealExpenseRepo.GetAsync((_viewModel.SavedBusinessMealExpense ?? _viewModel.CurrentBusinessMealExpense).Id);
                #region Init With Docs From DB if Any
                if (updatedFromDb != null)
                {
                    // Only business documents are reloaded from the stored record on tap; other
                    // document types keep their in-memory collections.
                    if (type == DocumentTypes.Types.BusinessDoc)
                    {
                        _viewModel.InitExistingDocs(type, updatedFromDb.AttachedDocUris);
                        _viewModel.RefreshDocumentCount(type);
                    }
                }
                #endregion
            }

        }

#if false // another app's: its profile repository, view model members and logger exist nowhere here (README, "Not built here")
        /// <summary>
        /// async void: exceptions cannot reach a caller, so everything is caught here and surfaced
        /// as an alert after the indicator is dismissed.
        /// </summary>
        private async void GetRemoteData()
        {
            try
            {
                // Popup calls are marshalled to the main thread because this method continues on
                // whatever thread the awaits resume on.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ActivityPopup.ShowIndicatorPopup();
                });
                var getSecondsWaitingForGet = App.ExpenseCurrentProfilesRepo.GetSecondsDelta();

                // Profiles are refetched when none are loaded or the cached set is older than the
                // repository's expiration; otherwise the existing list is kept.
                if (_viewModel.ExpenseProfiles == null || _viewModel.ExpenseProfiles.Count == 0 || getSecondsWaitingForGet > App.ExpenseCurrentProfilesRepo.Expiration)
                {
                    var pr = await Profile.GetCurrentExpenseProfileAsync();
                    _viewModel.ExpenseProfiles = await pr.ToListAsync();
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    ActivityPopup.DismissPopup();
                });
            }
            catch(Exception ex)
            {
                AppCenterLogger.TrackError(ex);
                // The indicator must be dismissed before the alert, or it stays over the page.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ActivityPopup.DismissPopup();
                });
                await DisplayAlert(Constants.CommonItems.Alert, ex.Message, Constants.CommonItems.Cancel);
            }
        }
#endif
      
        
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
