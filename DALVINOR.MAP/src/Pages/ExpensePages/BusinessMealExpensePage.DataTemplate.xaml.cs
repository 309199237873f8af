/*
 * Gives the attendees list a row template: each row shows its item in the primary text color and
 * offers a destructive Delete context action handled by OnDeleteAttendeeTapped.
 */
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    public partial class BusinessMealExpensePage : BaseCreateEditExpensePage
    {
        private void LoadDataTemplate()
        {
            attendeesList.ItemTemplate = new DataTemplate(() =>
            {
                var textCell = new TextCell();
                // The "." path binds to the item itself, so each row shows that item's text form.
                textCell.SetBinding(TextCell.TextProperty, new Binding("."));
                textCell.SetValue(TextCell.TextColorProperty, ConstantColors.PrimaryTextColor);

                var deleteAction = new MenuItem { Text = "Delete", IsDestructive = true };
                deleteAction.Clicked += OnDeleteAttendeeTapped;
                textCell.ContextActions.Add(deleteAction);
                return textCell;
            });
        }
    }
}
