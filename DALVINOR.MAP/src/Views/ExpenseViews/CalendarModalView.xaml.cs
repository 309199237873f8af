/*
 * Shows a scrollable calendar, sized to the screen, where the user picks a date for an expense.
 * Dates run from one year before today up to a given maximum. The picked date is stored in
 * SelectedDate, and the view reports a pick or a cancel through MessagingCenter messages that
 * carry the view itself as sender. The date handler is attached only while the view has a parent.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace DALVINOR.MAP.Views.ExpenseViews
{
    public partial class CalendarModalView : ContentView
    {

        private readonly CalendarView _calendar;

        public DateTime SelectedDate { get; set; }
        public DateTime MaxDate { get; set; }

        public CalendarModalView(double screenWidthRequest, double screenHeightRequest, DateTime maxDate, DateTime? selectedDate = null)
        {
            InitializeComponent();

            // A missing date or DateTime.MinValue falls back to today, and any time of day is
            // dropped, so the calendar always opens on a real date.
            SelectedDate = selectedDate == null || selectedDate == DateTime.MinValue ? DateTime.Now.Date : ((DateTime)selectedDate).Date;
            MaxDate = maxDate.Date;

            _calendar = new CalendarView
            {
                AutomationId = "CalendarModalViewCalendarView",
                Style = (Style)Application.Current.Resources["ExpenseBaseCalendarStyle"],
                ShowNavigationArrows = true,
                SelectedDate = SelectedDate,
                MinDate = DateTime.Today.AddYears(-1),
                MaxDate = MaxDate,
                DisplayedMonth = SelectedDate,
                HighlightedDays = new List<DateTime> { SelectedDate },
            };
            

            SetWidthAndHeight(screenWidthRequest, screenHeightRequest);

            CalendarScrollView.Content = _calendar;

        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Detaching before attaching keeps the handler attached at most once, even when the
            // view is moved to a new parent, and leaves it detached once the view is removed.
            _calendar.DateSelected -= OnDateSelected;

            if (Parent != null)
            {
                _calendar.DateSelected += OnDateSelected;
            }
        }

        private async void OnDateSelected(object sender, DateTime dateTimeEventArgs)
        {
            // A date after MaxDate puts the calendar back on the last accepted date, shows an
            // error, and leaves SelectedDate unchanged.
            if (dateTimeEventArgs.Date.Date > MaxDate.Date)
            {
                _calendar.SetDate?.Invoke(SelectedDate.Date, false);
                await Application.Current.MainPage.DisplayAlert("ERROR", $"You cannot select a date greater than {MaxDate:MMMM dd, yyyy} for this expense.", "OK"); 
            }
            else
            {
                SelectedDate = dateTimeEventArgs.Date.Date;

                // Subscribers can read the new SelectedDate from the sender passed with this
                // message.
                MessagingCenter.Send(this, "ExpenseCalendarModalDateSelected");
            }
        }

        private void OnCancelClicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "ExpenseCalendarModalCancel");
        }

        /// <summary>
        /// On a phone, a 400-wide screen gives 400 * .85 = 340, which is above 330, so the frame is
        /// 340 wide with padding; a 360-wide screen gives 306, so the frame takes the full 360.
        /// </summary>
        private void SetWidthAndHeight(double screenWidthRequest, double screenHeightRequest)
        {
            if (App.IsPhone)
            {
                RootFrame.HeightRequest = screenHeightRequest * .8;

                if (screenWidthRequest > 330 && (screenWidthRequest * .85) > 330)
                {
                    RootFrame.WidthRequest = screenWidthRequest * .85;
                    CalendarScrollView.Padding = new Thickness(5, 0, 5, 5);
                }
                else
                {
                    RootFrame.WidthRequest = screenWidthRequest;
                }
            }
            else
            {
                // The minimum height is 305 on Android and 243 elsewhere: a 600-high screen gives
                // 600 * .6 = 360, which passes, while a 350-high screen gives 210, which fails and
                // uses 350 * .8 = 280 instead.
                if (screenHeightRequest * .6 >= (App.IsAndroid ? 305 : 243))
                {
                    RootFrame.HeightRequest = screenHeightRequest * .6;
                }
                else
                {
                    RootFrame.HeightRequest = screenHeightRequest * .8;
                }
                if (screenWidthRequest > 330)
                {
                    CalendarScrollView.Padding = new Thickness(5, 0, 5, 5);
                    // The frame uses 60% of the width if that is above 330, otherwise 85% if that
                    // is above 330, otherwise the full width: 500 gives 300, which is too small,
                    // so it falls to 425.
                    if ((screenWidthRequest * .6) > 330)
                    {
                        RootFrame.WidthRequest = screenWidthRequest * .6;
                    }
                    else if ((screenWidthRequest * .85) > 330)
                    {
                        RootFrame.WidthRequest = screenWidthRequest * .85;
                    }
                    else
                    {
                        RootFrame.WidthRequest = screenWidthRequest;
                    }
                }
                else
                {
                    RootFrame.WidthRequest = screenWidthRequest;
                }
            }
        }

    }
}
