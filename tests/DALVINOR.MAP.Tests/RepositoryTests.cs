using System;
using System.IO;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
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

    }
}
