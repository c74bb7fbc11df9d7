using System;
using System.Collections.Generic;
using System.Threading;
using GalrozaOne.Log;
using GalrozaOne.MetaAssembly.Threading;
using JetBrains.Annotations;

namespace GalrozaOne.Threading.Lock
{
    /// <summary>
    /// A simple global lock system
    /// Provides an easy way to make things system-global
    /// the same lock name will be safe accross the system
    /// </summary>
    public static class GlobalLock
    {
        /// <summary>
        /// Per-thread table of held global locks, so re-entry by the same thread only bumps a
        /// count; other threads in the same process never see it and must take the system mutex
        /// themselves.
        /// </summary>
        [ThreadStatic]
        private static IDictionary<string, LockHandle> LocalLocks;
        [ThreadStatic]
        private static bool IsInTest;

        /// <summary>
        /// While the returned scope is alive, TryEnter on this thread always succeeds with a no-op
        /// handle and never touches the system mutex.
        /// </summary>
        public static IDisposable Test()
        {
            IsInTest = true;
            return Disposable.Create(() => IsInTest = false);
        }

        private static IDictionary<string, LockHandle> GetLocalLocks()
        {
            return LocalLocks ??= new Dictionary<string, LockHandle>();
        }

        /// <summary>
        /// Tries to enter lock
        /// </summary>
        /// <param name="lockName">Name of the lock.</param>
        /// <param name="inProcessExclusive">if set to <c>true</c> there a system-wide way to lock.</param>
        /// <returns></returns>
        public static IDisposable? TryEnter(string lockName, bool inProcessExclusive = false)
        {
            if (IsInTest)
                return Disposable.Create(() => { });
            // Re-entry is tried first, so a thread already holding the name gets the same handle
            // with its count raised instead of a second mutex.
            return TryLocalEnter(lockName, inProcessExclusive) ?? TryGlobalEnter(lockName);
        }

        private static LockHandle? TryGlobalEnter(string lockName)
        {
            try
            {
                // Reached only when inProcessExclusive is true and this thread already holds the
                // name; it then fails instead of re-entering.
                if (GetLocalLocks().ContainsKey(lockName))
                    return null;
                var systemLock = TryCreateGlobalLock(lockName);
                if (systemLock == null)
                    return null;
                var globalLock = new LockHandle(lockName, systemLock);
                // Registered only after the mutex was acquired, so the table never lists a name
                // this thread does not own.
                GetLocalLocks().Add(lockName, globalLock);
                return globalLock;
            }
            catch (Exception ex)
            {
                Log9.WriteDebug($"Global lock get exception {ex}");
                return null;
            }
        }

        [CanBeNull()]
        private static IDisposable? TryCreateGlobalLock(string lockName)
        {
            try
            {
                // The Global\ prefix puts the name in the machine-wide namespace, so all sessions
                // share one mutex per lock name.
                var mutex = new Mutex(true, $@"Global\arxone-{lockName}", out var createdNew);
                // Only a newly created mutex counts as acquired; if another holder already made
                // it, this handle is released and the attempt fails rather than waiting.
                if (!createdNew)
                {
                    mutex.Dispose();
                    return null;
                }
                var disposer = Disposable.Create<Mutex>(l => l.Dispose(), mutex);
                return disposer;
            }
            catch
            {
                return null;
            }
        }

        private static LockHandle? TryLocalEnter(string lockName, bool inProcessExclusive)
        {
            if (inProcessExclusive)
                return null;
            var localLocks = GetLocalLocks();
            if (!localLocks.TryGetValue(lockName, out var globalLock))
                return null;
            // Each successful re-entry must be matched by one Dispose; the mutex is released only
            // when the count falls back to zero.
            Interlocked.Increment(ref globalLock.ReferenceCount);
            return globalLock;
        }

        /// <summary>
        /// Enters the specified lock, possibly blocking
        /// </summary>
        /// <param name="lockName">Name of the lock.</param>
        /// <param name="timeoutMS">Timeout in MS</param>
        /// <param name="inProcessExclusive">if set to <c>true</c> there a system-wide way to lock.</param>
        /// <returns></returns>
        /// <exception cref="TimeoutException"></exception>
        public static IDisposable Enter(string lockName, int timeoutMS = 5000, bool inProcessExclusive = false)
        {
            // Polls every 100 ms instead of waiting on the mutex, so the real wait can exceed
            // timeoutMS by up to one step; a timeout of zero or less throws without trying.
            for (int timeElapsed = 0; timeElapsed < timeoutMS; timeElapsed += 100)
            {
                var result = TryEnter(lockName, inProcessExclusive);
                if (result != null)
                    return result;
                Thread.Sleep(100);
            }

            throw new TimeoutException("E1053");
        }

        /// <summary>
        /// Enters the specified lock, possibly blocking
        /// </summary>
        /// <param name="lockName">Name of the lock.</param>
        /// <param name="timeout">The timeout.</param>
        /// <param name="inProcessExclusive">if set to <c>true</c> there a system-wide way to lock.</param>
        /// <returns></returns>
        public static IDisposable Enter(string lockName, TimeSpan timeout, bool inProcessExclusive = false)
        {
            // Fractional milliseconds are truncated, e.g. 1.9 ms becomes 1.
            return Enter(lockName, (int)timeout.TotalMilliseconds, inProcessExclusive);
        }

        private sealed class LockHandle : IDisposable
        {
            public readonly string LockName;
            public readonly IDisposable Handle;
            public int ReferenceCount;

            public LockHandle(string lockName, IDisposable handle)
            {
                LockName = lockName;
                Handle = handle;
                ReferenceCount = 1;
            }

            public void Dispose()
            {
                // Only the last release removes the entry and frees the mutex; earlier ones just
                // drop the count.
                if (Interlocked.Decrement(ref ReferenceCount) != 0)
                    return;
                // Removed before the mutex is freed, so this thread never finds an entry whose
                // handle is already disposed.
                GetLocalLocks().Remove(LockName);
                Handle.Dispose();
            }
        }
    }
}
