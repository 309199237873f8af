/*
 * Keeps the settings tabs and logs a tracking event named after the newly selected tab each time
 * the selection changes, but only while this page is on screen. When the account tab becomes
 * current, that page's stored action is also run. Callers outside the page can jump to a given tab
 * with the three navigation methods.
 */
using System;
using DALVINOR.MAP.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationSettingsTabbedPage : TabbedPage
    {
        public ApplicationSettingsTabbedPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The handler is added on appearing and removed on disappearing, so it does not run
            // while the page is hidden and is not attached twice.
            CurrentPageChanged += OnCurrentPageChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            CurrentPageChanged -= OnCurrentPageChanged;
        }

        private async void OnCurrentPageChanged(object sender, EventArgs args)
        {
            if (CurrentPage is AccountSettingsPage page)
            {
                // The check is made against the page that is current when the event is raised.
                page.OnPageDisappearingAction?.Invoke();
            }

            var currentPage = (TabbedPage)sender;

            // The index is one-based: selecting the first child logs "TabbedCurrentPageChanged_1",
            // and a page not found among Children gives 0.
            var currentPageIndex = Children.IndexOf(currentPage.CurrentPage) + 1;

            await TrackingEventHelper.SaveTrackingEventAsync(
                GetType().Name,
                $"TabbedCurrentPageChanged_{currentPageIndex}",
                ElementType.TabbedCurrentPageChanged,
                null);
        }


        public void ToGeneralSettings()
        {
            CurrentPage = GeneralSettingsPage;
        }

        public void ToAccountSettings()
        {
            CurrentPage = AccountSettingsPage;
        }

        public void ToFlightProfileList()
        {
            CurrentPage = FlightProfileListPage;
        }
    }
}
