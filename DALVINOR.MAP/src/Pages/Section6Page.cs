using System;
using DALVINOR.MAP.Views;
using DALVINOR.MAP.Views.WebViews;
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages
{
    /// <summary>
    /// The member site's Section 6 mobile page, laid out as the other member-site pages.
    /// </summary>
    public class Section6Page : WebViewDownloadPage
    {
        private readonly CookieWebView _section6WebViewItem;

        public Section6Page()
        {
            Title = "Section 6";
            ToolbarItems.Add(new ToolbarItem { IconImageSource = "settingstack.png", Text = "Menu", Priority = 2 });
            ToolbarItems[0].Clicked += OnMenuClicked;

            _section6WebViewItem = new CookieWebView
            {
                ParentPageName = GetType().Name,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            ActivityPopup = new ActivityIndicatorPopup { PageContent = _section6WebViewItem };
            WebViewItem = _section6WebViewItem;
            Content = ActivityPopup;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _section6WebViewItem.Uri = new Uri("https://www.members.example" + Constants.Section6MobileLinksPath);
        }
    }
}
