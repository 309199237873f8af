/*
 * Builds the daily allowance page's whole visual tree in code. InitializeComponent stacks the
 * calendar-and-summary grid from LoadPageContent above a list of processed dates and a hidden
 * submit button, and wraps them all in an activity-indicator popup. Controls bind by path to the
 * page's binding context (MinDate, ProcessedDates, ExpenseAmount and others). Calendar, button and
 * help events are sent to page handlers. FindStyleResource resolves every style, checking the
 * page's own resources before the application's.
 */
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Helpers.Controls;
using DALVINOR.MAP.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DALVINOR.MAP.Pages.ExpensePages
{

    /// <summary>
    /// Represents the daily allowance expense page.
    /// </summary>
    public partial class DailyAllowanceExpensePage : BaseCreateEditExpensePage
    {
        #region Xaml

        /// <summary>
        /// Wraps the whole page body so an activity indicator can be shown over it; it becomes the
        /// page's Content.
        /// </summary>
        private ActivityIndicatorPopup ActivityPopup;
        /// <summary>
        /// Vertical stack of the LoadPageContent grid, the date list and the submit button, in that
        /// order.
        /// </summary>
        private StackLayout SubmitClaimStackLayout;
        /// <summary>
        /// Shows the ProcessedDates collection using the row template from LoadDataTemplate;
        /// HasUnevenRows lets each row size itself.
        /// </summary>
        private ListView DeaListView;
        /// <summary>
        /// Starts hidden; its text comes from SubmitClaimButtonText.
        /// </summary>
        private Button SubmitClaimButton;

        /// <summary>
        /// Added (the page has no XAML): puts the page together from the code-built body
        /// (LoadPageContent) and row template (LoadDataTemplate, .7), under the names the page's
        /// code uses. The page is registered as "DailyAllowanceExpenseContentPage" for the rows'
        /// Delete binding.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Daily Expense Allowance";
            Style = FindStyleResource("ExpenseContentPageStyle");
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("DailyAllowanceExpenseContentPage", this);

            DeaListView = new ListView { HasUnevenRows = true, ItemTemplate = LoadDataTemplate() };
            DeaListView.SetBinding(ListView.ItemsSourceProperty, "ProcessedDates");
            SubmitClaimButton = new Button { IsVisible = false, Style = FindStyleResource("BaseButtonStyle") };
            SubmitClaimButton.SetBinding(Button.TextProperty, "SubmitClaimButtonText");
            SubmitClaimButton.Clicked += OnSubmitClaimClicked;
            SubmitClaimStackLayout = new StackLayout { Spacing = 0, Children = { (View)LoadPageContent(), DeaListView, SubmitClaimButton } };
            ActivityPopup = new ActivityIndicatorPopup { PageContent = SubmitClaimStackLayout };
            Content = ActivityPopup;
        }

        /// <summary>
        /// Returns object, so InitializeComponent casts the result to View before adding it.
        /// </summary>
        internal object LoadPageContent()
        {
            // Three rows: the calendar takes the star row, while the controls strip and the
            // summary bar size to their content; two equal columns split the bar.
            Grid content = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };


            var calendar = new CalendarView
            {
                AutomationId = "DailyAllowanceExpensePageCalendarView",
                Style = FindStyleResource("ExpenseBaseCalendarStyle")
            };

            // MinDate and MaxDate bound from the binding context limit the days the calendar
            // offers.
            calendar.SetBinding(CalendarView.MinDateProperty, new Binding() { Path = "MinDate" });
            calendar.SetBinding(CalendarView.MaxDateProperty, new Binding() { Path = "MaxDate" });
            // Set as a fixed value rather than bound, so the arrows are always shown.
            calendar.SetValue(CalendarView.ShowNavigationArrowsProperty, true);

            calendar.DateSelected += OnDateSelected;
            calendar.DateUnselected += OnDateUnselected;
            calendar.MonthChanged += OnCalendarMonthChanged;

            // TwoWay, so paging the calendar writes back to DisplayedMonthYear, and setting
            // DisplayedMonthYear moves the calendar.
            calendar.SetBinding(CalendarView.DisplayedMonthProperty, new Binding() { Mode = BindingMode.TwoWay, Path = "DisplayedMonthYear" });
            // Fixed colour passed to the calendar alongside the DayToColorOverride binding below.
            calendar.OverrideColor = ConstantColors.DalvinorRedColor;
            calendar.SetBinding(CalendarView.DayToColorOverrideProperty, new Binding() { Path = "DateToColorOverride" });
            calendar.SetBinding(CalendarView.DayToColorResetProperty, new Binding() { Path = "DateToColorReset" });
            calendar.SetBinding(CalendarView.DateToUnsetProperty, new Binding() { Path = "DateToUnset" });
            calendar.SetBinding(CalendarView.HighlightedDaysProperty, new Binding() { Path = "HighlightedDates" });

            // Arguments are left, right, top, bottom, so columns 0 to 2 and row 0 to 1: the
            // calendar spans both columns of the star row.
            content.Children.Add(calendar, 0, 2, 0, 1);

            var commentsEntry = new ExtendedEntry
            {
                AutomationId = "DailyAllowanceExpensePageCommentsEntry",
                StyleId = "CommentsEntry",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = FindStyleResource("ExpenseEntryStyle")
            };
            commentsEntry.SetBinding(Entry.TextProperty, new Binding() { Path = "Comments" });
            // TwoWay, so a width measured on the entry is written back to CommentWidthRequest.
            commentsEntry.SetBinding(VisualElement.WidthRequestProperty, new Binding() { Mode = BindingMode.TwoWay, Path = "CommentWidthRequest" });

            var commentsLabel = new Label
            {
                TextColor = ConstantColors.SecondaryColor,
                Style = FindStyleResource("ExpenseHorizontalStartLabelStyle"),
                VerticalOptions = LayoutOptions.Center
            };
            // The label starts in SecondaryColor; the trigger below changes it.
            commentsLabel.SetBinding(Label.TextProperty, new Binding() { Path = "CommentsLabel" });

            // Watches the comments entry's Text.Length through LengthTriggerConverter. When the
            // converted value equals the string "True", the setter switches the label to
            // PrimaryTextColor; otherwise the label keeps SecondaryColor.
            var commentsLabelTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding()
                {
                    Source = commentsEntry,
                    Path = "Text.Length",
                    Converter = LengthTriggerConverter.Instance
                },
                Value = "True"
            };
            commentsLabelTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = ConstantColors.PrimaryTextColor });
            commentsLabel.Triggers.Add(commentsLabelTrigger);

            var selectMultiDateButton = new Button
            {
                AutomationId = "DailyAllowanceExpensePageSelectMultiDateButton",
                StyleId = "SelectMultiDate",
                Text = "Select Multi Date",
                BorderWidth = 1.0,
                BorderColor = ConstantColors.PrimaryTextColor,
                Style = FindStyleResource("BaseButtonStyle"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 150.0
            };
            selectMultiDateButton.Clicked += OnMultidateSelectClicked;

            // Two equal columns: the comments label goes on the left and the multi-date button on
            // the right.
            var dateSelectionGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            dateSelectionGrid.Children.Add(commentsLabel, 0, 0);
            dateSelectionGrid.Children.Add(selectMultiDateButton, 1, 0);

            var helpButton = new AnimatedButton
            {
                AutomationId = "DailyAllowanceExpensePageHelpButton",
                Style = FindStyleResource("ExpenseTypeHelpButtonStyle"),
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(5, 0, 0, 0),
            };
            helpButton.Clicked += OnHelpButtonClicked;

            // Placed in row 1 across both columns. Thickness(15, 0) gives 15 units of horizontal
            // padding on tablets and 10 on phones, with no vertical padding.
            content.Children.Add(new StackLayout
            {
                Padding = new OnIdiom<Thickness>
                {
                    Tablet = new Thickness(15, 0),
                    Phone = new Thickness(10, 0)
                },
                Children =
                    {
                        dateSelectionGrid,
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children =
                                {
                                    commentsEntry,
                                    helpButton
                                }
                        }
                    }
            }, 0, 2, 1, 2);

            // Blue background for row 2 across both columns. It is added before the two summary
            // labels, so they are drawn on top of it.
            content.Children.Add(new BoxView
            {
                Color = ConstantColors.DalvinorBlueColor
            }, 0, 2, 2, 3);

            var totalLabel = new Label { TextColor = Color.White, VerticalOptions = LayoutOptions.Center, Style = FindStyleResource("SummaryLabelStyle") };
            // Currency format follows the current culture, so an ExpenseAmount of 45.5 shows as
            // "Total: $45.50" under en-US.
            totalLabel.SetBinding(Label.TextProperty, new Binding() { Path = "ExpenseAmount", StringFormat = "Total: {0:C}" });
            // Two-argument form is left, top: column 0 of row 2, over the blue bar.
            content.Children.Add(totalLabel, 0, 2);

            var awayDatesLabel = new Label { TextColor = Color.White, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.End, Style = FindStyleResource("SummaryLabelStyle") };
            awayDatesLabel.SetBinding(Label.TextProperty, new Binding() { Path = "LocalAwayDatesSelected" });
            // Column 1 of row 2; end alignment pushes the text to the right edge.
            content.Children.Add(awayDatesLabel, 1, 2);

            return content;
        }

        /// <summary>
        /// Page resources take precedence over application resources, so a page can override a
        /// shared style under the same key.
        /// </summary>
        private Style FindStyleResource(string key)
        {
            // Resources may be null when no page-level dictionary exists, so the check avoids a
            // null dereference.
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                return (Style)value;
            }

            // The application-level indexer throws if the key is absent, and the cast throws if
            // the value is not a Style.
            return (Style)Application.Current.Resources[key];
        }

        #endregion
    }
}
