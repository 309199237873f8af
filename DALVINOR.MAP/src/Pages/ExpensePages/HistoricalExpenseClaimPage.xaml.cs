/*
 * Shows a read-only detail page for one existing expense claim. The constructor fills the header
 * labels from the claim and shows the latest comment when the claim is rejected. It then appends
 * one grid section per non-empty expense category, and each amount button in a section pushes a
 * detail page for that single item. The constructor queues the activity popup, and OnAppearing
 * dismisses it once the storage-write permission check and any refresh finish. _isFresh skips the
 * refresh on the first appearance only.
 */
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Helpers.Controls;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoricalExpenseClaimPage : BaseHistoricalExpensePage
    {
        /// <summary>
        /// True from construction until the first OnAppearing, which skips the refresh because the
        /// constructor has just rendered the passed claim. Every later appearance, such as
        /// returning from a pushed item page, refreshes.
        /// </summary>
        private bool _isFresh;

        public HistoricalExpenseClaimPage(ExpenseClaimDto claim) : base(claim)
        {
            InitializeComponent();

            // Assigned first because both the end of the constructor and OnAppearing use it.
            ActivityPopupItem = ActivityPopup;

            var claimStatusColor = ExpenseHelpers.GetStatusColor(claim.Status);

            // Only this display copy is relabelled. claim.Status still drives the colour and the
            // rejection check, so "CLOSED" shows "Ready To Pay" but keeps the colour
            // GetStatusColor returns for "CLOSED".
            var status = claim.Status;

            if (status.Equals("closed", StringComparison.OrdinalIgnoreCase))
            {
                status = "Ready To Pay";
            }
            else if (status.Equals("pending rejection", StringComparison.OrdinalIgnoreCase))
            {
                status = "Under Review";
            }

            ExpenseClaimNumLabel.Text = $"Claim {claim.ExpenseClaimNumber}";

            PurposeLabel.Text = claim.PurposeOfExpense;

            CommitteeLabel.Text = $"Charged to {claim.CommitteeName}";

            // Only month and day are shown; the year is omitted.
            StartEndDateLabel.Text = $"{claim.PeriodOfExpenseStartDate:MM/dd} - {claim.PeriodOfExpenseEndDate:MM/dd}";

            // Currency format follows the current culture.
            TotalExpenseAmountLabel.Text = $"{claim.TotalExpenseClaimAmount:C}";

            StatusLabel.Text = status;
            TotalExpenseAmountLabel.TextColor = claimStatusColor;
            StatusLabel.TextColor = claimStatusColor;

            // Only the exact "rejected" status shows a comment, not "pending rejection", and only
            // when comments exist.
            if (claim.Status.Equals("rejected", StringComparison.OrdinalIgnoreCase)
                && claim.CommentDtos.IsNotNullOrEmpty())
            {
                // The list is known to be non-empty here, so this picks the comment with the
                // newest CreateDate.
                var latestComment = claim.CommentDtos.OrderByDescending(x => x.CreateDate).FirstOrDefault();

                RejectionLabel.Text = latestComment.Comments;
                RejectionLabel.IsVisible = true;
            }

            FillInExpenseTypeInfo();

            _isFresh = true;
            // Queued on the main thread so it runs after the constructor returns, once the page
            // can present the popup.
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopupItem.ShowIndicatorPopup();
            });
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            var grantedPermission = false;
            try
            {
                // A thrown exception leaves grantedPermission false, so the page is popped just
                // like on a denial.
                grantedPermission = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>();
            }
            catch (Exception)
            {
            }

            if (!grantedPermission)
            {
                // Returning here also skips the popup dismissal below.
                await Navigation.PopAsync();
                return;
            }

            // Refreshes on every appearance except the first.
            if (!_isFresh)
            {
                await ViewModel.RefreshExpenseClaimAsync();
            }
            else
            {
                _isFresh = false;
            }

            // Forces the scroll view to re-measure after a possible refresh.
            RootScrollView.ForceLayout();

            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopupItem.DismissPopup();
            });
        }

        /// <summary>
        /// For each non-empty category, adds an Auto row and places that section in the last row,
        /// index Count - 1. Sections therefore stack below the XAML rows in a fixed order: business
        /// meals, other expenses, then daily allowances. For example, with three existing rows and
        /// only other expenses present, that section lands in row 3. Empty categories add no row.
        /// </summary>
        private void FillInExpenseTypeInfo()
        {
            if (ViewModel.Claim.BusinessMealExpenseDtos.IsNotNullOrEmpty())
            {
                RootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var businessMealStackLayout = CreateExpenseTypeParentStack("Business Meal Expenses");

                for (int i = 0; i < ViewModel.Claim.BusinessMealExpenseDtos.Count; i++)
                {
                    // Copied per iteration because the for-loop variable is shared across
                    // iterations, so a lambda capturing i would see its final value at tap time.
                    // The lambda re-reads the list through ViewModel.Claim when tapped.
                    var index = i;
                    var bmExpense = ViewModel.Claim.BusinessMealExpenseDtos[i];

                    var amountButton = CreateAmountButton(bmExpense.BusinessMealExpenseAmount);

                    amountButton.Command = new Command(async () =>
                    {
                        // The item page takes the claim number plus one expense in the slot for
                        // its type: first business meal, second other, third daily allowance. The
                        // other two slots are null.
                        await Navigation.PushAsync(
                            new HistoricalExpenseTypePage(
                                ViewModel.Claim.ExpenseClaimNumber,
                                ViewModel.Claim.BusinessMealExpenseDtos[index],
                                null,
                                null));
                    });

                    businessMealStackLayout.Children.Add(new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            CreateDateLabel(bmExpense.Date),
                            amountButton
                        }
                    });
                }

                RootGrid.Children.Add(businessMealStackLayout, 0, RootGrid.RowDefinitions.Count - 1);
            }

            if (ViewModel.Claim.OtherExpenseDtos.IsNotNullOrEmpty())
            {
                RootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var otherExpenseStackLayout = CreateExpenseTypeParentStack("Other Expenses");

                for (int i = 0; i < ViewModel.Claim.OtherExpenseDtos.Count; i++)
                {
                    var index = i;
                    var otherExpense = ViewModel.Claim.OtherExpenseDtos[i];

                    var amountButton = CreateAmountButton(otherExpense.OtherExpenseAmount);

                    amountButton.Command = new Command(async () =>
                    {
                        // Same pattern as the business meal button, with the expense in the second
                        // slot.
                        await Navigation.PushAsync(
                            new HistoricalExpenseTypePage(
                                ViewModel.Claim.ExpenseClaimNumber,
                                null,
                                ViewModel.Claim.OtherExpenseDtos[index],
                                null));
                    });

                    otherExpenseStackLayout.Children.Add(new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            CreateDateLabel(otherExpense.StartDate),
                            amountButton
                        }
                    });
                }

                RootGrid.Children.Add(otherExpenseStackLayout, 0, RootGrid.RowDefinitions.Count - 1);
            }

            if (ViewModel.Claim.DailyAllowanceExpenseDtos.IsNotNullOrEmpty())
            {
                RootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var dailyAllowanceStackLayout = CreateExpenseTypeParentStack("Daily Expense Allowances");

                for (int i = 0; i < ViewModel.Claim.DailyAllowanceExpenseDtos.Count; i++)
                {
                    var index = i;
                    var dailyAllowance = ViewModel.Claim.DailyAllowanceExpenseDtos[i];

                    var amountButton = CreateAmountButton(dailyAllowance.ExpenseAmount);

                    amountButton.Command = new Command(async () =>
                    {
                        // Same pattern again, with the expense in the third slot.
                        await Navigation.PushAsync(
                            new HistoricalExpenseTypePage(
                                ViewModel.Claim.ExpenseClaimNumber,
                                null,
                                null,
                                ViewModel.Claim.DailyAllowanceExpenseDtos[index]));
                    });

                    dailyAllowanceStackLayout.Children.Add(new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            CreateLabel(dailyAllowance.ExpenseMonthYear.ToString("MMMM yyyy")),
                            amountButton
                        }
                    });
                }

                RootGrid.Children.Add(dailyAllowanceStackLayout, 0, RootGrid.RowDefinitions.Count - 1);
            }
        }

        /// <summary>
        /// Builds a vertical stack headed by a bold, large label; the callers add the item rows
        /// below it.
        /// </summary>
        private static StackLayout CreateExpenseTypeParentStack(string labelText)
        {
            return new StackLayout
            {
                Children =
                {
                    new ExtendedLabel
                    {
                        Text = labelText,
                        Style = (Style)App.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                        FontAttributes = FontAttributes.Bold,
                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    }
                }
            };
        }

        /// <summary>
        /// The trailing "&gt;" marks the amount as tappable. Text is medium on phones and large
        /// otherwise.
        /// </summary>
        private static Button CreateAmountButton(decimal amount)
        {
            return new Button
            {
                Style = (Style)App.Current.Resources["BaseButtonStyle"],
                Text = $"{amount:C} >",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontSize = Device.GetNamedSize(App.IsPhone ? NamedSize.Medium : NamedSize.Large, typeof(Label))
            };
        }

        private static Label CreateDateLabel(DateTime date)
        {
            // Shows the abbreviated weekday followed by month/day.
            return CreateLabel($"{date:ddd MM/dd}");
        }

        /// <summary>
        /// StartAndExpand keeps this label on the left while the amount button's EndAndExpand
        /// pushes it to the right of the row.
        /// </summary>
        private static Label CreateLabel(string value)
        {
            return new Label
            {
                Style = (Style)App.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                Text = value,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
        }
    }
}
