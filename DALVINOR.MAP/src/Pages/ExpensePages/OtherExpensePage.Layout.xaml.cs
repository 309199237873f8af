/*
 * Builds the Other Expense page's view tree in code: a seven-row, two-column grid inside a scroll
 * view, hosted by an activity popup. Fields bind to the view model, and triggers recolor labels or
 * hide the end date. Taps are wired to the page's handlers.
 */
using System;
using Acr.UserDialogs;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Helpers.Controls;
using DALVINOR.MAP.Views;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    public partial class OtherExpensePage : BaseCreateEditExpensePage
    {
        private ActivityIndicatorPopup ActivityPopup;
        private Entry OtherExpenseTypeEntry;
        private StackLayout MultipleDaysStackLayout;
        private Switch MultipleDaysSwitch;
        private ExtendedEntry ExpenseAmountEntry;
        private ExtendedEntry CommentsEntry;

        /// <summary>
        /// Looks in the page's own dictionary first, so page-level keys like EntryWidthConstant
        /// win, then falls back to the application's resources.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Makes a trigger that applies one setter while the binding's value equals the given
        /// value.
        /// </summary>
        private static DataTrigger CreateTrigger(Type targetType, BindingBase binding, object value, BindableProperty property, object setterValue)
        {
            var trigger = new DataTrigger(targetType)
            {
                Binding = binding,
                Value = value
            };
            trigger.Setters.Add(new Setter { Property = property, Value = setterValue });
            return trigger;
        }

        /// <summary>
        /// Resources is filled first because every later GetStaticResource call depends on it.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            // As on the business meal page: 0 lets the entries take the device width.
            Resources.Add("EntryWidthConstant", 0d);
            Resources.Add(new Style(typeof(StackLayout))
            {
                BasedOn = (Style)GetStaticResource("ExpenseTypeStackLayoutStyle")
            });

            Title = "Other Expense";
            Style = (Style)GetStaticResource("ExpenseContentPageStyle");

            ActivityPopup = new ActivityIndicatorPopup { StyleId = "ActivityPopup" };
            OtherExpenseTypeEntry = new Entry { StyleId = "OtherExpenseTypeEntry" };
            MultipleDaysStackLayout = new StackLayout { StyleId = "MultipleDaysStackLayout" };
            MultipleDaysSwitch = new Switch { StyleId = "MultipleDaysSwitch" };
            ExpenseAmountEntry = new ExtendedEntry { StyleId = "ExpenseAmountEntry" };
            CommentsEntry = new ExtendedEntry { StyleId = "CommentsEntry" };

            var contentGrid = new Grid
            {
                Style = (Style)GetStaticResource("ExpenseTypeGridStyle")
            };
            for (int row = 0; row < 7; row++)
            {
                contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Expense type
            var expenseTypeLabel = new Label
            {
                Text = "Expense Type",
                TextColor = ConstantColors.SecondaryColor,
                Style = (Style)GetStaticResource("ExpenseHorizontalStartLabelStyle")
            };
            Grid.SetRow(expenseTypeLabel, 0);
            Grid.SetColumn(expenseTypeLabel, 0);
            Grid.SetColumnSpan(expenseTypeLabel, 2);
            expenseTypeLabel.Triggers.Add(CreateTrigger(typeof(Label),
                new Binding("Text.Length", converter: LengthTriggerConverter.Instance, source: OtherExpenseTypeEntry),
                "True", Label.TextColorProperty, ConstantColors.PrimaryTextColor));
            contentGrid.Children.Add(expenseTypeLabel);

            OtherExpenseTypeEntry.SetBinding(Entry.TextProperty, new Binding("SelectedOtherExpenseTypeName", BindingMode.OneWay));
            OtherExpenseTypeEntry.IsEnabled = false;
            OtherExpenseTypeEntry.Placeholder = "Choose An Expense Type";
            OtherExpenseTypeEntry.Style = (Style)GetStaticResource("BaseEntryStyle");
            OtherExpenseTypeEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
            Grid.SetRow(OtherExpenseTypeEntry, 1);
            Grid.SetColumn(OtherExpenseTypeEntry, 0);
            contentGrid.Children.Add(OtherExpenseTypeEntry);

            var expenseTypeTapView = new ContentView
            {
                AutomationId = "OtherExpensePageOtherExpenseTypeEntryContentView",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(expenseTypeTapView, 1);
            Grid.SetColumn(expenseTypeTapView, 0);
            Grid.SetColumnSpan(expenseTypeTapView, 2);
            var expenseTypeTap = new TapGestureRecognizer();
            expenseTypeTap.Tapped += OnOtherExpenseTypeTapped;
            expenseTypeTapView.GestureRecognizers.Add(expenseTypeTap);
            contentGrid.Children.Add(expenseTypeTapView);

            var helpButton = new AnimatedButton
            {
                AutomationId = "OtherExpensePageHelpButton",
                Style = (Style)GetStaticResource("ExpenseTypeHelpButtonStyle")
            };
            helpButton.Clicked += OnHelpButtonClicked;
            Grid.SetRow(helpButton, 0);
            Grid.SetRowSpan(helpButton, 2);
            Grid.SetColumn(helpButton, 1);
            contentGrid.Children.Add(helpButton);

            // Start date and multiple days
            var dateRowLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(dateRowLayout, 2);
            Grid.SetColumn(dateRowLayout, 0);
            Grid.SetColumnSpan(dateRowLayout, 2);

            var startDateLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            var startDateLabel = new Label
            {
                Text = "Expense Date",
                Style = (Style)GetStaticResource("ExpenseHorizontalStartLabelStyle")
            };
            startDateLabel.Triggers.Add(CreateTrigger(typeof(Label),
                new Binding("IsToggled", source: MultipleDaysSwitch),
                "True", Label.TextProperty, "Expense Start Date"));
            startDateLayout.Children.Add(startDateLabel);

            var startDateGrid = new Grid();
            startDateGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            startDateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var startDateEntry = new Entry
            {
                IsEnabled = false,
                Style = (Style)GetStaticResource("BaseEntryStyle"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = (double)GetStaticResource("EntryWidthConstant")
            };
            startDateEntry.SetBinding(Entry.TextProperty, new Binding("FormattedStartDate", BindingMode.OneWay));
            Grid.SetRow(startDateEntry, 0);
            Grid.SetColumn(startDateEntry, 0);
            startDateGrid.Children.Add(startDateEntry);

            var startDateTapView = new ContentView
            {
                AutomationId = "OtherExpensePageStartDateEntryContentView",
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = (double)GetStaticResource("EntryWidthConstant"),
                StyleId = "StartDateType"
            };
            Grid.SetRow(startDateTapView, 0);
            Grid.SetColumn(startDateTapView, 0);
            var startDateTap = new TapGestureRecognizer();
            startDateTap.Tapped += OnSelectDateTapped;
            startDateTapView.GestureRecognizers.Add(startDateTap);
            startDateGrid.Children.Add(startDateTapView);

            startDateLayout.Children.Add(startDateGrid);
            dateRowLayout.Children.Add(startDateLayout);

            MultipleDaysStackLayout.Orientation = StackOrientation.Horizontal;
            MultipleDaysStackLayout.HorizontalOptions = LayoutOptions.EndAndExpand;
            MultipleDaysStackLayout.VerticalOptions = LayoutOptions.End;

            MultipleDaysSwitch.AutomationId = "OtherExpensePageMultipleDaysSwitch";
            MultipleDaysSwitch.Scale = 0.8;
            MultipleDaysSwitch.HorizontalOptions = LayoutOptions.End;
            MultipleDaysSwitch.VerticalOptions = LayoutOptions.Center;
            MultipleDaysSwitch.SetBinding(Switch.IsToggledProperty, new Binding("MultipleDays"));
            MultipleDaysStackLayout.Children.Add(MultipleDaysSwitch);

            var multipleDaysLabel = new Label
            {
                Text = "Multiple Days",
                TextColor = ConstantColors.SecondaryColor,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)GetStaticResource("BaseLabelStyle")
            };
            multipleDaysLabel.Triggers.Add(CreateTrigger(typeof(Label),
                new Binding("IsToggled", source: MultipleDaysSwitch),
                "True", Label.TextColorProperty, ConstantColors.PrimaryTextColor));
            MultipleDaysStackLayout.Children.Add(multipleDaysLabel);

            dateRowLayout.Children.Add(MultipleDaysStackLayout);
            contentGrid.Children.Add(dateRowLayout);

            // End date
            var endDateLayout = new StackLayout();
            Grid.SetRow(endDateLayout, 3);
            Grid.SetColumn(endDateLayout, 0);
            endDateLayout.Triggers.Add(CreateTrigger(typeof(StackLayout),
                new Binding("IsToggled", source: MultipleDaysSwitch),
                "False", VisualElement.IsVisibleProperty, false));

            var endDateLabel = new Label
            {
                Text = "Expense End Date",
                Style = (Style)GetStaticResource("ExpenseHorizontalStartLabelStyle")
            };
            endDateLayout.Children.Add(endDateLabel);

            var endDateGrid = new Grid();
            endDateGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            endDateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var endDateEntry = new Entry
            {
                IsEnabled = false,
                Style = (Style)GetStaticResource("BaseEntryStyle"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = (double)GetStaticResource("EntryWidthConstant")
            };
            endDateEntry.SetBinding(Entry.TextProperty, new Binding("FormattedEndDate", BindingMode.OneWay));
            Grid.SetRow(endDateEntry, 0);
            Grid.SetColumn(endDateEntry, 0);
            endDateGrid.Children.Add(endDateEntry);

            var endDateTapView = new ContentView
            {
                AutomationId = "OtherExpensePageEndDateEntryContentView",
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = (double)GetStaticResource("EntryWidthConstant"),
                StyleId = "EndDateType"
            };
            Grid.SetRow(endDateTapView, 0);
            Grid.SetColumn(endDateTapView, 0);
            var endDateTap = new TapGestureRecognizer();
            endDateTap.Tapped += OnSelectDateTapped;
            endDateTapView.GestureRecognizers.Add(endDateTap);
            endDateGrid.Children.Add(endDateTapView);

            endDateLayout.Children.Add(endDateGrid);
            contentGrid.Children.Add(endDateLayout);

            // Amount
            var amountLayout = new StackLayout();
            Grid.SetRow(amountLayout, 4);
            Grid.SetColumn(amountLayout, 0);

            var amountLabel = new Label
            {
                Text = "Expense Amount",
                TextColor = ConstantColors.SecondaryColor,
                Style = (Style)GetStaticResource("ExpenseHorizontalStartLabelStyle")
            };
            amountLabel.Triggers.Add(CreateTrigger(typeof(Label),
                new Binding("Text.Length", converter: LengthTriggerConverter.Instance, converterParameter: "1", source: ExpenseAmountEntry),
                "True", Label.TextColorProperty, ConstantColors.PrimaryTextColor));
            amountLayout.Children.Add(amountLabel);

            ExpenseAmountEntry.SetBinding(Entry.TextProperty, new Binding("ExpenseAmount"));
            ExpenseAmountEntry.AutomationId = "OtherExpensePageExpenseAmountEntry";
            ExpenseAmountEntry.HorizontalOptions = LayoutOptions.StartAndExpand;
            ExpenseAmountEntry.WidthRequest = (double)GetStaticResource("EntryWidthConstant");
            ExpenseAmountEntry.Style = (Style)GetStaticResource("ExpenseAmountEntryStyle");
            amountLayout.Children.Add(ExpenseAmountEntry);
            contentGrid.Children.Add(amountLayout);

            // Purpose
            var purposeLayout = new StackLayout();
            Grid.SetRow(purposeLayout, 5);
            Grid.SetColumn(purposeLayout, 0);
            Grid.SetColumnSpan(purposeLayout, 2);

            var purposeLabel = new Label
            {
                Text = "Purpose",
                TextColor = ConstantColors.SecondaryColor,
                Style = (Style)GetStaticResource("ExpenseHorizontalStartLabelStyle")
            };
            purposeLabel.Triggers.Add(CreateTrigger(typeof(Label),
                new Binding("Text.Length", converter: LengthTriggerConverter.Instance, source: CommentsEntry),
                "True", Label.TextColorProperty, ConstantColors.PrimaryTextColor));
            purposeLayout.Children.Add(purposeLabel);

            CommentsEntry.AutomationId = "OtherExpensePageCommentsEntry";
            CommentsEntry.SetBinding(Entry.TextProperty, new Binding("Comments"));
            CommentsEntry.Style = (Style)GetStaticResource("BaseEntryStyle");
            CommentsEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
            purposeLayout.Children.Add(CommentsEntry);
            contentGrid.Children.Add(purposeLayout);

            // Receipts
            var receiptsLayout = new StackLayout();
            Grid.SetRow(receiptsLayout, 6);
            Grid.SetColumn(receiptsLayout, 0);

            var receiptsLabel = new Label
            {
                Text = "Receipt(s)",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = (Style)GetStaticResource("BaseLabelStyle")
            };
            receiptsLayout.Children.Add(receiptsLabel);

            var addReceiptLayout = new StackLayout
            {
                AutomationId = "OtherExpensePageAddReceiptStackLayout",
                Orientation = StackOrientation.Horizontal
            };
            var addReceiptTap = new TapGestureRecognizer();
            addReceiptTap.Tapped += OnAddImageTapped;
            addReceiptLayout.GestureRecognizers.Add(addReceiptTap);

            var receiptImage = new Image
            {
                Style = (Style)GetStaticResource("ExpenseReceiptIconImageStyle")
            };
            addReceiptLayout.Children.Add(receiptImage);

            var receiptCountLabel = new ExtendedLabel
            {
                Style = (Style)GetStaticResource("ExpenseReceiptIconBadgeLabelStyle")
            };
            receiptCountLabel.SetBinding(Label.TextProperty, new Binding("ReceiptCount"));
            addReceiptLayout.Children.Add(receiptCountLabel);

            receiptsLayout.Children.Add(addReceiptLayout);
            contentGrid.Children.Add(receiptsLayout);

            // Attached documents
            var documentsLayout = new StackLayout();
            Grid.SetRow(documentsLayout, 6);
            Grid.SetColumn(documentsLayout, 1);

            var attachDocLabel = new Label
            {
                Text = "Attach PDF(s)",
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)GetStaticResource("BaseLabelStyle")
            };
            documentsLayout.Children.Add(attachDocLabel);

            var attachDocLayout = new StackLayout
            {
                AutomationId = "OtherExpensePageAddAttachedDocStackLayout",
                Orientation = StackOrientation.Horizontal
            };
            var attachDocTap = new TapGestureRecognizer();
            attachDocTap.Tapped += OnAttachDocTapped;
            attachDocLayout.GestureRecognizers.Add(attachDocTap);

            var docImage = new Image
            {
                Style = (Style)GetStaticResource("ExpenseDocIconImageStyle")
            };
            attachDocLayout.Children.Add(docImage);
            documentsLayout.Children.Add(attachDocLayout);

            var viewDocLabel = new Label
            {
                Text = "View Attached PDF(s)",
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)GetStaticResource("BaseLabelStyle")
            };
            documentsLayout.Children.Add(viewDocLabel);

            var viewDocLayout = new StackLayout
            {
                AutomationId = "OtherExpensePageViewAttachedDocStackLayout",
                Orientation = StackOrientation.Horizontal
            };
            var viewDocTap = new TapGestureRecognizer();
            viewDocTap.Tapped += OnViewAttachedDocTapped;
            viewDocLayout.GestureRecognizers.Add(viewDocTap);

            var docCountLabel = new ExtendedLabel
            {
                Style = (Style)GetStaticResource("ExpenseReceiptIconBadgeLabelStyle")
            };
            docCountLabel.SetBinding(Label.TextProperty, new Binding("DocCount"));
            viewDocLayout.Children.Add(docCountLabel);

            documentsLayout.Children.Add(viewDocLayout);
            contentGrid.Children.Add(documentsLayout);

            var scrollView = new ScrollView
            {
                Content = contentGrid
            };
            ActivityPopup.PageContent = scrollView;
            Content = ActivityPopup;
        }
    }
}
