/*
 * Base page for the expense create and edit screens. It keeps one full-page custom modal, held in
 * CurrentCustomModalContentView and shown through ActivityPopupItem, and records which modal is
 * open in VisibleModalViewType. The Create...ModalAction delegates build those modal views, and
 * the null-conditional invokes skip any that are unset. While the page is visible, each size
 * change rebuilds the recorded modal through its delegate and shows it again at the page's new
 * Width and Height. Leaving the page detaches that handler, closes the popup and clears the
 * recorded type.
 */
using System;

using Xamarin.Forms;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Views;
using static DALVINOR.MAP.Data.Models.ExpenseModels.DocumentTypes;


namespace DALVINOR.MAP.Pages.ExpensePages
{
    public class BaseCreateEditExpensePage : BaseContentPage
    {
        protected ActivityIndicatorPopup ActivityPopupItem;
        protected bool SaveInProgress = false;
        protected StackLayout HelpStackLayout;
        protected StackLayout AttachedDocStackLayout;
        protected Action CreateSignatureModalAction;
        protected Action CreateSubmitterInfoModalAction;
        protected Action CreateHelpModalAction;
        protected Action CreateCommitteeDeptOtherModalAction;
        protected Action<Types> CreateReceiptListModalAction;
        protected Action CreateReceiptViewerModalAction;
        protected Action CreateOtherExpenseTypeModalAction;
        protected Action CreateCalendarModalAction;
        protected Action CreateDeaDateSelectedModalAction;
        protected Action CreateExpenseTypeSelectModalAction;
        protected Action CreateDeaMultiDateSelectedModalAction;
        protected Action CreateAttachDocInstructionModalAction;

        protected ContentView CurrentCustomModalContentView;
        protected ModalViewType VisibleModalViewType = ModalViewType.None;

        /// <summary>
        /// Tells OnSizeChanged which delegate rebuilds the open modal; None means no modal is
        /// recorded. The five list values share CreateReceiptListModalAction, and each passes its
        /// own DocumentTypes.Types value.
        /// </summary>
        protected enum ModalViewType
        {
            None,
            Signature,
            CommitteeDeptOtherList,
            Help,
            BusinessDocList,
            BusinessReceiptList,
            BusinessPreApprovalList,
            OtherDocList,
            OtherReceiptList,
            ImageViewer,
            OtherExpenseType,
            Calendar,
            DeaDateSelected,
            SubmitterInfo,
            ExpenseTypeSelect,
            DeaMultiDateSelected,
            AttachDocInstructions
        }

        public BaseCreateEditExpensePage()
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribing here and unsubscribing in OnDisappearing keeps one handler attached per
            // appearance, so a hidden page does not react to resizes.
            SizeChanged += OnSizeChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            SizeChanged -= OnSizeChanged;

            // ActivityPopupItem is dereferenced without a null check, so it has to be assigned
            // before the page disappears.
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopupItem.DismissPopup();
            });

            // Cleared so that a later appearance does not rebuild a modal that is no longer open.
            VisibleModalViewType = ModalViewType.None;
        }

        /// <summary>
        /// The popup is placed with Constraint.Constant values, which fix its size when it is
        /// shown. Without this handler, a rotation would leave the modal at the old page size.
        /// </summary>
        private void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            // Nothing is redrawn when no custom popup is open, for example when only the activity
            // indicator is up or nothing is shown.
            if (!ActivityPopupItem.IsShowingCustomPopup)
            {
                return;
            }
            // The view shown after this switch is read from CurrentCustomModalContentView, so each
            // delegate is expected to leave its rebuilt view there. None has no case, so nothing
            // is rebuilt and the current view is shown again as it is.
            switch (VisibleModalViewType)
            {
                case ModalViewType.Signature:
                    CreateSignatureModalAction?.Invoke();
                    break;
                case ModalViewType.CommitteeDeptOtherList:
                    CreateCommitteeDeptOtherModalAction?.Invoke();
                    break;
                case ModalViewType.Help:
                    CreateHelpModalAction?.Invoke();
                    break;
                case ModalViewType.BusinessDocList:
                    CreateReceiptListModalAction?.Invoke(Types.BusinessDoc);
                    break;
                case ModalViewType.BusinessReceiptList:
                    CreateReceiptListModalAction?.Invoke(Types.BusinessReceipt);
                    break;
                case ModalViewType.BusinessPreApprovalList:
                    CreateReceiptListModalAction?.Invoke(Types.BusinessPreApprovalImage);
                    break;
                case ModalViewType.OtherDocList:
                    CreateReceiptListModalAction?.Invoke(Types.OtherExpenseDoc);
                    break;
                case ModalViewType.AttachDocInstructions:
                    CreateAttachDocInstructionModalAction?.Invoke();
                    break;
                case ModalViewType.OtherReceiptList:
                    CreateReceiptListModalAction?.Invoke(Types.OtherExpenseReceipt);
                    break;
                case ModalViewType.ImageViewer:
                    CreateReceiptViewerModalAction?.Invoke();
                    break;
                case ModalViewType.OtherExpenseType:
                    CreateOtherExpenseTypeModalAction?.Invoke();
                    break;
                case ModalViewType.Calendar:
                    CreateCalendarModalAction?.Invoke();
                    break;
                case ModalViewType.DeaDateSelected:
                    CreateDeaDateSelectedModalAction?.Invoke();
                    break;
                case ModalViewType.DeaMultiDateSelected:
                    CreateDeaMultiDateSelectedModalAction?.Invoke();
                    break;
                case ModalViewType.SubmitterInfo:
                    CreateSubmitterInfoModalAction?.Invoke();
                    break;
                case ModalViewType.ExpenseTypeSelect:
                    CreateExpenseTypeSelectModalAction?.Invoke();
                    break;

            }
            // Closes the popup and reopens it at (0,0) with the current page size. For example,
            // after a 400x800 page rotates to 800x400, the modal is laid out 800 wide and 400
            // high.
            ActivityPopupItem.DismissPopup();
            ActivityPopupItem.ShowCustomPopup(CurrentCustomModalContentView,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.Constant(Width),
                Constraint.Constant(Height));
        }

       
        /// <summary>
        /// Builds the help view and shows it full page. Recording Help as the visible type lets
        /// later size changes rebuild it.
        /// </summary>
        protected void OnHelpButtonClicked(object sender, EventArgs e)
        {
            CreateHelpModalAction?.Invoke();
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopupItem.ShowCustomPopup(CurrentCustomModalContentView, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(Width), Constraint.Constant(Height));
            });
            VisibleModalViewType = ModalViewType.Help;
        }
    }
}
