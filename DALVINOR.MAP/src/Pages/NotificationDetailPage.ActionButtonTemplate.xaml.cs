using DALVINOR.MAP.Data.ViewModels;
using Xamarin.CommunityToolkit.Effects;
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

        private DataTemplate CreateActionButtonTemplate()
        {
            // Builds a fresh view tree per item; nothing is shared between cells.
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    BorderColor = Color.CornflowerBlue,
                    Padding = new Thickness(10, 0),
                    HasShadow = false,
                    Margin = new Thickness(0, 10),
                    HeightRequest = 30
                };
                frame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.AliceBlue, Color.FromHex("#251f2d"));
                // The command lives on the page's view model, not on the action item, so the
                // binding is sourced from the element named NotificationDetail; the tapped item is
                // passed as the parameter below.
                frame.SetBinding(TouchEffect.CommandProperty,
                    new Binding("BindingContext.ExecuteActionButton", source: FindByName("NotificationDetail")));
                frame.SetBinding(TouchEffect.CommandParameterProperty, new Binding("action"));

                // Triggers compare SubCategory to "InboxWelcomeMessage" exactly; any other value,
                // or null, keeps the default look set above.
                var frameTrigger = new DataTrigger(typeof(Frame))
                {
                    Binding = CreateViewModelBinding("SubCategory"),
                    Value = "InboxWelcomeMessage"
                };
                frameTrigger.Setters.Add(new Setter { Property = Frame.BorderColorProperty, Value = Color.FromHex("#428ACA") });
                frameTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#428ACA") });
                // CornerRadius is a float property, so the value must be 15f; an int or double
                // would not match the property type.
                frameTrigger.Setters.Add(new Setter { Property = Frame.CornerRadiusProperty, Value = 15f });
                frame.Triggers.Add(frameTrigger);

                var stack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Center
                };

                var icon = new Image
                {
                    HeightRequest = 22
                };
                icon.SetBinding(Image.SourceProperty, new Binding("actionIcon"));

                var iconTrigger = new DataTrigger(typeof(Image))
                {
                    Binding = CreateViewModelBinding("SubCategory"),
                    Value = "InboxWelcomeMessage"
                };
                // The tint applies only when the icon carries an IconTintColorEffect; the trigger
                // only sets the color it uses.
                iconTrigger.Setters.Add(new Setter { Property = IconTintColorEffect.TintColorProperty, Value = Color.White });
                icon.Triggers.Add(iconTrigger);
                stack.Children.Add(icon);

                var caption = new Label
                {
                    TextColor = Color.CornflowerBlue,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                caption.SetBinding(Label.TextProperty, new Binding("display"));
                // Font size follows the view model's theme settings, so it tracks changes there
                // rather than using a fixed size.
                caption.SetBinding(Label.FontSizeProperty, CreateViewModelBinding("ThemeManager.Fontsizes.DetailViewHyperlinkFontSize"));

                var captionTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = CreateViewModelBinding("SubCategory"),
                    Value = "InboxWelcomeMessage"
                };
                captionTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.White });
                caption.Triggers.Add(captionTrigger);
                stack.Children.Add(caption);

                frame.Content = stack;

                return new ViewCell { View = frame };
            });
        }

#if false // a repeat of CreateViewModelBinding in NotificationDetailPage.Templates (README, "Not built here")
        /// <summary>
        /// Binds to the nearest ancestor whose BindingContext is a NotificationDetailViewModel, so
        /// a templated cell can read page-level values while its own BindingContext is the action
        /// item.
        /// </summary>
        private static Binding CreateViewModelBinding(string path)
        {
            return new Binding(path, source: new RelativeBindingSource(
                RelativeBindingSourceMode.FindAncestorBindingContext,
                typeof(NotificationDetailViewModel)));
        }
#endif
    }
}
