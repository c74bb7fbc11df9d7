using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GalrozaOne.Aspect;
using GalrozaOne.Events;
using GalrozaOne.Exceptions;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Threading;

namespace GalrozaOne.Dbm
{
    /// <summary>
    /// A DBM class that automatically defragments its files in the background
    /// </summary>
    /// <seealso cref="IDbm" />
    public class DefragmentDbm<TDbm> : IDbm, IDefragmentDbm
        where TDbm : class, IDbm
    {
        private OpenMainDelegate _backingDbmCtor;
        private OpenInsertionLogDelegate _openInsertionLog;
        private OpenDeletionLogDelegate _openDeletionLog;
        private OpenNewMainDelegate _openNewBackingDbm;
        private FinalizeNewMainDelegate _finalizeNewBackingDbm;
        private bool _asyncDefragment;

        private TDbm? _backingDbm;

        private readonly object _backingDbmLock = new();
        private (TDbm insertionLog, TDbm deletionLog)? _insertLogs;

        private readonly object _backgroundLock = new();
        private WaitHandle? _background;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefragmentDbm{TDbm}" /> class.
        /// </summary>
        /// <param name="openMain">The main open function.</param>
        /// <param name="openInsertionLog">The insertion log open function.</param>
        /// <param name="openDeletionLog">The deletion log open function.</param>
        /// <param name="openTemp">The temporary new-main open function.</param>
        /// <param name="endTemp">The end temporary function.</param>
        /// <param name="asyncDefragment">if set to <c>true</c> defragmenting is done asynchronously.</param>
        public DefragmentDbm(OpenMainDelegate openMain, OpenInsertionLogDelegate openInsertionLog, OpenDeletionLogDelegate openDeletionLog, OpenNewMainDelegate openTemp, FinalizeNewMainDelegate endTemp, bool asyncDefragment = true)
        {
            Initialize(openMain, openInsertionLog, openDeletionLog, openTemp, endTemp, asyncDefragment);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DefragmentDbm{TDbm}" /> class.
        /// </summary>
        protected DefragmentDbm()
        { }

        /// <summary>
        /// Gets the backing database manager (and opens it if needed).
        /// </summary>
        /// <returns></returns>
        private TDbm GetBackingDbm()
        {
            return EnsureBackingDbm();
        }

        /// <summary>
        /// Ask for defragmentation.
        /// </summary>
        public event EventHandler<DbmDefragmentEventArgs>? Defragment;

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="openMain">The main open function.</param>
        /// <param name="openInsertionLog">The insertion log open function.</param>
        /// <param name="openDeletionLog">The deletion log open function.</param>
        /// <param name="openTemp">The temporary new-main open function.</param>
        /// <param name="endTemp">The end temporary function.</param>
        /// <param name="asyncDefragment">if set to <c>true</c> defragmenting is done asynchronously.</param>
        protected void Initialize(OpenMainDelegate openMain, OpenInsertionLogDelegate openInsertionLog, OpenDeletionLogDelegate openDeletionLog, OpenNewMainDelegate openTemp, FinalizeNewMainDelegate endTemp, bool asyncDefragment)
        {
            _backingDbmCtor = openMain;
            _openInsertionLog = openInsertionLog;
            _openDeletionLog = openDeletionLog;
            _openNewBackingDbm = openTemp;
            _finalizeNewBackingDbm = endTemp;
            _asyncDefragment = asyncDefragment;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            (_background ?? BeginDefragment(SeekOrigin.End))?.WaitOne();
            _backingDbm?.Dispose();
            lock (_backingDbmLock)
            {
                _insertLogs?.insertionLog?.Dispose();
                _insertLogs?.deletionLog?.Dispose();
            }
        }

        /// <summary>
        /// Ensures the backing database is open.
        /// </summary>
        /// <returns></returns>
        private TDbm EnsureBackingDbm()
        {
            if (_backingDbm != null)
                return _backingDbm;
            _backingDbm = _backingDbmCtor();
            // Opening the main store offers handlers a defragment pass with SeekOrigin.Begin; when
            // it runs in the background the open blocks until it ends.
            BeginDefragment(SeekOrigin.Begin)?.WaitOne();
            return _backingDbm;
        }

        /// <summary>
        /// Called when [ask defragment].
        /// </summary>
        /// <param name="e">The <see cref="DbmDefragmentEventArgs"/> instance containing the event data.</param>
        protected void OnAskDefragment(DbmDefragmentEventArgs e)
        {
            EventUtility.Raise(Defragment, this, e);
        }

        /// <summary>
        /// Asks for defragmentation. Handlers should return whether they are OK for defragment or not.
        /// </summary>
        /// <param name="seekOrigin">The seek origin.</param>
        protected virtual bool DoAskDefragment(SeekOrigin seekOrigin, TDbm mainDbm)
        {
            var eventArgs = new DbmDefragmentEventArgs(seekOrigin);
            OnAskDefragment(eventArgs);
            return eventArgs.Defragment;
        }

        private WaitHandle? BeginDefragment(SeekOrigin seekOrigin)
        {
            // Handlers decide through the event; no store open or a refusal means no pass and a
            // null handle.
            if (_backingDbm == null || !DoAskDefragment(seekOrigin, _backingDbm))
                return null;
            // In synchronous mode the pass runs on the caller's thread and exceptions reach the
            // caller directly.
            if (!_asyncDefragment)
            {
                RunDefragment();
                return null;
            }
            ManualResetEvent wait;
            DefragmentWaitHandle background;
            lock (_backgroundLock)
            {
                // Only one background pass at a time; a request made while one runs returns null
                // and does not wait.
                if (_background != null)
                    return null;
                wait = new ManualResetEvent(false);
                background = new DefragmentWaitHandle(wait);
                _background = background;
            }
            Fiber.Start("Defragment", () =>
            {
                try
                {
                    RunDefragment();
                }
                catch (Exception ex)
                {
                    // The exception is kept and rethrown by the wait handle on the thread that
                    // waits for the pass.
                    background.PendingException = ex;
                }
                finally
                {
                    wait.Set();
                    // Cleared after Set, so a waiter may wake a moment before a new pass can be
                    // started.
                    _background = null;
                }
            });
            return background;
        }

        private void RunDefragment()
        {
            TDbm? oldBacking = null, insertLog = null, deleteLog = null;
            try
            {
                Log.Log9.WriteDebug($"Defragmenting DBM...");
                oldBacking = _backingDbm;
                if (oldBacking == null)
                    return;
                insertLog = _openInsertionLog();
                deleteLog = _openDeletionLog();
                // From here on Set and Delete go to the logs instead of the main store, so the
                // full copy below runs from a store nobody writes to.
                lock (_backingDbmLock)
                    _insertLogs = (insertLog, deleteLog);
                var newDbm = _openNewBackingDbm();
                // This copy runs without the lock, so reads and writes go on during the long part
                // of the pass.
                foreach (var (key, data) in oldBacking.Enumerate())
                {
                    newDbm.Set(key.Span, data.Span);
                }
                Log.Log9.WriteDebug($"Appending log to new DBM...");
                // Held while the logs are replayed and the stores are switched, so no write can
                // land in a log after it has been replayed.
                lock (_backingDbmLock) // locked from now, this is very fast
                {
                    // Insertions are replayed before deletions; a key written after a delete was
                    // removed from the deletion log, so only keys still deleted are removed here.
                    foreach (var (key, data) in insertLog.Enumerate())
                        newDbm.Set(key.Span, data.Span);
                    foreach (var (key, _) in deleteLog.Enumerate())
                        newDbm.Delete(key.Span);
                    _finalizeNewBackingDbm(oldBacking, insertLog, deleteLog, newDbm);
                    _insertLogs = null;
                    // The main store is reopened through the constructor delegate, so the finalize
                    // delegate has to leave the new content where that delegate opens it.
                    _backingDbm = _backingDbmCtor();
                }
            }
            catch (FileSystem9SharingViolationException)
            {
                // A sharing violation drops this pass quietly; what was written to the logs goes
                // back to the main store, which takes the writes again.
                lock (_backingDbmLock)
                {
                    if (_insertLogs != null)
                    {
                        foreach (var (key, data) in insertLog!.Enumerate())
                            oldBacking!.Set(key.Span, data.Span);
                        foreach (var (key, _) in deleteLog!.Enumerate())
                            oldBacking!.Delete(key.Span);
                        _insertLogs = null;
                    }
                }
                insertLog?.Dispose();
                deleteLog?.Dispose();
                return;
            }
            catch (DbmCorruptionException ex)
            {
                Log.Log9.WriteError($"DBM exception during DBM defragmentation: {ex}");
                throw;
            }
            catch (Exception ex)
            {
                Log.Log9.WriteError($"Exception during DBM defragmentation: {ex}");
                // Any other failure is wrapped as corruption, because the store may be left half
                // switched.
                throw new DbmCorruptionException((ExceptionCode)"E2143", ex);
            }
        }

        /// <summary>
        /// Gets the maximum length of the key.
        /// </summary>
        /// <value>
        /// The maximum length of the key.
        /// </value>
        public int? MaximumKeyLength => GetBackingDbm().MaximumKeyLength;

        /// <summary>
        /// Sets the specified key with its associated data.
        /// </summary>
        /// <param name="key">The key to set.</param>
        /// <param name="data">The data.</param>
        public void Set(ReadOnlySpan<byte> key, ReadOnlySpan<byte> data)
        {
            // Opens the main store before the lock is taken.
            GetBackingDbm();
            lock (_backingDbmLock) // ensures it's called by BeginDefragment that it's not included
            {
                // During a pass a write goes to the insertion log and clears any pending delete of
                // the same key.
                if (_insertLogs is (var insertLog, var deleteLog))
                {
                    insertLog.Set(key, data);
                    deleteLog.Delete(key);
                    return;
                }
                GetBackingDbm().Set(key, data);
            }
            // Every write outside a pass offers handlers a defragment pass with
            // SeekOrigin.Current.
            var background = BeginDefragment(SeekOrigin.Current);
            background?.WaitOne();
        }

        /// <summary>
        /// Tries to find data with specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="data">The data.</param>
        /// <returns>Whether value was found.</returns>
        public bool TryGet(ReadOnlySpan<byte> key, out ReadOnlyMemory<byte> data)
        {
            lock (_backingDbmLock) // ensures it's called by Defragment that it's not included
            {
                // The insertion log is checked first, and a key in the deletion log reads as
                // missing until the pass ends.
                var (insertLog, deleteLog) = _insertLogs ?? default;
                if (insertLog != null && insertLog.TryGet(key, out data))
                    return true;
                if (deleteLog != null && deleteLog.TryGet(key, out _))
                {
                    data = default;
                    return false;
                }
            }
            return GetBackingDbm().TryGet(key, out data);
        }

        /// <summary>
        /// Deletes the key with its associated data.
        /// </summary>
        /// <param name="key">The key.</param>
        public void Delete(ReadOnlySpan<byte> key)
        {
            // Opens the main store before the lock is taken.
            GetBackingDbm();
            lock (_backingDbmLock) // ensures it's called by BeginDefragment that it's not included
            {
                if (_insertLogs is (var insertLog, var deleteLog))
                {
                    insertLog.Delete(key);
                    // A delete during a pass is recorded as a key with empty data in the deletion
                    // log, and dropped from the insertion log.
                    deleteLog.Set(key, default);
                    return;
                }
                GetBackingDbm().Delete(key);
            }
            var background = BeginDefragment(SeekOrigin.Current);
            background?.WaitOne();
        }

        /// <summary>
        /// Enumerates all the data in this instance.
        /// </summary>
        /// <returns>
        /// Enumeration of all the data.
        /// </returns>
        public IEnumerable<(ReadOnlyMemory<byte> Key, ReadOnlyMemory<byte> Value)> Enumerate()
        {
            // During a pass keys found in the logs are hidden from the main store, and the
            // insertion log is appended.
            var result = GetBackingDbm().Enumerate();
            var (insertLog, deleteLog) = _insertLogs ?? default;
            if (insertLog != null)
                result = result.Where(e => !insertLog.TryGet(e.Key.Span, out _) && !deleteLog.TryGet(e.Key.Span, out _)).Concat(insertLog.Enumerate());
            return result;
        }

        /// <summary>
        /// Flushes data to disk.
        /// </summary>
        void IDbm.Flush()
        {
            GetBackingDbm().Flush();
            lock (_backingDbmLock) // ensures it's called by BeginDefragment that it's not included
            {
                if (_insertLogs is (var insertLog, var deleteLog))
                {
                    insertLog.Flush();
                    deleteLog.Flush();
                }
            }
        }

        /// <summary>
        /// Empties this DBM.
        /// </summary>
        void IDbm.Reset()
        {
            _backingDbm?.Reset();
            lock (_backingDbmLock) // ensures it's called by BeginDefragment that it's not included
            {
                if (_insertLogs is (var insertLog, var deleteLog))
                {
                    insertLog.Reset();
                    deleteLog.Reset();
                }
            }
        }

        /// <summary>
        /// Opens the main DBM.
        /// </summary>
        /// <returns>Opened main DBM</returns>
        public delegate TDbm OpenMainDelegate();
        /// <summary>
        /// Opens the insertion log.
        /// </summary>
        /// <returns>Insertion log; will be inserted at end of mgain DBM open</returns>
        public delegate TDbm OpenInsertionLogDelegate();
        /// <summary>
        /// Opens the deletion log.
        /// </summary>
        /// <returns>Insertion log; will be inserted at end of mgain DBM open</returns>
        public delegate TDbm OpenDeletionLogDelegate();
        /// <summary>
        /// Opens a new (temporary) DBM.
        /// </summary>
        /// <returns>Temporary DBM to use for recomposition</returns>
        public delegate TDbm OpenNewMainDelegate();
        /// <summary>
        /// Finalizes new main DBM when job is done.
        /// </summary>
        /// <param name="mainDbm">The main DBM to wipe out.</param>
        /// <param name="newMainDbm">The new main database manager.</param>
        public delegate void FinalizeNewMainDelegate(TDbm? mainDbm, TDbm insertionLog, TDbm deletionLog, TDbm newMain);

        /// <summary>
        /// Wait handle that rethrows the exception raised during background defragmentation.
        /// </summary>
        [LightDispose]
        private sealed class DefragmentWaitHandle : WaitHandle
        {
            private readonly WaitHandle _waitHandle;

            public Exception? PendingException;

            /// <summary>
            /// Initializes a new instance of the <see cref="DefragmentWaitHandle"/> class.
            /// </summary>
            /// <param name="waitHandle">The wait handle.</param>
            public DefragmentWaitHandle(WaitHandle waitHandle)
            {
                _waitHandle = waitHandle;
                // Shares the native handle, so plain waits on this object also wait on the inner
                // event.
                SafeWaitHandle = waitHandle.SafeWaitHandle;
            }

            /// <summary>
            /// Releases managed resources.
            /// </summary>
            /// <param name="force">if set to <c>true</c> aspect would dispose all disposable member fields.</param>
            public void LightDispose(bool force)
            {
                _waitHandle.Dispose();
            }

            /// <summary>
            /// Waits the one.
            /// </summary>
            /// <returns></returns>
            public override bool WaitOne()
            {
                return WaitOne(-1);
            }

            /// <summary>
            /// Waits the one.
            /// </summary>
            /// <param name="millisecondsTimeout">The milliseconds timeout.</param>
            /// <returns></returns>
            public override bool WaitOne(int millisecondsTimeout)
            {
                // Rethrows the background exception on every wait after the pass failed, even when
                // the wait timed out.
                var b = _waitHandle.WaitOne(millisecondsTimeout);
                if (PendingException != null)
                    throw PendingException;
                return b;
            }

            /// <summary>
            /// Waits the one.
            /// </summary>
            /// <param name="millisecondsTimeout">The milliseconds timeout.</param>
            /// <param name="exitContext">if set to <c>true</c> [exit context].</param>
            /// <returns></returns>
            public override bool WaitOne(int millisecondsTimeout, bool exitContext)
            {
                var b = _waitHandle.WaitOne(millisecondsTimeout, exitContext);
                if (PendingException != null)
                    throw PendingException;
                return b;
            }

            /// <summary>
            /// Waits the one.
            /// </summary>
            /// <param name="timeout">The timeout.</param>
            /// <returns></returns>
            public override bool WaitOne(TimeSpan timeout)
            {
                // Timeouts longer than int milliseconds overflow in this cast.
                return WaitOne((int)timeout.TotalMilliseconds);
            }

            /// <summary>
            /// Waits the one.
            /// </summary>
            /// <param name="timeout">The timeout.</param>
            /// <param name="exitContext">if set to <c>true</c> [exit context].</param>
            /// <returns></returns>
            public override bool WaitOne(TimeSpan timeout, bool exitContext)
            {
                return WaitOne((int)timeout.TotalMilliseconds, exitContext);
            }
        }
    }
}
