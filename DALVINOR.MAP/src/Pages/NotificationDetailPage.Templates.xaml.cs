/*
 * Builds the list-cell templates for the notification detail page. Each template wraps labels
 * bound to one content item's fields in a ViewCell. Text colour follows the app's light or dark
 * theme, and font size is read from the page's NotificationDetailViewModel rather than from the
 * item.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DALVINOR.MAP.Data.ViewModels;

namespace DALVINOR.MAP.Pages
{
    public partial class NotificationDetailPage : ContentPage
    {
        public NotificationDetailPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Inside a cell the BindingContext is the item, not the page model. This source walks up
        /// the visual tree to the first ancestor whose BindingContext is a
        /// NotificationDetailViewModel and resolves the path there.
        /// </summary>
        private static Binding CreateViewModelBinding(string path)
        {
            return new Binding(path, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NotificationDetailViewModel)));
        }

        private DataTemplate CreateLabelTemplate()
        {
            // The factory runs once per created cell, so every cell gets its own label and
            // bindings.
            return new DataTemplate(() =>
            {
                var label = new Label();
                label.SetBinding(Label.TextProperty, "display");
                label.TextDecorations = TextDecorations.None;
                label.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                label.SetBinding(Label.FontSizeProperty, CreateViewModelBinding("ThemeManager.Fontsizes.DetailViewLabelFontSize"));
                return new ViewCell { View = label };
            });
        }

        private DataTemplate CreateParagraphTemplate()
        {
            return new DataTemplate(() =>
            {
                // Thickness(0, 5) means no horizontal margin and 5 units above and below, which
                // spaces consecutive paragraphs apart.
                var label = new Label { Margin = new Thickness(0, 5) };
                label.SetBinding(Label.TextProperty, "display");
                label.TextDecorations = TextDecorations.None;
                label.LineBreakMode = LineBreakMode.WordWrap;
                label.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                label.SetBinding(Label.FontSizeProperty, CreateViewModelBinding("ThemeManager.Fontsizes.DetailViewParagraphFontSize"));

                // While the item's format.IsBold matches the trigger value, both setters below
                // apply together. When it stops matching, the label reverts to its normal
                // attributes and font family.
                var boldTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("format.IsBold"),
                    Value = "True"
                };
                boldTrigger.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
                boldTrigger.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = "Arial" });
                label.Triggers.Add(boldTrigger);

                return new ViewCell { View = label };
            });
        }

        private DataTemplate CreateInfoHighlightTemplate()
        {
            return new DataTemplate(() =>
            {
                // The title is always bold, unlike paragraphs, which only become bold through a
                // trigger.
                var title = new Label { FontAttributes = FontAttributes.Bold };
                title.SetBinding(Label.TextProperty, "optionalTitle");
                title.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                title.SetBinding(Label.FontSizeProperty, CreateViewModelBinding("ThemeManager.Fontsizes.DetailViewTitleFontSize"));

                var text = new Label { LineBreakMode = LineBreakMode.WordWrap };
                text.SetBinding(Label.TextProperty, "optionalText");
                text.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
                text.SetBinding(Label.FontSizeProperty, CreateViewModelBinding("ThemeManager.Fontsizes.DetailViewParagraphFontSize"));

                // level keeps the original note, caution or warning type.
                var frame = new Frame { Padding = new Thickness(10), Margin = new Thickness(0, 5), HasShadow = false, BorderColor = Color.SteelBlue };
                // SteelBlue is the fallback border colour. "caution" switches it to orange and
                // "warning" to red. Any other level, including a missing one, keeps SteelBlue.
                frame.Triggers.Add(new DataTrigger(typeof(Frame)) { Binding = new Binding("level"), Value = "caution", Setters = { new Setter { Property = Frame.BorderColorProperty, Value = Color.Orange } } });
                frame.Triggers.Add(new DataTrigger(typeof(Frame)) { Binding = new Binding("level"), Value = "warning", Setters = { new Setter { Property = Frame.BorderColorProperty, Value = Color.Red } } });
                // The title sits above the text, both inside the bordered frame.
                frame.Content = new StackLayout { Children = { title, text } };
                return new ViewCell { View = frame };
            });
        }
    }
}
