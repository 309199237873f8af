/*
 * Builds in code the data template that shows one feedback entry of the notification detail page
 * as a view cell. Each cell is a bordered frame holding a title, a text and a tappable action
 * button. Item values bind to the item's own properties. Font sizes and the SubCategory check bind
 * to the nearest ancestor whose binding context is a NotificationDetailViewModel. The page is
 * passed in through parentValues, so the button's command binds to the page's binding context
 * rather than to the item.
 */
using System.Linq;

using DALVINOR.MAP.Data.ViewModels;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages
{
    public partial class NotificationDetailPage : ContentPage
    {
        /// <summary>
        /// Each call returns a new template, and its hr instance carries this page so
        /// LoadDataTemplate can reach it whenever a cell is made.
        /// </summary>
        private DataTemplate CreateFeedbackTemplate()
        {
            return new DataTemplate(new hr { parentValues = new object[] { this } }.LoadDataTemplate);
        }

        private sealed partial class hr
        {
            /// <summary>
            /// Objects from outside the item that the template can use; LoadDataTemplate takes the
            /// first NotificationDetailPage among them.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// The DataTemplate calls this once per cell it creates, so every cell gets its own
            /// controls, bindings and triggers.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var titleLabel = new Label
                {
                    FontFamily = "Arial",
                    FontAttributes = FontAttributes.Bold
                };
                titleLabel.SetBinding(Label.TextProperty, "optionalTitle");
                titleLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                // The font size binds to the view model, not the item, so a change in the theme's
                // font sizes reaches every cell.
                titleLabel.SetBinding(Label.FontSizeProperty, ViewModelBinding("ThemeManager.Fontsizes.DetailViewTitleFontSize"));

                var textLabel = new Label();
                textLabel.SetBinding(Label.TextProperty, "optionalText");
                textLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                textLabel.SetBinding(Label.FontSizeProperty, ViewModelBinding("ThemeManager.Fontsizes.DetailViewHyperlinkFontSize"));

                var actionImage = new Image
                {
                    HeightRequest = 22d,
                    Triggers =
                    {
                        new DataTrigger(typeof(Image))
                        {
                            // Only when the ancestor view model's SubCategory equals
                            // "InboxWelcomeMessage" is the icon tinted white; otherwise no tint is
                            // set.
                            Binding = ViewModelBinding("SubCategory"),
                            Value = "InboxWelcomeMessage",
                            Setters =
                            {
                                new Setter { Property = IconTintColorEffect.TintColorProperty, Value = Color.White }
                            }
                        }
                    }
                };
                actionImage.SetBinding(Image.SourceProperty, "actionIcon");

                var actionLabel = new Label
                {
                    TextColor = Color.CornflowerBlue,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Triggers =
                    {
                        new DataTrigger(typeof(Label))
                        {
                            // The same condition turns the action text white so it stays readable
                            // on the filled button below.
                            Binding = ViewModelBinding("SubCategory"),
                            Value = "InboxWelcomeMessage",
                            Setters =
                            {
                                new Setter { Property = Label.TextColorProperty, Value = Color.White }
                            }
                        }
                    }
                };
                actionLabel.SetBinding(Label.TextProperty, "display");
                actionLabel.SetBinding(Label.FontSizeProperty, ViewModelBinding("ThemeManager.Fontsizes.DetailViewHyperlinkFontSize"));

                var actionFrame = new Frame
                {
                    BorderColor = Color.CornflowerBlue,
                    Padding = new Thickness(10d, 0d),
                    HasShadow = false,
                    Margin = new Thickness(0d, 10d),
                    HeightRequest = 30d,
                    Triggers =
                    {
                        new DataTrigger(typeof(Frame))
                        {
                            // In the welcome-message case the frame becomes a filled, rounded
                            // button: border and background share one colour and the corner radius
                            // is 15.
                            Binding = ViewModelBinding("SubCategory"),
                            Value = "InboxWelcomeMessage",
                            Setters =
                            {
                                new Setter { Property = Frame.BorderColorProperty, Value = Color.FromHex("#428ACA") },
                                new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#428ACA") },
                                new Setter { Property = Frame.CornerRadiusProperty, Value = 15f }
                            }
                        }
                    },
                    Content = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.Center,
                        Children =
                        {
                            actionImage,
                            actionLabel
                        }
                    }
                };
                // This themed background is the default, which the welcome-message trigger
                // replaces while its condition holds.
                actionFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.AliceBlue, Color.FromHex("#251f2d"));

                // page is null when parentValues is null or holds no NotificationDetailPage.
                var page = parentValues?.OfType<NotificationDetailPage>().FirstOrDefault();
                actionFrame.SetBinding(TouchEffect.CommandProperty, new Binding("BindingContext.ExecuteActionButton", source: page));
                actionFrame.SetBinding(TouchEffect.CommandParameterProperty, "action");

                var root = new Frame
                {
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(10d),
                    HasShadow = false,
                    Margin = new Thickness(0d, 10d, 0d, 0d),
                    Content = new StackLayout
                    {
                        BackgroundColor = Color.Transparent,
                        Children =
                        {
                            titleLabel,
                            textLabel,
                            actionFrame
                        }
                    }
                };
                // Only the border follows the app theme; the background stays transparent.
                root.SetAppThemeColor(Frame.BorderColorProperty, Color.Black, Color.White);

                return new ViewCell
                {
                    View = root
                };
            }

            /// <summary>
            /// Finds the nearest ancestor whose BindingContext is a NotificationDetailViewModel and
            /// resolves path against that context. This lets controls inside an item cell read
            /// page-level values.
            /// </summary>
            private static Binding ViewModelBinding(string path)
            {
                return new Binding(path, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NotificationDetailViewModel)));
            }
        }
    }
}
