/*
 * Provides a mutual-exclusion lock that can be held across await. LockAsync waits on a one-slot
 * semaphore and yields a releaser whose Dispose frees the slot, for use as using (await
 * lock.LockAsync()).
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Helpers
{
    public sealed class AsyncLock
    {
        private readonly SemaphoreSlim m_semaphore = new SemaphoreSlim(1, 1);
        private readonly Task<IDisposable> m_releaser;

        public AsyncLock()
        {
            // One releaser task is built here and reused for every acquisition.
            m_releaser = Task.FromResult((IDisposable)new Releaser(this));
        }

        /// <summary>
        /// The lock is not reentrant: locking again in the same flow before disposing waits
        /// forever.
        /// </summary>
        public Task<IDisposable> LockAsync()
        {
            var res = m_semaphore.WaitAsync();
            if (res.IsCompleted)
                return m_releaser;
            else
                return res.ContinueWith((_, state) => (IDisposable)state,
                                     m_releaser.Result, CancellationToken.None,
                                     TaskContinuationOptions.ExecuteSynchronously,
                                     TaskScheduler.Default);
        }

        private sealed class Releaser : IDisposable
        {
            private readonly AsyncLock m_toRelease;

            internal Releaser(AsyncLock toRelease) { m_toRelease = toRelease; }

            public void Dispose() { m_toRelease.m_semaphore.Release(); }
        }
    }
}
