using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using SQLite;

namespace DALVINOR.MAP.Infrastructure.Repositories
{
    /// <summary>
    /// Account rows through the generic repository: the passwords and PIN are encrypted on the
    /// way in and decrypted on the way out.
    /// </summary>
    public class AccountRepository : IAccountRepository
    {
        private readonly IGenericRepository<Account> _repository;

        public AccountRepository(IGenericRepository<Account> repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// Retrieves an instance of an AccountRepository assumes that the Init method has been called.
        /// </summary>
        public static IAccountRepository Instance { get; set; }

        /// <summary>
        /// Singleton Initialization method for instance of AccountRepository
        /// </summary>
        public static void Init()
        {
            Instance = new AccountRepository(new GenericRepository<Account>());
        }

        public async Task<List<Account>> AllAsync()
        {
            return CryptoHelper.DecryptAccounts(await _repository.AllAsync().ConfigureAwait(false));
        }

        public async Task<List<Account>> GetAsync<TValue>(Expression<Func<Account, bool>> predicate = null, Expression<Func<Account, TValue>> orderBy = null)
        {
            return CryptoHelper.DecryptAccounts(await _repository.GetAsync(predicate, orderBy).ConfigureAwait(false));
        }

        public async Task<Account> GetAsync(int id)
        {
            var account = await _repository.GetAsync(id).ConfigureAwait(false);
            return account == null ? null : CryptoHelper.DecryptAccount(account);
        }

        public async Task<Account> GetAsync(Expression<Func<Account, bool>> predicate)
        {
            var account = await _repository.GetAsync(predicate).ConfigureAwait(false);
            return account == null ? null : CryptoHelper.DecryptAccount(account);
        }

        public Task<AsyncTableQuery<Account>> AsQueryableAsync()
        {
            return Task.FromResult(_repository.AsQueryable());
        }

        public Task<int> InsertAsync(Account account)
        {
            return _repository.InsertAsync(CryptoHelper.EncryptAccount(account));
        }

        public Task<int> UpdateAsync(Account account)
        {
            return _repository.UpdateAsync(CryptoHelper.EncryptAccount(account));
        }

        public Task<int> DeleteAsync(Account account)
        {
            return _repository.DeleteAsync(account);
        }
    }
}
