using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Pages.ExpensePages;
using DALVINOR.MAP.Server;
using DALVINOR.MAP.StandInDevice;
using Xunit;

namespace DALVINOR.MAP.Tests
{
    /// <summary>
    /// Expense follow-ups on the signed-in device: a rejected claim read and deleted.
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
    }
}
