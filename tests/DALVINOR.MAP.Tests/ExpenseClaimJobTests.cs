using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using DALVINOR.MAP.Pages.ExpensePages;
using DALVINOR.MAP.Server;
using DALVINOR.MAP.StandInDevice;
using Xamarin.Essentials;
using Xunit;

namespace DALVINOR.MAP.Tests
{
    /// <summary>
    /// Expense claims on the signed-in device: the expense profile from the member's user info, and a
    /// claim with one expense submitted to the stand-in expense services, and one queued offline that an out-of-date app keeps back.
    /// </summary>
    [Collection("Device")]
    public class ExpenseClaimJobTests
    {
        private readonly SignedInDevice _device;

        public ExpenseClaimJobTests(SignedInDevice device)
        {
            _device = device;
        }

        [Fact]
        public void A_claim_started_from_the_expense_dashboard_s_header_is_saved_and_listed_there()
        {
            _device.OnDashboard();
            _device.Do(() => App.AppNavPage.PushAsync(new ExpenseDashboard()));
            _device.Do(() => Commands.Tap("Expense Claim"));
            Assert.IsType<ExpenseClaimPage>(Screen.Top);
            foreach (var step in new[] { "Cost Center", "Hotel Committee", "Period Start", "1", "Period End", "1" })
                _device.Do(() => Commands.Tap(step));
            _device.Do(() => Commands.Type("Purpose", "Layover hotel walk-through"));
            _device.Do(() => Commands.Tap("Save"));
            _device.Do(() => Phone.Back());

            Assert.IsType<ExpenseDashboard>(Screen.Top);
            var row = Assert.Single(Screen.Draw().Lines, l => l.Contains("Layover hotel walk-through"));
            Assert.StartsWith("  row: Layover hotel walk-through", row);
            var saved = SharedDevice.OnDevice(async () => (await App.ExpenseClaimRepo.AllAsync()).Single(c => c.PurposeOfExpense == "Layover hotel walk-through"));
            Assert.Equal("Hotel Committee", saved.CommitteeName);
        }

