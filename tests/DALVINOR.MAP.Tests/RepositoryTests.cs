using System;
using System.IO;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.Inbox;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Repositories;
using Xunit;

namespace DALVINOR.MAP.Tests
{
    [CollectionDefinition(nameof(RepositoryTests), DisableParallelization = true)]
    public class RepositoryTestsCollection
    {
    }

    /// <summary>
    /// Runs alone, on a database file of its own, so no other test sees its rows.
    /// </summary>
    [Collection(nameof(RepositoryTests))]
    public class RepositoryTests : IDisposable
    {
        private readonly string _deviceDir = Environment.GetEnvironmentVariable("DALVINOR_DEVICE_DIR");

        public RepositoryTests()
        {
            Environment.SetEnvironmentVariable("DALVINOR_DEVICE_DIR", Directory.CreateTempSubdirectory("repositories").FullName);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("DALVINOR_DEVICE_DIR", _deviceDir);
        }

        [Fact]
        public async Task A_row_is_stored_in_the_database_file_and_read_back()
        {
            var repo = new GenericRepository<Profile>();
            var profile = new Profile { Name = "Trip", MEL = true };

            await repo.InsertAsync(profile);
            profile.Name = "Renamed";
            await repo.UpdateAsync(profile);

            Assert.True(File.Exists(Constants.SqliteDbFilePathName));
            var stored = await new GenericRepository<Profile>().GetAsync(profile.Id);
            Assert.Equal("Renamed", stored.Name);
            Assert.True(stored.MEL);
            await repo.DeleteAsync(stored);
            Assert.Null(await repo.GetAsync(profile.Id));
        }

        [Fact]
        public async Task An_account_gives_back_its_passwords_and_pin_and_stores_them_encrypted()
        {
            var accounts = new AccountRepository(new GenericRepository<Account>());
            var stored = new Account { EmployeeNumber = "12345", DalvinorPassword = "dal-pw", DecPassword = "dec-pw", ResPassword = "res-pw", PinCode = "2468" };
            await accounts.InsertAsync(stored);

            var account = await accounts.GetAsync(stored.Id);

            Assert.Equal(("dal-pw", "dec-pw", "res-pw", "2468"), (account.DalvinorPassword, account.DecPassword, account.ResPassword, account.PinCode));
            var row = await new GenericRepository<Account>().GetAsync(stored.Id);
            Assert.NotEqual("dal-pw", row.DalvinorPassword);
            // The PIN check encrypts the entry with the stored salt and compares it with the row.
            Assert.Equal(row.PinCode, CryptoHelper.EncryptProp("2468", "12345", row.PinCodeSalt).Property);
        }

        [Fact]
        public async Task A_one_row_table_is_created_on_update_and_reset_to_defaults()
        {
            var settings = new SingletonRepository<GeneralSettings>();

            await settings.UpdateAsync(s => s.HotelSurveyRemindLaterMinutes = 10);
            Assert.Equal(10, settings.Get().HotelSurveyRemindLaterMinutes);

            settings.Reset();
            Assert.Equal(0, (await settings.GetAsync()).HotelSurveyRemindLaterMinutes);
            Assert.Single(await new GenericRepository<GeneralSettings>().AllAsync());
        }

        [Fact]
        public async Task The_notification_rows_start_and_reset_as_the_badge_and_push_registration_expect()
        {
            var preferences = new InboxNotificationPreferencesRepository();
            var settings = new NotificationSettingsRepository();
            await settings.UpdateAsync(s => (s.NotificationAppHandle, s.BroadcastNotificationsEnabled) = ("fcm-token", true));

            var created = await preferences.GetAsync();
            await settings.ResetAsync();
            await preferences.ResetAsync();

            foreach (var row in new[] { created, await preferences.GetAsync() })
                Assert.Equal(((int)BadgeCountOption.Unseen, true), (row.MessageCountType, row.AreNotifsInSync));
            var reset = await settings.GetAsync();
            Assert.Equal(("fcm-token", false), (reset.NotificationAppHandle, reset.BroadcastNotificationsEnabled));
        }

        [Fact]
        public async Task A_failed_call_through_ExecuteSafeAsync_gives_the_default_value()
        {
            var repo = new GenericRepository<Profile>();

            var result = await repo.ExecuteSafeAsync(() => repo.QueryAsync("SELECT * FROM NoSuchTable WHERE Id = ?", 1));

            Assert.Null(result);
        }
    }
}
