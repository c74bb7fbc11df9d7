using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.Utility;
using Mono.Unix.Native;

// ReSharper disable PossibleNullReferenceException

namespace GalrozaOne.Unix.IO.FS9
{
    public abstract partial class PosixFileSystem9 : FileSystem9<PosixEntry>, IAuditFileSystem9, ICopyFileSystem9, INotifyFileSystem9, IDriveFileSystem9, INameFileSystem9, IAttributesFileSystem9, IOwnerFileSystem9, IChildrenComponentSystem
    {
        #region INotifyFileSystem9 Members

        /// <summary>
        /// Stops listening to the specified root.
        /// </summary>
        /// <param name="path">The root.</param>
        /// <returns>Whether stopping listening could be done.</returns>
        private bool StopListenPath(AnyPath path) => GetNotifyFileSystem().StopListen(path);

        /// <summary>
        /// Stops listening to any root.
        /// </summary>
        private void StopListenAll() => GetNotifyFileSystem().StopListen();

        /// <summary>
        /// Subscribes a handler to entry changes.
        /// </summary>
        /// <param name="handler">The handler.</param>
        private void AddEntryChangedHandler(EventHandler<NotifyFileSystem9EventArgs> handler) => GetNotifyFileSystem().EntryChanged += handler;

        /// <summary>
        /// Unsubscribes a handler from entry changes.
        /// </summary>
        /// <param name="handler">The handler.</param>
        private void RemoveEntryChangedHandler(EventHandler<NotifyFileSystem9EventArgs> handler) => GetNotifyFileSystem().EntryChanged -= handler;

        #endregion

        private void AddIoChangedHandler(EventHandler<IOEventArgs> handler)
        {
            // Lock-free add: the combined delegate is stored only if the field still holds the
            // snapshot, otherwise the loop retries with the newer value so no concurrent
            // subscription is lost.
            EventHandler<IOEventArgs>? snapshot;
            do
                snapshot = ioChangedHandlers;
            while (Interlocked.CompareExchange(ref ioChangedHandlers, (EventHandler<IOEventArgs>?)Delegate.Combine(snapshot, handler), snapshot) != snapshot);
        }

        private void RemoveIoChangedHandler(EventHandler<IOEventArgs> handler)
        {
            // Same compare-and-swap loop as for adding; Delegate.Remove leaves the field unchanged
            // when the handler was never subscribed.
            EventHandler<IOEventArgs>? snapshot;
            do
                snapshot = ioChangedHandlers;
            while (Interlocked.CompareExchange(ref ioChangedHandlers, (EventHandler<IOEventArgs>?)Delegate.Remove(snapshot, handler), snapshot) != snapshot);
        }

        private void AddIoCompletedHandler(EventHandler<IOEventArgs> handler)
        {
            // Completion handlers live in changeHandler, not ioChangedHandlers; the same retry
            // loop keeps concurrent adds from overwriting each other.
            EventHandler<IOEventArgs>? snapshot;
            do
                snapshot = changeHandler;
            while (Interlocked.CompareExchange(ref changeHandler, (EventHandler<IOEventArgs>?)Delegate.Combine(snapshot, handler), snapshot) != snapshot);
        }

        private void RemoveIoCompletedHandler(EventHandler<IOEventArgs> handler)
        {
            // The retry loop repeats until no other thread changed changeHandler between the read
            // and the exchange.
            EventHandler<IOEventArgs>? snapshot;
            do
                snapshot = changeHandler;
            while (Interlocked.CompareExchange(ref changeHandler, (EventHandler<IOEventArgs>?)Delegate.Remove(snapshot, handler), snapshot) != snapshot);
        }

        /// <summary>
        /// Gets the entry names.
        /// </summary>
        /// <returns>The entry names.</returns>
        private IEnumerable<string> GetEntryNames() => entryNames;

        /// <summary>
        /// Attempts a fast copy, using a hard link or a native file copy.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="times">The entry times.</param>
        /// <param name="target">The target.</param>
        /// <param name="options">The options.</param>
        /// <param name="copyCallback">The copy callback.</param>
        /// <param name="transaction">The transaction.</param>
        /// <param name="security"></param>
        /// <returns><c>true</c> if copy could be done; <c>false</c> if default should be used (=> copy).</returns>
        private bool CopyEntry(AnyPath source, DateTime?[] times, AnyPath target,
            EntryCopyOptions options,
            FileSystem9CopyCallback copyCallback,
            TransactionSource transaction,
            IdentitySource identitySource)
        {
            //
            // Support only basic copy (no callbacks, timestamps, etc.)
            //
            if (options.HasOther(EntryCopyOptions.HardLink | EntryCopyOptions.Overwrite | EntryCopyOptions.ContinueOnException))
                return false;

            // Containers are never fast-copied; returning false leaves directories to the default
            // recursive copy.
            var sourceEntry = GetStat(source);
            if (sourceEntry.IsContainer)
                return false;

            var overwrite = options.HasAny(EntryCopyOptions.Overwrite);
            var to = GetEntryPath(target);

            // Without Overwrite the target is checked up front, so an existing target raises
            // FileSystem9EntryAlreadyExistsException rather than reaching link or File.Copy.
            if (!overwrite)
            {
                if (this.Exists(to))
                    throw new FileSystem9EntryAlreadyExistsException("Target already exists", to);
            }

            if (options.HasAny(EntryCopyOptions.HardLink))
            {
                // call link
                if (options.HasOther(EntryCopyOptions.HardLink))
                    return false;
                // A hard link needs source and target on the same file system; a non-zero return
                // from link makes the caller fall back to its default copy instead of throwing.
                return Syscall.link(sourceEntry.LiteralPath, to.ToPlatform()) == 0;
            }
            // else copy
            Log9.WriteLowDebug("Using System.IO.File.Copy");

            try
            {
                Access(() => System.IO.File.Copy(sourceEntry.LiteralPath, to.ToPlatform(), overwrite), to);
            }
            catch (IOException)
            {
                // Every IOException from File.Copy is reported as an existing target, even when
                // another I/O error caused it.
                throw new FileSystem9EntryAlreadyExistsException("Target already exists", to);
            }

            return true;
        }

