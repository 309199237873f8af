/*
 * Builds the list row template for daily allowance entries in code. Each generated ViewCell holds
 * a two-row, two-column grid: the type/location text and the formatted date are stacked on the
 * left, and the currency rate spans both rows on the right. Tapping a row goes to OnCellTapped,
 * and a Delete context action sends the row's bound item to a command on the page element named
 * DailyAllowanceExpenseContentPage.
 */
using System.Diagnostics.CodeAnalysis;
using DALVINOR.MAP.Framework;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    [SuppressMessage("ReSharper", "RedundantBlankLines")]
    public partial class DailyAllowanceExpensePage : BaseCreateEditExpensePage
    {
        private DataTemplate LoadDataTemplate()
        {
            // The factory lambda runs once for each cell the list creates, so every cell gets its
            // own labels, menu item and tap subscription.
            return new DataTemplate(
                () =>
                {
                    var cell = new ViewCell();
                    cell.Tapped += OnCellTapped;

                    var listViewGrid = new Grid
                    {
                        Padding = new OnIdiom<Thickness>
                        {
                            Phone = new Thickness(10, 5),
                            Tablet = new Thickness(15, 5)
                        },
                        ColumnSpacing = new OnIdiom<double>
                        {
                            Phone = 5,
                            Tablet = 15
                        }
                    };

                    // Both rows are "Auto", so each row is only as tall as its label.
                    listViewGrid.RowDefinitions.Add(new RowDefinition
                        {Height = (GridLength) new GridLengthTypeConverter().ConvertFromInvariantString("Auto")});
                    listViewGrid.RowDefinitions.Add(new RowDefinition
                        {Height = (GridLength) new GridLengthTypeConverter().ConvertFromInvariantString("Auto")});
                    // The star column takes the width the rate column leaves over, and the rate
                    // column is sized to its own text.
                    listViewGrid.ColumnDefinitions.Add(new ColumnDefinition
                        {Width = (GridLength) new GridLengthTypeConverter().ConvertFromInvariantString("*")});
                    listViewGrid.ColumnDefinitions.Add(new ColumnDefinition
                        {Width = (GridLength) new GridLengthTypeConverter().ConvertFromInvariantString("Auto")});


                    var typeAndLocationLabel = new Label
                    {
                        Style = (Style) Application.Current.Resources["BaseLabelStyle"],
                        HorizontalOptions = LayoutOptions.Start,
                        InputTransparent = true
                    };
                    var dateLabel = new Label
                    {
                        Style = (Style) Application.Current.Resources["BaseLabelStyle"],
                        HorizontalOptions = LayoutOptions.Start,
                        InputTransparent = true,
                        FontSize = (double) new FontSizeConverter().ConvertFromInvariantString("Micro")
                    };
                    var rateLabel = new Label
                    {
                        VerticalOptions = LayoutOptions.Center,
                        InputTransparent = true,
                    };

                    var statusBehavior = new Helpers.ClaimStatusLabelBehavior();
                    rateLabel.Behaviors.Add(statusBehavior);

                    typeAndLocationLabel.SetBinding(Label.TextProperty, "FormattedTypeLocation");
                    // The date renders as the full month name, the day without padding and a
                    // four-digit year.
                    dateLabel.SetBinding(Label.TextProperty, "Date", stringFormat: "{0:MMMM d, yyyy}");
                    // The "C" format uses the current culture's currency, so a rate of 12.5 shows
                    // as "$12.50" under en-US.
                    rateLabel.SetBinding(Label.TextProperty, "Rate", stringFormat: "{0:C}");

                    var deleteMenuItem = new MenuItem { Text = "Delete", IsDestructive = true };
                    // The cell's binding context is the list item, so the command is reached
                    // through the named page's BindingContext instead.
                    deleteMenuItem.SetBinding(MenuItem.CommandProperty, new Binding(
                            "BindingContext.ExtendedDeleteDateDtoCommand",
                            source: this.FindByName<Element>("DailyAllowanceExpenseContentPage"))
                    );

                    // The "." path passes the whole row item as the command parameter.
                    deleteMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));

                    cell.ContextActions.Add(deleteMenuItem);

                    listViewGrid.Children.Add(typeAndLocationLabel, 0, 0);
                    listViewGrid.Children.Add(dateLabel, 0, 1);
                    // Columns 1 to 2 and rows 0 to 2 put the rate in the right column, spanning
                    // both rows.
                    listViewGrid.Children.Add(rateLabel, 1, 2, 0, 2);

                    cell.View = listViewGrid;

                    return cell;
                });
        }
    }




}
