/*
 * Shows the user's flight profiles as a list, plus a table of fixed actions, and opens a details
 * page for viewing, editing or creating a profile. The view model holds the profile list and
 * current profile; the page loads them on appearing and refreshes both whenever a details page
 * disappears or a profile is made current. Taps on cells are logged as tracking events before
 * navigation. On non-Android platforms each row also gets More and Current context actions.
 */
using System;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using Xamarin.Forms;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Helpers;

namespace DALVINOR.MAP.Pages
{
    public partial class FlightProfileListPage : ContentPage
    {
        private readonly FlightProfileListViewModel _viewModel;

        public FlightProfileListPage()
        {
            // The view model is kept in a field so handlers can call it directly, and is also the
            // binding context for the XAML.
            BindingContext = _viewModel = new FlightProfileListViewModel();
            InitializeComponent();

            FlightProfileListView.ItemTemplate = new DataTemplate(() =>
            {
                var textCell = new TextCell();
                textCell.SetBinding(TextCell.TextProperty, new Binding("Name"));
                textCell.Tapped += OnListViewTextCellTapped;

                if (!App.IsAndroid)
                {
                    var moreAction = new MenuItem { Text = "More" };
                    // Binding to "." passes the whole row item, a Profile, as CommandParameter,
                    // which OnMore and OnCurrent cast back.
                    moreAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                    moreAction.Clicked += OnMore;

                    var currentAction = new MenuItem { Text = "Current" };
                    currentAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                    currentAction.Clicked += OnCurrent;

                    textCell.ContextActions.Add(moreAction);
                    textCell.ContextActions.Add(currentAction);
                }

                return textCell;
            });
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            SizeChanged += OnSizeChanged;
            // Called once directly so widths are set before any resize; the handler ignores its
            // arguments, so nulls are harmless.
            OnSizeChanged(null, null);
            await _viewModel.GetFlightProfilesAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Unsubscribing here stops the handler being attached a second time the next time the
            // page appears.
            SizeChanged -= OnSizeChanged;
        }

        private void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            FlightProfileGrid.WidthRequest = Width;
            ProfileNameTableView.WidthRequest = Width;
            FlightProfileListView.WidthRequest = Width;
            UpdateChildrenLayout();
            ForceLayout();
        }

        private async void OnMore(object sender, EventArgs args)
        {
            var profile = (sender as MenuItem)?.CommandParameter as Profile;
            if (profile == null) return;
            await NavigateToProfileDetailAsync(profile);
        }

        private async void OnCurrent(object sender, EventArgs args)
        {
            var profile = (sender as MenuItem)?.CommandParameter as Profile;
            if (profile == null) return;

            // IsBusy stays set while the profile is saved and both the list and the label are
            // reloaded.
            IsBusy = true;
            await _viewModel.SaveAsCurrentProfileAsync(profile);
            await RefreshAsync();
            IsBusy = false;
        }

        private async void OnTableTextCellTapped(object sender, EventArgs args)
        {
            var tag = (sender as TextCell)?.CommandParameter?.ToString();
            if (string.IsNullOrEmpty(tag)) return;

            // The event is logged for any non-empty tag, including tags the switch below ignores.
            await TrackingEventHelper.SaveTrackingEventAsync(GetType().Name, (sender as TextCell)?.StyleId, ElementType.TextCell);

            switch (tag)
            {
                case "CurrentProfile":
                    await NavigateToProfileDetailAsync(_viewModel.CurrentProfile);
                    break;
                case "NewProfile":
                    // With 5 profiles an alert is shown instead of opening a blank details page.
                    if (_viewModel.FlightProfiles.Count == 5)
                    {
                        await DisplayAlert("ALERT", "Creating more than 5 profiles is not currently allowed.", "OK");
                        break;
                    }
                    await NavigateToProfileDetailAsync();
                    break;
            }
        }

        private async void OnListViewTextCellTapped(object sender, EventArgs e)
        {
            if (!((sender as TextCell)?.BindingContext is Profile profile)) return;
            await TrackingEventHelper.SaveTrackingEventAsync(GetType().Name, "TextCell_3", ElementType.TextCell);
            await NavigateToProfileDetailAsync(profile);
            // Clearing the selection after navigating keeps the row from staying highlighted and
            // lets it be tapped again.
            FlightProfileListView.SelectedItem = null;
        }

        private async Task NavigateToProfileDetailAsync(Profile profile = null)
        {
            // A null profile selects the parameterless constructor, which the NewProfile case uses
            // to create a profile.
            var profileDetailPage = profile == null ? new FlightProfileDetailsPage() : new FlightProfileDetailsPage(profile);
            // Refreshing on Disappearing picks up any changes made on the details page once it
            // closes.
            profileDetailPage.Disappearing += async (sender2, e) => await RefreshAsync();
            await Navigation.PushAsync(profileDetailPage);
        }

        private async Task RefreshAsync()
        {
            await _viewModel.RefreshProfileListAsync();
            await _viewModel.RefreshCurrentProfileLabelAsync();
        }
    }
}
