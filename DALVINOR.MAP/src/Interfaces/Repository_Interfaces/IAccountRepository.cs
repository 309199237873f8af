/*
 * Declares async querying, inserting, updating and deleting of Account records, built on the
 * SQLite async table query type.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using SQLite;

namespace DALVINOR.MAP.Interfaces.Repository_Interfaces
{
    public interface IAccountRepository
    {
        Task<List<Account>> AllAsync();
        /// <summary>
        /// The filter and the ordering expression are both optional and default to null, and TValue
        /// is the type of the ordering key.
        /// </summary>
        Task<List<Account>> GetAsync<TValue>(Expression<Func<Account, bool>> predicate = null, Expression<Func<Account, TValue>> orderBy = null);
        Task<Account> GetAsync(int id);
        Task<Account> GetAsync(Expression<Func<Account, bool>> predicate);
        Task<AsyncTableQuery<Account>> AsQueryableAsync();
        Task<int> InsertAsync(Account account);
        Task<int> UpdateAsync(Account account);
        Task<int> DeleteAsync(Account account);
    }
}
