/*
 * Builds one square dashboard tile from a DashBoardSquare: its icon sits above its name in a
 * single-column grid. Tapping anywhere on the grid creates a new page of the square's NavigateType
 * and pushes it onto this view's navigation stack.
 */
using DALVINOR.MAP.Pages.ExpensePages;
using DALVINOR.MAP.Data.Models;
using System;
using Xamarin.Forms;

namespace DALVINOR.MAP.Views
{
    public class DashboardWidgetView : ContentView
    {
        public DashboardWidgetView(DashBoardSquare square)
        {
            // The ID is built from the square's name as it stands, spaces included, so "DEA Claim"
            // gives "ExpenseDashboardDEA ClaimDashboardWidgetView".
            AutomationId = $"ExpenseDashboard{square.Name}DashboardWidgetView";
            // The star row gives the icon all height left over after the auto row has sized itself
            // to the label's wrapped text.
            Grid grid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition{Height = GridLength.Star},
                    new RowDefinition{Height = GridLength.Auto},
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star},
                },
                RowSpacing = 0,
                Padding = 0,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Fill,
            };


            // InputTransparent lets a tap on the icon fall through to the grid's tap recognizer.
            Image title = new Image
            {
                Source = ImageSource.FromFile(square.IconImage),
                InputTransparent = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                IsOpaque = true
            };

            Label label = new Label
            {
                Text = square.Name,
                TextColor = (square.Name == "Expense Claim" || square.Name == "DEA Claim") ? ConstantColors.DalvinorBlueColor : ConstantColors.DalvinorNeutralTextColor,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                InputTransparent = true,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                LineBreakMode = LineBreakMode.WordWrap,
            };

            // Each tap creates a fresh page instance, so no page state carries over between
            // visits.
            grid.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                AutomationId = $"ExpenseDashboard{square.Name}DashboardWidgetViewGestureRecognizer",
                Command = new Command(async () =>
                {
                    // DailyAllowanceExpensePage is created through a constructor that takes one
                    // argument, passed as true; every other type is created through its
                    // parameterless constructor.
                    if (square.NavigateType == typeof(DailyAllowanceExpensePage))
                    {
                        await Navigation.PushAsync(Activator.CreateInstance(square.NavigateType, new object[] { true }) as Page);
                    } 
                    else
                    {
                        await Navigation.PushAsync(Activator.CreateInstance(square.NavigateType) as Page);
                    }
                })
            });

            grid.Children.Add(title, 0, 0);
            grid.Children.Add(label, 0, 1);

            Content = grid;
        }
    }
}
