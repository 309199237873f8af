/*
 * Builds the notifications page UI in code: a title bar, a pull-to-refresh list with an empty
 * state, and a bottom action toolbar, all bound by property name to the binding context. Data
 * triggers on flags such as selection mode, busy state and priority view switch visibility and
 * colours.
 */
using DALVINOR.MAP.Data.Models.Inbox;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;




namespace DALVINOR.MAP.Pages
{
    public partial class NotificationsPage : ContentPage
    {
        public NotificationsPage()
        {
            InitializeComponent();
            SetupPage();
        }

        public void SetupPage()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                this.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            }
        }

        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                new Style(typeof(Label))
                {
                    Setters =
                    {
                        new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center }
                    }
                }
            };

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            this.SetBinding(NavigationPage.HasBackButtonProperty, "HasBackButton");

            var titleView = new StackLayout { Orientation = StackOrientation.Horizontal };

            var unselectButton = new ImageButton
            {
                Source = "icon_x",
                Scale = 1,
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent
            };
            unselectButton.SetValue(IconTintColorEffect.TintColorProperty, Color.White);
            unselectButton.SetBinding(VisualElement.IsVisibleProperty, "SelectionNumberIsVisible");
            unselectButton.SetBinding(ImageButton.CommandProperty, "UnselectSelectedNotifications");
            titleView.Children.Add(unselectButton);

            var selectionNumberLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = PlatformValue(18d, 20d),
                TranslationX = PlatformValue(0d, 20d)
            };
            selectionNumberLabel.SetBinding(Label.TextProperty, "SelectionNumber");
            selectionNumberLabel.SetBinding(VisualElement.IsVisibleProperty, "SelectionNumberIsVisible");
            var selectionNumberTap = new TapGestureRecognizer();
            selectionNumberTap.SetBinding(TapGestureRecognizer.CommandProperty, "UnselectSelectedNotifications");
            selectionNumberLabel.GestureRecognizers.Add(selectionNumberTap);
            titleView.Children.Add(selectionNumberLabel);

            var titleLabel = new Label
            {
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = PlatformValue(LayoutOptions.CenterAndExpand, LayoutOptions.StartAndExpand),
                FontSize = PlatformValue(18d, 20d),
                TranslationX = PlatformValue(25d, 0d)
            };
            titleLabel.SetBinding(Label.TextProperty, "Title");
            titleLabel.SetBinding(VisualElement.IsVisibleProperty, "TitleIsVisible");
            titleLabel.Triggers.Add(CreateDataTrigger(typeof(Label), "ShouldDisplayPriorityView", true,
                new Setter { Property = VisualElement.TranslationXProperty, Value = PlatformValue(25d, 0d) },
                new Setter { Property = Label.TextColorProperty, Value = Color.Gold }));
            titleView.Children.Add(titleLabel);

            var selectAllButton = new Button
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.White
            };
            selectAllButton.SetBinding(Button.TextProperty, "SelectAllLabel");
            selectAllButton.SetBinding(VisualElement.IsVisibleProperty, "InSelectionMode");
            selectAllButton.SetBinding(Button.CommandProperty, "SelectAllCommand");
            titleView.Children.Add(selectAllButton);

            var filterButton = new ImageButton
            {
                Padding = new Thickness(0, 10, 15, 10),
                Source = "filter",
                BackgroundColor = Color.Transparent
            };
            filterButton.SetBinding(ImageButton.CommandProperty, "GoToFilteringOptionsCommand");
            filterButton.SetValue(IconTintColorEffect.TintColorProperty, Color.Gold);
            filterButton.Triggers.Add(CreateDataTrigger(typeof(ImageButton), "ShouldDisplayPriorityView", true,
                new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
            filterButton.Triggers.Add(CreateDataTrigger(typeof(ImageButton), "InSelectionMode", true,
                new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
            filterButton.Triggers.Add(CreateDataTrigger(typeof(ImageButton), "IsBusy", true,
                new Setter { Property = IconTintColorEffect.TintColorProperty, Value = Color.Gray },
                new Setter { Property = VisualElement.IsEnabledProperty, Value = false }));
            filterButton.Triggers.Add(CreateDataTrigger(typeof(ImageButton), "FilteredOption", "All",
                new Setter { Property = IconTintColorEffect.TintColorProperty, Value = Color.White }));
            titleView.Children.Add(filterButton);

            var helpButton = new ImageButton
            {
                Padding = new Thickness(2, 10),
                BackgroundColor = Color.Transparent,
                Source = new FontImageSource { FontFamily = "RoundMaterial", Color = Color.White, Glyph = "\uE887" }
            };
            helpButton.SetBinding(ImageButton.CommandProperty, "GoToNotificationHelpCommand");
            helpButton.Triggers.Add(CreateDataTrigger(typeof(ImageButton), "ShouldDisplayPriorityView", true,
                new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
            helpButton.Triggers.Add(CreateDataTrigger(typeof(ImageButton), "InSelectionMode", true,
                new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
            titleView.Children.Add(helpButton);

            var settingsButton = new ImageButton
            {
                Padding = new Thickness(2, 10),
                BackgroundColor = Color.Transparent,
                Source = new FontImageSource { FontFamily = "RoundMaterial", Color = Color.White, Glyph = "\uE8B8" }
            };
            settingsButton.SetBinding(ImageButton.CommandProperty, "GoToSettingsCommand");
            settingsButton.Triggers.Add(CreateDataTrigger(typeof(ImageButton), "ShouldDisplayPriorityView", true,
                new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
            settingsButton.Triggers.Add(CreateDataTrigger(typeof(ImageButton), "InSelectionMode", true,
                new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
            titleView.Children.Add(settingsButton);

            var dismissButton = new Button
            {
                Padding = new Thickness(15, 0),
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.Center,
                Text = "Dismiss",
                TextColor = Color.White,
                BackgroundColor = Color.Red,
                CornerRadius = 15,
                IsVisible = false,
                Margin = PlatformValue(new Thickness(0), new Thickness(0, 0, 10, 0))
            };
            dismissButton.SetBinding(TouchEffect.CommandProperty, "ExitHighPriorityView");
            dismissButton.Triggers.Add(CreateDataTrigger(typeof(Button), "ShouldDisplayPriorityView", true,
                new Setter { Property = VisualElement.IsVisibleProperty, Value = true }));
            titleView.Children.Add(dismissButton);

            NavigationPage.SetTitleView(this, titleView);
            BackgroundColor = PlatformValue(Color.FromHex("#273783"), Color.White);

            var mainGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var disconnectedLabel = new Label
            {
                Text = "No Internet Connection",
                BackgroundColor = Color.Gold,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            disconnectedLabel.SetBinding(VisualElement.IsVisibleProperty, "IsAppDisconnected");
            Grid.SetRow(disconnectedLabel, 0);
            mainGrid.Children.Add(disconnectedLabel);

            var refreshView = new RefreshView();
            Grid.SetRow(refreshView, 1);
            refreshView.SetBinding(RefreshView.CommandProperty, "PullToRefreshCommand");
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");
            refreshView.SetAppThemeColor(RefreshView.RefreshColorProperty, Color.FromHex("#303030"), Color.White);
            refreshView.SetBinding(VisualElement.IsEnabledProperty, "IsRefreshEnabled");

            var collectionView = new Xamarin.Forms.CollectionView
            {
                ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
                SelectionMode = SelectionMode.None,
                VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepScrollOffset,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 3 }
            };
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "FilteredNotifications");
            collectionView.SetBinding(ItemsView.RemainingItemsThresholdProperty, "ListItemsThreshold");
            collectionView.SetBinding(ItemsView.RemainingItemsThresholdReachedCommandProperty, "GetNotificationsRangeCommand");
            collectionView.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.White, Color.FromHex("#121212"));

            var emptyView = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            emptyView.SetBinding(VisualElement.IsVisibleProperty, "EmptyViewEnabled");

            var emptyTextLayout = new StackLayout { Spacing = 0 };
            Grid.SetRow(emptyTextLayout, 1);

            var emptyTitleLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = "ArchitectsDaughter",
                FontAttributes = FontAttributes.Bold,
                Text = "Nothing to see here!",
                FontSize = 26
            };
            emptyTitleLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.FromHex("#E2E2E2"));
            emptyTextLayout.Children.Add(emptyTitleLabel);

            var emptyMessageLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = "ArchitectsDaughter",
                FontSize = 22
            };
            emptyMessageLabel.SetAppThemeColor(Label.TextColorProperty, Color.Gray, Color.DarkGray);
            emptyMessageLabel.SetBinding(Label.TextProperty, "MsgListText");
            emptyTextLayout.Children.Add(emptyMessageLabel);

            var emptyButton = new Button
            {
                Padding = new Thickness(25, 0),
                Margin = new Thickness(0, 26, 0, 0),
                BackgroundColor = Color.FromHex("#0C81FF"),
                IsVisible = true,
                TextColor = Color.AliceBlue,
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = 20
            };
            emptyButton.SetBinding(Button.TextProperty, "MsgListButtonText");
            emptyButton.SetBinding(Button.CommandProperty, "EmptyViewButtonTapped");
            emptyTextLayout.Children.Add(emptyButton);
            emptyView.Children.Add(emptyTextLayout);

            var emptyImage = new Image { Margin = new Thickness(0) };
            Grid.SetRow(emptyImage, 2);
            var darkEmptyImage = (ImageSource)((IMarkupExtension)new ImageResourceExtension { Source = "DALVINOR.MAP.Fonts.emptylisttransparentimage.png" }).ProvideValue(null);
            var lightEmptyImage = (ImageSource)((IMarkupExtension)new ImageResourceExtension { Source = "DALVINOR.MAP.Fonts.emptylistimage.png" }).ProvideValue(null);
            emptyImage.SetOnAppTheme(Image.SourceProperty, lightEmptyImage, darkEmptyImage);
            emptyView.Children.Add(emptyImage);

            collectionView.EmptyView = emptyView;

            var templateLoader = new NotificationTemplateLoader { root = this };
            var itemTemplate = new DataTemplate(templateLoader.LoadDataTemplate);
            templateLoader.parentValues = new object[] { itemTemplate, collectionView, refreshView, mainGrid, this };
            collectionView.ItemTemplate = itemTemplate;

            refreshView.Content = collectionView;
            mainGrid.Children.Add(refreshView);

            var nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("CollectionView", collectionView);
            if (collectionView.StyleId == null)
            {
                collectionView.StyleId = "CollectionView";
            }
            CollectionView = collectionView;

            var bottomToolbar = new Grid
            {
                BackgroundColor = Color.FromHex("#273783"),
                HeightRequest = 60,
                VerticalOptions = LayoutOptions.End,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            Grid.SetRow(bottomToolbar, 2);
            bottomToolbar.SetBinding(VisualElement.IsVisibleProperty, "DisplayBottomToolbar");

            var readUnreadLayout = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(readUnreadLayout, 0);
            readUnreadLayout.SetBinding(VisualElement.IsVisibleProperty, "IsNotDeletedFilter");
            readUnreadLayout.SetBinding(TouchEffect.CommandProperty, "MarkReadUnreadNotifications");
            var readUnreadImage = new Image { Source = "markunread" };
            readUnreadImage.Triggers.Add(CreateDataTrigger(typeof(Image), "IsBusy", true,
                new Setter { Property = IconTintColorEffect.TintColorProperty, Value = Color.LightGray }));
            readUnreadLayout.Children.Add(readUnreadImage);
            var readUnreadLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center
            };
            readUnreadLabel.SetBinding(Label.TextProperty, "MarkReadUnreadLabel");
            readUnreadLabel.Triggers.Add(CreateDataTrigger(typeof(Label), "IsBusy", true,
                new Setter { Property = Label.TextColorProperty, Value = Color.LightGray }));
            readUnreadLayout.Children.Add(readUnreadLabel);
            bottomToolbar.Children.Add(readUnreadLayout);

            var deleteLayout = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(deleteLayout, 1);
            deleteLayout.SetBinding(TouchEffect.CommandProperty, "DeleteMultipleNotifications");
            var deleteImage = new Image { Source = "delete" };
            deleteImage.Triggers.Add(CreateDataTrigger(typeof(Image), "IsBusy", true,
                new Setter { Property = IconTintColorEffect.TintColorProperty, Value = Color.LightGray }));
            deleteLayout.Children.Add(deleteImage);
            var deleteLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center
            };
            deleteLabel.SetBinding(Label.TextProperty, "MarkDeletedLabel");
            deleteLabel.Triggers.Add(CreateDataTrigger(typeof(Label), "IsBusy", true,
                new Setter { Property = Label.TextColorProperty, Value = Color.LightGray }));
            deleteLayout.Children.Add(deleteLabel);
            bottomToolbar.Children.Add(deleteLayout);

            var flagLayout = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(flagLayout, 2);
            flagLayout.SetBinding(VisualElement.IsVisibleProperty, "IsNotDeletedFilter");
            flagLayout.SetBinding(TouchEffect.CommandProperty, "FlagNotificationsCommand");
            var flagImage = new Image { Source = "flagged" };
            flagImage.Triggers.Add(CreateDataTrigger(typeof(Image), "IsBusy", true,
                new Setter { Property = IconTintColorEffect.TintColorProperty, Value = Color.LightGray }));
            flagLayout.Children.Add(flagImage);
            var flagLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White
            };
            flagLabel.SetBinding(Label.TextProperty, "MarkFlaggedLabel");
            flagLabel.Triggers.Add(CreateDataTrigger(typeof(Label), "IsBusy", true,
                new Setter { Property = Label.TextColorProperty, Value = Color.LightGray }));
            flagLayout.Children.Add(flagLabel);
            bottomToolbar.Children.Add(flagLayout);

            mainGrid.Children.Add(bottomToolbar);

            Content = mainGrid;
        }

        private static T PlatformValue<T>(T iOS, T android)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOS;
                case Device.Android:
                    return android;
                default:
                    // Any other platform gets the type's default, such as 0 for sizes.
                    return default(T);
            }
        }

        private static DataTrigger CreateDataTrigger(Type targetType, string path, object value, params Setter[] setters)
        {
            // The setters apply only while the bound value equals Value.
            var trigger = new DataTrigger(targetType) { Binding = new Binding(path), Value = value };
            foreach (var setter in setters)
            {
                trigger.Setters.Add(setter);
            }
            return trigger;
        }
    }

}
