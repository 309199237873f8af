using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using DALVINOR.MAP.Logging;
using SQLite;

namespace DALVINOR.MAP.Infrastructure.Repositories
{
    /// <summary>
    /// SQLite-net repository for one table in the app's database file; the table is created
    /// when the repository is.
    /// </summary>
    public class GenericRepository<T> : IGenericRepository<T>
        where T : class, new()
    {
        protected SQLiteAsyncConnection Connection { get; }

        public GenericRepository()
        {
            // Without FullMutex sqlite-net locks the connection around each call, so an insert
            // and the row id it reads back are not split by another insert.
            Connection = new SQLiteAsyncConnection(Constants.SqliteDbFilePathName, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
            Connection.CreateTableAsync<T>().GetAwaiter().GetResult();
        }

        public Task<List<T>> AllAsync()
        {
            return Connection.Table<T>().ToListAsync();
        }

        public async Task<bool> AnyAsync()
        {
            return await Connection.Table<T>().CountAsync().ConfigureAwait(false) > 0;
        }

        public async Task<bool> AnyAsync(Expression<Func<T, bool>> predicate)
        {
            return await Connection.Table<T>().Where(predicate).CountAsync().ConfigureAwait(false) > 0;
        }

        public Task<T> GetAsync(int id)
        {
            return Connection.FindAsync<T>(id);
        }

        public Task<List<T>> GetAsync<TValue>(Expression<Func<T, bool>> predicate = null, Expression<Func<T, TValue>> orderBy = null)
        {
            var query = Connection.Table<T>();

            if (predicate != null)
            {
                query = query.Where(predicate);
            }

            if (orderBy != null)
            {
                query = query.OrderBy(orderBy);
            }

            return query.ToListAsync();
        }

        public Task<T> GetAsync(Expression<Func<T, bool>> predicate)
        {
            return Connection.Table<T>().Where(predicate).FirstOrDefaultAsync();
        }

        public AsyncTableQuery<T> AsQueryable()
        {
            return Connection.Table<T>();
        }

        public Task<List<T>> QueryAsync(string query, params object[] queryParams)
        {
            return Connection.QueryAsync<T>(query, queryParams);
        }

        public Task<int> ExecuteAsync(string query, params object[] queryParams)
        {
            return Connection.ExecuteAsync(query, queryParams);
        }

        public Task<int> InsertAsync(T entity)
        {
            return Connection.InsertAsync(entity);
        }

        public Task<int> InsertAllAsync(IEnumerable<T> entityList)
        {
            return Connection.InsertAllAsync(entityList);
        }

        public Task<int> UpdateAsync(T entity)
        {
            return Connection.UpdateAsync(entity);
        }

        public Task<int> UpdateAllAsync(IEnumerable<T> entityList)
        {
            return Connection.UpdateAllAsync(entityList);
        }

        public Task<int> DeleteAsync(T entity)
        {
            return Connection.DeleteAsync(entity);
        }

        /// <summary>
        /// Empties the table; its ids start again at 1, as on a new phone.
        /// </summary>
        public async Task<int> DeleteAllAsync()
        {
            var count = await Connection.DeleteAllAsync<T>().ConfigureAwait(false);
            var table = await Connection.GetMappingAsync<T>().ConfigureAwait(false);
            if (table.PK?.IsAutoInc == true)
            {
                await Connection.ExecuteAsync("DELETE FROM sqlite_sequence WHERE name = ?", table.TableName).ConfigureAwait(false);
            }

            return count;
        }

        public async Task<int> DeleteAllAsync(IEnumerable<T> entities)
        {
            var count = 0;

            await Connection.RunInTransactionAsync(db =>
            {
                foreach (var entity in entities)
                {
                    count += db.Delete(entity);
                }
            }).ConfigureAwait(false);

            return count;
        }

        public Task<CreateTableResult> CreateTableAsync()
        {
            return Connection.CreateTableAsync<T>();
        }

        public Task<int> DropTableAsync()
        {
            return Connection.DropTableAsync<T>();
        }

        /// <summary>
        /// A failure is logged with the caller's name and gives default(TResult) instead of an
        /// exception.
        /// </summary>
        public async Task<TResult> ExecuteSafeAsync<TResult>(Func<Task<TResult>> taskFunc, [CallerMemberName] string caller = "")
        {
            try
            {
                return await taskFunc().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e, () => $"{typeof(T).Name} repository call from {caller} failed.");
                return default(TResult);
            }
        }
    }
}
