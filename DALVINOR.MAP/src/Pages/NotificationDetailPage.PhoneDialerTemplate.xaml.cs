using System;
using DALVINOR.MAP.Data.ViewModels;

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

        /// <summary>
        /// Builds the row template for one phone entry in a list of ViewCells. Each item's binding
        /// context must expose "href" (the value handed to the dial command) and "display" (the
        /// visible text).
        /// </summary>
        private DataTemplate CreatePhoneDialerTemplate()
        {
            return new DataTemplate(() =>
            {
                var icon = new Image
                {
                    Scale = 0.7,
                    Source = new FontImageSource
                    {
                        FontFamily = "RoundMaterial",
                        Color = Color.SteelBlue,
                        Glyph = "\uE324"
                    }
                };

                var tapGesture = new TapGestureRecognizer();
                // Each row's context is the phone item, so the command is read from the page
                // element named "NotificationDetail". If FindByName returns null, the binding
                // falls back to the row's own context.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.TapPhoneDialerCommand", source: this.FindByName("NotificationDetail")));
                // The tap sends "href", not the displayed text, to the command.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, "href");

                var numberSpan = new Span
                {
                    TextDecorations = TextDecorations.Underline
                };
                numberSpan.SetBinding(Span.TextProperty, "display");
                numberSpan.SetAppThemeColor(Span.TextColorProperty, Color.Blue, Color.CornflowerBlue);
                // The tap sits on the span, so only the underlined number reacts, not the icon.
                numberSpan.GestureRecognizers.Add(tapGesture);

                var formattedText = new FormattedString();
                formattedText.Spans.Add(numberSpan);
                formattedText.Spans.Add(new Span { Text = "" });

                var label = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    FormattedText = formattedText
                };
                // The font size comes from the nearest ancestor whose binding context is a
                // NotificationDetailViewModel.
                label.SetBinding(Label.FontSizeProperty,
                    new Binding("ThemeManager.Fontsizes.DetailViewPhoneDialerFontSize",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NotificationDetailViewModel))));

                var layout = new StackLayout
                {
                    Margin = new Thickness(0, 0, 0, 5),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };
                layout.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#E6E6E6"), Color.FromHex("#1c1c1e"));
                layout.Children.Add(icon);
                layout.Children.Add(label);

                return new ViewCell { View = layout };
            });
        }
    }
}