        [Fact]
        public void A_claim_with_one_expense_is_submitted_to_the_expense_services()
        {
            _device.OnDashboard();
            // The expense profile page offers the member's user info, saved, then goes on to the signature.
            _device.Do(() => App.AppNavPage.PushAsync(new ExpenseProfileSettingsPage()));
            Assert.Equal("ALERT", _device.Answer().Title);
            _device.Do(() => Commands.Tap("Save"));
            Assert.IsType<ExpenseSignaturePage>(Screen.Top);
            var profile = SharedDevice.OnDevice(async () => (await App.ExpenseProfileRepo.AllAsync()).Single());
            Assert.Equal(("Carter", "12 Main St Apt 4", "75201"), (profile.LastName, profile.Address, profile.ZipCode));
            _device.Do(() => App.AppNavPage.PopToRootAsync());

            var submitted = SharedDevice.OnDevice(async () =>
            {
                new ExpenseSignatureViewModel { SignatureBytes = new byte[] { 0x89, 0x50, 0x4E, 0x47 } }.SaveSignatureImageAsync();
                var claim = new ExpenseClaimViewModel
                {
                    Purpose = "Hotel committee meeting",
                    PeriodOfExpenseStartDate = DateTime.Today.AddDays(-3),
                    PeriodOfExpenseEndDate = DateTime.Today.AddDays(-2),
                    SelectedCostCenterNodeId = "135",
                    SelectedCommitteeName = "Hotel Committee",
                    Profile = profile
                };
                await claim.SaveExpenseClaimAsync();
                await App.OtherExpenseRepo.InsertAsync(new OtherExpenseDto
                {
                    ExpenseClaimId = claim.ExpenseClaimId, OtherExpenseTypeCode = "62020", Type = "Hotel",
                    StartDate = DateTime.Today.AddDays(-3), EndDate = DateTime.Today.AddDays(-3), OtherExpenseAmount = 120.50m
                });
                await claim.RefreshObjectCollectionsAsync(true);
                await claim.SaveExpenseClaimAsync();
                return await claim.SubmitExpenseClaimAsync() ? claim : null;
            });

            Assert.NotNull(submitted);
            var stored = ExpenseRoutes.Ledgers["123456"].Claims.Single(c => (string)c["Guid"] == submitted.Guid.ToString());
            Assert.Equal(("Hotel committee meeting", "Carter", "Submitted"), ((string)stored["PurposeOfExpense"], (string)stored["LastName"], (string)stored["Status"]));
            var expense = Assert.Single(stored["OtherExpenses"].AsArray());
            Assert.Equal(120.50m, (decimal)expense["OtherExpenseAmount"]);
            Assert.Equal(120.50m, (decimal)stored["TotalExpenseClaimAmount"]);

            // The historical claims take it back from the services, the second time as an update.
            var historical = new HistoricalExpenseDashboardViewModel();
            var latest = new ExpenseCriteria { AmountToPull = 10 };
            Assert.True(SharedDevice.OnDevice(() => historical.GetRemoteExpenseClaimsAsync(latest)));
            Assert.True(SharedDevice.OnDevice(() => historical.GetRemoteExpenseClaimsAsync(latest)));
            _device.Do(() => { });
            Assert.DoesNotContain(_device.Screen.PageAlerts.OfType<Xamarin.Forms.Internals.AlertArguments>(), a => a.Title == "Error");

            // A claim submitted offline waits; back online with the app out of date, Later leaves it waiting and off the server.
            var data = File.ReadAllText(_device.DataFile);
            File.WriteAllText(_device.DataFile, data.Replace("\"AppVersion\": \"1-0-0\", \"AppPlatform\": \"Android\"", "\"AppVersion\": \"999-0-0\", \"AppPlatform\": \"Android\""));
            var queued = new ExpenseClaimViewModel
            {
                Purpose = "Queued while offline", PeriodOfExpenseStartDate = DateTime.Today.AddDays(-3), PeriodOfExpenseEndDate = DateTime.Today.AddDays(-2),
                SelectedCostCenterNodeId = "135", SelectedCommitteeName = "Hotel Committee", Profile = profile
            };
            try
            {
                _device.Do(async () =>
                {
                    await queued.SaveExpenseClaimAsync();
                    await App.OtherExpenseRepo.InsertAsync(new OtherExpenseDto
                    {
                        ExpenseClaimId = queued.ExpenseClaimId, OtherExpenseTypeCode = "62020", Type = "Hotel",
                        StartDate = DateTime.Today.AddDays(-3), EndDate = DateTime.Today.AddDays(-3), OtherExpenseAmount = 80m
                    });
                    await queued.RefreshObjectCollectionsAsync(true);
                    await queued.SaveExpenseClaimAsync();
                    Connectivity.SetNetworkAccess(NetworkAccess.None);
                    await queued.SubmitExpenseClaimAsync();
                });
                Assert.StartsWith("Network connectivity issues were detected.", _device.Answer().Message);
                Assert.Equal("INFO", _device.Answer().Title);
                _device.Do(() => Connectivity.SetNetworkAccess(NetworkAccess.Internet));
                Xamarin.Forms.Internals.AlertArguments outOfDate = null;
                for (var i = 0; i < 100 && outOfDate == null; i++)
                {
                    System.Threading.Thread.Sleep(100);
                    _device.Do(() => outOfDate = _device.Screen.PageAlerts.OfType<Xamarin.Forms.Internals.AlertArguments>().FirstOrDefault(a => a.Cancel == "Later"));
                }
                _device.Do(() => Commands.Answer(_device.Screen, "Later"));
                System.Threading.Thread.Sleep(1000);
                _device.Do(() => { });

                Assert.StartsWith("The DALVINOR Expense app is out of date.", outOfDate.Message);
                Assert.DoesNotContain(ExpenseRoutes.Ledgers["123456"].Claims, c => (string)c["Guid"] == queued.Guid.ToString());
                Assert.Equal("Pending Submission", SharedDevice.OnDevice(() => App.ExpenseClaimRepo.GetAsync(queued.ExpenseClaimId)).Status);
            }
            finally
            {
                File.WriteAllText(_device.DataFile, data);
                _device.Do(() => Connectivity.SetNetworkAccess(NetworkAccess.Internet));
                _device.Do(async () => await App.ExpenseClaimRepo.DeleteAsync(await App.ExpenseClaimRepo.GetAsync(queued.ExpenseClaimId)));
            }
        }
    }
}

