/*
 * Asks the user to confirm, then tries to compose a feedback email carrying the build and OS
 * string from the platform's native helper, and shows an error alert when that fails.
 */
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Helpers;
using Xamarin.Forms;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Data.Aspects
{
    public class FeedbackAspects
    {
        public static async Task SendFeedbackAsync()
        {
            bool answer = await Application.Current.MainPage.DisplayAlert("INFO", "Are you sure that you want to send a feedback email to DALVINOR?", "Yes", "No");
            // Declining returns at once, before the native helper is resolved or any mail call is
            // made.
            if (!answer)
            {
                return;
            }

            var nativeHelper = DependencyService.Get<INativeHelper>();
            await Task.Delay(200);
            // A false result is the only failure handled here, and it always produces the same
            // generic error alert.
            if (!NetworkHelper.SendEmail("DALVINOR Mobile Feedback", nativeHelper.GetBuildOsString(), false, "mobile-feedback@feedback.example"))
            {
                await Application.Current.MainPage.DisplayAlert("ERROR", "This device seems to be unable to send emails at this time or an error occurred.", "OK");
            }
        }
    }

}
