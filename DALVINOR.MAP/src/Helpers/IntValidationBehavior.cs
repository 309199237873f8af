using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers
{
    /// <summary>
    /// Reverts an Entry to its previous text when new non-blank text does not parse as an int, such
    /// as "12a" or a value past int.MaxValue. Blank text is left alone. The handler is hooked and
    /// unhooked with the behavior.
    /// </summary>
    public class IntValidationBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        private static void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            if (!string.IsNullOrWhiteSpace(args.NewTextValue))
            {
                // The default integer style of int.TryParse allows a leading sign and surrounding
                // white space, so "-5" is kept.
                var isValid = int.TryParse(args.NewTextValue, out _);
                ((Entry)sender).Text = isValid ? args.NewTextValue : args.OldTextValue;
            }
        }
    }
}
