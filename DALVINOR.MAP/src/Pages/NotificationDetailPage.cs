/*
 * Builds, in code, the list cell that shows one hyperlink on the notification detail page: a
 * framed horizontal row holding an icon and a label bound to the item's display text.
 * CreateHyperlinkTemplate gives a DataTemplate a HyperlinkTemplate seeded with the page, and the
 * DataTemplate calls LoadDataTemplate for each cell. Each cell looks up the element named
 * "NotificationDetail" through the name scopes of the stored parent values and binds its tap
 * command to that element's FollowHyperLink, passing the item's href. Three data triggers recolour
 * the frame, icon and label when the ancestor view model's SubCategory is "InboxWelcomeMessage".
 */
using DALVINOR.MAP.Data.ViewModels;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DALVINOR.MAP.Pages;

public partial class NotificationDetailPage : ContentPage
{
    private DataTemplate CreateHyperlinkTemplate ()
    {
        // The page is stored as the only parent value so each cell can later resolve named
        // elements from its name scope; LoadDataTemplate is passed as a factory here, not called.
        return new DataTemplate (new HyperlinkTemplate { parentValues = new object [] { this } }.LoadDataTemplate);
    }

    private sealed partial class HyperlinkTemplate
    {
        /// <summary>
        /// Searched in order by LoadDataTemplate; the first entry whose name scope finds
        /// NotificationDetail wins.
        /// </summary>
        internal object [] parentValues;

        internal object LoadDataTemplate ()
        {
            var frame = new Frame {
                BorderColor = Color.CornflowerBlue,
                Padding = new Thickness (10, 0),
                HasShadow = false,
                Margin = new Thickness (0, 10)
            };
            // AliceBlue applies in the light theme and the hex colour in the dark theme.
            frame.SetAppThemeColor (VisualElement.BackgroundColorProperty, Color.AliceBlue, Color.FromHex ("#251f2d"));
            frame.HeightRequest = 30d;

            // Stays null if no parent value has a name scope holding that name, and the command
            // binding is then given a null source.
            object notificationDetail = null;
            foreach (var parentValue in parentValues) {
                if (parentValue is BindableObject bindable
                    && NameScope.GetNameScope (bindable) is INameScope scope
                    && (notificationDetail = scope.FindByName ("NotificationDetail")) != null)
                    break;
            }
            // Going through the named element's BindingContext takes the command from the page's
            // view model, not from the hyperlink item that the cell is bound to.
            frame.SetBinding (TouchEffect.CommandProperty,
             new Binding ("BindingContext.FollowHyperLink", source: notificationDetail));
            // Has no explicit source, so it reads href from the cell's own binding context, the
            // hyperlink item.
            frame.SetBinding (TouchEffect.CommandParameterProperty, new Binding ("href"));

            // FindAncestorBindingContext climbs to the first ancestor whose BindingContext is a
            // NotificationDetailViewModel; the icon and label triggers repeat the same lookup.
            var frameTrigger = new DataTrigger (typeof (Frame)) {
                Binding = new Binding ("SubCategory", source: new RelativeBindingSource (RelativeBindingSourceMode.FindAncestorBindingContext, typeof (NotificationDetailViewModel))),
                Value = "InboxWelcomeMessage"
            };
            frameTrigger.Setters.Add (new Setter { Property = Frame.BorderColorProperty, Value = Color.FromHex ("#428ACA") });
            frameTrigger.Setters.Add (new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex ("#428ACA") });
            frameTrigger.Setters.Add (new Setter { Property = Frame.CornerRadiusProperty, Value = 15f });
            frame.Triggers.Add (frameTrigger);

            var stack = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };

            var urlIcon = new Image {
                HeightRequest = 22d,
                Source = new FontImageSource {
                    FontFamily = "RoundMaterial",
                    Color = Color.CornflowerBlue,
                    Glyph = "\ue157"
                }
            };
            var iconTrigger = new DataTrigger (typeof (Image)) {
                Binding = new Binding ("SubCategory", source: new RelativeBindingSource (RelativeBindingSourceMode.FindAncestorBindingContext, typeof (NotificationDetailViewModel))),
                Value = "InboxWelcomeMessage"
            };
            // The icon's colour is set through the tint effect's attached property, so the trigger
            // switches that property to white to stand out on the filled blue frame.
            iconTrigger.Setters.Add (new Setter { Property = IconTintColorEffect.TintColorProperty, Value = Color.White });
            urlIcon.Triggers.Add (iconTrigger);
            stack.Children.Add (urlIcon);

            var label = new Label ();
            label.SetBinding (Label.TextProperty, new Binding ("display"));
            label.TextColor = Color.CornflowerBlue;
            label.VerticalOptions = LayoutOptions.Center;
            label.VerticalTextAlignment = TextAlignment.Center;
            // Font size follows the ancestor view model's theme manager, so it can change while
            // the label keeps its fixed colour.
            label.SetBinding (Label.FontSizeProperty,
             new Binding ("ThemeManager.Fontsizes.DetailViewHyperlinkFontSize", source: new RelativeBindingSource (RelativeBindingSourceMode.FindAncestorBindingContext, typeof (NotificationDetailViewModel))));
            var labelTrigger = new DataTrigger (typeof (Label)) {
                Binding = new Binding ("SubCategory", source: new RelativeBindingSource (RelativeBindingSourceMode.FindAncestorBindingContext, typeof (NotificationDetailViewModel))),
                Value = "InboxWelcomeMessage"
            };
            labelTrigger.Setters.Add (new Setter { Property = Label.TextColorProperty, Value = Color.White });
            label.Triggers.Add (labelTrigger);
            stack.Children.Add (label);

            frame.Content = stack;
            return new ViewCell { View = frame };
        }
    }

    private sealed partial class ContentTemplate
    {
        internal object [] parentValues;
        internal NotificationDetailPage root;
    }
}
