using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using DALVINOR.MAP.Pages.ExpensePages;
using DALVINOR.MAP.StandInDevice;
using Xamarin.Forms;
using Xunit;

namespace DALVINOR.MAP.Tests
{
    /// <summary>
    /// Daily expense allowance on the signed-in device: a date picked on the calendar of a claim's DEA page
    /// and saved, and the monthly day limit from the expense dynamic properties.
    /// </summary>
    [Collection("Device")]
    public class DailyAllowanceJobTests
    {
        private readonly SignedInDevice _device;

        public DailyAllowanceJobTests(SignedInDevice device)
        {
            _device = device;
        }

        [Fact]
        public void A_date_added_on_the_allowance_page_is_saved_and_listed_on_the_claim()
        {
            _device.OnDashboard();
            var claimId = SharedDevice.OnDevice(async () =>
            {
                var claim = new ExpenseClaimViewModel
                {
                    Purpose = "Scheduling committee",
                    PeriodOfExpenseStartDate = DateTime.Today.AddDays(-1),
                    PeriodOfExpenseEndDate = DateTime.Today,
                    SelectedCostCenterNodeId = "135",
                    SelectedCommitteeName = "Scheduling Committee"
                };
                await claim.SaveExpenseClaimAsync();
                return claim.ExpenseClaimId;
            });

            _device.Do(() => App.AppNavPage.PushAsync(new DailyAllowanceExpensePage(claimId, DateTime.Today, null, false)));
            var page = Assert.IsType<DailyAllowanceExpensePage>(Screen.Top);
            // Today's day on the calendar: the days of the months around it are hidden.
            _device.Do(() => Screen.Views(Screen.Views(page).OfType<Views.CalendarView>().Single())
                .OfType<Button>().Single(b => b.Text == DateTime.Today.Day.ToString()).SendClicked());
            // The date modal: Local is the default location; its Save keeps the date on the page.
            _device.Do(() => Screen.Views(page).OfType<Button>().First(b => b.Text == "Save").SendClicked());
            Assert.Equal($"Total: {35m:C}", Screen.Views(page).OfType<Label>().Select(l => l.Text).Single(t => t?.StartsWith("Total") == true));
            _device.Do(() => Commands.Tap("Save"));
            Assert.IsNotType<DailyAllowanceExpensePage>(Screen.Top);

            var listed = SharedDevice.OnDevice(async () =>
            {
                var claim = new ExpenseClaimViewModel((await App.ExpenseClaimRepo.GetAsync(claimId)));
                await claim.RefreshObjectCollectionsAsync(false);
                return claim.DailyAllowanceExpenses.ToList();
            });
            var expense = Assert.Single(listed);
            Assert.Equal(35m, expense.ExpenseAmount);
            Assert.Contains(DateTime.Today.ToString("yyyy-MM-dd"), expense.SerializedSelectedDateDtos);
        }

        [Fact]
        public void A_new_date_past_the_monthly_day_limit_is_refused()
        {
            _device.OnDashboard();
            var limit = App.GetEffectiveDynamicPropertySet(DateTime.Today).DeaNormalMonthlyLimit;
            DailyAllowanceExpenseViewModel vm = null;
            Task<bool> accepted = null;
            _device.Do(() =>
            {
                vm = new DailyAllowanceExpenseViewModel(0, DateTime.Today, false);
                vm.ProcessedDates = new ObservableCollection<DailyAllowanceExpenseDateDto>(
                    Enumerable.Range(0, limit).Select(i => new DailyAllowanceExpenseDateDto(DateTime.Today.AddYears(-1).AddDays(i))));
                accepted = vm.ValidateDateSelectionAsync(DateTime.Today);
            });

            Assert.Equal($"You can only claim {limit} days per month.", _device.Answer().Message);
            Assert.True(accepted.Wait(TimeSpan.FromSeconds(10)));
            Assert.False(accepted.Result);
        }
    }
}
