// Stand-in for the MdView package's MdView: a view that shows its Markdown. Markdig turns the markdown
// into plain text, which one label shows.
using Xamarin.Forms;

namespace MdView
{
    public class MdView : ContentView
    {
        public static readonly BindableProperty MarkdownProperty =
            BindableProperty.Create(nameof(Markdown), typeof(string), typeof(MdView), null,
                propertyChanged: (b, o, n) => ((MdView)b).label.Text = ToText((string)n));

        readonly Label label = new Label();

        public MdView()
        {
            Content = label;
        }

        public string Markdown
        {
            get => (string)GetValue(MarkdownProperty);
            set => SetValue(MarkdownProperty, value);
        }

        static string ToText(string markdown) =>
            string.IsNullOrEmpty(markdown) ? markdown : Markdig.Markdown.ToPlainText(markdown).TrimEnd();
    }
}
