/*
 * Builds a code-only list of answered hotel transport surveys, bound to a view model that loads
 * them and deletes one or all of them. The constructor creates the view model first and wires its
 * delete commands into the toolbar and into each cell's context menu. It then sets the view model
 * as the binding context, so the list's Subscriptions binding resolves against it. Surveys load on
 * every appearance and on pull-to-refresh, both through GetAllAnsweredSurveysAsync, and the tap
 * and refresh handlers stay attached only while the page is visible. Tapping an entry opens the
 * survey page unless that survey is already sent.
 */
using System;

using Xamarin.Forms;

using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Data.Models.HotelSurvey;
using DALVINOR.MAP.Helpers.Controls;
using DALVINOR.MAP.Helpers;

namespace DALVINOR.MAP.Pages
{
    public class HotelSurveySubscriptionListPage : ContentPage
    {
        /// <summary>
        /// One instance serves the toolbar item, every cell's delete menu and the list's items
        /// source.
        /// </summary>
        readonly HotelSurveySubscriptionListViewModel _viewModel;
        readonly ListView _surveyList;
        public HotelSurveySubscriptionListPage()
        {
            Title = "Survey List";
            // This must come before the toolbar item below, because DeleteAllSurveysCommand is
            // read from the view model at that moment.
            _viewModel = new HotelSurveySubscriptionListViewModel();

            ToolbarItems.Add(new ToolbarItem
            {
                Text = "Delete All",
                IsDestructive = true,
                Command = _viewModel.DeleteAllSurveysCommand
            });

            // This is measured once and captured by the template, so each cell reuses the same
            // size instead of querying it again.
            var defaultLabelSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            // RecycleElement reuses cells for different items, so anything that varies per item in
            // the template must come through a binding; a value assigned directly would stay with
            // the reused cell.
            _surveyList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                SeparatorColor = Color.Transparent,
                Margin = 3,
                ItemTemplate =
                  new DataTemplate(() =>
                  {
                      var hotelName = new ExtendedLabel
                      {
                          FontSize = defaultLabelSize,
                          FontAttributes = FontAttributes.Bold
                      };
                      // Paths inside the template resolve against each list item, not against the
                      // view model, because the list sets each cell's context to its item.
                      hotelName.SetBinding(Label.TextProperty, "HotelNameAnswer");

                      var cityCode = new ExtendedLabel
                      {
                          FontSize = defaultLabelSize,
                          FontAttributes = FontAttributes.Bold
                      };
                      cityCode.SetBinding(Label.TextProperty, "CityCodeAnswer");

                      var status = new ExtendedLabel
                      {
                          FontSize = defaultLabelSize,
                          FontAttributes = FontAttributes.Bold
                      };
                      status.SetBinding(Label.TextProperty, "Status");

                      var scheduledTime = new ExtendedLabel
                      {
                          FontSize = defaultLabelSize,
                          FontAttributes = FontAttributes.Bold
                      };
                      // The value passes through the timezone converter with its Local option and
                      // is then formatted as an abbreviated month, a two-digit day, a four-digit
                      // year and 24-hour time.
                      scheduledTime.SetBinding(Label.TextProperty, new Binding("ScheduledNotificationTime", BindingMode.Default, DateTimeTimezoneConverter.Instance, DateTimeTimezoneConverter.DateTimezoneConverterTypes.Local, "{0:MMM dd, yyyy HH:mm}"));

                      var departTime = new ExtendedLabel
                      {
                          FontSize = defaultLabelSize,
                          FontAttributes = FontAttributes.Bold
                      };
                      // This uses the same converter option and format as the scheduled time, so
                      // both times in a cell read alike.
                      departTime.SetBinding(Label.TextProperty, new Binding("DepartureDateTime", BindingMode.Default, DateTimeTimezoneConverter.Instance, DateTimeTimezoneConverter.DateTimezoneConverterTypes.Local, "{0:MMM dd, yyyy HH:mm}"));

                      var panelContent = new Grid
                      {
                          RowSpacing = 3,
                          ColumnSpacing = 3,
                          RowDefinitions = {
                            // Hotel Name and City Code
                            new RowDefinition { Height = GridLength.Auto },

                            // Status and Scheduled Time
                            new RowDefinition { Height = GridLength.Auto },

                            // Departure Time
                            new RowDefinition { Height = GridLength.Auto },

                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto }
                          },
                          ColumnDefinitions = {
                              new ColumnDefinition  { Width = GridLength.Star },
                              new ColumnDefinition  { Width = GridLength.Star }
                          }
                      };

                      // Children.Add(view, column, row) puts this block at column 0, row 0, and
                      // the two star-width columns split the cell width evenly.
                      panelContent.Children.Add(new StackLayout
                      {
                          Margin = new Thickness(0, 0, 0, 3),
                          Children = { new Label { Text = "Hotel Name:", FontSize = defaultLabelSize }, hotelName }
                      }, 0, 0);

                      panelContent.Children.Add(new StackLayout
                      {
                          Margin = new Thickness(0, 0, 0, 3),
                          Children = { new Label { Text = "City Code:", FontSize = defaultLabelSize }, cityCode }
                      }, 1, 0);

                      panelContent.Children.Add(new StackLayout
                      {
                          Margin = new Thickness(0, 0, 0, 3),
                          Children = { new Label { Text = "Status:", FontSize = defaultLabelSize }, status }
                      }, 0, 1);

                      panelContent.Children.Add(new StackLayout
                      {
                          Margin = new Thickness(0, 0, 0, 3),
                          Children = { new Label { Text = "Scheduled Time:", FontSize = defaultLabelSize }, scheduledTime }
                      }, 1, 1);

                      panelContent.Children.Add(new StackLayout
                      {
                          Margin = new Thickness(0, 0, 0, 3),
                          Children = { new Label { Text = "Departure Time:", FontSize = defaultLabelSize }, departTime }
                      }, 0, 2);

                      var deleteAction = new MenuItem
                      {
                          Text = "Delete",
                          IsDestructive = true,
                          Command = _viewModel.DeleteSurveyCommand
                      };

                      // A path of "." passes the whole bound item as the parameter, so
                      // DeleteSurveyCommand receives the survey of the cell whose menu was used.
                      deleteAction.SetBinding(MenuItem.CommandParameterProperty, ".");

                      // The background comes from the item's Id run through
                      // ConditionToColorConverter with the parameter "0", and that converter
                      // decides the color.
                      panelContent.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Id", BindingMode.Default, ConditionToColorConverter.Instance, "0"));

                      var viewCell = new ViewCell();
                      // Delete is offered as a cell context action, not as a visible button.
                      viewCell.ContextActions.Add(deleteAction);

                      viewCell.View = new Frame
                      {
                          Padding = 5.0f,
                          Margin = new Thickness(0, 0, 0, 3),
                          BorderColor = Color.Black,
                          HasShadow = false,
                          Content = panelContent
                      };

                      return viewCell;
                  }
                )
            };

