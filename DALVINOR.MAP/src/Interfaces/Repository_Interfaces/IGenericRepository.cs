/*
 * Declares async storage operations for any class that has a parameterless constructor. These
 * cover reads by id or by predicate, raw SQL queries and commands, single and bulk writes, and
 * creating and dropping the table.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SQLite;

namespace DALVINOR.MAP.Interfaces.Repository_Interfaces
{
    public interface IGenericRepository<T>
        where T : class, new()
    {
        Task<List<T>> AllAsync();
        Task<bool> AnyAsync();
        Task<bool> AnyAsync(Expression<Func<T, bool>> predicate);
        Task<T> GetAsync(int id);
        Task<List<T>> GetAsync<TValue>(Expression<Func<T, bool>> predicate = null, Expression<Func<T, TValue>> orderBy = null);
        Task<T> GetAsync(Expression<Func<T, bool>> predicate);
        /// <summary>
        /// Unlike the other members, this returns the table query directly rather than wrapped in a
        /// task.
        /// </summary>
        AsyncTableQuery<T> AsQueryable();
        Task<List<T>> QueryAsync(string query, params object[] queryParams);
        Task<int> ExecuteAsync(string query, params object[] queryParams);
        Task<int> InsertAsync(T entity);
        Task<int> InsertAllAsync(IEnumerable<T> entityList);
        Task<int> UpdateAsync(T entity);
        Task<int> UpdateAllAsync(IEnumerable<T> entityList);
        Task<int> DeleteAsync(T entity);
        Task<int> DeleteAllAsync();
        Task<int> DeleteAllAsync(IEnumerable<T> entities);
        Task<CreateTableResult> CreateTableAsync();
        Task<int> DropTableAsync();
        /// <summary>
        /// When no argument is given, CallerMemberName fills caller with the name of the calling
        /// member.
        /// </summary>
        Task<TResult> ExecuteSafeAsync<TResult>(Func<Task<TResult>> taskFunc, [CallerMemberName] string caller = "");
    }
}
