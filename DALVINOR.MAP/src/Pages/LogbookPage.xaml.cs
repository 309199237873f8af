/*
 * Loads a logbook file through LogbookViewModel and shows it, either in an embedded web view or,
 * on Android, by handing it to an external app. On appearing, the page decides whether to
 * download. If a logbook already exists, it follows a stored "get latest" setting; if no setting
 * is stored, it shows a modal and carries on when that modal sends MessagingCenter messages. Every
 * download goes through RetryGetLogbookAsync, which repeats on user-confirmed retries and leaves a
 * connectivity message in a shared field that callers add to their alerts. A menu lets the user
 * refresh, toggle the stored setting, cancel a download or open the file with another app.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Views;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogbookPage
    {
        #region Fields
        /// <summary>
        /// Set by RetryGetLogbookAsync when no connection is detected, and read by callers to build
        /// their alert text.
        /// </summary>
        private string _networkErrorMessage;

        private readonly ModalView _modal;
        private readonly LogbookViewModel _viewModel;

        /// <summary>
        /// Used only on Android: it records that the file was already handed to an external app, so
        /// ShowLogbookAsync does not reopen it on every appearance.
        /// </summary>
        private bool _logBookDisplayed;
        #endregion

        #region Constructor
        public LogbookPage()
        {
            BindingContext = _viewModel = new LogbookViewModel();

            InitializeComponent();

            _networkErrorMessage = string.Empty;

            // The modal is drawn at 80% scale; its requested size is set in OnSizeChanged.
            _modal = _modal ?? new ModalView("Logbook", GetType().Name)
            {
                Scale = .8
            };

            // The page starts busy so the indicator stays on until OnAppearing has decided what to
            // show.
            IsBusy = true;
        }
        #endregion

        #region Overridden Methods
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Called once directly so the web view and modal match the current size even if
            // SizeChanged does not fire again.
            OnSizeChanged(null, null);

            SizeChanged += OnSizeChanged;

            // Removing the subscription before adding it keeps repeated appearances from
            // registering duplicate handlers.
            MessagingCenter.Unsubscribe<ModalView>(this, "ModalGetAnswerAndDismiss");

            MessagingCenter.Subscribe<ModalView>(this, "ModalGetAnswerAndDismiss", async (sender) =>
            { 
                // This is the user's answer in the modal. When it is true, a download is tried
                // first; if that fails, the existing file is still shown.
                var getLatest = _modal.ViewModel.GetLatestAnswer;

                if (getLatest && !await RetryGetLogbookAsync())
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert("ERROR", _networkErrorMessage + " The previous version will presented.", "OK");
                    });
                }

                await ShowLogbookAsync();
                PopupLayoutItem.DismissPopup();
            });

            MessagingCenter.Unsubscribe<ModalView>(this, "ModalCancelAll");

            // Cancelling in the modal closes it and leaves the page.
            MessagingCenter.Subscribe<ModalView>(this, "ModalCancelAll", async (sender) =>
            { 
                PopupLayoutItem.DismissPopup();
                await Navigation.PopAsync();
            });

            // There are three paths. An existing file with a stored answer is optionally
            // refreshed, then shown. An existing file with no stored answer opens the modal, and
            // the message handler above finishes the work. With no file, a download is required,
            // and if it fails the page pops itself.
            if (_viewModel.LogbookExists)
            {
                if (App.SettingsInstance.CheckForKey("GetLatestLogbookAnswer"))
                {
                    var getLatest = App.SettingsInstance.GetValueOrDefault("GetLatestLogbookAnswer", false);

                    if (getLatest && !await RetryGetLogbookAsync())
                    {
                        await DisplayAlert("ERROR", _networkErrorMessage + " The previous version will now be presented.", "OK");
                    }

                    await ShowLogbookAsync();
                }
                else
                {
                    IsBusy = false;
                    PopupLayoutItem.ShowPopup(_modal);
                }
            }
            else if (!await RetryGetLogbookAsync())
            {
                IsBusy = false;

                // Only a recorded connectivity failure is alerted here; other failures were
                // already shown inside RetryGetLogbookAsync.
                if (!string.IsNullOrEmpty(_networkErrorMessage))
                    await DisplayAlert("ERROR", _networkErrorMessage, "OK");

                await Navigation.PopAsync();
            }
            else
            {
                await ShowLogbookAsync();
            }

            // Final busy reset on the main thread; on the modal path the page sits idle while the
            // popup waits for an answer.
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = false;
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Handlers are detached so a hidden page no longer reacts to resizes or modal
            // messages.
            SizeChanged -= OnSizeChanged;

            MessagingCenter.Unsubscribe<ModalView>(this, "ModalGetAnswerAndDismiss");
            MessagingCenter.Unsubscribe<ModalView>(this, "ModalCancelAll");

            IsBusy = false;
        }
        #endregion

        #region Events
        private void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            CookieWebViewItem.HeightRequest = Height;
            CookieWebViewItem.WidthRequest = Width;

            // The modal takes 80% of the page height and 90% of the width on phones, 50%
            // otherwise; a 400-wide phone page gives a 360-wide modal.
            _modal.HeightRequest = Height * .8;
            _modal.WidthRequest = App.IsPhone ? Width * .9 : Width * .5;
        }

        /// <summary>
        /// The web view's navigation events turn the busy indicator on while a page loads and off
        /// when loading finishes.
        /// </summary>
        private void OnNavigating(object sender, EventArgs<Uri> args)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = true;
            });
        }

        private void OnLoadFinished(object sender, EventArgs<Uri> args)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = false;
            });
        }
        #endregion

        #region Methods
        private async void OnMenuClicked(object sender, EventArgs e)
        {
            // "Get Latest" is always offered. The toggle entry appears only once a value is stored
            // and offers the opposite of that value, so a stored true yields "Turn the Get Latest
            // Setting Off", matching a case below.
            var actions = new System.Collections.Generic.List<string> { "Get Latest" };
            PopupLayoutItem.DismissPopup();

            if (App.SettingsInstance.CheckForKey("GetLatestLogbookAnswer"))
                actions.Add(string.Format("Turn the Get Latest Setting {0}", (App.SettingsInstance.GetValueOrDefault("GetLatestLogbookAnswer", false) ? "Off" : "On")));

            // During a download, Cancel Download is offered instead of Open With, which also
            // requires a non-Android device and a known file location.
            if (_viewModel.IsInProgress)
                actions.Add("Cancel Download");
            else if (!App.IsAndroid && !string.IsNullOrEmpty(_viewModel.LogbookLocation))
                actions.Add("Open With");

            // Choosing Cancel returns a string that matches no case, so nothing happens.
            switch (await DisplayActionSheet("Logbook Menu", "Cancel", null, actions.ToArray()))
            {
                case "Get Latest":
                    {
                        await TrackingEventHelper.SaveTrackingEventAsync(GetType().Name, "DisplayActionSheet_1", ElementType.DisplayActionSheet);

                        if (!await RetryGetLogbookAsync())
                        {
                            await DisplayAlert("ERROR", _networkErrorMessage + " The previous version will now be presented.", "OK");
                        }

                        // The flag is cleared so that on Android the refreshed file is handed to
                        // the external app again.
                        _logBookDisplayed = false;
                        await ShowLogbookAsync();

                        break;
                    }
                case "Cancel Download":
                    _viewModel.CancelLogbookRequest();
                    break;
                case "Turn the Get Latest Setting Off":
                    {
                        App.SettingsInstance.AddOrUpdateValue("GetLatestLogbookAnswer", false);
                        await TrackingEventHelper.SaveTrackingEventAsync(GetType().Name, "DisplayActionSheet_2", ElementType.DisplayActionSheet);

                        break;
                    }
                case "Turn the Get Latest Setting On":
                    {
                        App.SettingsInstance.AddOrUpdateValue("GetLatestLogbookAnswer", true);
                        await TrackingEventHelper.SaveTrackingEventAsync(GetType().Name, "DisplayActionSheet_3", ElementType.DisplayActionSheet);

                        break;
                    }
                case "Open With":
                    {
                        await OpenWith3RrdPartyAppAsync();
                        await TrackingEventHelper.SaveTrackingEventAsync(GetType().Name, "DisplayActionSheet_4", ElementType.DisplayActionSheet);

                        break;
                    }
            }
        }

        /// <summary>
        /// Returns false when offline, when the user picks Cancel, or after a validation message is
        /// shown. It returns true after a successful download, which also marks LogbookExists, and
        /// also when a download is already running, because that break leaves retryCheck true.
        /// </summary>
        private async Task<bool> RetryGetLogbookAsync()
        {
            if (!App.IsConnected)
            {
                _networkErrorMessage = "Unable to attempt a Logbook download due to detected network connectivity issues.";
                return false;
            }

            var retryCheck = true;

            while (retryCheck)
            {
                IsBusy = true;

                if (_viewModel.IsInProgress)
                {
                    await DisplayAlert("ALERT", "The Logbook is already being downloaded.", "OK");
                    break;
                }

                if (!await _viewModel.GetLatestLogbookAsync())
                {
                    if (string.IsNullOrEmpty(_viewModel.ValidationMessage))
                    {
                        // When there is no validation message, the error text (or a generic one)
                        // is shown with Retry and Cancel; choosing Retry keeps the loop going.
                        retryCheck = await DisplayAlert("ERROR", string.IsNullOrEmpty(_viewModel.ValidationErrors) ?
                            "An unknown error occurred while attempting to retrieve the Logbook." : _viewModel.ValidationErrors, "Retry", "Cancel");
                    }
                    else
                    {
                        await DisplayAlert("ALERT", _viewModel.ValidationMessage, "OK");
                        retryCheck = false;
                    }
                }
                else
                {
                    _viewModel.LogbookExists = true;
                    break;
                }

                // Cleared only between retry attempts; the break paths leave IsBusy set, and
                // callers reset it.
                IsBusy = false;
            }

            return retryCheck;
        }

        private async Task ShowLogbookAsync()
        {
            // Nothing is shown while another permission check is running or when storage write
            // permission is refused.
            if (NetworkHelper.PermissionCheckInProgress || !await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>())
                return;

            IsBusy = true;

            // On non-Android devices the local file is loaded into the web view through a file URL
            // on every call. On Android the file is handed to an external app once, until
            // _logBookDisplayed is cleared; a non-empty result is error text.
            if (!App.IsAndroid)
            {
                CookieWebViewItem.Source = new UrlWebViewSource
                {
                    Url = "file://" + _viewModel.LogbookLocation
                };
            }
            else if (!_logBookDisplayed)
            {
                var actionCheck = await _viewModel.ShowLogbookIn3RdPartyAppAsync("logbook.pdf");

                if (!string.IsNullOrEmpty(actionCheck))
                {
                    await DisplayAlert("ERROR", actionCheck, "OK");
                }
                else
                {
                    _logBookDisplayed = true;
                }
            }

            IsBusy = false;
        }

        private async Task OpenWith3RrdPartyAppAsync()
        {
            if (NetworkHelper.PermissionCheckInProgress || !await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>())
                return;

            IsBusy = true;

            // The result is error text, empty when the file was passed to the open-with menu.
            var actionCheck = _viewModel.SendLogbookToOpenWithMenuAsync(_viewModel.LogbookLocation);

            if (!string.IsNullOrEmpty(actionCheck))
            {
                await DisplayAlert("ERROR", actionCheck, "OK");
            }

            IsBusy = false;
        }
        #endregion
    }
}
