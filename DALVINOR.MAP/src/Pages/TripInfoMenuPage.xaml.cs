/*
 * A menu page that opens trip and commuter pages from its text cells. A tap picks the destination
 * from the tapped cell's Text. The two current-info pages open only when the stored account has a
 * non-empty DecPassword; otherwise the user is offered a shortcut to the account settings. Each
 * successful navigation is preceded by saving a tracking event.
 */
using System;
using System.Threading.Tasks;
using DALVINOR.MAP.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripInfoMenuPage : ContentPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:DALVINOR.MAP.Pages.TripInfoMenuPage"/> class.
        /// </summary>
        public TripInfoMenuPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called when the link cell is clicked.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        async void OnLinkClicked(object sender, EventArgs e)
        {
            var textCell = (TextCell) sender;
            IsBusy = true;

            //navigate to either trip or commuter Page depending on what the Text property reads.
            ContentPage page;
            switch (textCell.Text)
            {
                case "Trip Info":
                    // The account is fetched again on each tap. A null or empty DecPassword leaves
                    // page null, which later leads to the settings prompt instead of navigation.
                    page = (string.IsNullOrEmpty((await App.GenericAccountRepo.GetAsync(App.AccountId)).DecPassword))
                        ? null
                        : new TripInfoPage();
                    break;

                case "Trip Info History":
                    page = new TripInfoHistoryPage();
                    break;

                case "Commuter Info":
                    page = (string.IsNullOrEmpty((await App.GenericAccountRepo.GetAsync(App.AccountId)).DecPassword))
                        ? null
                        : new CommuterInfoPage();
                    break;

                case "Commuter Info History":
                    page = new CommuterInfoHistoryListPage();
                    break;

                default:
                    // Any cell text other than these four strings throws, so the cells' Text
                    // values must match them exactly.
                    throw new ArgumentOutOfRangeException(nameof(sender),
                        "\nIn TripInfoMenuPage.OnLinkClicked() - The passed in Text property does not match any items in the switch. Check your Text property!\n");
            }

            //Check for nulls to see if we should go to the credentials page.
            if (page == null)
            {
                // DisplayAlert returns true only for the first button, "To Account Settings"; "OK"
                // just closes the alert.
                if (await DisplayAlert("ERROR",
                    "You must enter a DECS Password in your Account Settings.", "To Account Settings", "OK"))
                {
                    var settingsPage = new ApplicationSettingsTabbedPage();
                    await Navigation.PushAsync(settingsPage);
                    // The short delay gives the pushed tabbed page time to appear before it is
                    // switched to its account tab.
                    await Task.Delay(300);
                    settingsPage.ToAccountSettings();
                }
            }
            else
            {
                // The event is recorded with this page's type name and the cell's StyleId, before
                // IsBusy is cleared and the page is pushed.
                await TrackingEventHelper.SaveTrackingEventAsync(GetType().Name, textCell.StyleId,
                    ElementType.TextCell, null);
                IsBusy = false;
                await Navigation.PushAsync(page);
            }
        }
    }
}
