using System;
using System.Collections.Generic;
using System.Linq;
using DALVINOR.MAP.Views;
using Xamarin.Forms;
using Xunit;

namespace DALVINOR.MAP.Tests
{
    public class CalendarViewTests
    {
        [Fact]
        public void Only_days_and_months_within_the_date_limits_can_be_picked()
        {
            var calendar = new CalendarView
            {
                ShowNavigationArrows = true,
                MinDate = new DateTime(2024, 3, 5),
                MaxDate = new DateTime(2024, 4, 10),
                DisplayedMonth = new DateTime(2024, 3, 20),
            };
            var picked = new List<string>();
            calendar.DateSelected += (sender, date) => picked.Add($"selected {date:MM-dd}");
            calendar.DateUnselected += (sender, date) => picked.Add($"unselected {date:MM-dd}");
            calendar.MonthChanged += (sender, month) => picked.Add($"month {month:MM}");
            var buttons = ((Grid)calendar.Content).Children.OfType<Button>().ToList();
            Button Day(int day) => buttons.Skip(2).Single(button => button.IsVisible && button.Text == day.ToString());

            Day(4).SendClicked();
            Day(5).SendClicked();
            Day(5).SendClicked();
            buttons[0].SendClicked();
            buttons[1].SendClicked();
            buttons[1].SendClicked();
            Day(11).SendClicked();
            Day(10).SendClicked();

            Assert.Equal(new[] { "selected 03-05", "unselected 03-05", "month 04", "selected 04-10" }, picked);
            Assert.Equal(new DateTime(2024, 4, 10), calendar.SelectedDate);
        }
    }
}
