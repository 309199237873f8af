using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers
{
    public class MaxLengthValidator : Behavior<Editor>
    {
        public static readonly BindableProperty MaxLengthProperty =
            BindableProperty.Create("MaxLength", typeof(int), typeof(MaxLengthValidator), 0);

        public int MaxLength
        {
            get => (int)GetValue(MaxLengthProperty);
            set => SetValue(MaxLengthProperty, value);
        }

        public static readonly BindableProperty MaxLengthLabelProperty =
            BindableProperty.Create("MaxLengthLabel", typeof(Label), typeof(MaxLengthValidator), null);

        public Label MaxLengthLabel
        {
            get => (Label)GetValue(MaxLengthLabelProperty);
            set => SetValue(MaxLengthLabelProperty, value);
        }

        protected override void OnAttachedTo(Editor bindable)
        {
            bindable.TextChanged += TextChangedHandle;
        }
        protected override void OnDetachingFrom(Editor bindable)
        {
            bindable.TextChanged -= TextChangedHandle;
        }

        private void TextChangedHandle(object sender, TextChangedEventArgs e)
        {
            if (sender == null) return;

            var entry = (Editor) sender;

            if (MaxLengthLabel != null)
            {
                MaxLengthLabel.Text = entry.Text.Length + " / " + MaxLength;
            }

            if (e.NewTextValue.Length > 0 && e.NewTextValue.Length > MaxLength)
            {
                entry.Text = e.NewTextValue.Substring(0, MaxLength);
            }
        }
    }
}
