/*
 * Shows an archived commuter info HTML file in a web view and lets the user delete the archive.
 * The constructor finds the file by name and loads its text into an HTML source. If the file is
 * missing, it posts an error message instead, and the page closes itself when it appears with no
 * source. An activity popup is shown while the page loads and while the web view navigates, and it
 * is dismissed when a load finishes or the page disappears. Deleting removes the file and then the
 * repository record before the page closes.
 */
using System;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommuterInfoHistoryDetailsPage : ContentPage
    {
        private readonly IFileHelper _fileHelper;
        private readonly Data.Models.CommuterInfoFile _commuterFile;

        public CommuterInfoHistoryDetailsPage(Data.Models.CommuterInfoFile commuterFile)
        {
            InitializeComponent();
            _fileHelper = DependencyService.Get<IFileHelper>();

            _commuterFile = commuterFile;
            // On Android the archive is looked up in internal storage, and on other platforms in
            // external storage.
            var filePath = App.IsAndroid
                ? _fileHelper.InternalStoragePathToFile(commuterFile.Name)
                : _fileHelper.ExternalStoragePathToFile(commuterFile.Name);

            Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());


            if (!_fileHelper.Exists(filePath, true))
            {
                MessagingCenter.Send(new[]
                {
                    "ERROR",
                    "The Commuter Info Archive appears to be missing. Please try revisiting the page again from the Commuter Info View to have it archived again and then delete this entry."
                }, "WebViewAlert");
            }
            else
            {
                // The file text fills the first placeholder of the TripInfoHtml template and the
                // anchor-limiting script fills the second. A null read becomes an empty string.
                WebArchiveWebViewItem.Source = new HtmlWebViewSource
                {
                    Html = string.Format(
                        Constants.TripInfoHtml,
                        _fileHelper.ReadAllText(filePath, true) ?? string.Empty,
                        Constants.JSDisableAnchorsExceptTelMailHttp)
                };
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());

            // Source stays null only when the constructor found no file, so the page leaves the
            // navigation stack.
            if (WebArchiveWebViewItem.Source == null)
            {
                await Navigation.PopAsync();
            }

            SizeChanged += OnSizeChanged;
            // This direct call sizes the web view right away instead of waiting for the first size
            // change.
            OnSizeChanged(null, null);

            // Unsubscribing first keeps repeated appearances from registering the alert handler
            // more than once.
            MessagingCenter.Unsubscribe<string[]>(this, "WebViewAlert");

            MessagingCenter.Subscribe<string[]>(
                this,
                "WebViewAlert",
                strings =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The first string is the alert title and the second is its message. The
                        // popup is dismissed even when no strings arrive.
                        if (strings != null)
                        {
                            await DisplayAlert(strings[0], strings[1], "OK");
                        }

                        ActivityPopup.DismissPopup();
                    });
                });
            // These handlers are paired with the removals in OnDisappearing.
            WebArchiveWebViewItem.Navigating += OnNavigating;
            WebArchiveWebViewItem.LoadFinished += OnLoadFinished;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            SizeChanged -= OnSizeChanged;

            // Events cleanup
            WebArchiveWebViewItem.Navigating -= OnNavigating;
            WebArchiveWebViewItem.LoadFinished -= OnLoadFinished;

            MessagingCenter.Unsubscribe<string[]>(this, "WebViewAlert");

            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });
        }

        private void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            // The web view is stretched to the page's full current size.
            WebArchiveWebViewItem.HeightRequest = Height;
            WebArchiveWebViewItem.WidthRequest = Width;
        }

        private void OnNavigating(object sender, Data.Models.EventArgs<Uri> args)
        {
            Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());
        }

        private void OnLoadFinished(object sender, Data.Models.EventArgs<Uri> args)
        {
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
        }

        private async void OnDeleteClicked(object sender, EventArgs e)
        {   // Check app permission.
            // The method returns without effect while another permission check is running, so
            // repeated taps do not stack requests.
            if (NetworkHelper.PermissionCheckInProgress)
            {
                return;
            }

            // Without storage write permission the method stops before anything is deleted.
            if (!await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>())
            {
                return;
            }

            Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());

            try
            {
                // A failure here is only reported to crash tracking. The repository record is
                // still deleted below, so the entry leaves the history even if the file remains.
                _fileHelper.DeleteFile(_commuterFile.Name, null, FileType.CommuterInfoFile);
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }

            await App.CommuterInfoFileRepo.DeleteAsync(_commuterFile);

            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
            // The page closes after both deletions and the popup dismissal.
            await Navigation.PopAsync();
        }
    }
}
