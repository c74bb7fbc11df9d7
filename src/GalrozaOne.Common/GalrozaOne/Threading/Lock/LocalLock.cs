/*
 * Gives per-key mutual exclusion inside one process. Zone looks up or creates a reference-counted
 * entry for the key under the shared _realLock, then blocks on that entry's own monitor, and the
 * returned disposable exits the monitor and releases the reference. The outer lock guards only the
 * dictionary and is never held while waiting, so threads on different keys do not block each
 * other. An entry leaves the dictionary once no thread holds or waits on it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GalrozaOne.MetaAssembly.Threading;

namespace GalrozaOne.Threading.Lock
{
    /// <summary>
    /// A lock inside one process
    /// </summary>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <seealso cref="ILock{TKey}" />
    public class LocalLock<TKey> : ILock<TKey>
    {
        private readonly object _realLock = new object();
        private readonly IDictionary<TKey, KeyEntry> _localLocks = new Dictionary<TKey, KeyEntry>();

        /// <summary>
        /// Unlocks this object when disposed
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>disposable</returns>
        public IDisposable Zone(TKey key)
        {
            var zone = LockZone(key);
            return Disposable.Create(UnlockZone, zone);
        }

        private KeyEntry GetZone(TKey key)
        {
            lock (_realLock)
            {
                if (_localLocks.TryGetValue(key, out var r))
                {
                    // The count includes threads still waiting to enter, so the entry cannot be
                    // removed while a waiter still needs its monitor.
                    r.ReferenceCount++;
                    return r;
                }

                var zone = new KeyEntry(key);
                _localLocks[key] = zone;
                return zone;
            }
        }

        private void FreeZone(KeyEntry zone)
        {
            lock (_realLock)
            {
                // Removal happens only at zero, so the next Zone for this key builds a fresh
                // entry. For example, a holder plus one waiter gives a count of 2, and the key
                // stays until both have finished.
                if (--zone.ReferenceCount != 0)
                    return;
                _localLocks.Remove(zone.Key);
            }
        }

        private KeyEntry LockZone(TKey key)
        {
            var result = GetZone(key);
            result.Enter();
            return result;
        }

        private void UnlockZone(KeyEntry zone)
        {
            zone.Exit();
            FreeZone(zone);
        }

        /// <summary>
        /// A lock inside a lock (double lock)
        /// </summary>
        private sealed class KeyEntry
        {
            private readonly object _realLock = new object();
            public readonly TKey Key;
            public int ReferenceCount = 1;

            public KeyEntry(TKey key)
            {
                Key = key;
            }

            public void Enter()
            {
                Monitor.Enter(_realLock);
            }

            public void Exit()
            {
                Monitor.Exit(_realLock);
            }
        }
    }
}
