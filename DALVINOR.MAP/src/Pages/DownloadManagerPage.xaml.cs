/*
 * Lists the downloaded documents and lets the user open, view and delete them. Each constructor
 * can store one file to open automatically, and every constructor then runs Init, which creates
 * the view model and adds a "Delete All" toolbar item. OnAppearing loads the list through the view
 * model, then opens the stored file once and clears it. Row taps, row delete actions and viewer
 * toolbar items all pass through the same permission gate before touching storage. ShowFileAsync
 * resolves the file's path, builds a viewer page suited to the platform and pushes it onto the
 * navigation stack.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Views;
using System.Threading.Tasks;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Views.WebViews;

namespace DALVINOR.MAP.Pages
{
    public partial class DownloadManagerPage : ContentPage
    {
        /// <summary>
        /// Created in Init and set as the BindingContext. Loading, path lookup, existence checks
        /// and deletion all go through it.
        /// </summary>
        private DownloadManagementViewModel _viewModel;

        /// <summary>
        /// Each constructor sets at most one of these four fields. OnAppearing checks them in the
        /// order Flightline, Contract, SeniorityInt, Other, opens the first non-null one, then
        /// clears it.
        /// </summary>
        private Flightline _passedInFlightline = null;
        private ContractFile _passedInContract = null;
        private SeniorityIntFile _passedInSeniorityInt = null;
        private OtherFile _passedOtherFile = null;

        public DownloadManagerPage()
            : base()
        {
            Init();
        }

        /// <summary>
        /// Casts the file to the subtype named by BaseFileType. A type not listed here leaves all
        /// four fields null, so the page only shows the list.
        /// </summary>
        public DownloadManagerPage(BaseFile baseFile)
        {
            switch (baseFile.BaseFileType)
            {
                case FileType.ContractFile:
                    _passedInContract = (ContractFile)baseFile;
                    break;
                case FileType.Flightline:
                    _passedInFlightline = (Flightline)baseFile;
                    break;
                case FileType.SeniorityIntegration:
                    _passedInSeniorityInt = (SeniorityIntFile)baseFile;
                    break;
                case FileType.Other:
                    _passedOtherFile = (OtherFile)baseFile;
                    break;
                default:
                    break;
            }

            Init();
        }

        public DownloadManagerPage(Flightline flightline)
            : base()
        {
            _passedInFlightline = flightline;

            Init();
        }

        public DownloadManagerPage(ContractFile contract)
            : base()
        {
            _passedInContract = contract;

            Init();
        }

        public DownloadManagerPage(SeniorityIntFile seniorityInt)
            : base()
        {
            _passedInSeniorityInt = seniorityInt;

            Init();
        }

        public DownloadManagerPage(OtherFile otherFile)
            : base()
        {
            _passedOtherFile = otherFile;

            Init();
        }

        private void Init()
        {
            // The view model is assigned before InitializeComponent loads the XAML, so the
            // bindings created there find it from the start.
            BindingContext = _viewModel = new DownloadManagementViewModel();

            InitializeComponent();

            // Asks the user to confirm first, then applies the same permission gate as every other
            // action before deleting everything.
            ToolbarItems.Add(new ToolbarItem()
            {
                Text = "Delete All",
                IsDestructive = true,
                Command = new Command(async() =>
                {
                    if (await DisplayAlert("WARNING", "Are you sure you want to delete all files listed below?", "Yes", "No"))
                    {
                        //Don't try and do logic if waiting for permission!
                        if (NetworkHelper.PermissionCheckInProgress)
                        {
                            return; 
                        }

                        // A false result means storage write permission was not obtained, and the
                        // action stops.
                        if (await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>() == false)
                        {
                            return; 
                        }

                        await _viewModel.DeleteAllFilesAsync();
                    }
                })
            });
        }

        /// <summary>
        /// This override is async void because it is a lifecycle callback. Pushing the viewer and
        /// returning to this page raises OnAppearing again, so clearing the passed-in field after
        /// opening keeps the file from reopening each time.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // The returned string is an error message; null or empty means the load succeeded. The
            // passed-in file is still opened after an error has been shown.
            string groupingError = await _viewModel.GetDocumentsAsync();

            if (!string.IsNullOrEmpty(groupingError))
            {
                await DisplayAlert("ERROR", groupingError, "OK");
            }

            if (_passedInFlightline != null)
            {
                await ShowFileAsync(flightlineFile: _passedInFlightline);

                _passedInFlightline = null;
            }
            else if (_passedInContract != null)
            {
                await ShowFileAsync(contractFile: _passedInContract);

                _passedInContract = null;
            }
            else if (_passedInSeniorityInt != null)
            {
                await ShowFileAsync(seniorityIntFile: _passedInSeniorityInt);

                _passedInSeniorityInt = null;
            }
            else if (_passedOtherFile != null)
            {
                await ShowFileAsync(otherFile: _passedOtherFile);

                _passedOtherFile = null;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Dismisses any indicator popup still showing when the user leaves the page. The call
            // is marshalled onto the main thread.
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
        }

        /// <summary>
        /// Context action handler for a row. The sender's BindingContext is that row's file, and
        /// its runtime type picks the matching delete call, which is wrapped in show and dismiss
        /// calls for the indicator.
        /// </summary>
        private async void OnDelete(object sender, EventArgs args)
        {
            //Don't try and do logic if waiting for permission!
            if (NetworkHelper.PermissionCheckInProgress)
            {
                return;
            }

            if (await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>() == false)
            {
                return;
            }

            MenuItem menuItem = (MenuItem)sender;

            // Stops quietly when the menu item or its bound file is missing.
            if(menuItem?.BindingContext == null)
            {
                return; 
            }

            if (menuItem.BindingContext is ContractFile contractFile)
            {
                Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());

                await _viewModel.DeleteContractAsync(contractFile);

                Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
            }
            else if (menuItem.BindingContext is Flightline flightline)
            {
                Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());

                await _viewModel.DeleteFlightlineAsync(flightline);

                Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
            }
            else if (menuItem.BindingContext is SeniorityIntFile seniorityIntFile)
            {
                Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());

                await _viewModel.DeleteSeniorityIntAsync(seniorityIntFile);

                Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
            }
            else if (menuItem.BindingContext is OtherFile otherFile)
            {
                Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());

                await _viewModel.DeleteOtherFileAsync(otherFile);

                Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
            }
            else
            {
                await DisplayAlert("ERROR", "Invalid file selected. Try again and contact the IT Help Desk if the problem persists.", "OK");
            }
        }

        /// <summary>
        /// Runs when a row is tapped. It clears the selection so the row does not stay highlighted,
        /// then hands the bound item to ShowFileAsync.
        /// </summary>
        private async void OnListViewTextCellTapped(object sender, EventArgs e)
        {
            //Don't try and do logic if waiting for permission!
            if (NetworkHelper.PermissionCheckInProgress)
            {
                return;
            }

            if (await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>() == false)
            {
                return;
            }

            TextCell textCell = (TextCell)sender;

            if(textCell?.BindingContext == null)
            {
                return; 
            }

            //Unhighlight the cell
            DownloadsListView.SelectedItem = null;

            // The `as` casts give null for every type except the real one. A bound Flightline, for
            // example, arrives as flightlineFile only, and an item of any other type makes all
            // four null, which ShowFileAsync reports as invalid.
            await ShowFileAsync(contractFile: textCell.BindingContext as ContractFile,
                flightlineFile: textCell.BindingContext as Flightline,
                seniorityIntFile: textCell.BindingContext as SeniorityIntFile,
                otherFile: textCell.BindingContext as OtherFile);
        }

        /// <summary>
        /// Callers pass at most one non-null file. The branches check contract, flightline,
        /// seniority and other in that order, and the first non-null one supplies the file name.
        /// That same argument is later captured by the viewer's Delete command.
        /// </summary>
        private async Task ShowFileAsync(ContractFile contractFile = null, Flightline flightlineFile = null, SeniorityIntFile seniorityIntFile = null, OtherFile otherFile = null)
        {
            //Don't try and do logic if waiting for permission!
            if (NetworkHelper.PermissionCheckInProgress)
            {
                return;
            }

            if (await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>() == false)
            {
                return;
            }

            string fileName;

            if (contractFile != null)
            {
                fileName = contractFile.FileName;

#pragma warning disable 0219
                string fileContentType = contractFile.ContentType;
#pragma warning restore
            }
            else if (flightlineFile != null)
            {
                fileName = flightlineFile.FileName;

#pragma warning disable 0219
                string fileContentType = flightlineFile.ContentType;
#pragma warning restore
            }
            else if (seniorityIntFile != null)
            {
                fileName = seniorityIntFile.FileName;

#pragma warning disable 0219
                string fileContentType = seniorityIntFile.ContentType;
#pragma warning restore
            }
            else if (otherFile != null)
            {
                fileName = otherFile.FileName;

#pragma warning disable 0219
                string fileContentType = otherFile.ContentType;
#pragma warning restore
            }
            else
            {
                await DisplayAlert("ERROR", "Invalid file selected. Try again and contact the IT Help Desk if the problem persists.", "OK");

                return;
            }

            // The path comes from the file name alone. Its existence is checked before any UI is
            // built, so a missing file only produces an alert that names it.
            string pdfFilePath = _viewModel.GetFilePath(fileName);

            if (!_viewModel.DoesFileExist(pdfFilePath))
            {
                await DisplayAlert("ERROR", $"The selected file cannot be found. File Name: {fileName}. Try again and contact the IT Help Desk if the problem persists.", "OK");
                
                return;
            }

            // The indicator stays up while the viewer is built. It is dismissed after the push, or
            // whenever a WebViewAlert message arrives.
            Device.BeginInvokeOnMainThread(() => ActivityPopup.ShowIndicatorPopup());

            var webViewPage = new ContentPage();

            WebView webView;

            if (!App.IsAndroid)
            {
                webView = new WebView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Source = new UrlWebViewSource { Url = $"file://{pdfFilePath}" }
                };
            }
            else
            {
                webView = new PDFWebView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Uri = pdfFilePath,
                    NeedsDownload = false
                };
            }

            // Keeps the web view's requested size equal to the page's current size whenever the
            // page is resized.
            webViewPage.SizeChanged += (s, args) =>
            {
                webView.HeightRequest = webViewPage.Height;
                webView.WidthRequest = webViewPage.Width;
            };

            // Unsubscribing first means opening several files in turn leaves only one handler
            // registered for this page. The message array holds a title in [0] and a body in [1].
            // A null array skips the alert but still dismisses the indicator.
            MessagingCenter.Unsubscribe<string[]>(this, "WebViewAlert");
            MessagingCenter.Subscribe<string[]>(this, "WebViewAlert", (strings) =>
            {
                Device.BeginInvokeOnMainThread(async() =>
                {
                    if (strings != null)
                    {
                        await webViewPage.DisplayAlert(strings[0], strings[1], "OK");
                    }

                    ActivityPopup.DismissPopup();
                });
            });

            // Shown outside Android only. A non-null return from the view model is an error
            // message, which is displayed on the viewer page.
            if (!App.IsAndroid)
            {
                webViewPage.ToolbarItems.Add(new ToolbarItem
                {
                    Text = "Open With",
                    Priority = 1,
                    Order = ToolbarItemOrder.Default,
                    Command = new Command(async() =>
                    {
                        //Don't try and do logic if waiting for permission!
                        if (NetworkHelper.PermissionCheckInProgress)
                        {
                            return;
                        }

                        if (await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>() == false)
                        {
                            return; 
                        }

                        string error = _viewModel.SendDocumentToOpenWithMenuAsync(pdfFilePath);

                        if (error != null)
                        {
                            await webViewPage.DisplayAlert("ERROR", error, "OK");
                        }
                    })
                });
            }

            webViewPage.Title = fileName;
            // Deletes whichever file argument this viewer was opened with, marks the viewer busy
            // while the delete runs, then pops the viewer to return to the list.
            webViewPage.ToolbarItems.Add(new ToolbarItem
            {
                Text = "Delete",
                IsDestructive = true,
                Priority = 2,
                Command = new Command(async() =>
                {
                    //Don't try and do logic if waiting for permission!
                    if (NetworkHelper.PermissionCheckInProgress)
                    {
                        return;
                    }

                    if (await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>() == false)
                    {
                        return; 
                    }

                    webViewPage.IsBusy = true;

                    if (contractFile != null)
                    {
                        await _viewModel.DeleteContractAsync(contractFile);
                    }

                    if (flightlineFile != null)
                    {
                        await _viewModel.DeleteFlightlineAsync(flightlineFile);
                    }

                    if (seniorityIntFile != null)
                    {
                        await _viewModel.DeleteSeniorityIntAsync(seniorityIntFile);
                    }

                    if (otherFile != null)
                    {
                        await _viewModel.DeleteOtherFileAsync(otherFile);
                    }

                    webViewPage.IsBusy = false;

                    // This page's Navigation shares its stack with the pushed viewer, so PopAsync
                    // removes the viewer.
                    await Navigation.PopAsync();
                })
            });

            // Leaving the viewer resets its busy state and removes the WebViewAlert subscription,
            // so later messages are no longer shown on a page that is gone.
            webViewPage.Disappearing += (s, args) =>
            {
                webViewPage.IsBusy = false;
                MessagingCenter.Unsubscribe<string[]>(this, "WebViewAlert");
            };

            webViewPage.Content = webView;

            await Navigation.PushAsync(webViewPage);

            // The push has completed here, so the indicator shown before the viewer was built can
            // be dismissed.
            Device.BeginInvokeOnMainThread(() => ActivityPopup.DismissPopup());
        }
    }
}
