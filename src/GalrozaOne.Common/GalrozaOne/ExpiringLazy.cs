using System;
using GalrozaOne.Threading.Lock;
using GalrozaOne.Utility;

namespace GalrozaOne
{
    /// <summary>
    /// Lazy value, with limited lifetime
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    public class ExpiringLazy<TValue>
    {
        private readonly TimeSpan _ttl;
        private DateTime _expiration;
        private readonly bool _slidingExpiration;
        private readonly object _lock;
        private readonly Func<TValue> _ctor;
        private TValue _value;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpiringLazy{TValue}"/> class.
        /// </summary>
        /// <param name="ctor">The ctor.</param>
        /// <param name="lifeTime">The life time.</param>
        /// <param name="slidingExpiration"><c>true</c> if value expires if not used after 'lifeTime', <c>false</c> if value expires after a fixed time</param>
        /// <param name="interlocked"></param>
        public ExpiringLazy(Func<TValue> ctor, TimeSpan lifeTime, bool slidingExpiration = false, bool interlocked = true)
        {
            _ctor = ctor;
            _ttl = lifeTime;
            _slidingExpiration = slidingExpiration;
            Valid = false;
            // With interlocked false the lock object is null; MonitorLock is then expected to skip
            // locking, leaving concurrent access unsynchronized.
            _lock = interlocked ? new() : null;
        }

        /// <summary>
        /// Tells whether the cached value is valid.
        /// </summary>
        /// <value>
        /// <c>true</c> if valid; otherwise, <c>false</c>.
        /// </value>
        public bool Valid
        {
            get => !_expiration.IsExpired();
            // Setting false moves expiration one second into the past so the next read rebuilds
            // the value.
            set => _expiration = Time.Now.DateTimeUtc + (value ? _ttl : -1.Seconds());
        }

        public TValue Value
        {
            get
            {
                using (MonitorLock.Enter(_lock))
                {
                    {
                        // An expired value is disposed before rebuilding, so callers must not keep
                        // a disposable value past its lifetime.
                        if (!Valid)
                        {
                            if (_value is IDisposable oldValueDisposable)
                                oldValueDisposable.SafeDispose();
                            // If the factory throws, the old value is already disposed and still
                            // stored, and Valid stays false so the next read tries again.
                            _value = _ctor();
                            Valid = true;
                        }
                        else if (_slidingExpiration) // when valid, only sliding refreshes
                            Valid = true;
                        return _value;
                    }
                }
            }
            set
            {
                using (MonitorLock.Enter(_lock))
                {
                    // Setting a value disposes the previous one even if it is the same instance
                    // being set again.
                    if (_value is IDisposable oldValueDisposable)
                        oldValueDisposable.SafeDispose();
                    _value = value;
                    Valid = true;
                }
            }
        }
    }
}
