/*
 * Shares one underlying database among all ConcurrentDbm instances built with the same id, keeping
 * one DbmSession per id in a static registry and using the session's priority value as a count of
 * its holders. Create joins or builds the session, and Dispose leaves it, disposing the database
 * and dropping the registry entry when the count reaches zero. Reads, writes, flushes and
 * enumeration lock the shared session object, so instances with the same id run their calls one at
 * a time. Reset clears the database, leaves the session, runs the reset callback, then joins a new
 * or existing session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using GalrozaOne.Events;
using GalrozaOne.Reflection;

namespace GalrozaOne.Dbm.Concurrent
{
    public class ConcurrentDbm : IDbm, IDefragmentDbm
    {
        /// <summary>
        /// Shared session for this id, also used as the lock for every data call; null after
        /// Dispose.
        /// </summary>
        private DbmSession dbm;

        private readonly string id;
        /// <summary>
        /// Called only when no session exists yet for the id; the database it returns is then
        /// shared by all later instances with that id.
        /// </summary>
        private readonly Func<IDbm> create;
        /// <summary>
        /// Run by Reset after leaving the old session and before joining a new one.
        /// </summary>
        private readonly Action reset;

        public ConcurrentDbm(string id, Func<IDbm> create, Action reset)
        {
            this.id = id;
            this.create = create;
            this.reset = reset;
            Create();
        }

        void IDisposable.Dispose()
        {
            Dispose();
        }

        /// <summary>
        /// Process-wide registry keyed by id; it is also the lock for creating, counting and
        /// releasing sessions.
        /// </summary>
        private static readonly IDictionary<string, DbmSession> dbms = new Dictionary<string, DbmSession>();

        private void Create()
        {
            lock (dbms)
            {
                // Example: the first instance for an id builds the session and raises the count
                // from 0 to 1; a second instance finds it and raises it to 2.
                if (!dbms.TryGetValue(id, out var dbm))
                {
                    dbm = new DbmSession();
                    dbm.SetDatabase(create());
                    dbm.IfService<IDefragmentDbm>(dd => dd.Defragment += OnInnerDefragment);
                    dbms[id] = dbm;
                }

                dbm.SetPriority(dbm.GetPriority() + 1);
                this.dbm = dbm;
            }
        }

        private void Dispose()
        {
            // A repeated Dispose finds dbm null and returns, so each instance lowers the count at
            // most once.
            if (dbm == null)
                return;
            lock (dbms)
            {
                var i = this.dbm.GetPriority() - 1;
                this.dbm.SetPriority(i);
                // When the last holder leaves, the database is disposed and the entry removed, so
                // the next Create for this id calls the factory again.
                if (i == 0)
                {
                    this.dbm.GetDatabase().Dispose();
                    dbms[id].GetDatabase().IfService<IDefragmentDbm>(dd => dd.Defragment -= OnInnerDefragment);
                    dbms.Remove(id);
                }

                dbm = null;
            }
        }

        int? IDbm.MaximumKeyLength => dbm.GetDatabase().MaximumKeyLength;

        void IDbm.Set(ReadOnlySpan<byte> key, ReadOnlySpan<byte> value)
        {
            lock (dbm)
                dbm.GetDatabase().Set(key, value);
        }

        bool IDbm.TryGet(ReadOnlySpan<byte> key, out ReadOnlyMemory<byte> value)
        {
            lock (dbm)
                return dbm.GetDatabase().TryGet(key, out value);
        }

        void IDbm.Delete(ReadOnlySpan<byte> key)
        {
            lock (dbm)
                dbm.GetDatabase().Delete(key);
        }

        public IEnumerable<(ReadOnlyMemory<byte> Key, ReadOnlyMemory<byte> Value)> Enumerate()
        {
            // Locks the shared session for the whole life of the enumerator; writers of this id
            // wait until it is disposed.
            return new LockingEnumerable(dbm.GetDatabase().Enumerate(), dbm);
        }

        public void Flush()
        {
            lock (dbm)
                dbm.GetDatabase().Flush();
        }

        public void Reset()
        {
            lock (dbm)
            {
                dbm.GetDatabase().Reset();
                // Runs while the session lock is still held; if this was the last holder, the
                // session is removed here and Create below builds a new one.
                this.Dispose();
                reset();
                Create();
            }
        }

        public object GetService(Type serviceType)
        {
            // Offers the defragment service only when the shared database itself supports it; any
            // other type gives null.
            return serviceType == typeof(IDefragmentDbm) && dbm.GetDatabase().AsService<IDefragmentDbm>() != null
                ? this : null;
        }

        public event EventHandler<DbmDefragmentEventArgs> Defragment;

        private void OnInnerDefragment(object s, DbmDefragmentEventArgs e)
        {
            Defragment.Raise(this, e);
        }

        private sealed class LockingEnumerable : IEnumerable<(ReadOnlyMemory<byte> Key, ReadOnlyMemory<byte> Value)>
        {
            private readonly IEnumerable<(ReadOnlyMemory<byte> Key, ReadOnlyMemory<byte> Value)> enumerable;
            private readonly object lockObject;

            public LockingEnumerable(IEnumerable<(ReadOnlyMemory<byte> Key, ReadOnlyMemory<byte> Value)> enumerable, object lockObject)
            {
                this.enumerable = enumerable;
                this.lockObject = lockObject;
            }

            public IEnumerator<(ReadOnlyMemory<byte> Key, ReadOnlyMemory<byte> Value)> GetEnumerator()
            {
                return new LockingEnumerator(enumerable.GetEnumerator(), lockObject);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        private sealed class LockingEnumerator : IEnumerator<(ReadOnlyMemory<byte> Key, ReadOnlyMemory<byte> Value)>
        {
            private readonly IEnumerator<(ReadOnlyMemory<byte> Key, ReadOnlyMemory<byte> Value)> enumerator;
            private readonly object lockObject;

            public LockingEnumerator(IEnumerator<(ReadOnlyMemory<byte> Key, ReadOnlyMemory<byte> Value)> enumerator, object lockObject)
            {
                this.lockObject = lockObject;
                // The lock is taken when the enumerator is created and released only in Dispose,
                // which must run on the same thread, as Monitor.Exit requires. Because Monitor is
                // re-entrant, that thread can still call Set or Delete inside the loop.
                Monitor.Enter(this.lockObject);
                this.enumerator = enumerator;
            }

            public void Dispose()
            {
                Monitor.Exit(lockObject);
            }

            public bool MoveNext()
            {
                return enumerator.MoveNext();
            }

            public void Reset()
            {
                enumerator.Reset();
            }

            public (ReadOnlyMemory<byte> Key, ReadOnlyMemory<byte> Value) Current => enumerator.Current;

            object IEnumerator.Current => enumerator.Current;
        }
    }
}
