/*
 * Builds one notification row in code as a Grid and returns it, binding most values to the row's
 * own item and a few to the nearest ancestor whose binding context is a NotificationsViewModel.
 * LoadDataTemplate does all the building; the static helpers create the view-model bindings,
 * trigger conditions and light/dark background setters that it needs. The row background comes
 * from a chain of triggers whose conditions exclude one another in order: selected, then deleted,
 * then flagged, then priority mode, then unread or read. Each call creates a new, independent
 * element tree; nothing is cached between calls.
 */
using DALVINOR.MAP.Data.Models.Inbox;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Effects;
using DALVINOR.MAP.Data.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml.Internals;

namespace DALVINOR.MAP.Pages
{
    using Xamarin.Forms.Xaml;
	public partial class NotificationsPage : ContentPage
	{
        private sealed partial class NotificationTemplateLoader
        {
            internal object root;
            internal object[] parentValues;

            /// <summary>
            /// Column 0 holds an avatar circle with a label on top of it, and column 1 holds a
            /// header line above a body preview.
            /// </summary>
            internal object LoadDataTemplate ()
            {
                // The star widths are in the ratio 0.15 to 1, so column 0 gets 0.15/1.15 of the
                // width: with 345 units left after padding, that is 45 for the avatar and 300 for
                // the text.
                var grid = new Grid
                {
                    Padding = new Thickness(10),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(.15, GridUnitType.Star) },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                // Commands are read once from the view model, and each command receives the row's
                // own item through the "." binding; a tap and a long press go to separate
                // commands.
                grid.SetBinding(TouchEffect.CommandProperty, FromViewModel("NotificationTapped", BindingMode.OneTime));
                grid.SetBinding(TouchEffect.CommandParameterProperty, new Binding(".", BindingMode.OneTime));
                grid.SetBinding(TouchEffect.LongPressCommandProperty, FromViewModel("NotificationSelected", BindingMode.OneTime));
                grid.SetBinding(TouchEffect.LongPressCommandParameterProperty, new Binding(".", BindingMode.OneTime));

                // This trigger needs only IsSelected, while every later background trigger also
                // requires IsSelected False, so selection wins over every other state.
                grid.Triggers.Add(new DataTrigger(typeof(Grid))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True",
                    Setters = { ThemeBackground(Color.FromHex("#E3E9EC"), Color.FromHex("#2E2E2E")) }
                });
                // Deleted rows take this colour only when they are not selected; later triggers
                // require IsDeleted False, so a deleted row is never also tinted as flagged or
                // priority.
                grid.Triggers.Add(new MultiTrigger(typeof(Grid))
                {
                    Conditions =
                    {
                        When("IsSelected", "False"),
                        When("IsDeleted", "True")
                    },
                    Setters = { ThemeBackground(Color.FromHex("#FFE3E3"), Color.FromHex("#8C4350")) }
                });
                grid.Triggers.Add(new MultiTrigger(typeof(Grid))
                {
                    Conditions =
                    {
                        When("IsSelected", "False"),
                        When("IsDeleted", "False"),
                        When("IsFlagged", "True")
                    },
                    Setters = { ThemeBackground(Color.FromHex("#FFF2CF"), Color.FromHex("#292003")) }
                });
                // This trigger and the next can both be active when both view-model flags are
                // True; they set the same fixed colour, which ignores the app theme.
                grid.Triggers.Add(new MultiTrigger(typeof(Grid))
                {
                    Conditions =
                    {
                        When("IsSelected", "False"),
                        When("IsDeleted", "False"),
                        When("IsFlagged", "False"),
                        When(FromViewModel("IsPriorityFilter"), "True")
                    },
                    Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#F27360") } }
                });
                grid.Triggers.Add(new MultiTrigger(typeof(Grid))
                {
                    Conditions =
                    {
                        When("IsSelected", "False"),
                        When("IsDeleted", "False"),
                        When("IsFlagged", "False"),
                        When(FromViewModel("ShouldDisplayPriorityView"), "True")
                    },
                    Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#F27360") } }
                });
                // The unread and read colours apply only when neither priority flag on the view
                // model is True. If either of those bindings has not resolved to "False", neither
                // of these last two triggers matches.
                grid.Triggers.Add(new MultiTrigger(typeof(Grid))
                {
                    Conditions =
                    {
                        When("IsSelected", "False"),
                        When("IsDeleted", "False"),
                        When("IsFlagged", "False"),
                        When(FromViewModel("IsPriorityFilter"), "False"),
                        When(FromViewModel("ShouldDisplayPriorityView"), "False"),
                        When("MessageRead", "False")
                    },
                    Setters = { ThemeBackground(Color.FromHex("#B1E1EB"), Color.FromHex("#1C364D")) }
                });
                grid.Triggers.Add(new MultiTrigger(typeof(Grid))
                {
                    Conditions =
                    {
                        When("IsSelected", "False"),
                        When("IsDeleted", "False"),
                        When("IsFlagged", "False"),
                        When(FromViewModel("IsPriorityFilter"), "False"),
                        When(FromViewModel("ShouldDisplayPriorityView"), "False"),
                        When("MessageRead", "True")
                    },
                    Setters = { ThemeBackground(Color.White, Color.FromHex("#202020")) }
                });

