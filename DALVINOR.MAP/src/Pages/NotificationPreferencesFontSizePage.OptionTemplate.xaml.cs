using DALVINOR.MAP.Data.ViewModels;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPreferencesFontSizePage : ContentPage
    {
#if false // repeats the constructor built in the base file (README, "Not built here")
		public NotificationPreferencesFontSizePage()
        {
			InitializeComponent();
            // The template is built in code and set after InitializeComponent, so the
            // notifications layout must already exist.
            BindableLayout.SetItemTemplate(notifications, new DataTemplate(CreateOptionTemplate));
        }
#endif

        object CreateOptionTemplate()
        {
            // All children share one cell: the 50 high label sits centred, the divider is pinned
            // to the bottom of the 65 high row.
            var option = new Grid { HeightRequest = 65d };
            // The command lives on the page view model, not on the option item, so the binding
            // walks up to the nearest ancestor whose binding context is a
            // NotificationPreferencesFontSizeViewModel.
            option.SetBinding(TouchEffect.CommandProperty, new Binding("OptionSelectedCommand",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NotificationPreferencesFontSizeViewModel))));
            // Passes the whole option item, so the view model receives the tapped choice itself.
            option.SetBinding(TouchEffect.CommandParameterProperty, new Binding("."));

            var name = new Label
            {
                Padding = new Thickness(15d, 0d),
                HeightRequest = 50d,
                VerticalTextAlignment = TextAlignment.Center
            };
            name.SetBinding(Label.TextProperty, new Binding("Name"));
            name.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            option.Children.Add(name);

            var glyph = new FontImageSource
            {
                FontFamily = "RoundMaterial",
                Glyph = "\uE5CA"
            };
            // First colour is for the light theme, second for dark.
            glyph.SetAppThemeColor(FontImageSource.ColorProperty, Color.FromHex("#047aff"), Color.FromHex("#1b88ff"));

            var check = new Image
            {
                Margin = new Thickness(15d, 0d),
                HorizontalOptions = LayoutOptions.End,
                Source = glyph
            };

            // Two triggers are needed because each only applies while its value matches; the
            // checkmark stays hidden unless IsChecked is exactly true.
            var hidden = new DataTrigger(typeof(Image))
            {
                Binding = new Binding("IsChecked"),
                Value = false
            };
            hidden.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            check.Triggers.Add(hidden);

            var shown = new DataTrigger(typeof(Image))
            {
                Binding = new Binding("IsChecked"),
                Value = true
            };
            shown.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            check.Triggers.Add(shown);

            option.Children.Add(check);

            var divider = new BoxView
            {
                HeightRequest = 1d,
                VerticalOptions = LayoutOptions.End
            };
            divider.SetAppThemeColor(BoxView.ColorProperty, Color.FromHex("#c6c6c8"), Color.FromHex("#3e3e40"));
            option.Children.Add(divider);

            return option;
        }
    }
}
