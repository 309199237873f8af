using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Pages.ExpensePages;
using DALVINOR.MAP.Server;
using DALVINOR.MAP.StandInDevice;
using Xamarin.Forms;
using Xunit;

namespace DALVINOR.MAP.Tests
{
    /// <summary>
    /// Expense follow-ups on the signed-in device: a historical claim searched again, its receipt
    /// downloaded and opened, updated and cleared; a rejected claim read and deleted.
    /// </summary>
    [Collection("Device")]
    public class ExpenseFollowUpJobTests
    {
        private readonly SignedInDevice _device;

        public ExpenseFollowUpJobTests(SignedInDevice device)
        {
            _device = device;
        }

        [Fact]
        public void A_historical_claim_is_searched_again_its_receipt_downloaded_and_opened_then_updated_and_cleared()
        {
            _device.OnDashboard();
            // A claim the services hold for the member, its hotel expense with one receipt (a PNG, as the app sends it: its base64 has a '/').
            var receipt = Convert.ToBase64String(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0xFF, 0xFF, 0xFF });
            var claim = new JsonObject
            {
                ["Guid"] = Guid.NewGuid().ToString(), ["EmployeeId"] = "123456", ["ExpenseClaimNumber"] = "EC-9001", ["Status"] = "Submitted",
                ["PurposeOfExpense"] = "Crew hotel review", ["CommitteeName"] = "Hotel Committee", ["RowVersion"] = "AQID",
                ["PeriodOfExpenseStartDate"] = DateTime.Today.AddDays(-5), ["PeriodOfExpenseEndDate"] = DateTime.Today.AddDays(-4),
                ["DateSubmitted"] = DateTime.UtcNow.ToString("o"), ["TotalOtherAmount"] = 80m, ["TotalExpenseClaimAmount"] = 80m,
                ["Comments"] = new JsonArray(), ["BusinessMealExpenses"] = new JsonArray(), ["DailyAllowanceExpenses"] = new JsonArray(),
                ["OtherExpenses"] = new JsonArray(new JsonObject
                {
                    ["ServiceId"] = 9001, ["EmployeeId"] = "123456", ["OtherExpenseTypeCode"] = "62020", ["Type"] = "Hotel", ["OtherExpenseAmount"] = 80m,
                    ["StartDate"] = DateTime.Today.AddDays(-5), ["EndDate"] = DateTime.Today.AddDays(-5), ["ReceiptUris"] = receipt,
                }),
            };
            var ledger = ExpenseRoutes.Ledgers.GetOrAdd("123456", _ => new ExpenseRoutes.Ledger());
            lock (ledger)
                ledger.Claims.Add(claim);

            _device.Do(() => App.AppNavPage.PushAsync(new ExpenseDashboard()));
            _device.Do(() => Commands.Tap("Historical Expense"));
            _device.Do(() => Commands.Type("Latest Number of Claims", "5"));
            _device.Do(() => Commands.Tap("Search #2"));
            // A second latest-N search clears the claims found by the first, their receipts not downloaded yet.
            _device.Do(() => Commands.Tap("Search #2"));
            foreach (var step in new[] { "Crew hotel review", "$80.00", "camera.png" })
                _device.Do(() => Commands.Tap(step));
            Assert.Equal("Receipt Download", _device.Answer().Title);
            Assert.Equal("SUCCESS", _device.Answer().Title);

            // The tile now shows the receipt kept on the phone; a tap on it offers the image viewer.
            const string file = "ExpenseReceipt_EC-9001_OtherExpense_9001_0.jpg";
            var kept = DependencyService.Get<IFileHelper>().ExternalDocumentStoragePathToFile(file);
            Assert.Equal(Convert.FromBase64String(receipt), File.ReadAllBytes(kept));
            _device.Do(() => Commands.Tap(file));
            _device.Do(() => Commands.Answer(_device.Screen, "Open in Image Viewer"));
            Assert.Contains("  label: Other Expense Receipt", Screen.Draw().Lines);

