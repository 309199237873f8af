using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace DALVINOR.MAP.Views
{
    /// <summary>
    /// One month of day buttons. Only days from MinDate to MaxDate can be tapped, and the arrows
    /// only reach months that hold such days. A tap on a highlighted day unselects it and drops
    /// its override colour (DateUnselected); a tap on any other day selects and highlights it
    /// (DateSelected).
    /// MonthChanged is raised only by the arrows, after DisplayedMonth has moved.
    /// </summary>
    public class CalendarView : ContentView
    {
        public static readonly BindableProperty MinDateProperty =
            BindableProperty.Create(nameof(MinDate), typeof(DateTime), typeof(CalendarView), DateTime.MinValue, propertyChanged: OnRedrawPropertyChanged);

        public static readonly BindableProperty MaxDateProperty =
            BindableProperty.Create(nameof(MaxDate), typeof(DateTime), typeof(CalendarView), DateTime.MaxValue, propertyChanged: OnRedrawPropertyChanged);

        public static readonly BindableProperty DisplayedMonthProperty =
            BindableProperty.Create(nameof(DisplayedMonth), typeof(DateTime), typeof(CalendarView), DateTime.Today, propertyChanged: OnRedrawPropertyChanged);

        public static readonly BindableProperty ShowNavigationArrowsProperty =
            BindableProperty.Create(nameof(ShowNavigationArrows), typeof(bool), typeof(CalendarView), false, propertyChanged: OnRedrawPropertyChanged);

        public static readonly BindableProperty HighlightedDaysProperty =
            BindableProperty.Create(nameof(HighlightedDays), typeof(List<DateTime>), typeof(CalendarView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((CalendarView)bindable).SetHighlightedDays((List<DateTime>)newValue));

        /// <summary>
        /// The day named here is drawn in OverrideColor until it is reset or unset.
        /// </summary>
        public static readonly BindableProperty DayToColorOverrideProperty =
            BindableProperty.Create(nameof(DayToColorOverride), typeof(DateTime), typeof(CalendarView), DateTime.MinValue,
                propertyChanged: (bindable, oldValue, newValue) => ((CalendarView)bindable).ChangeDay((DateTime)newValue, true, false));

        /// <summary>
        /// The day named here loses its override colour.
        /// </summary>
        public static readonly BindableProperty DayToColorResetProperty =
            BindableProperty.Create(nameof(DayToColorReset), typeof(DateTime), typeof(CalendarView), DateTime.MinValue,
                propertyChanged: (bindable, oldValue, newValue) => ((CalendarView)bindable).ChangeDay((DateTime)newValue, false, false));

        /// <summary>
        /// The day named here is no longer highlighted and loses its override colour; no event is
        /// raised.
        /// </summary>
        public static readonly BindableProperty DateToUnsetProperty =
            BindableProperty.Create(nameof(DateToUnset), typeof(DateTime), typeof(CalendarView), DateTime.MinValue,
                propertyChanged: (bindable, oldValue, newValue) => ((CalendarView)bindable).ChangeDay((DateTime)newValue, false, true));

        public DateTime MinDate
        {
            get => (DateTime)GetValue(MinDateProperty);
            set => SetValue(MinDateProperty, value);
        }

        public DateTime MaxDate
        {
            get => (DateTime)GetValue(MaxDateProperty);
            set => SetValue(MaxDateProperty, value);
        }

        /// <summary>
        /// Any day of the month to show.
        /// </summary>
        public DateTime DisplayedMonth
        {
            get => (DateTime)GetValue(DisplayedMonthProperty);
            set => SetValue(DisplayedMonthProperty, value);
        }

        public bool ShowNavigationArrows
        {
            get => (bool)GetValue(ShowNavigationArrowsProperty);
            set => SetValue(ShowNavigationArrowsProperty, value);
        }

        public List<DateTime> HighlightedDays
        {
            get => (List<DateTime>)GetValue(HighlightedDaysProperty);
            set => SetValue(HighlightedDaysProperty, value);
        }

        public DateTime DayToColorOverride
        {
            get => (DateTime)GetValue(DayToColorOverrideProperty);
            set => SetValue(DayToColorOverrideProperty, value);
        }

        public DateTime DayToColorReset
        {
            get => (DateTime)GetValue(DayToColorResetProperty);
            set => SetValue(DayToColorResetProperty, value);
        }

        public DateTime DateToUnset
        {
            get => (DateTime)GetValue(DateToUnsetProperty);
            set => SetValue(DateToUnsetProperty, value);
        }

        /// <summary>
        /// The last day selected by a tap or by SetDate.
        /// </summary>
        public DateTime SelectedDate { get; set; }

        public Color OverrideColor { get; set; }

        /// <summary>
        /// Makes the given day the only highlighted one and shows its month; the flag says whether
        /// DateSelected is raised.
        /// </summary>
        public Action<DateTime, bool> SetDate { get; set; }

        public event EventHandler<DateTime> DateSelected;
        public event EventHandler<DateTime> DateUnselected;
        public event EventHandler<DateTime> MonthChanged;

        private readonly HashSet<DateTime> _highlightedDays = new HashSet<DateTime>();
        private readonly HashSet<DateTime> _overriddenDays = new HashSet<DateTime>();
        private readonly Button _previousButton;
        private readonly Button _nextButton;
        private readonly Label _monthLabel;
        private readonly Button[] _dayButtons = new Button[42];

        public CalendarView()
        {
            var grid = new Grid { RowSpacing = 2, ColumnSpacing = 2 };

            _previousButton = new Button { Text = "<" };
            _previousButton.Clicked += (sender, e) => ChangeMonth(-1);
            _nextButton = new Button { Text = ">" };
            _nextButton.Clicked += (sender, e) => ChangeMonth(1);
            _monthLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };

            grid.Children.Add(_previousButton, 0, 0);
            grid.Children.Add(_monthLabel, 1, 6, 0, 1);
            grid.Children.Add(_nextButton, 6, 0);

            var dayNames = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames;
            for (var column = 0; column < 7; column++)
            {
                grid.Children.Add(new Label { Text = dayNames[column], HorizontalTextAlignment = TextAlignment.Center }, column, 1);
            }

            for (var index = 0; index < _dayButtons.Length; index++)
            {
                var dayIndex = index;
                var dayButton = new Button();
                dayButton.Clicked += (sender, e) => OnDayClicked(FirstShownDay.AddDays(dayIndex));
                _dayButtons[index] = dayButton;
                grid.Children.Add(dayButton, index % 7, 2 + index / 7);
            }

            SetDate = (date, raiseEvent) =>
            {
                _highlightedDays.Clear();
                _highlightedDays.Add(date.Date);
                SelectedDate = date.Date;
                DisplayedMonth = date.Date;
                Redraw();

                if (raiseEvent)
                {
                    DateSelected?.Invoke(this, date.Date);
                }
            };

            Content = grid;
            Redraw();
        }

        private DateTime FirstShownMonth => new DateTime(MinDate.Year, MinDate.Month, 1);
        private DateTime LastShownMonth => new DateTime(MaxDate.Year, MaxDate.Month, 1);
        private DateTime ShownMonth => new DateTime(DisplayedMonth.Year, DisplayedMonth.Month, 1);
        // The grid starts on the Sunday on or before the first of the month.
        private DateTime FirstShownDay => ShownMonth.AddDays(-(int)ShownMonth.DayOfWeek);

        private static void OnRedrawPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CalendarView)bindable).Redraw();
        }

        private void SetHighlightedDays(List<DateTime> days)
        {
            _highlightedDays.Clear();
            if (days != null)
            {
                foreach (var day in days)
                {
                    _highlightedDays.Add(day.Date);
                }
            }
            Redraw();
        }

        private void ChangeDay(DateTime day, bool isOverridden, bool unset)
        {
            if (isOverridden)
            {
                _overriddenDays.Add(day.Date);
            }
            else
            {
                _overriddenDays.Remove(day.Date);
            }

            if (unset)
            {
                _highlightedDays.Remove(day.Date);
            }
            Redraw();
        }

        private void ChangeMonth(int months)
        {
            var month = ShownMonth.AddMonths(months);
            if (month < FirstShownMonth || month > LastShownMonth)
            {
                return;
            }

            DisplayedMonth = month;
            MonthChanged?.Invoke(this, month);
        }

        private void OnDayClicked(DateTime date)
        {
            if (date < MinDate.Date || date > MaxDate.Date)
            {
                return;
            }

            if (_highlightedDays.Remove(date))
            {
                _overriddenDays.Remove(date);
                Redraw();
                DateUnselected?.Invoke(this, date);
                return;
            }

            _highlightedDays.Add(date);
            SelectedDate = date;
            Redraw();
            DateSelected?.Invoke(this, date);
        }

        private void Redraw()
        {
            var month = ShownMonth;
            _monthLabel.Text = month.ToString("MMMM yyyy");
            _previousButton.IsVisible = ShowNavigationArrows;
            _nextButton.IsVisible = ShowNavigationArrows;
            _previousButton.IsEnabled = month > FirstShownMonth;
            _nextButton.IsEnabled = month < LastShownMonth;

            for (var index = 0; index < _dayButtons.Length; index++)
            {
                var date = FirstShownDay.AddDays(index);
                var dayButton = _dayButtons[index];
                dayButton.IsVisible = date.Month == month.Month;
                dayButton.Text = date.Day.ToString();
                dayButton.IsEnabled = date >= MinDate.Date && date <= MaxDate.Date;

                if (_overriddenDays.Contains(date))
                {
                    dayButton.BackgroundColor = OverrideColor;
                    dayButton.TextColor = Color.White;
                }
                else if (_highlightedDays.Contains(date))
                {
                    dayButton.BackgroundColor = ConstantColors.DalvinorBlueColor;
                    dayButton.TextColor = Color.White;
                }
                else
                {
                    dayButton.BackgroundColor = Color.Transparent;
                    dayButton.TextColor = dayButton.IsEnabled ? ConstantColors.PrimaryTextColor : ConstantColors.DisabledColor;
                }
            }
        }
    }
}
