using System;
using System.Collections.Generic;
using GalrozaOne.Events;
using GalrozaOne.Reflection;

namespace GalrozaOne.Dbm.Concurrent
{
    /// <summary>
    /// Locked DBM.
    /// Provides a locked <see cref="IDbm"/> (for multi-threading support).
    /// </summary>
    public class LockedDbm : IDbm, IDefragmentDbm
    {
        private readonly IDbm innerDbm;
        private readonly object apiLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="LockedDbm"/> class.
        /// </summary>
        /// <param name="innerDbm">The inner DBM.</param>
        public LockedDbm(IDbm innerDbm)
        {
            this.innerDbm = innerDbm;
            // Subscribes once at construction so compaction notices from the inner store reach
            // this wrapper's handlers with this as sender.
            var defragmentable = innerDbm.AsService<IDefragmentDbm>();
            if (defragmentable != null)
                defragmentable.Defragment += OnDefragment;
        }

        /// <summary>
        /// Occurs when file has been defragmented.
        /// </summary>
        public event EventHandler<DbmDefragmentEventArgs> Defragment;

        #region Delegation

        /// <summary>
        ///   Delegates to locked database.
        /// </summary>
        void IDisposable.Dispose()
        {
            // Disposal passes straight through without the lock, so it must not run while other
            // threads still use the wrapper.
            innerDbm.Dispose();
        }

        /// <summary>
        /// Delegates to locked database.
        /// </summary>
        int? IDbm.MaximumKeyLength => innerDbm.MaximumKeyLength;

        /// <summary>
        /// Delegates to locked database.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        void IDbm.Set(ReadOnlySpan<byte> key, ReadOnlySpan<byte> value)
        {
            lock (apiLock)
                innerDbm.Set(key, value);
        }

        /// <summary>
        /// Delegates to locked database.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        bool IDbm.TryGet(ReadOnlySpan<byte> key, out ReadOnlyMemory<byte> value)
        {
            lock (apiLock)
                return innerDbm.TryGet(key, out value);
        }

        /// <summary>
        /// Delegates to locked database.
        /// </summary>
        /// <param name="key">The key.</param>
        void IDbm.Delete(ReadOnlySpan<byte> key)
        {
            lock (apiLock)
                innerDbm.Delete(key);
        }

        /// <summary>
        /// Delegates to locked database.
        /// </summary>
        IEnumerable<(ReadOnlyMemory<byte> Key, ReadOnlyMemory<byte> Value)> IDbm.Enumerate()
        {
            // Only obtaining the sequence is locked; iterating it afterwards runs outside the lock
            // and is not serialised with other calls.
            lock (apiLock)
                return innerDbm.Enumerate();
        }

        /// <summary>
        /// Delegates to locked database.
        /// </summary>
        public void Flush()
        {
            lock (apiLock)
                innerDbm.Flush();
        }

        /// <summary>
        /// Delegates to locked database.
        /// </summary>
        public void Reset()
        {
            lock (apiLock)
                innerDbm.Reset();
        }

        /// <summary>
        /// Gets the requested service.
        /// </summary>
        /// <param name="serviceType">Type of the service.</param>
        public object GetService(Type serviceType)
        {
            // Offers the compaction notice only when the inner store supports it, so callers
            // asking for it get null otherwise.
            return serviceType == typeof(IDefragmentDbm) && innerDbm.AsService<IDefragmentDbm>() != null
                ? this : null;
        }

        #endregion

        /// <summary>
        /// Handles defragmentation events.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnDefragment(object sender, DbmDefragmentEventArgs e)
        {
            // Skips raising when there are no subscribers.
            Defragment?.Raise(this, e);
        }
    }
}