            // The services change the claim; the dashboard's Update All lists it as it is now, and Clear All takes it and its receipt away.
            for (var i = 0; i < 3 && !(Screen.Top is HistoricalExpenseDashboard); i++)
                _device.Do(() => Phone.Back());
            Assert.IsType<HistoricalExpenseDashboard>(Screen.Top);
            lock (ledger)
                (claim["PurposeOfExpense"], claim["RowVersion"]) = ("Crew hotel review, approved", "BAUG");
            _device.Do(() => Commands.Tap("Settings"));
            _device.Do(() => Commands.Answer(_device.Screen, "Update All"));
            Assert.Equal("SUCCESS", _device.Answer().Title);
            Assert.Contains(Screen.Draw().Lines, l => l.StartsWith("  row: Crew hotel review, approved"));
            _device.Do(() => Commands.Tap("Settings"));
            _device.Do(() => Commands.Answer(_device.Screen, "Clear All"));
            Assert.DoesNotContain(Screen.Draw().Lines, l => l.Contains("Crew hotel review") || l.Contains("(busy…)"));
            Assert.False(File.Exists(kept));
            _device.Do(() => App.AppNavPage.PopToRootAsync());
        }

        [Fact]
        public void A_deleted_rejected_claim_is_marked_deleted_on_the_server_and_removed_from_the_device()
        {
            _device.OnDashboard();
            var rejected = new RejectClaimDto { EmployeeId = "123456", ExpenseClaimNum = "EC-4711", Amount = 35m, StartDate = DateTime.Today, ReasonForRejection = "Over the cap", ServiceId = 4711 };
            var stored = new TaskCompletionSource<bool>();
            _device.Do(async () => { await App.RejectedClaimExpenseRepo.InsertAsync(rejected); stored.SetResult(true); });
            Assert.True(stored.Task.Wait(TimeSpan.FromSeconds(30)));
            var onServer = new JsonObject { ["ServiceId"] = 4711, ["ExpenseClaimNum"] = "EC-4711", ["ClientDeleted"] = false };
            var ledger = ExpenseRoutes.Ledgers.GetOrAdd("123456", _ => new ExpenseRoutes.Ledger());
            lock (ledger)
                ledger.RejectClaims.Add(onServer);

            _device.Do(() => App.AppNavPage.PushAsync(new RejectClaimsPage(rejected)));
            _device.Do(() => Commands.Tap("Delete"));

            Assert.IsNotType<RejectClaimsPage>(Screen.Top);
            Assert.True((bool)onServer["ClientDeleted"]);
            Assert.DoesNotContain(App.RejectedClaimExpenseRepo.AllAsync().Result, c => c.ServiceId == 4711);
        }

        [Fact]
        public void Rejected_items_the_services_no_longer_hold_leave_the_device_without_an_alert()
        {
            _device.OnDashboard();
            var stale = new RejectItemDto { EmployeeId = "123456", ExpenseClaimNum = "EC-4713", Amount = 12m, StartDate = DateTime.Today, ReasonForRejection = "No receipt", ServiceId = 4713 };
            SharedDevice.OnDevice(() => App.RejectedItemClaimRepo.InsertAsync(stale));
            App.RejectedItemsRefreshTimeStamp = DateTime.MinValue;

            var dashboard = new ExpenseDashboardViewModel();
            _device.Do(() => dashboard.RefreshCollectionAsync(ExpenseDashboardViewModel.ExpenseClaimTypes.RejectedExpenseItems));

            Assert.Empty(_device.Screen.PageAlerts);
            Assert.Empty(dashboard.ExpenseDashItems);
            Assert.DoesNotContain(App.RejectedItemClaimRepo.AllAsync().Result, i => i.ServiceId == 4713);
        }

        [Fact]
        public void A_deleted_amount_edit_item_is_marked_deleted_on_the_server_and_removed_from_the_device()
        {
            _device.OnDashboard();
            var edit = new AmountEditItemDto { EmployeeId = "123456", OldAmount = 40m, NewAmount = 35m, StartDate = DateTime.Today, ServiceId = 4712 };
            var stored = new TaskCompletionSource<bool>();
            _device.Do(async () => { await App.AmountEditItemClaimRepo.InsertAsync(edit); stored.SetResult(true); });
            Assert.True(stored.Task.Wait(TimeSpan.FromSeconds(30)));
            var onServer = new JsonObject { ["ServiceId"] = 4712, ["ClientDeleted"] = false };
            var ledger = ExpenseRoutes.Ledgers.GetOrAdd("123456", _ => new ExpenseRoutes.Ledger());
            lock (ledger)
                ledger.AmountEditItems.Add(onServer);

            _device.Do(() => App.AppNavPage.PushAsync(new AmountEditItemsPage(edit)));
            _device.Do(() => Commands.Tap("Delete"));

            Assert.IsNotType<AmountEditItemsPage>(Screen.Top);
            Assert.True((bool)onServer["ClientDeleted"]);
            Assert.DoesNotContain(App.AmountEditItemClaimRepo.AllAsync().Result, i => i.ServiceId == 4712);
        }
    }
}
