using System;
using System.Linq;
using DALVINOR.MAP.Views.WebViews;
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages
{
    /// <summary>
    /// A TASC/Sabre page, by default the DECS profile, shown once the DECS token is acquired.
    /// </summary>
    public class SabrePage : TascSabrePage
    {
        private readonly string _url;
        private readonly CookieWebView _webViewItem;

        public bool IsBackButtonVisible { get; set; } = true;

        public SabrePage() : this(Constants.TascBaseUrl + Constants.SabreProfilePath)
        {
        }

        public SabrePage(string url)
        {
            _url = url;
            Title = "Sabre";
            Content = _webViewItem = new CookieWebView
            {
                ParentPageName = GetType().Name,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (!App.IsConnected)
            {
                await DisplayAlert("ERROR", "Unable to browse due to detected network connectivity issues.", "OK");
                await Navigation.PopAsync();
                return;
            }

            if (!await AcquireSabreAccessTokenAsync(App.CookieContainer))
                return;

            if (!App.IsAndroid && IsBackButtonVisible && ToolbarItems.All(toolbarItem => toolbarItem.Text != "Back"))
            {
                ToolbarItems.Add(new ToolbarItem { Text = "Back", Command = new Command(() => _webViewItem.BackButtonAction?.Invoke()) });
            }

            _webViewItem.Uri = new Uri(_url);
        }

        protected override bool OnBackButtonPressed()
        {
            _webViewItem.BackButtonAction?.Invoke();
            return _webViewItem.CanGoBackCheck;
        }
    }
}
