namespace DALVINOR.MAP.Infrastructure.Services
{
    using System.Threading.Tasks;

    using DALVINOR.MAP.Interfaces.Service_Interfaces;
    using DALVINOR.MAP.Pages;
    using Xamarin.Forms;

    /// <summary>
    /// Alert service to globally call the Application's current page
    /// </summary>
    public class AlertService : IAlertService
    {
        #region "Constructor/Destructor"
        // Default constructor
        #endregion
        #region "Public Methods"
        /// <summary>Displays an Alert</summary>
        /// <param name="title">The Title</param>
        /// <param name="message">The Message</param>
        /// <param name="acceptButton">The Accept Button Name</param>
        /// <param name="cancelButton">The Cancel Button</param>
        /// <returns>True if OK, false otherwise</returns>
        public async Task<bool> DisplayAlert(string title, string message, string acceptButton, string cancelButton)
        {
            // A message that mentions a crowd cookie takes its own path, whatever buttons the
            // caller asked for. The match ignores case, and a null message throws here.
            bool containsCrowdCookieError = message.ToLower().Contains("crowd cookie");
            if (containsCrowdCookieError)
            {
                // The buttons are fixed here so the user can jump to account settings; the
                // caller's button names are not used on this path.
                var answer = await Application.Current.MainPage.DisplayAlert(title, message, "Change Account Settings", "OK");
                if (answer)
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new AccountSettingsPage());
                }
                // This path always returns false, even when the user chose to open account
                // settings, so callers never treat it as an accepted prompt.
                return false;
            }

            // With no cancel button the alert shows a single button, and true is returned because
            // there is nothing to decline.
            if (string.IsNullOrEmpty(cancelButton))
            {
                await Application.Current.MainPage.DisplayAlert(title, message, acceptButton);
                return true;
            }

            return await Application.Current.MainPage.DisplayAlert(title, message, acceptButton, cancelButton);
        }
        #endregion
    }
}
