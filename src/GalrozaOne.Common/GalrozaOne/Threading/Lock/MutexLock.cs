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

        /// <summary>
        /// One shared monitor serves all keys, so any unlock wakes every waiter, and each one retries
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
                        return;
                    }
                    // Wait releases the lock atomically, so an unlock before the wait cannot be missed.
                    Monitor.Wait(_realLock);
                }
            }
        }

        private void Unlock(TKey key)
        {
            lock (_realLock)
            {
                _locked.Remove(key);
                // Pulse inside the lock, so the removal is visible before any woken waiter retries.
                Monitor.PulseAll(_realLock);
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
