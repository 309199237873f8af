using System;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DALVINOR.MAP.Data.Models.Inbox;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Helpers.Controls;
using MdView;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationDetailPage : ContentPage
    {
        private bool isLaunchNotification = false;
        private NotificationDetailPage NotificationDetail;
        private NotificationDetailViewModel notificationDetailViewModel;

#if false // another app's constructor: its Notification model, ThemeManager.DeviceType and image and label constants exist nowhere here (README, "Not built here")
        public NotificationDetailPage(Notification notification, bool isLaunchNotification = false)
        {
            InitializeComponent();
            Padding = ThemeManager.DeviceType == Device.iOS ? new Thickness(10, 0, 10, 55) : new Thickness(5);

            this.isLaunchNotification = isLaunchNotification;

            // On iOS a second pair of up/down toolbar items is added after the bound pair from
            // InitializeComponent, so iOS shows four arrow items.
            if (ThemeManager.DeviceType == Device.iOS)
            {
                ToolbarItems.Add(new ToolbarItem()
                {
                    Order = ToolbarItemOrder.Primary,
                    Priority = 0,
                    IconImageSource = ImageSource.FromFile($"{ImageNameConstants.UpArrow}"),
                    Text = $"{LabelValues.DetailNextButtonText}",
                    Command = new Command(() => NotificationDetail.NavigatePrevious())
                });

                ToolbarItems.Add(new ToolbarItem()
                {
                    Order = ToolbarItemOrder.Primary,
                    Priority = 0,
                    IconImageSource = ImageSource.FromFile(ImageNameConstants.DownArrow),
                    Text = $"{LabelValues.DetailNextButtonText}",
                    Command = new Command(() => NotificationDetail.NavigateNext())
                });
            }
        }
#endif

        public NotificationDetailPage(ObservableRangeCollection<NotificationMessage> notifications, NotificationMessageOEX notificationOEX)
        {
            InitializeComponent();
            BindingContext = notificationDetailViewModel = new NotificationDetailViewModel(notifications, notificationOEX);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            notificationDetailViewModel.OnAppearing();
        }

        /// <summary>
        /// Builds the page in code, replacing generated XAML loading; it also sets
        /// NotificationDetail to this and registers that name, which the row templates look up.
        /// </summary>
        private void InitializeComponent()
        {
            NotificationDetail = this;
            var nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("NotificationDetail", this);

            var labelTemplate = CreateLabelTemplate();
            var paragraphTemplate = CreateParagraphTemplate();
            var hyperlinkTemplate = CreateHyperlinkTemplate();
            var emailTemplate = CreateEmailTemplate();
            var phoneDialerTemplate = CreatePhoneDialerTemplate();
            var infoHighlightTemplate = CreateInfoHighlightTemplate();
            var actionButtonTemplate = CreateActionButtonTemplate();
            var feedbackTemplate = CreateFeedbackTemplate();

            var templates = new ResourceDictionary
            {
                { "LabelTemplate", labelTemplate },
                { "ParagraphTemplate", paragraphTemplate },
                { "HyperlinkTemplate", hyperlinkTemplate },
                { "EmailTemplate", emailTemplate },
                { "PhoneDialerTemplate", phoneDialerTemplate },
                { "InfoHighlightTemplate", infoHighlightTemplate },
                { "ActionButtonTemplate", actionButtonTemplate },
                { "FeedbackTemplate", feedbackTemplate }
            };

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            if (Device.RuntimePlatform == Device.iOS)
            {
                BackgroundColor = Color.FromRgb(39, 55, 131);
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                BackgroundColor = Color.White;
            }
            Resources.Add(templates);

            var templateSelector = new DynamicElementTemplateSelector
            {
                LabelTemplate = labelTemplate,
                ParagraphTemplate = paragraphTemplate,
                PhoneDialerTemplate = phoneDialerTemplate,
                EmailTemplate = emailTemplate,
                HyperlinkTemplate = hyperlinkTemplate,
                InfoHighlightTemplate = infoHighlightTemplate,
                ActionButtonTemplate = actionButtonTemplate,
                FeedbackTemplate = feedbackTemplate
            };
            Resources.Add("DynamicElementTemplateSelector", templateSelector);

            var previousItem = new ToolbarItem { IsDestructive = false, IconImageSource = "arrow_upward" };
            previousItem.SetBinding(MenuItem.CommandProperty, "NavigatePrevious");
            ToolbarItems.Add(previousItem);

            var nextItem = new ToolbarItem { IsDestructive = false, IconImageSource = "arrow_downward" };
            nextItem.SetBinding(MenuItem.CommandProperty, "NavigateNext");
            ToolbarItems.Add(nextItem);

            var rootGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var contentStack = new StackLayout { Spacing = 0 };
            contentStack.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);

            contentStack.Children.Add(CreateSeparator(new Thickness(0, 10, 0, 0)));

            var subjectLabel = new Label { Padding = new Thickness(16, 10) };
            subjectLabel.SetBinding(Label.TextProperty, "Subject");
            subjectLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.FromHex("#E2E2E2"));
            subjectLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#e6e6e6"), Color.FromHex("#1c1c1e"));
            subjectLabel.SetBinding(Label.FontSizeProperty, ViewModelBinding("ThemeManager.Fontsizes.DetailViewSubjectFontSize"));
            contentStack.Children.Add(subjectLabel);

            contentStack.Children.Add(CreateSeparator(new Thickness(0, 0, 0, 10)));

            var markerStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 0, 9, 0),
                Spacing = 0
            };

            var readMarkerSource = new FontImageSource
            {
                FontFamily = "RoundMaterial",
                Size = 12,
                Glyph = "\uE3FA"
            };
            readMarkerSource.SetBinding(FontImageSource.ColorProperty, "MsgReadMarkerColor");
            var readMarkerImage = new Image
            {
                Margin = new Thickness(5, 0, 0, 0),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Source = readMarkerSource
            };
            markerStack.Children.Add(readMarkerImage);

            var flagImage = new Image { Source = "flagged", Scale = 0.7 };
            flagImage.SetValue(IconTintColorEffect.TintColorProperty, Color.Red);
            flagImage.SetBinding(VisualElement.IsVisibleProperty, "IsFlagged");
            markerStack.Children.Add(flagImage);

            var priorityImage = new Image
            {
                Scale = 0.6,
                IsVisible = false,
                Source = new FontImageSource
                {
                    FontFamily = "RoundMaterial",
                    Color = Color.Red,
                    Glyph = "\uE001"
                }
            };
            var highPriorityTrigger = new DataTrigger(typeof(Image))
            {
                Binding = new Binding("Priority"),
                Value = "High"
            };
            highPriorityTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            priorityImage.Triggers.Add(highPriorityTrigger);
            markerStack.Children.Add(priorityImage);

            contentStack.Children.Add(markerStack);

            var headerGrid = new Grid
            {
                Padding = new Thickness(16, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 50 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnSpacing = 5,
                RowSpacing = 3
            };

            var avatarGrid = new Grid();
            Grid.SetColumn(avatarGrid, 0);
            Grid.SetRowSpan(avatarGrid, 2);
            Grid.SetRow(avatarGrid, 0);

            var avatarBox = new BoxView
            {
                CornerRadius = new CornerRadius(20),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            avatarBox.SetBinding(BoxView.ColorProperty, "AvatarViewColor");
            avatarGrid.Children.Add(avatarBox);

            var avatarLabel = new Label
            {
                FontSize = 14,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            avatarLabel.SetBinding(Label.TextProperty, "AvatarFirstCharacter");
            avatarLabel.Triggers.Add(WelcomeMessageTrigger(typeof(Label), false));
            avatarGrid.Children.Add(avatarLabel);

            var avatarLogo = new Image { Source = "apabutton", Scale = 0.8, IsVisible = false };
            avatarLogo.SetValue(IconTintColorEffect.TintColorProperty, Color.White);
            avatarLogo.Triggers.Add(WelcomeMessageTrigger(typeof(Image), true));
            avatarGrid.Children.Add(avatarLogo);

            headerGrid.Children.Add(avatarGrid);

            var categoryLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.WordWrap
            };
            Grid.SetRow(categoryLabel, 0);
            Grid.SetColumn(categoryLabel, 1);
            categoryLabel.SetBinding(Label.TextProperty, "Category");
            categoryLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#555555"), Color.FromHex("#8f8e93"));
            categoryLabel.SetBinding(Label.FontSizeProperty, ViewModelBinding("ThemeManager.Fontsizes.DetailViewSenderFontSize"));
            headerGrid.Children.Add(categoryLabel);

            var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
            Grid.SetRow(timeLabel, 0);
            Grid.SetColumn(timeLabel, 2);
            timeLabel.SetBinding(Label.TextProperty, new Binding("Timestamp", stringFormat: "{0: h:mm tt}"));
            timeLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            timeLabel.SetBinding(Label.FontSizeProperty, ViewModelBinding("ThemeManager.Fontsizes.DetailViewTimestampFontSize"));
            headerGrid.Children.Add(timeLabel);

            var subCategoryLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.WordWrap
            };
            Grid.SetRow(subCategoryLabel, 1);
            Grid.SetColumn(subCategoryLabel, 1);
            subCategoryLabel.SetBinding(Label.TextProperty, "SubCategory");
            subCategoryLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#555555"), Color.FromHex("#8f8e93"));
            subCategoryLabel.SetBinding(Label.FontSizeProperty, ViewModelBinding("ThemeManager.Fontsizes.DetailViewNotificationContentTypeFontSize"));
            headerGrid.Children.Add(subCategoryLabel);

            var dateLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
            Grid.SetRow(dateLabel, 1);
            Grid.SetColumn(dateLabel, 2);
            dateLabel.SetBinding(Label.TextProperty, new Binding("Timestamp", stringFormat: "{0: d MMM yyyy}"));
            dateLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            dateLabel.SetBinding(Label.FontSizeProperty, ViewModelBinding("ThemeManager.Fontsizes.DetailViewTimestampFontSize"));
            headerGrid.Children.Add(dateLabel);

            contentStack.Children.Add(headerGrid);

            var welcomeLogo = new Image { Source = "apabutton", Scale = 3 };
            welcomeLogo.SetOnAppTheme(IconTintColorEffect.TintColorProperty, Color.Default, Color.White);
            welcomeLogo.Margin = new Thickness(0, 75, 0, 30);
            welcomeLogo.IsVisible = false;
            welcomeLogo.Triggers.Add(WelcomeMessageTrigger(typeof(Image), true));
            contentStack.Children.Add(welcomeLogo);

            var elementList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                Margin = new Thickness(16, 15, 16, 10),
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = templateSelector
            };
            elementList.SetBinding(ListView.ItemsSourceProperty, "ElementList");
            elementList.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.Black);
            elementList.SelectionMode = ListViewSelectionMode.None;
            elementList.HasUnevenRows = true;
            elementList.VerticalScrollBarVisibility = ScrollBarVisibility.Never;
            contentStack.Children.Add(elementList);

            rootGrid.Children.Add(contentStack);

            var actionBar = new Grid
            {
                BackgroundColor = Color.FromRgb(39, 55, 131),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                HeightRequest = 60,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(actionBar, 1);

            actionBar.Children.Add(CreateActionButton(0, "MarkReadUnreadNotification", "markunread", "UnreadReadLabel", true));
            actionBar.Children.Add(CreateActionButton(1, "DeleteNotification", "delete", "DeletedLabel", false));
            actionBar.Children.Add(CreateActionButton(2, "FlagNotification", "flagged", "FlaggedLabel", true));

            rootGrid.Children.Add(actionBar);

            Content = rootGrid;
        }

        private static BoxView CreateSeparator(Thickness margin)
        {
            var separator = new BoxView
            {
                Margin = margin,
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            separator.SetAppThemeColor(BoxView.ColorProperty, Color.FromHex("#c6c6c8"), Color.FromHex("#3e3e40"));
            return separator;
        }

        /// <summary>
        /// Font sizes and the welcome check resolve against the nearest ancestor binding context of
        /// type NotificationDetailViewModel, so they still work inside list item templates whose
        /// own context is an element.
        /// </summary>
        private static Binding ViewModelBinding(string path)
        {
            return new Binding(path, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NotificationDetailViewModel)));
        }

        /// <summary>
        /// Shows or hides the target only when SubCategory equals "InboxWelcomeMessage"; the same
        /// helper hides the avatar letter and shows the logos.
        /// </summary>
        private static DataTrigger WelcomeMessageTrigger(Type targetType, bool isVisible)
        {
            var trigger = new DataTrigger(targetType)
            {
                Binding = ViewModelBinding("SubCategory"),
                Value = "InboxWelcomeMessage"
            };
            trigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = isVisible });
            return trigger;
        }

        /// <summary>
        /// While IsBusy is true the given colour property turns light gray, greying out action
        /// buttons; the value is compared as the string "True".
        /// </summary>
        private static DataTrigger BusyTrigger(Type targetType, BindableProperty property)
        {
            var trigger = new DataTrigger(targetType)
            {
                Binding = new Binding("IsBusy"),
                Value = "True"
            };
            trigger.Setters.Add(new Setter { Property = property, Value = Color.LightGray });
            return trigger;
        }

        /// <summary>
        /// Buttons are tapped through TouchEffect, not a Button; when hideWhenDeleted is set, the
        /// button is visible only while IsNotDeleted is true, so delete stays visible.
        /// </summary>
        private static StackLayout CreateActionButton(int column, string commandPath, string icon, string labelPath, bool hideWhenDeleted)
        {
            var stack = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(stack, column);
            if (hideWhenDeleted)
            {
                stack.SetBinding(VisualElement.IsVisibleProperty, "IsNotDeleted");
            }
            stack.SetBinding(TouchEffect.CommandProperty, commandPath);

            var image = new Image { Source = icon };
            image.Triggers.Add(BusyTrigger(typeof(Image), IconTintColorEffect.TintColorProperty));
            stack.Children.Add(image);

            var label = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center
            };
            label.SetBinding(Label.TextProperty, labelPath);
            label.Triggers.Add(BusyTrigger(typeof(Label), Label.TextColorProperty));
            stack.Children.Add(label);

            return stack;
        }

#if false // another app's: its compose page flag and MainPage exist nowhere here (README, "Not built here")
        /// <summary>
        /// Returning true swallows the back press while a compose or reply page is open.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (CurrentStaticResources.IsComposeOrReplyPageOpen)
            {
                return true;
            }
            else
            {
                // A page opened from a launch notification inserts MainPage beneath itself before the
                // default back handling pops it.
                if (isLaunchNotification)
                {
                    Navigation.InsertPageBefore(new MainPage(), this);
                    return base.OnBackButtonPressed();
                }
                else
                {
                    return base.OnBackButtonPressed();
                }
            }
        }
#endif
    }
}
