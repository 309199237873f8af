using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Pages;
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers
{
    /// <summary>
    /// Shows the pages that the "Account", "FlightProfile" and "Dashboard" navigation messages name.
    /// NewNavigation starts a new navigation stack as MainPage and App.AppNavPage; a modal page gets
    /// a navigation bar of its own for its toolbar items.
    /// </summary>
    public static class NavigationHelper
    {
        /// <summary>
        /// The page the next NavigateAsync shows.
        /// </summary>
        public static Page Page { get; set; }

        public static async Task AccountNavigateAsync(NavMessage navMessage)
        {
            switch (navMessage.Page)
            {
                case "Setup":
                    Page = new AccountSetupPage();
                    break;
                case "CreatePinCode":
                    Page = new AccountCreatePinCodePage();
                    break;
                case "CheckPinCode":
                    Page = new AccountCheckPinCodePage();
                    break;
                default:
                    return;
            }

            await NavigateAsync(navMessage.ViewType);
        }

        public static async Task FlightProfileNavigateAsync(NavMessage navMessage)
        {
            if (navMessage.Page != "Create")
                return;

            Page = new FlightProfileCreatePage();
            await NavigateAsync(navMessage.ViewType);
        }

        public static async Task ExpenseNavigateAsync(NavMessage navMessage)
        {
            if (navMessage.Page != "Signature")
                return;

            Page = new Pages.ExpensePages.ExpenseSignaturePage();
            await NavigateAsync(navMessage.ViewType);
        }

        public static async Task NavigateAsync(NavMessage.Type viewType)
        {
            switch (viewType)
            {
                case NavMessage.Type.NewPage:
                    Application.Current.MainPage = Page;
                    break;
                case NavMessage.Type.NewNavigation:
                    App.AppNavPage = new NavigationPage(Page);
                    Application.Current.MainPage = App.AppNavPage;
                    break;
                case NavMessage.Type.PushAsync:
                    await App.AppNavPage.PushAsync(Page);
                    break;
                case NavMessage.Type.PushModalAsync:
                    await App.AppNavPage.Navigation.PushModalAsync(new NavigationPage(Page));
                    break;
            }
        }
    }
}