            // This takes effect only once BindingContext is set at the end of the constructor.
            _surveyList.SetBinding(ListView.ItemsSourceProperty, "Subscriptions");

            Content = _surveyList;

            BindingContext = _viewModel;
        }

        /// <summary>
        /// Handlers are attached here and removed in OnDisappearing, so repeated visits do not add
        /// duplicate handlers that would open or reload twice.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            _surveyList.ItemTapped += OnItemSelected;
            _surveyList.Refreshing += SurveyListOnRefreshing;

            // IsBusy brackets the load, and OnDisappearing also clears it in case the page leaves
            // before the load finishes.
            IsBusy = true;
            await _viewModel.GetAllAnsweredSurveysAsync();
            IsBusy = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _surveyList.ItemTapped -= OnItemSelected;
            _surveyList.Refreshing -= SurveyListOnRefreshing;

            IsBusy = false;
        }


        async void OnItemSelected(object sender, ItemTappedEventArgs args)
        {
            // Only surveys whose status is not Sent open; taps on sent surveys or on items of
            // another type do nothing.
            if (args.Item is HotelTransportAnsweredSurvey item && item.Status != HotelTransportAnsweredSurvey.HotelTransSurveyStatus.Sent)
            {
                // The tapped survey is passed with null as the second argument.
                await ServiceHelpers.ShowHotelSurveyPageAsync(item, null);
            }
        }

        async void SurveyListOnRefreshing(object sender, EventArgs eventArgs)
        {
            IsBusy = true;
            await _viewModel.GetAllAnsweredSurveysAsync();
            // Pull-to-refresh turns the list's spinner on, and it stays on until IsRefreshing is
            // set back to false here after the load completes.
            _surveyList.IsRefreshing = false;
            IsBusy = false;
        }
    }
}
