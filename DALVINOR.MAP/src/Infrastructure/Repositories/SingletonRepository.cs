using System;
using System.Threading.Tasks;
using DALVINOR.MAP.Interfaces.Repository_Interfaces;

namespace DALVINOR.MAP.Infrastructure.Repositories
{
    /// <summary>
    /// A table of one row: reading an empty table stores a new row first, and Reset replaces the
    /// row with a new one; a repository whose row starts with other values than a new T's gives
    /// them in NewRow.
    /// </summary>
    public class SingletonRepository<T> : ISingletonRepository<T>
        where T : class, new()
    {
        private readonly IGenericRepository<T> _repository = new GenericRepository<T>();

        public T Get()
        {
            return GetAsync().GetAwaiter().GetResult();
        }

        public async Task<T> GetAsync()
        {
            var item = await _repository.AsQueryable().FirstOrDefaultAsync().ConfigureAwait(false);
            if (item == null)
            {
                item = NewRow();
                await _repository.InsertAsync(item).ConfigureAwait(false);
            }

            return item;
        }

        public void Update(Action<T> action)
        {
            UpdateAsync(action).GetAwaiter().GetResult();
        }

        public async Task UpdateAsync(Action<T> action)
        {
            var item = await GetAsync().ConfigureAwait(false);
            action(item);
            await _repository.UpdateAsync(item).ConfigureAwait(false);
        }

        public void Reset()
        {
            ResetAsync().GetAwaiter().GetResult();
        }

        public virtual async Task ResetAsync()
        {
            await _repository.DeleteAllAsync().ConfigureAwait(false);
            await _repository.InsertAsync(NewRow()).ConfigureAwait(false);
        }

        protected virtual T NewRow() => new T();
    }
}