namespace DALVINOR.MAP.Tests
{
    /// <summary>
    /// An expense claim made on a stand-in device of its own from the app's start: an other expense and
    /// a business meal, each with a receipt from the photo library and its amount first mistyped, signed on the pad and submitted.
    /// </summary>
    public class ExpenseSubmitJobTests : DeviceProcessTests
    {
        [Fact]
        public void A_claim_signed_on_the_pad_is_submitted_with_the_drawn_signature()
        {
            var screens = DeviceProcess.Run(_server.Urls.First(), _deviceFolder, DeviceProcess.FirstRun().Concat(new[]
            {
                "tap Expenses", "tap Expense Claim", "tap Cost Center", "tap Hotel Committee", "tap Period Start", "tap 1", "tap Period End", "tap 1",
                "type Purpose = Committee hotel walk-through", "tap Save",
                "tap + New Expense Type", "tap Other Expense", "tap Expense Type", "tap Hotel", "type Expense Amount = 120..50", "type Purpose = Layover hotel",
                "tap (0)", "answer Photo Library", "tap Save", "answer OK", "type Expense Amount = 120.50", "tap Save",
                "tap + New Expense Type", "tap Business Meal", "type Select Type = Dinner", "type MealAmountEntry = 45..00", "type TipAmountEntry = 9.00",
                "type CommentsEntry = Committee dinner", "type Name = Dana Lee", "tap add.png", "type Name = Alex Carter", "tap add.png",
                "tap (0)", "answer Photo Library", "tap Save", "answer OK", "type MealAmountEntry = 45.00", "tap Save",
                "tap Submit Claim", "answer To Expense Profile", "answer Yes", "tap Save", "back",
                "tap Submit Claim", "answer OK", "type Pen Width = 7", "draw 20,40 60,20 100,60 140,30", "tap Save", "back",
                "tap Submit Claim", "tap By including my electronic signature", "tap Submit",
            }));

            // A mistyped amount is refused by each expense's save check.
            Assert.Contains("!! alert: ERROR | Please enter a valid Expense Amount for your Other Expense.", screens);
            Assert.Contains("!! alert: ERROR | Please enter a valid amount for your Business Meal Expense.", screens);
            var picked = screens.Substring(screens.LastIndexOf("> answer Photo Library", StringComparison.Ordinal));
            Assert.Contains("[tap] (1)", picked.Substring(0, picked.IndexOf("> tap Save", StringComparison.Ordinal)));
            var claim = ExpenseRoutes.Ledgers["123456"].Claims.Single(c => (string)c["PurposeOfExpense"] == "Committee hotel walk-through");
            Assert.Equal(("Submitted", 174.50m), ((string)claim["Status"], (decimal)claim["TotalExpenseClaimAmount"]));
            var signature = Convert.FromBase64String((string)claim["Signature"]);
            Assert.Equal(System.IO.File.ReadAllBytes(System.IO.Path.Combine(_deviceFolder, "external", "ExpenseSignatureImage.png")), signature);
            // The stroke from (20,40) to (60,20) crosses x = 40 dp (120 px) 7 dp (21 px) wide, times √1.25 down the column.
            Assert.InRange(InkDown(signature, 120), 21, 27);
        }

        /// <summary>The pixels that are not transparent down a column of a PNG (one IDAT, RGBA rows each behind filter byte 0).</summary>
        static int InkDown(byte[] png, int x)
        {
            var idat = png.AsSpan().IndexOf("IDAT"u8.ToArray());
            var length = (png[idat - 4] << 24) | (png[idat - 3] << 16) | (png[idat - 2] << 8) | png[idat - 1];
            using var pixels = new System.IO.Compression.ZLibStream(new System.IO.MemoryStream(png, idat + 4, length), System.IO.Compression.CompressionMode.Decompress);
            var raw = new System.IO.MemoryStream();
            pixels.CopyTo(raw);
            var width = (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19];
            return raw.ToArray().Where((b, i) => i % (width * 4 + 1) == 1 + x * 4 + 3).Count(a => a != 0);
        }
    }
}
