using System;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Helpers.Controls;
using DALVINOR.MAP.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusinessMealExpensePage : BaseCreateEditExpensePage
    {
#if false // another app's constructor: its help dictionary and tax boxes exist nowhere here (README, "Not built here")
        public BusinessMealExpensePage()
        {
            // The page dictionary is filled and assigned before InitializeComponent so that XAML
            // lookups of EntryWidthConstant find it. GetResource also checks this dictionary
            // before the application dictionary.
            var resources = new ResourceDictionary();

            // width is set to JUST WIDER than current device, so setting to 0 makes it match device width every resize
            // done this way to track widths (for scaling) for devices that don't have a standard device width
            double entryWidth = 0;

            // Boxed as a double. GetResource<double> unboxes it directly, so storing an int here
            // would make that cast throw.
            resources.Add("EntryWidthConstant", entryWidth);
            // This replaces the whole page dictionary. Anything the page needs must be added above
            // this line, not merged in later.
            Resources = resources;
            InitializeComponent(); // Load the Grid/StackLayout/Entries/Labels/etc

            // Setup help info display dictionary
            SetupHelpInfoDictionary();

            // Set up type and display initial tax boxes
            PopulateTaxBoxes(userID);
        }
#endif

        private ActivityIndicatorPopup ActivityPopup;
        private ListView attendeesList;
        private DocumentImage ReceiptDocumentImage, PreApprovalDocumentImage;

        /// <summary>
        /// Added (the page has no XAML): the meal expense layout (CreateMealExpenseLayout) with the
        /// attendee list under it (rows from LoadDataTemplate, .6), inside the busy popup. The
        /// page dictionary holds EntryWidthConstant, as the constructor above fills it.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Business Meal Expense";
            Resources = new ResourceDictionary { { "EntryWidthConstant", 0d } };
            Style = GetResource<Style>("ExpenseContentPageStyle");
            attendeesList = new ListView { HeightRequest = 150 };
            attendeesList.SetBinding(ListView.ItemsSourceProperty, "Attendees");
            LoadDataTemplate();
            ActivityPopup = new ActivityIndicatorPopup
            {
                PageContent = new ScrollView { Content = new StackLayout { Children = { CreateMealExpenseLayout(), attendeesList } } }
            };
            Content = ActivityPopup;
        }

        // Builds the meal expense details layout used as template content
        private Grid CreateMealExpenseLayout()
        {
            var expenseDateEntry = new Entry();
            var mealCategoryPicker = new Picker();
            var mealAmountEntry = new ExtendedEntry();
            var tipStackLayout = new StackLayout();
            var tipAmountEntry = new ExtendedEntry();
            var commentsEntry = new ExtendedEntry();
            var attendeesEntry = new ExtendedEntry();

            var grid = new Grid();
            var nameScope = new NameScope();
            // The grid gets its own name scope so that these names resolve inside this layout when
            // it is used as template content, separately from the page's own names.
            NameScope.SetNameScope(grid, nameScope);
            RegisterTemplateName(nameScope, "ExpenseDateEntry", expenseDateEntry);
            RegisterTemplateName(nameScope, "MealCategoryPicker", mealCategoryPicker);
            RegisterTemplateName(nameScope, "MealAmountEntry", mealAmountEntry);
            RegisterTemplateName(nameScope, "TipStackLayout", tipStackLayout);
            RegisterTemplateName(nameScope, "TipAmountEntry", tipAmountEntry);
            RegisterTemplateName(nameScope, "CommentsEntry", commentsEntry);
            RegisterTemplateName(nameScope, "AttendeesEntry", attendeesEntry);

            grid.Style = GetResource<Style>("ExpenseTypeGridStyle");
            // Ten auto-height rows, 0 to 9, one for each row index used below. Adding a section in
            // a new row needs a new row definition here.
            for (int row = 0; row < 10; row++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Expense date
            var dateGrid = new Grid();
            dateGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            dateGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            dateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var expenseDateLabel = new Label
            {
                Text = "Expense Date",
                TextColor = ConstantColors.SecondaryColor,
                Style = GetResource<Style>("ExpenseHorizontalStartLabelStyle")
            };
            // This label starts in SecondaryColor and switches to PrimaryTextColor while the
            // trigger matches. Here that is whenever the converter returns "True" for the entry's
            // text length, so the label stays highlighted until the date is filled.
            expenseDateLabel.Triggers.Add(CreateTextColorTrigger(
                new Binding("Text.Length", converter: LengthTriggerConverter.Instance, source: expenseDateEntry),
                "True",
                ConstantColors.PrimaryTextColor));
            dateGrid.Children.Add(expenseDateLabel, 0, 0);

            expenseDateEntry.SetBinding(Entry.TextProperty, new Binding("FormattedDate", BindingMode.OneWay));
            // The date can't be typed. It is changed only through OnSelectDateTapped, and the
            // entry just shows FormattedDate one way.
            expenseDateEntry.IsEnabled = false;
            expenseDateEntry.Style = GetResource<Style>("BaseEntryStyle");
            expenseDateEntry.WidthRequest = GetResource<double>("EntryWidthConstant");
            expenseDateEntry.HorizontalOptions = LayoutOptions.StartAndExpand;
            dateGrid.Children.Add(expenseDateEntry, 0, 1);

            var dateTapArea = new ContentView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = GetResource<double>("EntryWidthConstant")
            };
            var dateTapGesture = new TapGestureRecognizer();
            dateTapGesture.Tapped += OnSelectDateTapped;
            dateTapArea.GestureRecognizers.Add(dateTapGesture);
            // The tap area goes in the same cell as the disabled date entry and is added after it,
            // so it lies on top and receives the tap that the disabled entry would not.
            dateGrid.Children.Add(dateTapArea, 0, 1);

            grid.Children.Add(dateGrid, 0, 0);

            // Help button
            var helpButton = new AnimatedButton
            {
                Style = GetResource<Style>("ExpenseTypeHelpButtonStyle")
            };
            helpButton.Clicked += OnHelpButtonClicked;
            grid.Children.Add(helpButton, 1, 0);

            // Meal type
            var mealTypeStackLayout = new StackLayout
            {
                Style = GetResource<Style>("ExpenseTypeStackLayoutStyle")
            };
            var mealTypeLabel = new Label
            {
                Text = "Meal Type",
                TextColor = ConstantColors.PrimaryTextColor,
                Style = GetResource<Style>("ExpenseHorizontalStartLabelStyle")
            };
            // This works the other way round from the other labels. The label starts in
            // PrimaryTextColor and is highlighted with SecondaryColor only while SelectedIndex is
            // -1, which means no meal type is chosen.
            mealTypeLabel.Triggers.Add(CreateTextColorTrigger(
                new Binding("SelectedIndex", source: mealCategoryPicker),
                "-1",
                ConstantColors.SecondaryColor));
            mealTypeStackLayout.Children.Add(mealTypeLabel);

            mealCategoryPicker.Title = "Select Type";
            mealCategoryPicker.WidthRequest = GetResource<double>("EntryWidthConstant");
            // The handler is attached before the two-way binding, so the index set from
            // MealCategoryIndex also raises OnMealCategoryPickerChanged.
            mealCategoryPicker.SelectedIndexChanged += OnMealCategoryPickerChanged;
            mealCategoryPicker.SetBinding(Picker.SelectedIndexProperty, new Binding("MealCategoryIndex", BindingMode.TwoWay));
            // The order of the items matters. MealCategoryIndex maps 0 to Breakfast, 1 to Lunch
            // and 2 to Dinner, so inserting or reordering items changes what saved indexes mean.
            mealCategoryPicker.Items.Add("Breakfast");
            mealCategoryPicker.Items.Add("Lunch");
            mealCategoryPicker.Items.Add("Dinner");
            mealTypeStackLayout.Children.Add(mealCategoryPicker);
            grid.Children.Add(mealTypeStackLayout, 0, 1);

            // Meal amount
            var mealAmountStackLayout = new StackLayout
            {
                Style = GetResource<Style>("ExpenseTypeStackLayoutStyle")
            };
            // The column span is an attached property and can be set before the child is added. It
            // makes the block cover both star columns.
            Grid.SetColumnSpan(mealAmountStackLayout, 2);
            var mealAmountLabel = new Label
            {
                Text = "Meal Amount",
                TextColor = ConstantColors.SecondaryColor,
                Style = GetResource<Style>("ExpenseHorizontalStartLabelStyle")
            };
            // The converter parameter "1" goes to LengthTriggerConverter for the amount fields.
            // The date and comments triggers pass none.
            mealAmountLabel.Triggers.Add(CreateTextColorTrigger(
                new Binding("Text.Length", converter: LengthTriggerConverter.Instance, converterParameter: "1", source: mealAmountEntry),
                "True",
                ConstantColors.PrimaryTextColor));
            mealAmountStackLayout.Children.Add(mealAmountLabel);

            mealAmountEntry.SetBinding(Entry.TextProperty, new Binding("MealAmount"));
            mealAmountEntry.Style = GetResource<Style>("ExpenseAmountEntryStyle");
            mealAmountEntry.WidthRequest = GetResource<double>("EntryWidthConstant");
            mealAmountEntry.HorizontalOptions = LayoutOptions.StartAndExpand;
            // NextEntry chains the entries in the order meal amount, tip amount, comments, then
            // attendees. Changing the layout order does not change this chain.
            mealAmountEntry.NextEntry = tipAmountEntry;
            mealAmountStackLayout.Children.Add(mealAmountEntry);
            grid.Children.Add(mealAmountStackLayout, 0, 2);

            // Tip amount
            var tipAmountLabel = new Label
            {
                Text = "Tip Amount",
                TextColor = ConstantColors.SecondaryColor,
                Style = GetResource<Style>("ExpenseHorizontalStartLabelStyle")
            };
            tipAmountLabel.Triggers.Add(CreateTextColorTrigger(
                new Binding("Text.Length", converter: LengthTriggerConverter.Instance, converterParameter: "1", source: tipAmountEntry),
                "True",
                ConstantColors.PrimaryTextColor));
            tipStackLayout.Children.Add(tipAmountLabel);

            tipAmountEntry.SetBinding(Entry.TextProperty, new Binding("TipAmount"));
            tipAmountEntry.HorizontalOptions = LayoutOptions.StartAndExpand;
            tipAmountEntry.WidthRequest = GetResource<double>("EntryWidthConstant");
            tipAmountEntry.Style = GetResource<Style>("ExpenseAmountEntryStyle");
            tipAmountEntry.NextEntry = commentsEntry;
            tipStackLayout.Children.Add(tipAmountEntry);
            grid.Children.Add(tipStackLayout, 0, 3);

            // Receipts
            var receiptsLabel = new Label
            {
                Text = "Receipt(s)",
                VerticalOptions = LayoutOptions.Center,
                Style = GetResource<Style>("ExpenseHorizontalStartLabelStyle")
            };
            // Receipts, PDFs and pre-approval use separate label rows and icon rows. Each label
            // sits in the row just above its tappable icon.
            grid.Children.Add(receiptsLabel, 0, 4);

            var receiptsStackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            var receiptsTapGesture = new TapGestureRecognizer();
            receiptsTapGesture.Tapped += OnImageTapped;
            receiptsStackLayout.GestureRecognizers.Add(receiptsTapGesture);
            receiptsStackLayout.Children.Add(ReceiptDocumentImage = new DocumentImage
            {
                Style = GetResource<Style>("ExpenseReceiptIconImageStyle")
            });
            var receiptCountLabel = new ExtendedLabel();
            receiptCountLabel.SetBinding(Label.TextProperty, new Binding("ReceiptCount"));
            receiptCountLabel.Style = GetResource<Style>("ExpenseReceiptIconBadgeLabelStyle");
            receiptsStackLayout.Children.Add(receiptCountLabel);
            grid.Children.Add(receiptsStackLayout, 0, 5);

            // Attach documents
            var attachDocLabel = new Label
            {
                Text = "Attach PDF(s)",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Style = GetResource<Style>("ExpenseHorizontalStartLabelStyle")
            };
            // This shares row 4 with the receipts label and sits in the right-hand column.
            grid.Children.Add(attachDocLabel, 1, 4);

            var attachDocStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End
            };
            var attachDocTapGesture = new TapGestureRecognizer();
            attachDocTapGesture.Tapped += OnAttachDocTapped;
            attachDocStackLayout.GestureRecognizers.Add(attachDocTapGesture);
            attachDocStackLayout.Children.Add(new Image
            {
                Style = GetResource<Style>("ExpenseDocIconImageStyle")
            });
            grid.Children.Add(attachDocStackLayout, 1, 5);

            // View attached documents
            var viewAttachedDocLabel = new Label
            {
                Text = "View Attached PDF(s)",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Style = GetResource<Style>("ExpenseHorizontalStartLabelStyle")
            };
            grid.Children.Add(viewAttachedDocLabel, 1, 6);

            var viewAttachedDocStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End
            };
            var viewAttachedDocTapGesture = new TapGestureRecognizer();
            viewAttachedDocTapGesture.Tapped += OnViewAttachedDocTapped;
            viewAttachedDocStackLayout.GestureRecognizers.Add(viewAttachedDocTapGesture);
            var attachedDocCountLabel = new ExtendedLabel();
            attachedDocCountLabel.SetBinding(Label.TextProperty, new Binding("AttachedDocCount"));
            attachedDocCountLabel.Style = GetResource<Style>("ExpenseReceiptIconBadgeLabelStyle");
            viewAttachedDocStackLayout.Children.Add(attachedDocCountLabel);
            // The badge shows AttachedDocCount. Tapping anywhere in this stack opens the attached
            // PDFs.
            grid.Children.Add(viewAttachedDocStackLayout, 1, 7);

            // Pre-approval images
            var preapprovalLabel = new Label
            {
                Text = "Pre-approval Image(s)",
                VerticalOptions = LayoutOptions.Center,
                Style = GetResource<Style>("ExpenseHorizontalStartLabelStyle")
            };
            // The pre-approval label spans both columns. The icons stay in the left column.
            Grid.SetColumnSpan(preapprovalLabel, 2);
            grid.Children.Add(preapprovalLabel, 0, 6);

            var preapprovalStackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetColumnSpan(preapprovalStackLayout, 1);
            var preapprovalTapGesture = new TapGestureRecognizer();
            preapprovalTapGesture.Tapped += OnPreapprovalImageTapped;
            preapprovalStackLayout.GestureRecognizers.Add(preapprovalTapGesture);
            preapprovalStackLayout.Children.Add(PreApprovalDocumentImage = new DocumentImage
            {
                Style = GetResource<Style>("ExpenseReceiptIconImageStyle")
            });
            var preapprovalCountLabel = new ExtendedLabel();
            // Pre-approval reuses the receipt icon and badge styles. Only the tap handler and the
            // bound count are different.
            preapprovalCountLabel.SetBinding(Label.TextProperty, new Binding("PreapprovalImageCount"));
            preapprovalCountLabel.Style = GetResource<Style>("ExpenseReceiptIconBadgeLabelStyle");
            preapprovalStackLayout.Children.Add(preapprovalCountLabel);
            grid.Children.Add(preapprovalStackLayout, 0, 7);

            // Comments
            var commentsStackLayout = new StackLayout
            {
                Style = GetResource<Style>("ExpenseTypeStackLayoutStyle")
            };
            Grid.SetColumnSpan(commentsStackLayout, 2);
            var commentsLabel = new Label
            {
                Text = "Comments/Purpose",
                TextColor = ConstantColors.SecondaryColor,
                Style = GetResource<Style>("ExpenseHorizontalStartLabelStyle")
            };
            commentsLabel.Triggers.Add(CreateTextColorTrigger(
                new Binding("Text.Length", converter: LengthTriggerConverter.Instance, source: commentsEntry),
                "True",
                ConstantColors.PrimaryTextColor));
            commentsStackLayout.Children.Add(commentsLabel);

            commentsEntry.SetBinding(Entry.TextProperty, new Binding("Comments"));
            commentsEntry.Style = GetResource<Style>("ExpenseEntryStyle");
            commentsEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
            commentsEntry.NextEntry = attendeesEntry;
            commentsStackLayout.Children.Add(commentsEntry);
            grid.Children.Add(commentsStackLayout, 0, 8);

            // Attendees
            var attendeesStackLayout = new StackLayout
            {
                Style = GetResource<Style>("ExpenseTypeStackLayoutStyle"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumnSpan(attendeesStackLayout, 2);

            var attendeeLabel = new Label();
            // The label text comes from the view model AttendeeLabel, so what it shows is decided
            // there.
            attendeeLabel.SetBinding(Label.TextProperty, new Binding("AttendeeLabel", BindingMode.TwoWay));
            attendeeLabel.Style = GetResource<Style>("BaseLabelStyle");
            attendeeLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            attendeeLabel.VerticalOptions = LayoutOptions.Start;
            attendeesStackLayout.Children.Add(attendeeLabel);

            var attendeeEntryStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            attendeesEntry.SetBinding(Entry.TextProperty, new Binding("AttendeeEntry", BindingMode.TwoWay));
            attendeesEntry.AutomationId = "DailyAllowanceExpensePageAttendeesEntry";
            attendeesEntry.Placeholder = "Name";
            attendeesEntry.Style = GetResource<Style>("BaseEntryStyle");
            // The width comes from the view model binding here, not from EntryWidthConstant as it
            // does for the other entries.
            attendeesEntry.SetBinding(VisualElement.WidthRequestProperty, new Binding("AttendeeEntryWidthHeightValue"));
            attendeesEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
            attendeesEntry.VerticalOptions = LayoutOptions.End;
            attendeesEntry.Keyboard = Keyboard.Text;
            // Pressing return on the keyboard and tapping the add image both call
            // OnSaveAttendeeTapped, so the two paths behave the same way.
            attendeesEntry.Completed += OnSaveAttendeeTapped;
            attendeeEntryStackLayout.Children.Add(attendeesEntry);

            var addAttendeeImage = new Image
            {
                Source = "add.png",
                AutomationId = "DailyAllowanceExpensePageAttendeesEntryAddImage",
                IsOpaque = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            var addAttendeeTapGesture = new TapGestureRecognizer();
            addAttendeeTapGesture.Tapped += OnSaveAttendeeTapped;
            addAttendeeImage.GestureRecognizers.Add(addAttendeeTapGesture);
            attendeeEntryStackLayout.Children.Add(addAttendeeImage);

            attendeesStackLayout.Children.Add(attendeeEntryStackLayout);
            grid.Children.Add(attendeesStackLayout, 0, 9);

            return grid;
        }

        private T GetResource<T>(string key)
        {
            // Page resources take precedence over application resources with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                // The unboxing cast throws InvalidCastException if the stored value is not exactly
                // of type T, for example an int stored where a double is requested.
                return (T)value;
            }
            // The application dictionary indexer throws KeyNotFoundException if the key is missing
            // there as well. No default value is returned.
            return (T)Application.Current.Resources[key];
        }

        private static void RegisterTemplateName(INameScope nameScope, string name, Element element)
        {
            nameScope.RegisterName(name, element);
            // A StyleId that is already set is kept. Only an unset one falls back to the
            // registered name.
            if (element.StyleId == null)
            {
                element.StyleId = name;
            }
        }

        private static DataTrigger CreateTextColorTrigger(BindingBase binding, object value, Color textColor)
        {
            // The trigger compares the value the binding produces with Value. The label returns to
            // its own TextColor when they stop matching.
            var trigger = new DataTrigger(typeof(Label))
            {
                Binding = binding,
                Value = value
            };
            trigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = textColor });
            return trigger;
        }
    }
}
