using System;
using System.Collections.Generic;
using System.Threading;
using GalrozaOne.MetaAssembly.Threading;

namespace GalrozaOne.Threading.Lock
{
    /// <summary>
    /// Mutex lock manager
    /// </summary>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    public class MutexLock<TKey> : ILock<TKey>
    {
        private readonly object _realLock = new object();
        private readonly ISet<TKey> _locked = new HashSet<TKey>();
        private readonly ManualResetEvent _maybeUnlocked = new ManualResetEvent(false);

        /// <summary>
        /// One shared event serves all keys, so any unlock wakes every waiter, and each one retries
        /// the set under the lock.
        /// </summary>
        private void Lock(TKey key)
        {
            while (true)
            {
                lock (_realLock)
                {
                    if (_locked.Add(key))
                    {
                        // Reset after a successful add; a waiter that reaches WaitOne after this
                        // but before the next Unlock blocks until someone sets it again.
                        _maybeUnlocked.Reset();
                        return;
                    }
                }
                _maybeUnlocked.WaitOne();
            }
        }

        private void Unlock(TKey key)
        {
            lock (_realLock)
            {
                _locked.Remove(key);
                // Set inside the lock, so the removal is visible before any woken waiter retries.
                _maybeUnlocked.Set();
            }
        }

        /// <summary>
        /// Realizes the lock.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>Unlocker</returns>
        public IDisposable Zone(TKey key)
        {
            Lock(key);
            return Disposable.Create(Unlock, key);
        }
    }
}
