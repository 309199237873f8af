/*
 * Builds the expense profile form in code: eight entries in labelled table rows, then a row of
 * Cancel, Clear and Save buttons. Each entry binds to a same-named property of the inherited
 * binding context. Triggers read each entry's text length through LengthTriggerConverter. The
 * table is wrapped in an ActivityIndicatorPopup that becomes the page content.
 */
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Helpers.Controls;
using DALVINOR.MAP.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpenseProfileSettingsPage : BaseContentPage
    {
        private ExtendedEntry FirstName, MiddleInitial, LastName, Address, City, State, ZipCode, Email;
        private Button CancelButton, ClearButton;
        private ActivityIndicatorPopup ActivityPopup;

        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();

            var entryStyle = new Style(typeof(Entry)) { BasedOn = FindStyle("BaseEntryStyle") };
            Resources.Add(entryStyle);

            var gridStyle = new Style(typeof(Grid));
            gridStyle.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(10, 0) });
            Resources.Add(gridStyle);

            var labelStyle = new Style(typeof(Label)) { BasedOn = FindStyle("ExpenseHorizontalStartLabelStyle") };
            labelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            Resources.Add(labelStyle);

            var extendedEntryStyle = new Style(typeof(ExtendedEntry)) { BasedOn = FindStyle("BaseEntryStyle") };
            extendedEntryStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            Resources.Add(extendedEntryStyle);

            var buttonStyle = new Style(typeof(Button)) { BasedOn = FindStyle("BaseButtonStyle") };
            Resources.Add(buttonStyle);

            Title = "Expense Profile";
            Icon = "cogsettings.png";

            FirstName = new ExtendedEntry
            {
                AutomationId = "ExpenseProfilePageFirstNameEntry",
                Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence)
            };
            FirstName.SetBinding(Entry.TextProperty, "FirstName");

            MiddleInitial = new ExtendedEntry
            {
                AutomationId = "ExpenseProfilePageMiddleInitialEntry",
                Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence)
            };
            MiddleInitial.SetBinding(Entry.TextProperty, "MiddleInitial");

            LastName = new ExtendedEntry
            {
                AutomationId = "ExpenseProfilePageLastNameEntry",
                Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence)
            };
            LastName.SetBinding(Entry.TextProperty, "LastName");

            Address = new ExtendedEntry
            {
                AutomationId = "ExpenseProfilePageAddressEntry",
                Keyboard = Keyboard.Create(KeyboardFlags.All)
            };
            Address.SetBinding(Entry.TextProperty, "Address");

            City = new ExtendedEntry
            {
                AutomationId = "ExpenseProfilePageCityEntry",
                Keyboard = Keyboard.Create(KeyboardFlags.All)
            };
            City.SetBinding(Entry.TextProperty, "City");

            State = new ExtendedEntry
            {
                AutomationId = "ExpenseProfilePageStateEntry",
                Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence)
            };
            State.SetBinding(Entry.TextProperty, "State");

            ZipCode = new ExtendedEntry
            {
                AutomationId = "ExpenseProfilePageZipCodeEntry",
                Keyboard = Keyboard.Numeric
            };
            ZipCode.SetBinding(Entry.TextProperty, "ZipCode");

            Email = new ExtendedEntry
            {
                AutomationId = "ExpenseProfilePageEmailEntry",
                Keyboard = Keyboard.Email
            };
            Email.SetBinding(Entry.TextProperty, "Email");

            FirstName.NextEntry = MiddleInitial;
            MiddleInitial.NextEntry = LastName;
            LastName.NextEntry = Address;
            Address.NextEntry = City;
            City.NextEntry = State;
            State.NextEntry = ZipCode;
            ZipCode.NextEntry = Email;

            var section = new TableSection();
            section.Add(CreateFieldCell("First Name", FirstName, 2));
            section.Add(CreateFieldCell("Middle Initial", MiddleInitial, 1));
            section.Add(CreateFieldCell("Last Name", LastName, 2));
            section.Add(CreateFieldCell("Address", Address, 2));
            section.Add(CreateFieldCell("City", City, 2));
            section.Add(CreateFieldCell("State", State, 2));
            section.Add(CreateFieldCell("Zip Code", ZipCode, 2));
            section.Add(CreateFieldCell("Email Address", Email, 2));

            var buttonGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0)
            };
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            CancelButton = new Button
            {
                Text = "Cancel",
                AutomationId = "ExpenseProfilePageCancelButton"
            };
            CancelButton.Clicked += OnCancel;
            Grid.SetRow(CancelButton, 0);
            Grid.SetColumn(CancelButton, 0);
            buttonGrid.Children.Add(CancelButton);

            ClearButton = new Button
            {
                Text = "Clear",
                AutomationId = "ExpenseProfilePageClearButton",
                HorizontalOptions = LayoutOptions.Center
            };
            ClearButton.Clicked += OnClearClicked;
            Grid.SetRow(ClearButton, 0);
            Grid.SetColumn(ClearButton, 1);
            buttonGrid.Children.Add(ClearButton);

            var saveButton = new Button
            {
                Text = "Save",
                AutomationId = "ExpenseProfilePageSaveButton",
                TextColor = ConstantColors.SecondaryColor,
                IsEnabled = false
            };
            saveButton.Clicked += OnSaveClicked;
            Grid.SetRow(saveButton, 0);
            Grid.SetColumn(saveButton, 2);

            var saveTrigger = new MultiTrigger(typeof(Button));
            saveTrigger.Conditions.Add(CreateLengthCondition(FirstName, null));
            saveTrigger.Conditions.Add(CreateLengthCondition(LastName, null));
            saveTrigger.Conditions.Add(CreateLengthCondition(Address, null));
            saveTrigger.Conditions.Add(CreateLengthCondition(City, null));
            saveTrigger.Conditions.Add(CreateLengthCondition(State, null));
            saveTrigger.Conditions.Add(CreateLengthCondition(ZipCode, "4"));
            saveTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = true });
            saveTrigger.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = ConstantColors.DalvinorBlueColor });
            saveButton.Triggers.Add(saveTrigger);
            buttonGrid.Children.Add(saveButton);

            section.Add(new ViewCell { View = buttonGrid });

            var tableView = new TableView { Intent = TableIntent.Form };
            tableView.Root.Add(section);

            ActivityPopup = new ActivityIndicatorPopup { PageContent = tableView };
            Content = ActivityPopup;
        }

        private Style FindStyle(string key)
        {
            // Page resources are checked first; if neither dictionary has the key, the application
            // indexer throws.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Style)value;
            return (Style)Application.Current.Resources[key];
        }

        /// <summary>
        /// The label takes column 0; a span of 2 lets the entry fill columns 1 and 2, and a span of
        /// 1 leaves column 2 empty.
        /// </summary>
        private static ViewCell CreateFieldCell(string labelText, ExtendedEntry entry, int entryColumnSpan)
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var label = new Label { Text = labelText };
            Grid.SetRow(label, 0);
            Grid.SetColumn(label, 0);

            // When the converted length result equals "False", the label switches to the secondary
            // color.
            var emptyTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("Text.Length", converter: LengthTriggerConverter.Instance, source: entry),
                Value = "False"
            };
            emptyTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = ConstantColors.SecondaryColor });
            label.Triggers.Add(emptyTrigger);
            grid.Children.Add(label);

            Grid.SetRow(entry, 0);
            Grid.SetColumn(entry, 1);
            Grid.SetColumnSpan(entry, entryColumnSpan);
            grid.Children.Add(entry);

            return new ViewCell { View = grid };
        }

        /// <summary>
        /// The Save trigger needs every condition built here to yield "True"; MiddleInitial and
        /// Email get no condition.
        /// </summary>
        private static BindingCondition CreateLengthCondition(ExtendedEntry entry, object converterParameter)
        {
            return new BindingCondition
            {
                Binding = new Binding("Text.Length", converter: LengthTriggerConverter.Instance, converterParameter: converterParameter, source: entry),
                Value = "True"
            };
        }
    }
}
