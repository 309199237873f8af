/*
 * Builds the account settings form in code. It creates the named controls, registers them in the
 * page's name scope and adds page-level implicit styles. It then assembles a single-section form
 * TableView inside an activity popup. Entries chain through NextEntry from the employee number to
 * the confirm pin. Label colours, spinners and status glyphs follow data triggers bound to entry
 * text length, switch state or binding-context validation values.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using DALVINOR.MAP.Views;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Helpers.Controls;

namespace DALVINOR.MAP.Pages
{
	public partial class AccountSettingsPage : ContentPage
	{
		private ActivityIndicatorPopup ActivityPopup;
		private ExtendedEntry EmployeeNumber;
		private Switch ShowPasswordSwitch;
		private FontImageSource DalvinorFontImageSource;
		private ExtendedEntry DalvinorPassword;
		private FontImageSource SabreFontImageSource;
		private ExtendedEntry DecPassword;
		private FontImageSource ResFontImageSource;
		private ExtendedEntry ResPassword;
		private ExtendedEntry PinCode;
		private ExtendedEntry ConfirmPinCode;
		private Switch PinCodeTimeoutSwitch;
		private Button CancelButton;
		private Button ClearButton;

		/// <summary>
		/// Registering every control by name lets the glyph triggers' setters find the font image
		/// sources by TargetName. StyleId is filled with the name only if it is still unset.
		/// </summary>
		private void InitializeComponent()
		{
			var activityPopup = new ActivityIndicatorPopup();
			var employeeNumber = new ExtendedEntry();
			var showPasswordSwitch = new Switch();
			var dalvinorFontImageSource = new FontImageSource();
			var dalvinorPassword = new ExtendedEntry();
			var sabreFontImageSource = new FontImageSource();
			var decPassword = new ExtendedEntry();
			var resFontImageSource = new FontImageSource();
			var resPassword = new ExtendedEntry();
			var pinCode = new ExtendedEntry();
			var confirmPinCode = new ExtendedEntry();
			var pinCodeTimeoutSwitch = new Switch();
			var cancelButton = new Button();
			var clearButton = new Button();

			var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
			NameScope.SetNameScope(this, nameScope);

			void Register(string name, Element element)
			{
				nameScope.RegisterName(name, element);
				if (element.StyleId == null)
					element.StyleId = name;
			}

			Register("ActivityPopup", activityPopup);
			Register("EmployeeNumber", employeeNumber);
			Register("ShowPasswordSwitch", showPasswordSwitch);
			Register("DalvinorFontImageSource", dalvinorFontImageSource);
			Register("DalvinorPassword", dalvinorPassword);
			Register("SabreFontImageSource", sabreFontImageSource);
			Register("DecPassword", decPassword);
			Register("ResFontImageSource", resFontImageSource);
			Register("ResPassword", resPassword);
			Register("PinCode", pinCode);
			Register("ConfirmPinCode", confirmPinCode);
			Register("PinCodeTimeoutSwitch", pinCodeTimeoutSwitch);
			Register("CancelButton", cancelButton);
			Register("ClearButton", clearButton);

			ActivityPopup = activityPopup;
			EmployeeNumber = employeeNumber;
			ShowPasswordSwitch = showPasswordSwitch;
			DalvinorFontImageSource = dalvinorFontImageSource;
			DalvinorPassword = dalvinorPassword;
			SabreFontImageSource = sabreFontImageSource;
			DecPassword = decPassword;
			ResFontImageSource = resFontImageSource;
			ResPassword = resPassword;
			PinCode = pinCode;
			ConfirmPinCode = confirmPinCode;
			PinCodeTimeoutSwitch = pinCodeTimeoutSwitch;
			CancelButton = cancelButton;
			ClearButton = clearButton;

			// Page resources
			var resourceDictionary = new ResourceDictionary();
			Resources = resourceDictionary;

			var stackLayoutStyle = new Style(typeof(StackLayout))
			{
				BasedOn = FindApplicationStyle("TableViewStackLayoutStyle")
			};
			resourceDictionary.Add(stackLayoutStyle);

			var labelStyle = new Style(typeof(Label))
			{
				BasedOn = FindApplicationStyle("BaseLabelStyle")
			};
			labelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
			labelStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand });
			resourceDictionary.Add(labelStyle);

			var extendedEntryStyle = new Style(typeof(ExtendedEntry))
			{
				BasedOn = FindApplicationStyle("BaseEntryStyle")
			};
			extendedEntryStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End });
			extendedEntryStyle.Setters.Add(new Setter { Property = Entry.IsPasswordProperty, Value = true });
			resourceDictionary.Add(extendedEntryStyle);

			var buttonStyle = new Style(typeof(Button))
			{
				BasedOn = FindApplicationStyle("BaseButtonStyle")
			};
			buttonStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center });
			buttonStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
			resourceDictionary.Add(buttonStyle);

			var noCapitalizationKeyboard = Keyboard.Create(KeyboardFlags.None);
			resourceDictionary.Add("NoCapitalizationKeyboard", noCapitalizationKeyboard);

			Title = "Account";
#pragma warning disable CS0618
			Icon = "padlock.png";
#pragma warning restore CS0618
			Resources = resourceDictionary;

			var tableSection = new TableSection();

			//--------------------------------------------------------
			var employeeNumberLabel = new Label { Text = "Employee Number" };
			employeeNumberLabel.Triggers.Add(CreateTextColorTrigger(CreateLengthBinding(employeeNumber, "5")));
			employeeNumber.SetBinding(Entry.TextProperty, "EmployeeNumber");
			employeeNumber.IsPassword = false;
			employeeNumber.TextChanged += OnEmpNumTextChanged;
			employeeNumber.NextEntry = dalvinorPassword;
			employeeNumber.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence);
			var employeeNumberLayout = new StackLayout();
			employeeNumberLayout.Children.Add(employeeNumberLabel);
			employeeNumberLayout.Children.Add(employeeNumber);
			tableSection.Add(new ViewCell { View = employeeNumberLayout });

			//--------------------------------------------------------
			var showPasswordLabel = new Label { Text = "Show Password" };
			showPasswordLabel.Triggers.Add(CreateTextColorTrigger(new Binding("IsToggled", source: showPasswordSwitch)));
			showPasswordSwitch.IsToggled = false;
			showPasswordSwitch.Toggled += OnShowPasswordSwitchToogled;
			var showPasswordLayout = new StackLayout();
			showPasswordLayout.Children.Add(showPasswordLabel);
			showPasswordLayout.Children.Add(showPasswordSwitch);
			tableSection.Add(new ViewCell { View = showPasswordLayout });

			//--------------------------------------------------------
			var dalvinorPasswordLabel = new Label { Text = "DALVINOR Password" };
			dalvinorPasswordLabel.Triggers.Add(CreateTextColorTrigger(CreateLengthBinding(dalvinorPassword)));
			dalvinorPassword.ClassId = "DalvinorPassword";
			dalvinorPassword.IsPassword = true;
			dalvinorPassword.SetBinding(Entry.TextProperty, "DalvinorPassword");
			dalvinorPassword.NextEntry = decPassword;
			dalvinorPassword.Keyboard = noCapitalizationKeyboard;
			var dalvinorPasswordLayout = new StackLayout();
			dalvinorPasswordLayout.Children.Add(dalvinorPasswordLabel);
			dalvinorPasswordLayout.Children.Add(CreateValidationIndicator("IsDalvinorAccountValid"));
			dalvinorPasswordLayout.Children.Add(CreateValidationImage(dalvinorFontImageSource, "DalvinorFontImageSource", "IsDalvinorAccountValid"));
			dalvinorPasswordLayout.Children.Add(dalvinorPassword);
			tableSection.Add(new ViewCell { View = dalvinorPasswordLayout });

			//--------------------------------------------------------
			var decPasswordLabel = new Label { Text = "SABRE Password" };
			decPasswordLabel.Triggers.Add(CreateTextColorTrigger(CreateLengthBinding(decPassword)));
			decPassword.ClassId = "DecPassword";
			decPassword.IsPassword = true;
			decPassword.SetBinding(Entry.TextProperty, "DecPassword");
			decPassword.NextEntry = resPassword;
			decPassword.Keyboard = noCapitalizationKeyboard;
			var decPasswordLayout = new StackLayout();
			decPasswordLayout.Children.Add(decPasswordLabel);
			decPasswordLayout.Children.Add(CreateValidationIndicator("IsSabreAccountValid"));
			decPasswordLayout.Children.Add(CreateValidationImage(sabreFontImageSource, "SabreFontImageSource", "IsSabreAccountValid"));
			decPasswordLayout.Children.Add(decPassword);
			tableSection.Add(new ViewCell { View = decPasswordLayout });

			//--------------------------------------------------------
			var resPasswordLabel = new Label();
			resPasswordLabel.Triggers.Add(CreateTextColorTrigger(CreateLengthBinding(resPassword)));
			resPasswordLabel.Triggers.Add(CreateLabelTextTrigger("HasResAccount", "True", "RES Password"));
			resPasswordLabel.Triggers.Add(CreateLabelTextTrigger("HasResAccount", "False", "RES Account"));

			var addResAccountButton = new ImageButton();
			addResAccountButton.SetBinding(ImageButton.CommandProperty, "AddResAccountCommand");
			addResAccountButton.BackgroundColor = Color.Transparent;
			addResAccountButton.Source = new FontImageSource
			{
				FontFamily = "RoundMaterial",
				Glyph = "\uE148",
				Color = Color.CornflowerBlue
			};
			addResAccountButton.Triggers.Add(CreateVisibilityTrigger(typeof(ImageButton), "HasResAccount", "True", false));
			addResAccountButton.Triggers.Add(CreateVisibilityTrigger(typeof(ImageButton), "HasResAccount", "False", true));

			resPassword.SetBinding(VisualElement.IsVisibleProperty, "HasResAccount");
			resPassword.ClassId = "ResPassword";
			resPassword.IsPassword = true;
			resPassword.SetBinding(Entry.TextProperty, "ResPassword");
			resPassword.NextEntry = pinCode;
			resPassword.Keyboard = noCapitalizationKeyboard;

			var resPasswordLayout = new StackLayout();
			resPasswordLayout.Children.Add(resPasswordLabel);
			resPasswordLayout.Children.Add(CreateValidationIndicator("IsResAccountValid"));
			resPasswordLayout.Children.Add(CreateValidationImage(resFontImageSource, "ResFontImageSource", "IsResAccountValid"));
			resPasswordLayout.Children.Add(addResAccountButton);
			resPasswordLayout.Children.Add(resPassword);
			tableSection.Add(new ViewCell { View = resPasswordLayout });

			//--------------------------------------------------------
			var pinCodeLabel = new Label { Text = "4 Digit Pin" };
			pinCodeLabel.Triggers.Add(CreateTextColorTrigger(CreateLengthBinding(pinCode, "3")));
			pinCode.IsPassword = true;
			pinCode.SetBinding(Entry.TextProperty, "PinCode");
			pinCode.TextChanged += OnPinCodeTextChanged;
			pinCode.Keyboard = Keyboard.Numeric;
			pinCode.NextEntry = confirmPinCode;
			var pinCodeLayout = new StackLayout();
			pinCodeLayout.Children.Add(pinCodeLabel);
			pinCodeLayout.Children.Add(pinCode);
			tableSection.Add(new ViewCell { View = pinCodeLayout });

			//--------------------------------------------------------
			var confirmPinCodeLabel = new Label { Text = "Confirm Pin" };
			confirmPinCodeLabel.Triggers.Add(CreateTextColorTrigger(CreateLengthBinding(confirmPinCode, "3")));
			confirmPinCode.IsPassword = true;
			confirmPinCode.SetBinding(Entry.TextProperty, "ConfirmPinCode");
			confirmPinCode.TextChanged += OnPinCodeTextChanged;
			confirmPinCode.Keyboard = Keyboard.Numeric;
			var confirmPinCodeLayout = new StackLayout();
			confirmPinCodeLayout.Children.Add(confirmPinCodeLabel);
			confirmPinCodeLayout.Children.Add(confirmPinCode);
			tableSection.Add(new ViewCell { View = confirmPinCodeLayout });

			//--------------------------------------------------------
			var pinTimeoutLayout = new StackLayout();
			var pinTimeoutCell = new ViewCell();
			pinTimeoutCell.Tapped += OnPinTimeoutCellTapped;
			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += OnPinTimeoutCellTapped;
			pinTimeoutLayout.GestureRecognizers.Add(tapGestureRecognizer);

			var pinTimeoutLabel = new Label { Text = "Delay App Lock By 5 Minutes" };
			pinTimeoutLabel.FontSize = Device.GetNamedSize(NamedSize.Small, pinTimeoutLabel);
			pinTimeoutLabel.InputTransparent = true;
			pinTimeoutLabel.Triggers.Add(CreateTextColorTrigger(new Binding("IsToggled", source: pinCodeTimeoutSwitch)));
			pinTimeoutLayout.Children.Add(pinTimeoutLabel);

			pinCodeTimeoutSwitch.SetBinding(Switch.IsToggledProperty, "PinCodeTimeout");
			pinCodeTimeoutSwitch.HorizontalOptions = LayoutOptions.End;
			pinTimeoutLayout.Children.Add(pinCodeTimeoutSwitch);

			pinTimeoutCell.View = pinTimeoutLayout;
			tableSection.Add(pinTimeoutCell);

			//--------------------------------------------------------
			var buttonGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
			buttonGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			cancelButton.Text = "Cancel";
			cancelButton.Clicked += OnCancel;
			buttonGrid.Children.Add(cancelButton, 0, 0);

			clearButton.Text = "Clear";
			clearButton.HorizontalOptions = LayoutOptions.Center;
			clearButton.Clicked += OnClearClicked;
			buttonGrid.Children.Add(clearButton, 1, 0);

			var saveButton = new Button { Text = "Save" };
			saveButton.Clicked += OnSaveClicked;
			buttonGrid.Children.Add(saveButton, 2, 0);

			tableSection.Add(new ViewCell { View = buttonGrid });

			//--------------------------------------------------------
			var appVersionCell = new TextCell();
			appVersionCell.SetBinding(TextCell.TextProperty, "AppVersion");
			tableSection.Add(appVersionCell);

			var tableRoot = new TableRoot();
			tableRoot.Add(tableSection);

			var tableView = new TableView
			{
				Intent = TableIntent.Form,
				Root = tableRoot
			};

			activityPopup.PageContent = tableView;
			Content = activityPopup;
		}

		private static Style FindApplicationStyle(string key)
		{
			// The ResourceDictionary indexer throws if the application resources lack the key.
			return (Style)Application.Current.Resources[key];
		}

		/// <summary>
		/// The optional parameter, such as "5" for the employee number or "3" for the pins, is
		/// passed unchanged to LengthTriggerConverter along with the entry's text length.
		/// </summary>
		private static Binding CreateLengthBinding(Entry source, string converterParameter = null)
		{
			return new Binding("Text.Length",
				converter: LengthTriggerConverter.Instance,
				converterParameter: converterParameter,
				source: source);
		}

		/// <summary>
		/// The label takes the secondary colour only while the bound value matches "False", for
		/// example while a switch is off.
		/// </summary>
		private static DataTrigger CreateTextColorTrigger(BindingBase binding)
		{
			var trigger = new DataTrigger(typeof(Label))
			{
				Binding = binding,
				Value = "False"
			};
			trigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = ConstantColors.SecondaryColor });
			return trigger;
		}

		private static DataTrigger CreateLabelTextTrigger(string path, string value, string text)
		{
			var trigger = new DataTrigger(typeof(Label))
			{
				Binding = new Binding(path),
				Value = value
			};
			trigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = text });
			return trigger;
		}

		private static DataTrigger CreateVisibilityTrigger(Type targetType, string path, string value, bool isVisible)
		{
			var trigger = new DataTrigger(targetType)
			{
				Binding = new Binding(path),
				Value = value
			};
			trigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = isVisible });
			return trigger;
		}

		/// <summary>
		/// The spinner runs and is shown only while the validation value equals "1".
		/// </summary>
		private static ActivityIndicator CreateValidationIndicator(string path)
		{
			var indicator = new ActivityIndicator
			{
				IsRunning = false,
				Color = Device.RuntimePlatform == Device.Android ? Color.FromHex("#273783") : Color.Default
			};
			var trigger = new DataTrigger(typeof(ActivityIndicator))
			{
				Binding = new Binding(path),
				Value = "1"
			};
			trigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
			trigger.Setters.Add(new Setter { Property = ActivityIndicator.IsRunningProperty, Value = true });
			indicator.Triggers.Add(trigger);
			return indicator;
		}

		/// <summary>
		/// The image is hidden at "0" and "1", shows a red glyph at "2" and a green glyph at "3".
		/// At "1" the spinner takes its place.
		/// </summary>
		private static Image CreateValidationImage(FontImageSource fontImageSource, string sourceName, string path)
		{
			// Only the font is set here; glyph and colour come solely from the triggers.
			fontImageSource.FontFamily = "RoundMaterial";
			var image = new Image { Source = fontImageSource };
			image.Triggers.Add(CreateVisibilityTrigger(typeof(Image), path, "0", false));
			image.Triggers.Add(CreateVisibilityTrigger(typeof(Image), path, "1", false));
			image.Triggers.Add(CreateGlyphTrigger(sourceName, path, "2", Color.Red, "\uE5C9"));
			image.Triggers.Add(CreateGlyphTrigger(sourceName, path, "3", Color.Green, "\uE86C"));
			return image;
		}

		private static DataTrigger CreateGlyphTrigger(string sourceName, string path, string value, Color color, string glyph)
		{
			var trigger = new DataTrigger(typeof(Image))
			{
				Binding = new Binding(path),
				Value = value
			};
			trigger.Setters.Add(new Setter { TargetName = sourceName, Property = FontImageSource.ColorProperty, Value = color });
			trigger.Setters.Add(new Setter { TargetName = sourceName, Property = FontImageSource.GlyphProperty, Value = glyph });
			return trigger;
		}
	}
}
