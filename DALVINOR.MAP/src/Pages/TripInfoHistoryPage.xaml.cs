/*
 * Shows the saved flight history in a list and reloads it from the view model each time the page
 * appears. Tapping a row, or its More menu item, records a tracking event and opens a detail page.
 * Each detail page's Disappearing handler calls OnAppearing again, so the list reloads when the
 * user comes back. Delete and Delete All go through the view model and then reload the list.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Logging;


namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripInfoHistoryPage : ContentPage
    {
        TripInfoHistoryViewModel _viewModel;
        /// <summary>
        /// Static, so the page's type name is computed once and shared by every instance as the
        /// tracking page name.
        /// </summary>
        static string _pageName;

        public TripInfoHistoryPage()
        {
            InitializeComponent();

            _viewModel = _viewModel ?? new TripInfoHistoryViewModel();
            BindingContext = _viewModel;

            _pageName = _pageName ?? this.GetType().Name;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await RefreshAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Clears the busy flag when the page is left, so it does not stay set after an
            // unfinished operation.
            IsBusy = false;
        }

        async void OnItemSelected(object sender, ItemTappedEventArgs args)
        {
            var callingListView = sender as ListView;
            var flightData = args.Item as FlightData;

            if (flightData == null)
            {
                return;
            }

            await TrackingEventHelper.SaveTrackingEventAsync(_pageName, callingListView.StyleId, ElementType.ListView);

            var tripInfoPage = new TripInfoHistoryDetailPage(flightData);
            // Each new detail page gets its own handler, which reruns the refresh when that page
            // closes.
            tripInfoPage.Disappearing += (s, e) => { OnAppearing(); };

            await Navigation.PushAsync(tripInfoPage);
            // Clears the highlighted row once the push completes.
            TripInfoHistoryListView.SelectedItem = null;
        }

        async void OnMore(object sender, EventArgs args)
        {
            IsBusy = true;

            MenuItem menuItem = (MenuItem)sender;
            var flightData = menuItem.BindingContext as FlightData;

            if (flightData == null)
            {
                return;
            }

            await TrackingEventHelper.SaveTrackingEventAsync(_pageName, menuItem.StyleId, ElementType.MenuItem);

            var tripInfoPage = new TripInfoHistoryDetailPage(flightData);
            tripInfoPage.Disappearing += (s, e) => { OnAppearing(); };

            IsBusy = false;

            await Navigation.PushAsync(tripInfoPage);
            TripInfoHistoryListView.SelectedItem = null;
        }

        async void OnDelete(object sender, EventArgs args)
        {
            IsBusy = true;

            var menuItem = (MenuItem)sender;
            var flightData = menuItem.BindingContext as FlightData;

            if (flightData == null)
            {
                return;
            }

            await _viewModel.DeleteFlightDataAsync(flightData);
            await RefreshAsync();          

            IsBusy = false;
        }

        async void OnDeleteAll(Object sender, EventArgs e)
        {
            IsBusy = true;

            await _viewModel.DeleteAllFlightDataAsync();
            await RefreshAsync();            

            IsBusy = false;
        }

        async Task RefreshAsync()
        {
            IsBusy = true;

            // Binding ItemsSource to "." makes the list use its own BindingContext as its items,
            // so the collection assigned below becomes the rows.
            TripInfoHistoryListView.SetBinding(ListView.ItemsSourceProperty, ".");

            // The reload must finish before the context is set, so the list binds to the refreshed
            // history.
            await _viewModel.RefreshHistoryListAsync();
            TripInfoHistoryListView.BindingContext = _viewModel.FlightHistory;

            IsBusy = false;
        }
    }
}
