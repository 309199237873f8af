/*
 * Rewrites a label's own text into a display status and colors it each time the label's binding
 * context changes. The handler is hooked on attach and unhooked on detach. "closed" becomes "Ready
 * To Pay" and "pending rejection" becomes "Under Review", in any letter case. Null or empty text
 * becomes an empty string, and any other text is kept as it is.
 */
using System;
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers
{
    public class ClaimStatusLabelBehavior : Behavior<Label>
    {
        protected override void OnAttachedTo(Label label)
        {
            label.BindingContextChanged += OnBindingContextChanged;
            base.OnAttachedTo(label);
        }

        protected override void OnDetachingFrom(Label label)
        {
            label.BindingContextChanged -= OnBindingContextChanged;
            base.OnDetachingFrom(label);
        }

        private static void OnBindingContextChanged(object sender, EventArgs eventArgs)
        {
            var label = (Label)sender;

            // The source is whatever text the label holds when the event fires, not a value read
            // from the binding context.
            var status = label.Text;
            if (string.IsNullOrEmpty(status))
            {
                status = "";
            }
            else if(status.Equals("closed", StringComparison.OrdinalIgnoreCase))
            {
                status = "Ready To Pay";
            }
            else if (status.Equals("pending rejection", StringComparison.OrdinalIgnoreCase))
            {
                status = "Under Review";
            }
            // Both the text and the color are assigned inside a call posted to the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                label.Text = status;
                // The color comes from the rewritten text. For example, "Ready To Pay" is
                // normalized to "readytopay" in GetStatusColor, which returns LightSuccessColor.
                label.TextColor = ExpenseHelpers.GetStatusColor(label.Text);
            });
        }
    }
}