        /// <summary>
        /// Opens the file as <see cref="EntryStream"/>.
        /// </summary>
        /// <param name="path">Entry path.</param>
        /// <param name="access">The access.</param>
        /// <param name="overwrite">if set to <c>true</c> file is overwritten if it exists.</param>
        /// <returns>Entry stream.</returns>
        private EntryStream OpenStream(EntryPath path, EntryAccess access, bool overwrite)
        {
            // With overwrite, the existing content is dropped, so no stale data remains past the
            // new writes.
            var stream = TryOpenFile(path, access);
            if (overwrite)
                stream.SetLength(0);
            return stream;
        }

        #region IFileSystem9<PosixEntry> Members

        /// <summary>
        /// Creates a child entry from a directory listing.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="directory">The directory.</param>
        /// <param name="name">The name.</param>
        /// <param name="type">The entry type.</param>
        /// <returns>
        /// The entry.
        /// </returns>
        private PosixEntry CreateEntry(int position, PosixEntry directory, string name, byte type)
        {
            // Entries from a listing carry no stat yet; the directory and symbolic-link flags come
            // from the listing type byte.
            return new PosixEntry(directory / name, IsDirectoryType(type), IsSymbolicLinkType(type), null);
        }

        private PosixEntry? FindEntry(AnyPath path)
        {
            // check if entry exists using stat
            var entry = TryParse(path, false, null, null);
            if (entry == null)
                return null;
            // An entry already parsed as PosixEntry is returned as is; other entries are stat'ed
            // and wrapped, or null when the stat fails.
            var posixEntry = entry as PosixEntry;
            if (posixEntry != null)
                return posixEntry;
            var stat = PosixEntry.TryLoadStat(ToLiteralPath(entry));
            if (stat != null)
            {
                return new PosixEntry((EntryPath)entry, null, null, stat);
            }

            return null;
        }

        /// <summary>
        /// Moves an entry.
        /// </summary>
        /// <param name="source">Source path.</param>
        /// <param name="target">Target path.</param>
        /// <param name="options">Options</param>
        /// <param name="transactionSource">The transaction.</param>
        /// <param name="security"></param>
        private bool MoveEntry(AnyPath source, AnyPath target, EntryMoveOptions options, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // Any option beyond Overwrite, RemoveContainer and NoLocking makes this fast path
            // decline, so the caller uses its default move.
            if (options.HasOther(EntryMoveOptions.Overwrite | EntryMoveOptions.RemoveContainer | EntryMoveOptions.NoLocking))
                return false;

            var overwrite = options.HasAny(EntryMoveOptions.Overwrite);
            var sourceEntry = GetStat(source);
            var to = GetEntryPath(target);
            var existing = TryGetEntry(to);
            if (existing != null)
            {
                if (sourceEntry.IsContainer)
                {
                    // container must be removed to do this
                    return false;
                }

                // A file never replaces a directory here; false leaves that case to the default
                // move.
                if (existing.IsContainer)
                    return false;

                // An existing file target without Overwrite throws, carrying the source entry in
                // Data; with Overwrite, false hands the replacement to the default move.
                if (!overwrite)
                    throw new FileSystem9EntryAlreadyExistsException("Target already exists", to) { Data = { { "source", sourceEntry } } };
                return false;
            }

            Log9.WriteLowDebug("Using System.IO.File/Directory.Move");

            try
            {
                // Files and directories both go through rename, which only works within one file
                // system.
                if (sourceEntry.IsContainer)
                    Access(() => Stdlib.rename(sourceEntry.LiteralPath, to.ToPlatform()), to);
                else
                    Access(() => Stdlib.rename(sourceEntry.LiteralPath, to.ToPlatform()), to);
            }
            catch (Exception e)
            {
                // The failure is logged, then rethrown unchanged so callers still see the original
                // exception.
                Log9.WriteDebug($"Can’t move {source.LiteralPath} to {to.ToPlatform()}: {e}");
                throw;
            }

            return true;
        }

        /// <summary>
        /// Tries the parse path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        private EntryPath? ParsePath(string path)
        {
            // Strings that parse as a URI are not POSIX paths, so null lets another parser handle
            // them.
            if (EntryPath.TryFromUri(path) != null)
                return null;
            var entry = EntryPath.FromUnix(path);

            // first component holding an antislash => no.
            if (entry.Length > 0)
            {
                // A backslash in the first component suggests a Windows path, so the string is
                // refused.
                if (entry[0].Contains('\\'))
                    return null;
            }

            Log9.WriteLowDebug($"PosixFS9.TryParsePath: {path} --> {entry.ToDebugString()}");

            if (entry.IsAbsolute)
                return entry;

            // Relative paths are resolved against the process current directory, e.g. "a/b" in
            // "/home/x" gives "/home/x/a/b".
            return EntryPath.FromUnix(Environment.CurrentDirectory) / entry;
        }

        #endregion
    }
}
