/*
 * Drives the attached-document menu and builds the modal views for the other-expense page.
 * AttachedDocOptionAsync shows an action sheet for either the whole attachment list (null
 * document) or one document. It then opens the list modal, deletes after confirmation and
 * storage-write permission, or opens the document. AssignModalActions and
 * AssignReceiptViewerModalAction store lambdas that only set CurrentCustomModalContentView, sized
 * from the page's current Width and Height. A caller must invoke one of these lambdas before
 * showing the popup, as the "View All" branch does.
 */
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Views.ExpenseViews;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static DALVINOR.MAP.Data.Models.ExpenseModels.DocumentTypes;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    /// <summary>
    /// Other Expense Page.
    /// </summary>
    public partial class OtherExpensePage : BaseCreateEditExpensePage
    {
        /// <summary>
        /// Passing null offers the list-wide options "Delete All" and "View All"; a specific
        /// document gets "Delete document" and "Open with...".
        /// </summary>
        private async Task AttachedDocOptionAsync(ListViewDocument doc)
        {
            _uploadingDocIsInProgress = true;

            bool grantedStoragePermission = false;
            string choice;

            if (doc == null)
            {
                choice = await DisplayActionSheet("View Attached PDF(s)", "Cancel", "Delete All", "View All");
            }
            else
            {
                choice = await DisplayActionSheet("View Attached PDF(s)", "Cancel", "Delete document", "Open with...");
            }

            await Task.Delay(200);
            switch (choice)
            {
                case "View All":
                    // The action must run first so CurrentCustomModalContentView already holds the
                    // new list view when ShowCustomPopup reads it; the popup spans the page from
                    // (0, 0) to Width by Height.
                    CreateReceiptListModalAction?.Invoke(Types.OtherExpenseDoc);
                    Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowCustomPopup(CurrentCustomModalContentView, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(Width), Constraint.Constant(Height)); });
                    VisibleModalViewType = ModalViewType.OtherDocList;
                    break;

                case "Delete All":
                    if (await DisplayAlert("INFO", "Are you sure?", "Continue", "Cancel"))
                    {
                        try
                        {
                            // A thrown exception is swallowed and leaves grantedStoragePermission
                            // false, so the next line leaves without deleting anything.
                            grantedStoragePermission = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>();
                        }
                        catch (Exception)
                        {
                        }

                        if (!grantedStoragePermission) return;

                        Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());

                        if (_viewModel.Docs.IsNotNullOrEmpty())
                        {
                            // ToList iterates over a separate list, so removing items from Docs
                            // inside the loop does not change the sequence being enumerated.
                            foreach (ListViewDocument listViewDocument in _viewModel.Docs.ToList())
                            {
                                _viewModel.RemoveDocument(Types.OtherExpenseDoc, listViewDocument);
                            }
                        }

                        // The document count is refreshed and the busy indicator dismissed on the
                        // main thread, after all removals have been issued.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _viewModel.RefreshDocumentCount(Types.OtherExpenseDoc);
                            ActivityPopup.DismissPopup();
                        });

                        _viewModel.ExpenseIsEdited = true;
                    }
                    else
                    {
                        // Declining the confirmation returns before the final line, so the expense
                        // is not marked as edited.
                        return;
                    }
                    break;

                case "Delete document":
                    if (await DisplayAlert("INFO", "Are you sure?", "Continue", "Cancel"))
                    {
                        try
                        {
                            grantedStoragePermission = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>();
                        }
                        catch (Exception)
                        {
                        }

                        if (!grantedStoragePermission) return;

                        Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());

                        _viewModel.RemoveDocument(Types.OtherExpenseDoc, doc);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _viewModel.RefreshDocumentCount(Types.OtherExpenseDoc);
                            ActivityPopup.DismissPopup();
                        });

                        _viewModel.ExpenseIsEdited = true;
                    }
                    else
                    {
                        return;
                    }
                    break;

                // This option is only offered when a document was passed, so doc is non-null here;
                // opening still falls through to mark the expense as edited.
                case "Open with...":
                    await _viewModel.OpenDocumentAsync(Types.OtherExpenseDoc, doc);
                    break;

                case "Cancel":
                    return;
            }

            // Reached after "View All", both delete branches and "Open with...", and also for any
            // choice that matches no case.
            _viewModel.ExpenseIsEdited = true;
        }

        private void AssignModalActions()
        {
            // Phones get 80% of the page size, other devices 50%; on a 400 by 800 phone page the
            // help modal is 320 by 640.
            CreateHelpModalAction = () => { CurrentCustomModalContentView = new ExpenseGeneralModalView(App.IsPhone ? Width * 0.8 : Width * 0.5, App.IsPhone ? Height * 0.8 : Height * 0.5, HelpStackLayout); };
            // The list view receives the document and URI collections for the given document type
            // at the time the action runs, not when it is assigned.
            CreateReceiptListModalAction = docType => { CurrentCustomModalContentView = new ExpenseAttachedDocListModalView(docType, App.IsPhone ? Width * 0.8 : Width * 0.5, App.IsPhone ? Height * 0.8 : Height * 0.5, _viewModel.GetDocCollection(docType), _viewModel.GetUriCollection(docType)); };
            CreateOtherExpenseTypeModalAction = () => { CurrentCustomModalContentView = new ExpenseListModalView(App.IsPhone ? Width * 0.8 : Width * 0.5, App.IsPhone ? Height * 0.8 : Height * 0.5, _viewModel.OtherExpenseTypes, null, _viewModel.SelectedOtherExpenseType, ExpenseListTypes.OtherExpenseTypes); };
            // The calendar modal uses the full page size and starts at _selectedDate, limited by
            // the view model's MaximumDate.
            CreateCalendarModalAction = () => { CurrentCustomModalContentView = new CalendarModalView(Width, Height, _viewModel.MaximumDate, _selectedDate); };
            CreateAttachDocInstructionModalAction = () => { CurrentCustomModalContentView = new ExpenseGeneralModalView(App.IsPhone ? Width * 0.8 : Width * 0.5, App.IsPhone ? Height * 0.8 : Height * 0.5, AttachedDocStackLayout); };
        }

        /// <summary>
        /// Both arguments are captured by the lambda, so the viewer built later uses this date text
        /// in its title and shows this image path.
        /// </summary>
        private void AssignReceiptViewerModalAction(string receiptViewerDateTime, string imagePath)
        {
            CreateReceiptViewerModalAction = () => { CurrentCustomModalContentView = new ImageViewerModalView("Other Expense Receipt Image taken on " + receiptViewerDateTime, imagePath, Width, Height); };
        }
    }
}
