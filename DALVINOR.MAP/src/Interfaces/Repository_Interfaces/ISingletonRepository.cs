/*
 * Declares access to a single stored T, with sync and async forms for reading it, updating it
 * through an action, and resetting it.
 */
using System;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Interfaces.Repository_Interfaces
{
    public interface ISingletonRepository<T>
        where T : class
    {
        T Get();
        Task<T> GetAsync();
        void Update(Action<T> action);
        Task UpdateAsync(Action<T> action);
        void Reset();
        Task ResetAsync();
    }
}
