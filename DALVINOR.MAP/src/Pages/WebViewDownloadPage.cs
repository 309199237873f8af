/*
 * A page that wraps a cookie-aware web view, shows an activity popup while pages load and lets the
 * user download the document being viewed. OnAppearing attaches the size, navigation and
 * MessagingCenter handlers and OnDisappearing removes them, so the two must stay paired. Each
 * finished load records the current and previous URLs. The menu reads them to decide whether to
 * offer "Download Document". A download goes through GetDocumentAsync, which may rewrite the URL,
 * and then DownloadDocumentAsync, which loops through the view model with user-driven retries and
 * saves the result. WebViewItem and ActivityPopup are never assigned here and must be set before
 * the page appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages
{
    public class WebViewDownloadPage : ContentPage
    {
        /// <summary>
        /// Receives the old _currentUrl on each finished load. DownloadDocumentAsync uses it to
        /// pick the file type.
        /// </summary>
        private string _previousUrl;
        /// <summary>
        /// Starts empty rather than null so that Contains and ToLowerInvariant in the menu and
        /// download code never see null before the first load finishes.
        /// </summary>
        private string _currentUrl;

        /// <summary>
        /// Settable by derived pages. Nearly every handler here calls it without a null check.
        /// </summary>
        protected Views.ActivityIndicatorPopup ActivityPopup { get; set; }
        protected Views.WebViews.CookieWebView WebViewItem { get; set; }
        private readonly Data.ViewModels.DocumentDownloadViewModel _viewModel;

        /// <summary>
        /// Only consulted when connected and not on Android, where a toolbar Back item is added.
        /// </summary>
        public bool IsBackButtonVisible { get; set; } = true;

        public WebViewDownloadPage()
        {
            _viewModel = new Data.ViewModels.DocumentDownloadViewModel();
            _currentUrl = string.Empty;
            _previousUrl = string.Empty;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // fix webview showing small (underneath search)
            OnSizeChanged(null, null);
            // Attached on each appearance and detached in OnDisappearing, so repeated appearances
            // don't stack handlers.
            SizeChanged += OnSizeChanged;

            // Unsubscribing first ensures only one handler is registered even if the page appears
            // again without having disappeared.
            MessagingCenter.Unsubscribe<string>(this, "StartStopActivityIndicator");
            MessagingCenter.Subscribe<string>(this, "StartStopActivityIndicator", StartStopActivityIndicator);
            
            MessagingCenter.Unsubscribe<string[]>(this, "WebViewAlert");
            MessagingCenter.Subscribe<string[]>(this, "WebViewAlert", (strings) => { WebViewAlert(strings); });

            // WebViewItem is dereferenced here before the null check below, so it must already be
            // set.
            WebViewItem.Navigating += OnNavigating;
            WebViewItem.LoadFinished += OnLoadFinished;

            if (App.IsConnected)
            {
                if (WebViewItem != null)
                {
                    if (!App.IsAndroid)
                    {
                        if (this.IsBackButtonVisible)
                        {
                            // The page can appear more than once, for example after returning from
                            // DownloadManagerPage. This check keeps a single Back item.
                            if (ToolbarItems.All(toolbarItem => toolbarItem.Text != "Back"))
                            {
                                ToolbarItems.Add(new ToolbarItem
                                {
                                    Text = "Back",
                                    Priority = 0,
                                    Order = ToolbarItemOrder.Default,
                                    Command = new Command(WebViewItem.BackButtonAction)
                                });
                            }
                        }
                    }
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    ActivityPopup.DismissPopup();
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ActivityPopup.DismissPopup();
                });

                // Offline: the popup is cleared, the user is told, and the page removes itself
                // from the navigation stack.
                await DisplayAlert("ERROR", "Unable to browse due to detected network connectivity issues.", "OK");
                await Navigation.PopAsync();
            }

            return;
        }

        /// <summary>
        /// Lets the web view handle back first. Returning true tells Xamarin.Forms the press was
        /// handled; false lets the page be popped.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            WebViewItem.BackButtonAction();
            return WebViewItem.CanGoBackCheck;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            SizeChanged -= OnSizeChanged;
            WebViewItem.Navigating -= OnNavigating;
            WebViewItem.LoadFinished -= OnLoadFinished;

            MessagingCenter.Unsubscribe<string>(this, "StartStopActivityIndicator");
            MessagingCenter.Unsubscribe<string[]>(this, "WebViewAlert");

            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });
        }

        /// <summary>
        /// Only the text "start", in any letter case, shows the popup. Any other message dismisses
        /// it.
        /// </summary>
        private void StartStopActivityIndicator(string startStopString)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (startStopString.ToLowerInvariant() == "start")
                {
                    ActivityPopup.ShowIndicatorPopup();
                }
                else
                {
                    ActivityPopup.DismissPopup();
                }
            });
        }

        /// <summary>
        /// Expects a title at index 0 and a message at index 1. A null array skips the alert but
        /// still dismisses the popup.
        /// </summary>
        private void WebViewAlert(string[] strings)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (strings != null)
                {
                    await DisplayAlert(strings[0], strings[1], "OK");
                }

                ActivityPopup.DismissPopup();
            });
        }

        /// <summary>
        /// Copies the page's current size into the web view's requested size. OnAppearing also
        /// calls it directly with null arguments.
        /// </summary>
        private void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            if (WebViewItem != null)
            {
                WebViewItem.HeightRequest = Height;
                WebViewItem.WidthRequest = Width;
            }
        }

        private void OnNavigating(object sender, EventArgs<Uri> args)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.ShowIndicatorPopup();
            });
        }

        private void OnLoadFinished(object sender, EventArgs<Uri> args)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });

            _previousUrl = _currentUrl;
            // Example: loading page A and then page B leaves _previousUrl as A and _currentUrl as
            // B.
            _currentUrl = string.IsNullOrEmpty(args.Value.AbsoluteUri) ? string.Empty : args.Value.AbsoluteUri;
        }

        #region Toolbar Item Events

        /// <summary>
        /// Builds the action sheet from current state. "Manage Downloads" is always offered.
        /// "Cancel Download" is offered only while the view model reports a download in progress.
        /// </summary>
        protected async void OnMenuClicked(object sender, EventArgs e)
        {
            var dynamicActions = new List<string> { "Manage Downloads" };
            if (App.IsAndroid)
            {
                // On Android only the publication path fragment is checked. Other platforms
                // require one of two host-specific prefixes or a URL DownloadHelper treats as PDF.
                if (_currentUrl.Contains("/Portals/0/Publications/Flightline/"))
                {
                    dynamicActions.Add("Download Document");
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(_currentUrl))
                {
                    if (_currentUrl.Contains("www.union-portal.example/Portals/0/Publications/Flightline/")
                        || _currentUrl.Contains("www.union-portal.example/Portals/0/Public/DEPT/COMMUNICATIONS/Documents/")
                        || Helpers.DownloadHelper.IsPdfUrl(_currentUrl))
                    {
                        dynamicActions.Add("Download Document");
                    }
                }
            }

            if (_viewModel.IsInProgress)
            {
                dynamicActions.Add("Cancel Download");
            }

            var action = await DisplayActionSheet($"{Title} Menu", "Cancel", null, dynamicActions.ToArray());
            switch (action)
            {
                case "Manage Downloads":
                    await Navigation.PushAsync(new DownloadManagerPage());
                    break;

                case "Cancel Download":
                    _viewModel.CancelDocumentRequest();
                    break;

                case "Download Document":
                    await GetDocumentAsync();
                    break;

                // Covers the sheet's Cancel button and any other result that matches no action.
                default:
                    return;
            }
        }

        #endregion

        #region Download Document

        private async Task GetDocumentAsync()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.ShowIndicatorPopup();
            });

            string downloadUrl;
            // Both sides are lowercased, so the prefix and ".html" checks ignore case.
            var currentUrl = _currentUrl.ToLowerInvariant();
            var flightlineUrl = "https://www.union-portal.example/Portals/0/Publications/Flightline/".ToLowerInvariant();
            if (currentUrl.StartsWith(flightlineUrl) && currentUrl.EndsWith(".html"))
            {
                // Example: ".../Flightline/2019/03/index.html" leaves "2019/03/index.html". That
                // gives year "2019", month "03" and the name "FL032019.pdf", so the URL becomes
                // the lowercased base plus "2019/03/content/FL032019.pdf". The remainder needs at
                // least four characters and one '/'.
                var publicationYearMonth = currentUrl.Replace(flightlineUrl, string.Empty);
                var yearOfPublication = publicationYearMonth.Substring(0, 4);
                var monthOfPublication = publicationYearMonth.Split('/')[1];
                var documentName = $"FL{monthOfPublication}{yearOfPublication}.pdf";
           
                downloadUrl =
                    flightlineUrl + yearOfPublication + "/" + monthOfPublication + "/content/" + documentName;
            }
            else
            {
                // Any other page is downloaded as-is, keeping its original casing.
                downloadUrl = _currentUrl;
            }

             // The previous URL is passed because DownloadDocumentAsync derives the file type from
             // it, not from the download URL.
             BaseFile savedDocument = await DownloadDocumentAsync(downloadUrl, _previousUrl);

            if (savedDocument != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ActivityPopup.DismissPopup();
                });

                // Returns true when the user chooses "View Download", which opens the download
                // manager on the saved document.
                var viewNow = await DisplayAlert("SUCCESS", null, "View Download", "OK");
                if (viewNow)
                {
                    await Navigation.PushAsync(new DownloadManagerPage(savedDocument));
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ActivityPopup.DismissPopup();
                });

                await DisplayAlert("ERROR", "An unknown error occurred while attempting to download the document.", "OK");
            }
        }

        /// <summary>
        /// Repeats the view model download while the user chooses Retry after a generic error. A
        /// validation message, Cancel or a successful save ends the loop. Returns null unless the
        /// save ran.
        /// </summary>
        private async Task<BaseFile> DownloadDocumentAsync(string downloadUrl, string previousUrl)
        {
            var tryAgain = true;
            BaseFile savedContract = null;

            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.ShowIndicatorPopup();
            });

            // The file type comes from the page visited before the current one.
            var fileType = Helpers.DownloadHelper.GetFileType(previousUrl);
            while (tryAgain)
            {
                var success = await _viewModel.GetDocumentAsync(downloadUrl, fileType);

                if (!success)
                {
                    // An empty ValidationMessage means a generic failure. The user is offered
                    // Retry, and the alert shows ValidationErrors when present.
                    if (string.IsNullOrEmpty(_viewModel.ValidationMessage))
                    {
                        tryAgain = await DisplayAlert("ERROR",
                            string.IsNullOrEmpty(_viewModel.ValidationErrors)
                                ? "An unknown error occurred while attempting to download the document."
                                : _viewModel.ValidationErrors, "Retry", "Cancel");
                    }
                    else
                    {
                        await DisplayAlert("ALERT", _viewModel.ValidationMessage, "OK");
                        tryAgain = false;
                    }
                }
                else
                {
                    // Awaited before the save, so this call always finishes before the new record
                    // is written.
                    await _viewModel.DeleteDuplicateDocumentAsync(downloadUrl, fileType);

                    // FileName and DownloadDate are read from the view model after the successful
                    // GetDocumentAsync call.
                    savedContract =
                        await _viewModel.SaveDocumentToDbAsync(_viewModel.FileName, _viewModel.DownloadDate,
                            fileType);

                    break;
                }
            }

            // Runs on every exit from the loop, including when the user declines to retry.
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });

            return savedContract;
        }
        #endregion
    }
}
