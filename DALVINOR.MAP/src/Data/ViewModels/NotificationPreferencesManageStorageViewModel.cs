/*
 * Lets the user choose a storage action for notifications and returns the choice by writing it
 * into the shared request object passed to the constructor before closing the page. Purging
 * deleted items first needs a passcode: the choice is held, a passcode modal is shown, and a
 * "PasscodeOk" message sets a flag that is applied when the page appears again. Connectivity
 * events are handled only while the page is visible and refresh the bindings that depend on
 * connection state.
 */
using System;
using System.Linq;
using DALVINOR.MAP.Data.Models.Inbox;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class NotificationPreferencesManageStorageViewModel : ObservableObject
    {
        private readonly NotificationManageStorageRequest _request;
        private NotificationManageStorageRequest.Request _tmpCallBackRequest;
        private bool _enteredPinOk;

        public NotificationPreferencesManageStorageViewModel(NotificationManageStorageRequest request)
        {
            this._request = request ?? throw new ArgumentNullException(nameof(request), "request cannot be null");

            // One-shot subscription: the first confirmation sets the flag and removes the handler,
            // so later messages are ignored by this instance.
            MessagingCenter.Subscribe<PasscodeEntryViewModel>(this, "PasscodeOk", (vm) =>
            {
                _enteredPinOk = true;
                MessagingCenter.Unsubscribe<PasscodeEntryViewModel>(this, "PasscodeOk");
            });
        }

        /// <summary>
        /// Example: with DeletedCount 0 this is false even while connected.
        /// </summary>
        public bool IsManageDeletedEnabled => _request.DeletedCount > 0 && IsAppConnected;

        public bool IsAppConnected => App.IsConnected;

        internal async void OnManageStorageRequestTapped(NotificationManageStorageRequest.Request storageRequest)
        {
            if (storageRequest == NotificationManageStorageRequest.Request.PurgeDeleted)
            {
               
                // Held until OnAppering sees the passcode confirmation after the modal closes.
                _tmpCallBackRequest = storageRequest;
                await App.Current.MainPage.Navigation.PushModalAsync(new NavigationPage(new Pages.PasscodeEntryPage()));

            }
            else
            {
                _request.ManageStorageRequest = storageRequest;
                await Application.Current.MainPage.Navigation.PopAsync();
            }

        }

        internal void OnDisappearing()
        {
            Xamarin.Essentials.Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
           
        }

        internal async void OnAppering()
        {
            // Connectivity may have changed while the page was hidden, so bindings are refreshed
            // first.
            OnPropertyChanged(nameof(IsAppConnected));
            OnPropertyChanged(nameof(IsManageDeletedEnabled));

            if (_enteredPinOk)
            {
                _enteredPinOk = false;

                _request.ManageStorageRequest = _tmpCallBackRequest;
               
                // Pops only when this page is on top of the stack, so no other page is closed.
                if (Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault().GetType().Equals(typeof(Pages.NotificationPreferencesManageStoragePage)))
                    await Application.Current.MainPage.Navigation.PopAsync();
            }

            // Removing before adding keeps a single handler across repeated appearances.
            Xamarin.Essentials.Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            Xamarin.Essentials.Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        private void Connectivity_ConnectivityChanged(object sender, Xamarin.Essentials.ConnectivityChangedEventArgs e)
        {
            OnPropertyChanged(nameof(IsAppConnected));
            OnPropertyChanged(nameof(IsManageDeletedEnabled));
        }
    }
}
