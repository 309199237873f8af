using System.Threading.Tasks;

namespace DALVINOR.MAP.Helpers
{
    /// <summary>
    /// The scripts the platform web views run on the member sites' sign-in pages: they fill in the
    /// member's stored credentials and press the page's sign-in button, once no error is shown.
    /// </summary>
    public static class WebViewHelpers
    {
        /// <summary>
        /// The member site's sign-in pages (the old form and the ADFS one).
        /// </summary>
        public static bool IsURLLoginPage(string url)
        {
            url = url.ToLowerInvariant();
            return url.Contains(Constants.DalvinorLoginUrl) || url.Contains(Constants.DalvinorLoginNewUrl);
        }

        public static async Task<string> DalvinorLoginJavaScriptCreationAsync(string url)
        {
            var account = await App.AccountRepo.GetAsync(App.AccountId);
            if (url.ToLowerInvariant().Contains(Constants.DalvinorLoginNewUrl))
            {
                return string.Format(Constants.JSADFSSabreIfStatment,
                    SetValue(Constants.JSDalvinorADFSUsernameInput, account.EmployeeNumber + "@members.example")
                    + SetValue(Constants.JSDalvinorADFSPasswordInput, account.DalvinorPassword)
                    + string.Format(Constants.JSElementById, Constants.JSDalvinorRememberCheckbox) + Constants.JSCheckboxCheck
                    + Click(Constants.JSDalvinorADFSLoginbutton));
            }

            return string.Format(Constants.JSSabreIfStatment,
                SetValue(Constants.JSDalvinorUsernameInput, account.EmployeeNumber)
                + SetValue(Constants.JSDalvinorPasswordInput, account.DalvinorPassword)
                + Click(Constants.JSDalvinorLoginbutton));
        }

        public static async Task<string> TascSabreDecsLoginJavaScriptCreationAsync()
        {
            var account = await App.AccountRepo.GetAsync(App.AccountId);
            return string.Format(Constants.JSTascIfStatment,
                SetValue(Constants.JSTascDescUsernameInput, account.EmployeeNumber)
                + SetValue(Constants.JSTascDescPasswordInput, account.DecPassword)
                + Click(Constants.JSTascDescLoginbutton));
        }

        public static async Task<string> TascSabreResLoginJavaScriptCreationAsync()
        {
            var account = await App.AccountRepo.GetAsync(App.AccountId);
            return string.Format(Constants.JSTascIfStatment,
                SetValue(Constants.JSTascResUsernameInput, account.EmployeeNumber)
                + SetValue(Constants.JSTascResPasswordInput, account.ResPassword)
                + Click(Constants.JSTascResLoginbutton));
        }

        /// <summary>
        /// The reserve site signs in with the member's Sabre credentials.
        /// </summary>
        public static async Task<string> DalvinorReserveLoginJavaScriptCreationAsync()
        {
            var account = await App.AccountRepo.GetAsync(App.AccountId);
            return SetValue(Constants.JSTRCUserNameInput, account.EmployeeNumber)
                + SetValue(Constants.JSTRCPasswordInput, account.DecPassword)
                + Click(Constants.JSTRCLoginButton);
        }

        private static string SetValue(string elementId, string value)
        {
            return string.Format(Constants.JSElementById, elementId)
                + string.Format(Constants.JSValueEquals, (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'"));
        }

        private static string Click(string elementId)
        {
            return string.Format(Constants.JSElementById, elementId) + Constants.JSClick;
        }
    }
}
