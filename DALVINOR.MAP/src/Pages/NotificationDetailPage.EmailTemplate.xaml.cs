using System;
using DALVINOR.MAP.Core;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Helpers.Controls;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
    public partial class NotificationDetailPage : ContentPage
    {
#if false // a repeat of the constructor built in NotificationDetailPage.Templates (README, "Not built here")
        public NotificationDetailPage()
        {
            InitializeComponent();
        }
#endif

        private DataTemplate CreateEmailTemplate()
        {
            return new DataTemplate(() =>
            {
                // Each cell looks up the nearest ancestor whose binding context is a
                // NotificationDetailViewModel, so theme and sub-category bindings do not resolve
                // against the link item.
                var viewModelSource = new RelativeBindingSource(
                    RelativeBindingSourceMode.FindAncestorBindingContext,
                    typeof(NotificationDetailViewModel));

                var frame = new Frame
                {
                    Padding = new Thickness(0, 5),
                    Margin = new Thickness(0, 0, 0, 25),
                    HasShadow = false,
                    IsClippedToBounds = true
                };
                frame.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                    Color.FromHex("#E1ECFB"), Color.FromHex("#1c1c1e"));

                // Only welcome messages get rounded corners; other cards keep the Frame's default
                // radius.
                var welcomeTrigger = new DataTrigger(typeof(Frame))
                {
                    Binding = new Binding("SubCategory", source: viewModelSource),
                    Value = "InboxWelcomeMessage"
                };
                welcomeTrigger.Setters.Add(new Setter { Property = Frame.CornerRadiusProperty, Value = 5f });
                frame.Triggers.Add(welcomeTrigger);

                var stack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };

                var icon = new Image
                {
                    Scale = 0.7,
                    Source = new FontImageSource
                    {
                        FontFamily = "RoundMaterial",
                        Color = Color.FromHex("#4682B4"),
                        Glyph = "\uE0BE"
                    }
                };
                stack.Children.Add(icon);

                var label = new Label
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.FontSizeProperty,
                    new Binding("ThemeManager.Fontsizes.DetailViewPhoneDialerFontSize", source: viewModelSource));

                var linkSpan = new Span
                {
                    TextDecorations = TextDecorations.Underline
                };
                // The item must expose lowercase "display" for the shown text and "href" for the
                // tap parameter; other names leave the span empty or pass null.
                linkSpan.SetBinding(Span.TextProperty, new Binding("display"));
                linkSpan.SetAppThemeColor(Span.TextColorProperty,
                    Color.FromHex("#0563D5"), Color.CornflowerBlue);

                var tap = new TapGestureRecognizer();
                // The command comes from the element named NotificationDetail, found once when the
                // template runs, so a missing name leaves the tap with no command.
                tap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.TapEmailCommand", source: this.FindByName<object>("NotificationDetail")));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("href"));
                linkSpan.GestureRecognizers.Add(tap);

                var formatted = new FormattedString();
                formatted.Spans.Add(linkSpan);
                // An empty trailing span follows the link inside the same label.
                formatted.Spans.Add(new Span { Text = "" });
                label.FormattedText = formatted;

                stack.Children.Add(label);
                frame.Content = stack;

                // Each link becomes a ViewCell, so the template suits a ListView or TableView.
                return new ViewCell { View = frame };
            });
        }
    }
}