                // A 40 by 40 box with a corner radius of 20, half its side, draws as a circle.
                var avatarBox = new BoxView
                {
                    HeightRequest = 40d,
                    WidthRequest = 40d,
                    CornerRadius = new CornerRadius(20),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetColumn(avatarBox, 0);
                avatarBox.SetBinding(BoxView.ColorProperty, new Binding("AvatarViewColor"));
                grid.Children.Add(avatarBox);

                // This label sits in the same cell as the box and, being added later, is drawn
                // over it. The two triggers below supply its text and size.
                var avatarLabel = new Label
                {
                    HeightRequest = 40d,
                    WidthRequest = 40d,
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetColumn(avatarLabel, 0);
                // When the row is not selected, the Setter value is a Binding, so the label shows
                // the item's AvatarFirstCharacter at size 14.
                avatarLabel.Triggers.Add(new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "False",
                    Setters =
                    {
                        new Setter { Property = Label.TextProperty, Value = new Binding("AvatarFirstCharacter") },
                        new Setter { Property = Label.FontSizeProperty, Value = 14d }
                    }
                });
                // When the row is selected, the label instead shows a fixed glyph from the
                // RoundMaterial font at size 20.
                avatarLabel.Triggers.Add(new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True",
                    Setters =
                    {
                        new Setter { Property = Label.TextProperty, Value = "\uE5CA" },
                        new Setter { Property = Label.FontFamilyProperty, Value = "RoundMaterial" },
                        new Setter { Property = Label.FontSizeProperty, Value = 20d }
                    }
                });
                grid.Children.Add(avatarLabel);

                var content = new StackLayout();
                Grid.SetColumn(content, 1);

                var header = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 5d
                };
                // A headless layout adds no native container of its own. That works here because
                // the header has no background or other visual property that would need one.
                CompressedLayout.SetIsHeadless(header, true);

                var messageIdLabel = new Label
                {
                    TextColor = Color.Red,
                    MinimumWidthRequest = 90d,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                // The format appends a colon, so a MsgID of 42 shows as "42:". Visibility and font
                // size come from the view model with the default mode, so they follow later
                // changes there.
                messageIdLabel.SetBinding(Label.TextProperty, new Binding("MsgID", BindingMode.OneTime, stringFormat: "{0}:"));
                messageIdLabel.SetBinding(VisualElement.IsVisibleProperty, FromViewModel("ShowMessageId"));
                messageIdLabel.SetBinding(Label.FontSizeProperty, FromViewModel("ThemeManager.Fontsizes.SenderFontSize"));
                header.Children.Add(messageIdLabel);

                // StartAndExpand gives this label the spare horizontal space, which pushes the
                // priority mark, flag and timestamp to the right end; long text is cut at the
                // tail.
                var categoryLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                categoryLabel.SetBinding(Label.TextProperty, new Binding("SubCategory", BindingMode.OneTime));
                categoryLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.FromHex("#E2E2E2"));
                categoryLabel.SetBinding(Label.FontSizeProperty, FromViewModel("ThemeManager.Fontsizes.SenderFontSize"));
                header.Children.Add(categoryLabel);

