/*
 * Shows the privacy policy page and gives its markup a command that passes a bound value to the
 * email helper, warning the user when that call returns false.
 */
using System.Windows.Input;
using DALVINOR.MAP.Helpers;
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages
{
    public partial class PrivacyPolicyPage : ContentPage
    {
        public ICommand EmailCommand { get; set; }

        public PrivacyPolicyPage()
        {
            InitializeComponent();

            EmailCommand = new Command(async emailObj =>
            {
                var result = NetworkHelper.SendEmail(string.Empty, string.Empty, false, emailObj.ToString());
                if (!result)
                    await DisplayAlert("ERROR", "This device seems to be unable to send emails at this time or an error occurred.", "OK");
            });

            // Set after EmailCommand is assigned, because the property raises no change
            // notification and the markup would otherwise never see the command.
            BindingContext = this;
        }
    }
}
