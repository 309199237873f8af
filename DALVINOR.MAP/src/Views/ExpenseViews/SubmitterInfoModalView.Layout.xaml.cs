/*
 * Builds in code a modal submitter-profile form: a dark overlay holding a centered frame with a
 * close button above a scrolling two-column grid of field labels and entries. Each entry binds its
 * Text to a same-named path on the inherited BindingContext and chains to the following field
 * through NextEntry. Label colors and the Save button's enabled state come from triggers driven by
 * each entry's text length. All styles are built from application resources, so those keys must
 * exist before InitializeComponent runs.
 */
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Helpers.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Views.ExpenseViews
{
    public partial class SubmitterInfoModalView : ContentView
    {
        private ExtendedEntry EmployeeNumber, FirstName, MiddleInitial, LastName, Address, City, State, ZipCode, BidStatus, Email;
        private Button ClearButton;
        private Frame RootFrame;

        /// <summary>
        /// Entries are all created before any wiring so each SetUpEntry call can point NextEntry at
        /// a later field. Save starts disabled, and a MultiTrigger enables and recolors it only
        /// while all seven conditions hold at once.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = ConstantColors.DarkTransparentColor;
            Resources = CreateResources();

            EmployeeNumber = new ExtendedEntry();
            FirstName = new ExtendedEntry();
            MiddleInitial = new ExtendedEntry();
            LastName = new ExtendedEntry();
            Address = new ExtendedEntry();
            City = new ExtendedEntry();
            State = new ExtendedEntry();
            ZipCode = new ExtendedEntry();
            BidStatus = new ExtendedEntry();
            Email = new ExtendedEntry();

            var formGrid = new Grid();
            for (int i = 0; i < 11; i++)
            {
                formGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            formGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            formGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            formGrid.Children.Add(CreateFieldLabel("Employee ID", EmployeeNumber, 0));
            SetUpEntry(EmployeeNumber, "EmployeeNumber", "ExpenseSubmitterProfileEmployeeNumberEntry", FirstName, 0);
            EmployeeNumber.TextChanged += OnEmpNumTextChanged;
            EmployeeNumber.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence);
            formGrid.Children.Add(EmployeeNumber);

            formGrid.Children.Add(CreateFieldLabel("First Name", FirstName, 1));
            SetUpEntry(FirstName, "FirstName", "ExpenseSubmitterProfileFirstNameEntry", MiddleInitial, 1);
            FirstName.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence);
            formGrid.Children.Add(FirstName);

            formGrid.Children.Add(CreateFieldLabel("Middle Initial", MiddleInitial, 2));
            SetUpEntry(MiddleInitial, "MiddleInitial", "ExpenseSubmitterProfileMiddleInitialEntry", LastName, 2);
            MiddleInitial.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence);
            formGrid.Children.Add(MiddleInitial);

            formGrid.Children.Add(CreateFieldLabel("Last Name", LastName, 3));
            SetUpEntry(LastName, "LastName", "ExpenseSubmitterProfileLastNameEntry", Address, 3);
            LastName.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence);
            formGrid.Children.Add(LastName);

            formGrid.Children.Add(CreateFieldLabel("Address", Address, 4));
            SetUpEntry(Address, "Address", "ExpenseSubmitterProfileAddressEntry", City, 4);
            Address.Keyboard = Keyboard.Create(KeyboardFlags.All);
            formGrid.Children.Add(Address);

            formGrid.Children.Add(CreateFieldLabel("City", City, 5));
            SetUpEntry(City, "City", "ExpenseSubmitterProfileCityEntry", State, 5);
            City.Keyboard = Keyboard.Create(KeyboardFlags.All);
            formGrid.Children.Add(City);

            formGrid.Children.Add(CreateFieldLabel("State", State, 6));
            SetUpEntry(State, "State", "ExpenseSubmitterProfileStateEntry", ZipCode, 6);
            State.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence);
            formGrid.Children.Add(State);

            formGrid.Children.Add(CreateFieldLabel("Zip Code", ZipCode, 7));
            SetUpEntry(ZipCode, "ZipCode", "ExpenseSubmitterProfileZipCodeEntry", BidStatus, 7);
            ZipCode.Keyboard = Keyboard.Numeric;
            formGrid.Children.Add(ZipCode);

            formGrid.Children.Add(CreateFieldLabel("Bid Status", BidStatus, 8));
            SetUpEntry(BidStatus, "BidStatus", "ExpenseSubmitterProfileBidStatusEntry", Email, 8);
            formGrid.Children.Add(BidStatus);

            formGrid.Children.Add(CreateFieldLabel("Email", Email, 9));
            SetUpEntry(Email, "Email", "ExpenseSubmitterProfileEmailEntry", null, 9);
            Email.Keyboard = Keyboard.Email;
            formGrid.Children.Add(Email);

            ClearButton = new Button
            {
                Text = "Clear",
                AutomationId = "ExpenseSubmitterProfileClearButton",
                HorizontalOptions = LayoutOptions.Center
            };
            ClearButton.Clicked += OnClearClicked;
            Grid.SetRow(ClearButton, 10);
            Grid.SetColumn(ClearButton, 0);
            formGrid.Children.Add(ClearButton);

            var saveButton = new Button
            {
                Text = "Save",
                AutomationId = "ExpenseSubmitterProfileSaveButton",
                TextColor = ConstantColors.SecondaryColor,
                IsEnabled = false
            };
            saveButton.Clicked += Clear;
            Grid.SetRow(saveButton, 10);
            Grid.SetColumn(saveButton, 1);

            var saveTrigger = new MultiTrigger(typeof(Button));
            saveTrigger.Conditions.Add(CreateFilledCondition(FirstName, null));
            saveTrigger.Conditions.Add(CreateFilledCondition(LastName, null));
            saveTrigger.Conditions.Add(CreateFilledCondition(Address, null));
            saveTrigger.Conditions.Add(CreateFilledCondition(City, null));
            saveTrigger.Conditions.Add(CreateFilledCondition(State, null));
            saveTrigger.Conditions.Add(CreateFilledCondition(ZipCode, "4"));
            saveTrigger.Conditions.Add(CreateFilledCondition(Email, null));
            saveTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = true });
            saveTrigger.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = ConstantColors.DalvinorBlueColor });
            saveButton.Triggers.Add(saveTrigger);
            formGrid.Children.Add(saveButton);

            var scrollView = new ScrollView { Content = formGrid };
            Grid.SetRow(scrollView, 1);
            Grid.SetColumn(scrollView, 0);

            var closeButton = new Button
            {
                Scale = 0.9,
                Margin = new Thickness(0, 0, 5, 0),
                Text = "X",
                Style = GetStaticStyle("BaseButtonStyle"),
                BorderWidth = 1,
                BorderColor = ConstantColors.PrimaryTextColor,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End
            };
            closeButton.Clicked += OnCancelClicked;
            Grid.SetRow(closeButton, 0);
            Grid.SetColumn(closeButton, 0);

            var rootGrid = new Grid { RowSpacing = 0 };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            rootGrid.Children.Add(closeButton);
            rootGrid.Children.Add(scrollView);

            RootFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = ConstantColors.BackgroundColor,
                Padding = new Thickness(0),
                OutlineColor = ConstantColors.PrimaryTextColor,
                Content = rootGrid
            };

            Content = RootFrame;
        }

        /// <summary>
        /// These styles have no keys, so they apply implicitly to matching controls inside this
        /// view.
        /// </summary>
        private static ResourceDictionary CreateResources()
        {
            var resources = new ResourceDictionary();

            var entryStyle = new Style(typeof(Entry)) { BasedOn = GetStaticStyle("BaseEntryStyle") };
            entryStyle.Setters.Add(CreateFontSizeSetter(Entry.FontSizeProperty));
            resources.Add(entryStyle);

            var gridStyle = new Style(typeof(Grid));
            gridStyle.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(5, 2) });
            resources.Add(gridStyle);

            var labelStyle = new Style(typeof(Label)) { BasedOn = GetStaticStyle("ExpenseHorizontalStartLabelStyle") };
            labelStyle.Setters.Add(CreateFontSizeSetter(Label.FontSizeProperty));
            resources.Add(labelStyle);

            // Implicit styles match the exact type only, so the Entry style would not reach
            // ExtendedEntry without this one.
            var extendedEntryStyle = new Style(typeof(ExtendedEntry)) { BasedOn = GetStaticStyle("BaseEntryStyle") };
            extendedEntryStyle.Setters.Add(CreateFontSizeSetter(Entry.FontSizeProperty));
            resources.Add(extendedEntryStyle);

            var buttonStyle = new Style(typeof(Button)) { BasedOn = GetStaticStyle("BaseButtonStyle") };
            resources.Add(buttonStyle);

            return resources;
        }

        private static Style GetStaticStyle(string key)
        {
            // The cast fails if the resource under this key is not a Style.
            return (Style)Application.Current.Resources[key];
        }

        private static Setter CreateFontSizeSetter(BindableProperty property)
        {
            // Small font on phones and Medium on tablets.
            return new Setter
            {
                Property = property,
                Value = new OnIdiom<NamedSize> { Phone = NamedSize.Small, Tablet = NamedSize.Medium }
            };
        }

        private static Binding CreateLengthBinding(Entry source, string parameter)
        {
            // Setting the entry as Source makes this binding ignore BindingContext.
            // LengthTriggerConverter receives the Text.Length value plus the optional parameter
            // and produces what the triggers compare.
            return new Binding("Text.Length", BindingMode.Default, LengthTriggerConverter.Instance, parameter, null, source);
        }

        private static Label CreateFieldLabel(string text, Entry source, int row)
        {
            // The label turns SecondaryColor whenever the converter yields "False" for this entry.
            var trigger = new DataTrigger(typeof(Label))
            {
                Binding = CreateLengthBinding(source, null),
                Value = "False"
            };
            trigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = ConstantColors.SecondaryColor });

            var label = new Label { Text = text };
            label.Triggers.Add(trigger);
            Grid.SetRow(label, row);
            Grid.SetColumn(label, 0);
            return label;
        }

        private static void SetUpEntry(ExtendedEntry entry, string path, string automationId, Entry nextEntry, int row)
        {
            // The path resolves against the BindingContext the view inherits.
            entry.SetBinding(Entry.TextProperty, path);
            entry.AutomationId = automationId;
            // Email, the last field, passes null and gets no next entry.
            if (nextEntry != null)
            {
                entry.NextEntry = nextEntry;
            }
            Grid.SetRow(entry, row);
            Grid.SetColumn(entry, 1);
        }

        private static BindingCondition CreateFilledCondition(Entry source, string parameter)
        {
            // The condition holds when the converter yields "True". ZipCode passes "4" as the
            // parameter, and every other field passes null.
            return new BindingCondition
            {
                Binding = CreateLengthBinding(source, parameter),
                Value = "True"
            };
        }
    }
}
