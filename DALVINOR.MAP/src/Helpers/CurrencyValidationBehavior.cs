/*
 * Keeps an Entry's text to a currency amount. Empty text is replaced with "$" and a lone "$" is
 * kept. Text that parses as a currency decimal is kept but cut to two decimal places. Anything
 * else reverts to the previous text. The handler is hooked and unhooked along with the behavior.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers
{
    public class CurrencyValidationBehavior : Behavior<Entry>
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
            // Setting Text raises TextChanged again. The "$" written here then reaches the next
            // branch, which assigns the same value back.
            if (string.IsNullOrEmpty(args.NewTextValue))
            {
                ((Entry) sender).Text = "$";
            }
            else if (args.NewTextValue == "$")
            {
                ((Entry) sender).Text = args.NewTextValue;
            }
            else
            {
                // Uses NumberStyles.Currency with a null provider, so the current culture decides
                // which symbols, separators and signs are accepted.
                var isValid = decimal.TryParse(args.NewTextValue, NumberStyles.Currency, null, out _);

                if (isValid)
                {
                    // Cuts rather than rounds. For example, "12.345" has the tail ".345" of length
                    // 4, which is more than 3, so the text becomes "12.34". "12.3" has a tail of
                    // length 2 and is kept.
                    if (args.NewTextValue.Contains(".") && args.NewTextValue.Substring(args.NewTextValue.IndexOf('.')).Length > 3)
                    {
                        ((Entry)sender).Text = args.NewTextValue.Substring(0, args.NewTextValue.IndexOf('.') + 3);
                    }
                    else
                    {
                        ((Entry)sender).Text = args.NewTextValue;
                    }
                }
                else
                {
                    ((Entry)sender).Text = args.OldTextValue;
                }
            }
        }
    }
}
