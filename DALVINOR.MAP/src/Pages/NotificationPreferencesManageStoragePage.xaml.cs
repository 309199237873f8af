/*
 * Builds a view model from the incoming storage request and sets it as the binding context. Each
 * handler then casts the binding context back to that view model to pass on taps on four storage
 * cells, mapping each cell to a request value, and the page's appear and disappear events.
 */
using DALVINOR.MAP.Data.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DALVINOR.MAP.Data.Models.Inbox;
using NotificationPreferencesManageStorageViewModel = DALVINOR.MAP.Data.ViewModels.NotificationPreferencesManageStorageViewModel;

namespace DALVINOR.MAP.Pages
{
    public partial class NotificationPreferencesManageStoragePage : ContentPage
    {
        public NotificationPreferencesManageStoragePage(NotificationManageStorageRequest request)
        {
            // Builds the page from its XAML, which sets the named cell fields that ViewCell_Tapped
            // compares against.
            InitializeComponent();

            BindingContext = new NotificationPreferencesManageStorageViewModel(request);
        }

        void ViewCell_Tapped(System.Object sender, System.EventArgs e)
        {
            var cell = sender as ViewCell;
            if (cell != null)
            {
                // Compares references, so a tap from any cell other than these four, or from a
                // non-ViewCell sender, does nothing.
                if (cell == _clearCache)
                    (BindingContext as NotificationPreferencesManageStorageViewModel)
                        .OnManageStorageRequestTapped(NotificationManageStorageRequest.Request.ClearLocalCache);
                else if (cell == _purgeAll)
                    (BindingContext as NotificationPreferencesManageStorageViewModel)
                        .OnManageStorageRequestTapped(NotificationManageStorageRequest.Request.PurgeDeleted);
                else if (cell == _undeleteAll)
                    (BindingContext as NotificationPreferencesManageStorageViewModel)
                        .OnManageStorageRequestTapped(NotificationManageStorageRequest.Request.RestoreDeleted);
                else if (cell == _downloadAll)
                    (BindingContext as NotificationPreferencesManageStorageViewModel)
                        .OnManageStorageRequestTapped(NotificationManageStorageRequest.Request.DownloadAll);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            (BindingContext as NotificationPreferencesManageStorageViewModel).OnAppering();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            (BindingContext as NotificationPreferencesManageStorageViewModel).OnDisappearing();
        }
    }
}
