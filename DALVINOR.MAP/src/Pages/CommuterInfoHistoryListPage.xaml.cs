/*
 * Lists commuter info files from a view model and lets the user open one, delete one or delete all
 * of them. Single-file handlers show an activity popup, skip work while a permission request is
 * pending, and require storage-write permission before acting. Opening handlers record a tracking
 * event, then push a details page. Deletes go through the view model and are followed by
 * RefreshAsync, which loads the files and hands the collection to the list view.
 */
using System;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages
{
    public partial class CommuterInfoHistoryListPage : ContentPage
    {
        private readonly CommuterInfoHistoryListViewModel _viewModel;

        public CommuterInfoHistoryListPage()
        {
            InitializeComponent();

            // The field is still null at this point in the constructor, so this always creates a
            // new view model; readonly fields can only be assigned here.
            _viewModel = _viewModel ?? new CommuterInfoHistoryListViewModel();
            BindingContext = _viewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Reloads on every appearance, including when a details page disappears and calls this
            // method directly.
            await RefreshAsync();
        }

        private async void OnItemSelected(object sender, ItemTappedEventArgs args)
        {
            var listView = (ListView) sender;

            var commuterInfoFile = args.Item as CommuterInfoFile;

            if (commuterInfoFile == null)
            {
                return;
            }

            // Ignores the tap while another permission request is still pending, so two prompts
            // never overlap.
            if (NetworkHelper.PermissionCheckInProgress)
                return;

            // check if permission has not already been set
            if (!await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>())
            {
                return;
            }

            await TrackingEventHelper.SaveTrackingEventAsync(GetType().Name, listView.StyleId,
                ElementType.ListView);

            var commuterInfoHistoryDetailsPage = new CommuterInfoHistoryDetailsPage(commuterInfoFile);

            // A new handler is attached to each details page instance, so closing that page
            // triggers a fresh reload of this list.
            commuterInfoHistoryDetailsPage.Disappearing += (sender2, e) => { OnAppearing(); };

            await Navigation.PushAsync(commuterInfoHistoryDetailsPage);

            // Manually deselect item.
            CommuterInfoHistoryListView.SelectedItem = null;
        }

        private async void OnMore(object sender, EventArgs args)
        {
            // The popup is shown before any check, so every early return below has to dismiss it;
            // a new exit path must do the same.
            Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowIndicatorPopup(); });

            var menuItem = (MenuItem) sender;

            var commuterInfoFile = menuItem.BindingContext as CommuterInfoFile;

            if (commuterInfoFile == null)
            {
                Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
                return;
            }

            if (NetworkHelper.PermissionCheckInProgress)
            {
                Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
                return;
            }

            // check if permission has not already been set
            if (!await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>())
            {
                Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
                return;
            }

            await TrackingEventHelper.SaveTrackingEventAsync(GetType().Name, menuItem.StyleId,
                ElementType.MenuItem);

            var commuterInfoHistoryDetailsPage = new CommuterInfoHistoryDetailsPage(commuterInfoFile);

            commuterInfoHistoryDetailsPage.Disappearing += (sender2, e) => { OnAppearing(); };

            // Dismissed before navigating so the indicator does not stay over the details page.
            Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });

            await Navigation.PushAsync(commuterInfoHistoryDetailsPage);

            // Manually deselect item.
            CommuterInfoHistoryListView.SelectedItem = null;
        }

        private async void OnDelete(object sender, EventArgs args)
        {
            Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowIndicatorPopup(); });

            var commuterInfoFile = ((MenuItem) sender).BindingContext as CommuterInfoFile;

            if (commuterInfoFile == null)
            {
                Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
                return;
            }

            if (NetworkHelper.PermissionCheckInProgress)
            {
                Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
                return;
            }

            // check if permission has not already been set
            if (!await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>())
            {
                Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
                return;
            }

            // Deletion finishes before the refresh, so the reloaded list no longer contains the
            // removed file.
            await _viewModel.DeleteCommuterDataAsync(commuterInfoFile);

            await RefreshAsync();

            Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
        }

        /// <summary>
        /// Unlike the single-item handlers, this path neither checks permission nor waits on a
        /// pending permission request.
        /// </summary>
        private async void OnDeleteAll(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowIndicatorPopup(); });

            await _viewModel.DeleteAllCommuterInfoDataAsync();

            await RefreshAsync();

            Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
        }

        private async Task RefreshAsync()
        {
            Device.BeginInvokeOnMainThread(() => { ActivityPopup.ShowIndicatorPopup(); });

            // A "." path binds ItemsSource to the list view's own BindingContext, which is set to
            // the file collection below.
            CommuterInfoHistoryListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, ".");

            await _viewModel.RefreshCommuterInfoFileListAsync();

            // The list view's context becomes the collection rather than the view model, so item
            // bindings resolve against individual files.
            CommuterInfoHistoryListView.BindingContext = _viewModel.CommuterInfoFiles;

            Device.BeginInvokeOnMainThread(() => { ActivityPopup.DismissPopup(); });
        }
    }
}
