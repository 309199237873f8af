/*
 * A page hosting a caller-supplied BaseWebView. It shows loading state either as an activity popup
 * or through the page's IsBusy flag, chosen once in the constructor. The constructor puts the web
 * view inside the popup's content and starts the indicator. OnAppearing attaches size, navigation
 * and alert handlers, then clears the indicator or leaves the page when offline. OnDisappearing
 * detaches them. On Android the popup is driven through its async show and dismiss methods, and
 * elsewhere through the synchronous ones.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Views.WebViews;
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages
{
    public partial class WebViewPage : ContentPage
    {
        /// <summary>
        /// Fixed at construction. Every show or hide below branches on it to choose between the
        /// popup and IsBusy.
        /// </summary>
        private readonly bool _usePopupIndicator;
        /// <summary>
        /// The web view whose Navigating and LoadFinished events are attached in OnAppearing and
        /// detached in OnDisappearing.
        /// </summary>
        private readonly BaseWebView _passedInWebView;

        public WebViewPage(BaseWebView customWebView, bool usePopupActivityIndicator)
        {
            InitializeComponent();
            _passedInWebView = customWebView;

            // customWebView and its Source are dereferenced here, so neither may be null.
            var isUrlEmpty = string.IsNullOrEmpty(customWebView.Source.ToString());
            this._usePopupIndicator = usePopupActivityIndicator;

            // The web view becomes the popup control's page content, so that control is what
            // actually displays the web page.
            ActivityPopup.PageContent = customWebView;

            // Queued to the main thread, so the indicator starts after the constructor returns and
            // is normally cleared by OnAppearing.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (_usePopupIndicator)
                {
                    ActivityPopup.ShowIndicatorPopup();
                }
                else
                {
                    IsBusy = true;
                }
            });
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // fix webview showing small (underneath search)
            SizeChanged += OnSizeChanged;
            // Sizing runs once immediately because the handler only fires on later size changes.
            OnSizeChanged(null, null);

            _passedInWebView.Navigating += OnNavigating;
            _passedInWebView.LoadFinished += OnLoadFinished;

            // Unsubscribing first keeps exactly one alert handler registered across repeated
            // appearances.
            MessagingCenter.Unsubscribe<string[]>(this, "WebViewAlert");
            MessagingCenter.Subscribe<string[]>(this, "WebViewAlert", (strings) => { WebViewAlert(strings); });

            if (App.IsConnected)
            {
                if (!App.IsAndroid)
                {
                    // Skips adding Back if an item with that text already exists, so repeated
                    // appearances keep one.
                    if (ToolbarItems.All(toolbarItem => toolbarItem.Text != "Back"))
                    {
                        ToolbarItems.Add(new ToolbarItem
                        {
                            Text = "Back",
                            Command = new Command(_passedInWebView.BackButtonAction)
                        });
                    }
                }

                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (_usePopupIndicator)
                    {
                        if (App.IsAndroid)
                        {
                            await ActivityPopup.DismissPopupAsync();
                        }
                        else
                        {
                            ActivityPopup.DismissPopup();
                        }
                    }
                    else
                    {
                        IsBusy = false;
                    }
                });
            }
            else
            {
               Device.BeginInvokeOnMainThread(async () =>
                {
                    if (_usePopupIndicator)
                    {
                        if (App.IsAndroid)
                        {
                            await ActivityPopup.DismissPopupAsync();
                        }
                        else
                        {
                            ActivityPopup.DismissPopup();
                        }
                    }
                    else
                    {
                        IsBusy = false;
                    }
                });

                // Offline: the indicator is cleared in either mode, then the user is told and the
                // page is popped.
                await DisplayAlert("ERROR", "Unable to browse due to detected network connectivity issues.", "OK");
                await Navigation.PopAsync();
            }

            return;
        }

        protected override bool OnBackButtonPressed()
        {
            // BackButtonAction may be null, so it is invoked conditionally. CanGoBackCheck then
            // decides whether the press counts as handled.
            _passedInWebView.BackButtonAction?.Invoke();
            return _passedInWebView.CanGoBackCheck;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            SizeChanged -= OnSizeChanged;
            _passedInWebView.Navigating -= OnNavigating;
            _passedInWebView.LoadFinished -= OnLoadFinished;

            MessagingCenter.Unsubscribe<string[]>(this, "WebViewAlert");

            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });

            // Cleared unconditionally, so the busy state never survives leaving the page whichever
            // mode is in use.
            IsBusy = false;
        }

        /// <summary>
        /// Shows an optional title-and-message alert from a string array, then clears whichever
        /// indicator mode this page uses.
        /// </summary>
        private void WebViewAlert(string[] strings)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (strings != null)
                {
                    await DisplayAlert(strings[0], strings[1], "OK");
                }

                if (_usePopupIndicator)
                {
                    ActivityPopup.DismissPopup();
                }
                else
                {
                    IsBusy = false;
                }
            });
        }

        private void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            // No null check is needed because the web view is fixed in the constructor.
            _passedInWebView.HeightRequest = Height;
            _passedInWebView.WidthRequest = Width;
        }

        /// <summary>
        /// Shows the loading indicator in the mode chosen at construction whenever the web view
        /// begins navigating.
        /// </summary>
        private void OnNavigating(object sender, EventArgs<Uri> args)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (_usePopupIndicator)
                {
                    if (App.IsAndroid)
                    {
                        await ActivityPopup.ShowIndicatorPopupAsync();
                    }
                    else
                    {
                        ActivityPopup.ShowIndicatorPopup();
                    }
                }
                else
                {
                    if (App.IsAndroid)
                    {
                        // to force IsBusy indicator to show on Android
                        await Task.Run(() => Device.BeginInvokeOnMainThread(() => { IsBusy = true; }));
                    }
                    else
                    {
                        IsBusy = true;
                    }
                }
            });
        }

        /// <summary>
        /// Mirrors OnNavigating, hiding the indicator in the same mode once a load finishes.
        /// </summary>
        private void OnLoadFinished(object sender, EventArgs<Uri> args)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (_usePopupIndicator)
                {
                    if (App.IsAndroid)
                    {
                        await ActivityPopup.DismissPopupAsync();
                    }
                    else
                    {
                        ActivityPopup.DismissPopup();
                    }
                }
                else
                {
                    if (App.IsAndroid)
                    {
                        // to force IsBusy indicator to update on Android
                        await Task.Run(() => Device.BeginInvokeOnMainThread(() => { IsBusy = false; }));
                    }
                    else
                    {
                        IsBusy = false;
                    }
                }
            });
        }
    }
}
