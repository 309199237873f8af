/*
 * Shows the caller-sized modal list of attached expense documents. Cancel and row selection are
 * reported through MessagingCenter, tagged with the document type. Subscribers read SelectedItem
 * after the selection message. Rows can be deleted through the view model once storage-write
 * permission is granted.
 */
using System;
using System.Collections.Generic;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using DALVINOR.MAP.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Views.ExpenseViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpenseAttachedDocListModalView
    {
    
        public readonly ExpenseReceiptModalViewModel ViewModel;
        /// <summary>
        /// Assigned before the selection message is sent, so subscribers read the chosen row here.
        /// </summary>
        public ListViewDocument SelectedItem;
        private readonly DocumentTypes.Types _docType;
    
        
        public ExpenseAttachedDocListModalView(DocumentTypes.Types docType, double widthRequest, double heightRequest, IEnumerable<ListViewDocument> listDocs, IEnumerable<string> uris)
        {
            InitializeComponent();
            _docType = docType;
            RootFrame.WidthRequest = widthRequest;
            RootFrame.HeightRequest = heightRequest;
            ViewModel = new ExpenseReceiptModalViewModel(listDocs, uris);
            SelectedItem = null;
            // The path is resolved against the BindingContext assigned on the next line.
            ReceiptListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, nameof(ViewModel.Docs));
            BindingContext = ViewModel;
        }
        
        private void OnCancelClicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "ExpenseModalCancel", _docType);
        }
    
        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection at the end raises this event again with null, and this return
            // ignores it.
            if (e.SelectedItem == null) return;
            SelectedItem = (ListViewDocument)e.SelectedItem;
            MessagingCenter.Send(this, "ExpenseModalItemSelected", _docType);
            ((ListView) sender).SelectedItem = null; //de-select the row
        }
        
        private async void OnDeleteDocTapped (object sender, EventArgs e) {
            var grantedStoragePermission = false;
            try {
                grantedStoragePermission = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Xamarin.Essentials.Permissions.StorageWrite>();
            }
            catch (Exception) {} //intentionally empty
            // An exception during the permission request leaves this false, so nothing is deleted.
            if (!grantedStoragePermission) {
                return;
            }
            // The menu item's BindingContext is the row's document.
            if (((MenuItem) sender).BindingContext is ListViewDocument listViewDocument) {
                await ViewModel.RemoveDocAsync(listViewDocument, null);
            }
        }
    }
}