                // Hidden by default and shown only when Priority matches "High", so any other
                // value, or a missing one, leaves it hidden.
                var priorityLabel = new Label
                {
                    Text = "\uE001",
                    MinimumWidthRequest = 20d,
                    Margin = new Thickness(5d, 0d),
                    TextColor = Color.Red,
                    FontFamily = "RoundMaterial",
                    IsVisible = false,
                    VerticalOptions = LayoutOptions.Start
                };
                priorityLabel.Triggers.Add(new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("Priority", BindingMode.OneTime),
                    Value = "High",
                    Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = true } }
                });
                header.Children.Add(priorityLabel);

                var flagImage = new Image
                {
                    Margin = new Thickness(0d, 2d, 5d, 2d),
                    Source = "flagged",
                    HeightRequest = 13d,
                    VerticalOptions = LayoutOptions.Start
                };
                // The tint is applied through the toolkit's attached effect property rather than
                // through the image source.
                flagImage.SetValue(IconTintColorEffect.TintColorProperty, Color.Red);
                // Two opposite triggers let the flag's visibility switch both ways when IsFlagged
                // changes. Until IsFlagged matches either value, the image keeps its default
                // visible state.
                flagImage.Triggers.Add(new DataTrigger(typeof(Image))
                {
                    Binding = new Binding("IsFlagged"),
                    Value = "True",
                    Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = true } }
                });
                flagImage.Triggers.Add(new DataTrigger(typeof(Image))
                {
                    Binding = new Binding("IsFlagged"),
                    Value = "False",
                    Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
                });
                header.Children.Add(flagImage);

                // The minimum width lets the stack shrink this label under pressure, but not below
                // 100, so the time is not squeezed out by a long category.
                var timestampLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.NoWrap,
                    MinimumWidthRequest = 100d
                };
                timestampLabel.SetBinding(Label.TextProperty, new Binding("CreateDateTimeString", BindingMode.OneTime));
                timestampLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.FromHex("#E2E2E2"));
                timestampLabel.SetBinding(Label.FontSizeProperty, FromViewModel("ThemeManager.Fontsizes.TimestampFontSize"));
                header.Children.Add(timestampLabel);

                content.Children.Add(header);

                // Shows at most two lines of the first-line preview, cut at the end. The text is
                // bound once while the font size stays live.
                var bodyLabel = new Label
                {
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                bodyLabel.SetBinding(Label.TextProperty, new Binding("MsgBodyFirstLine", BindingMode.OneTime));
                bodyLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.FromHex("#E2E2E2"));
                bodyLabel.SetBinding(Label.FontSizeProperty, FromViewModel("ThemeManager.Fontsizes.BodyFontSize"));
                content.Children.Add(bodyLabel);

                grid.Children.Add(content);
                return grid;
            }

            /// <summary>
            /// RelativeBindingSource walks up the visual tree to the first ancestor whose
            /// BindingContext is a NotificationsViewModel. Bindings made here therefore resolve
            /// only once the row is attached under such an ancestor, and they do not read the row's
            /// own item.
            /// </summary>
            private static Binding FromViewModel(string path, BindingMode mode = BindingMode.Default)
            {
                return new Binding(path, mode, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NotificationsViewModel)));
            }

            /// <summary>
            /// Condition paths given as strings bind to the row's own item; view-model conditions
            /// use the overload below with a FromViewModel binding.
            /// </summary>
            private static BindingCondition When(string path, string value)
            {
                return When(new Binding(path), value);
            }

            private static BindingCondition When(BindingBase binding, string value)
            {
                // The bound value is compared with the text "True" or "False" in every condition
                // in this file.
                return new BindingCondition { Binding = binding, Value = value };
            }

            /// <summary>
            /// Builds a Setter whose value switches between the light and dark colour as the app
            /// theme changes.
            /// </summary>
            private static Setter ThemeBackground(Color light, Color dark)
            {
                var setter = new Setter { Property = VisualElement.BackgroundColorProperty };
                // ProvideValue reads an IProvideValueTarget entry to learn which object and
                // property it is filling, so this provider names the setter and
                // BackgroundColorProperty before the call.
                var serviceProvider = new XamlServiceProvider();
                serviceProvider.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(new object[] { setter }, VisualElement.BackgroundColorProperty, null));
                var themeBinding = new AppThemeBindingExtension { Light = light, Dark = dark };
                // The extension returns a binding rather than a colour; the Setter applies that
                // binding to the grid, which keeps the background following theme changes.
                setter.Value = ((IMarkupExtension<BindingBase>)themeBinding).ProvideValue(serviceProvider);
                return setter;
            }
        }
    }
}
