namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment;

using System.Collections.Immutable;
using System.Runtime.InteropServices;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.IO.Security.Key;

/// <summary>
/// A fragment based file system.
/// </summary>
/// <seealso cref="FileSystem9{T}" />
partial class FragmentFileSystem9
{
    /// <summary>
    /// Tries to purge the given paths. Not supported here.
    /// </summary>
    private bool TryPurge(IEnumerable<AnyPath> anyPaths, EntryAccess access, TransactionSource source, IdentitySource identitySource)
    {
        // Always false, so callers must cope with purges not being done here.
        return false;
    }

#if false // an older form of EnumerateDirectoriesChildren, which TryLoadDirectoriesChildren uses
    /// <summary>
    /// Groups the given entry paths.
    /// </summary>
    private IEnumerable<IGrouping<EntryPath, EntryPath>> GroupEntryPaths(IEnumerable<EntryPath> paths, int bufferSize, TransactionSource source, IdentitySource identitySource)
    {
        // Paths with no existing entry are dropped silently, so the groups can hold fewer paths
        // than were given; grouping is by entry version, and bufferSize is not used.
        return from entryPath in paths
               let entry = FindEntry(entryPath, source, identitySource)
               where entry != null
               group entryPath by entry.Version;
    }

#endif

    /// <summary>
    /// Moves an entry to a new path.
    /// </summary>
    private bool MoveEntry(AnyPath origin, AnyPath target, EntryMoveOptions options, TransactionSource source, IdentitySource identitySource)
    {
        var targetPath = GetEntryPath(target);
        // The target is checked before the origin is read, so an occupied target fails the move
        // before anything in the backing store changes.
        if (FindEntry(targetPath, source, identitySource) is not null)
            throw new FileSystem9EntryAlreadyExistsException("Can't move to an existing target", targetPath);
        // get source now, as the target _may_ be the same as origin (case changes)
        var fragmentEntry = GetExistingEntry(origin, source, identitySource);
        // analyses path move
        foreach (var (sourcePath, versionTargetPath) in GetVersionBackings(fragmentEntry, targetPath, source, identitySource))
        {
            // Each pair maps a version's source path to its target: a missing target means that
            // version is deleted, a missing source means only a name record is written under the
            // new parent, and a pair with both ends stops the loop.
            if (versionTargetPath is null)
                // remove source
                GetInnerFileSystem().Delete(sourcePath, null, EntryAccess.RemoveFragments, false, null, null);
            else if (sourcePath is null)
            {
                // get parent (from root if required) and change name
                var newParent = GetOrCreateDirectoryEntry(targetPath.GetParent(), true, source, identitySource);
                // Only the first item of the backing-name tuple is used; it is recorded next to
                // the clear target name so the parent can map one to the other.
                var oldName = BuildBackingName(targetPath.Name).Item1;
                WriteInfoRecord(newParent, oldName, targetPath.Name, source, identitySource);
            }
            else
                // actual move
                return false;
        }
        // Reached only when no version needed an actual move, including when there were no
        // versions at all.
        return true;
    }

    /// <summary>
    /// Parses the path and refreshes the fragment entry when one is found.
    /// </summary>
    private EntryPath? ParsePath(AnyPath path, bool allowRoot, TransactionSource? source, IdentitySource? identitySource)
    {
        var entryPath = base.TryParse(path, allowRoot, source, identitySource);
        // Only parse results that are fragment entries get refreshed; other entry paths are
        // returned as parsed.
        var entry = entryPath as FragmentEntry;
        entry?.RefreshIfNeeded(this, source, identitySource);
        return entryPath;
    }

    /// <summary>
    /// Parses the version string.
    /// </summary>
    /// <param name="s">The s.</param>
    /// <returns></returns>
    private EntryPath? ResolveEntryPath(string s)
    {
        return null;
    }

    /// <summary>
    /// Finds the fragment entry matching the given path.
    /// </summary>
    private EntryPath? FindFragmentEntry(EntryPath path, TransactionSource? source, IdentitySource? identitySource)
    {
        return FindEntry(path, source, identitySource);
    }

    /// <summary>
    /// Converts the given paths to entry paths.
    /// </summary>
    private ImmutableArray<EntryPath> ToEntryPaths(IEnumerable<AnyPath> anyPaths, TransactionSource? source, IdentitySource? identitySource)
    {
        // Yields one null element per input path, so the array length matches the input count
        // while no element may be dereferenced; the array built here is wrapped without another
        // copy.
        return ImmutableCollectionsMarshal.AsImmutableArray(anyPaths.Select(_ => (EntryPath)null!).ToArray());
    }

    /// <summary>
    /// Tells whether fragments can be written for the given paths. Not supported here.
    /// </summary>
    private bool CanWriteFragments(IEnumerable<(AnyPath path, byte[]? version)> pathsWithVersions, EntryAccess access, TransactionSource? source, IdentitySource? identitySource)
    {
        return false;
    }

    /// <summary>
    /// Writes a fragment.
    /// </summary>
    private void WriteFragment(byte[] buffer, int index, int length, DateTime lastWriteTime, TransactionSource? source, IdentitySource? identitySource)
    {
        // Passes null for the reference: it is computed from the data.
        WriteFragment(buffer, index, length, lastWriteTime, source, identitySource, null);
    }

    /// <summary>
    /// Adds a handler to the ended I/O notifications.
    /// </summary>
    private void AddNotifiedHandler(EventHandler<IOEventArgs> value)
    {
        EventHandler<IOEventArgs>? handler = ioEndedHandler;
        EventHandler<IOEventArgs>? previous;
        // Lock-free update: combine against the last seen value and publish only if no other
        // thread changed the field meanwhile; on a lost race the loop retries with the newer
        // value, so concurrent subscriptions are never dropped.
        do
        {
            previous = handler;
            var combined = (EventHandler<IOEventArgs>?)Delegate.Combine(previous, value);
            handler = Interlocked.CompareExchange(ref ioEndedHandler, combined, previous);
        } while (!ReferenceEquals(handler, previous));
    }

    /// <summary>
    /// Removes a handler from the ended I/O notifications.
    /// </summary>
    private void RemoveNotifiedHandler(EventHandler<IOEventArgs> value)
    {
        EventHandler<IOEventArgs>? handler = ioEndedHandler;
        EventHandler<IOEventArgs>? previous;
        do
        {
            previous = handler;
            // Delegate.Remove returns null once the last handler goes, which leaves the field null
            // as it started; removing a handler that was never added leaves the list unchanged.
            var remaining = (EventHandler<IOEventArgs>?)Delegate.Remove(previous, value);
            handler = Interlocked.CompareExchange(ref ioEndedHandler, remaining, previous);
        } while (!ReferenceEquals(handler, previous));
    }

    /// <summary>
    /// Adds a handler to the I/O notifications.
    /// </summary>
    private void AddPendingHandler(EventHandler<IOEventArgs> value)
    {
        EventHandler<IOEventArgs>? handler = ioEventHandler;
        EventHandler<IOEventArgs>? previous;
        do
        {
            previous = handler;
            var combined = (EventHandler<IOEventArgs>?)Delegate.Combine(previous, value);
            handler = Interlocked.CompareExchange(ref ioEventHandler, combined, previous);
        } while (!ReferenceEquals(handler, previous));
    }

    /// <summary>
    /// Removes a handler from the I/O notifications.
    /// </summary>
    private void RemovePendingHandler(EventHandler<IOEventArgs> value)
    {
        EventHandler<IOEventArgs>? handler = ioEventHandler;
        EventHandler<IOEventArgs>? previous;
        // Same compare-and-swap retry as the other handler methods, here on the pending I/O
        // handler field.
        do
        {
            previous = handler;
            var remaining = (EventHandler<IOEventArgs>?)Delegate.Remove(previous, value);
            handler = Interlocked.CompareExchange(ref ioEventHandler, remaining, previous);
        } while (!ReferenceEquals(handler, previous));
    }

    /// <summary>
    /// Gets the batch size.
    /// </summary>
    private int GetBatchSize()
    {
        // Read from the batch file system on each call, so later changes there show up here.
        return GetBatchFileSystem().BatchSize;
    }

    /// <summary>
    /// Gets the file system name.
    /// </summary>
    private string GetFragmentName()
    {
        return fileSystemName;
    }

    /// <summary>
    /// Sets the file system name.
    /// </summary>
    private void SetFragmentName(string value)
    {
        fileSystemName = value;
    }

    /// <summary>
    /// Gets the encryption key.
    /// </summary>
    private EncryptionKeyspan GetEncryptionKey()
    {
        return parameters.EncryptionKey;
    }

    /// <summary>
    /// Gets an optional immediate fragment size.
    /// </summary>
    private int? GetImmediateFragmentSize()
    {
        return parameters.ImmediateFragmentSize;
    }

    /// <summary>
    /// Gets the name encryption algorithm.
    /// </summary>
    private string GetNameEncryptionAlgorithm()
    {
        return parameters.NameEncryptionAlgorithm;
    }

    /// <summary>
    /// Gets the name encryption cipher mode.
    /// </summary>
    private string GetNameEncryptionCipherMode()
    {
        return parameters.NameEncryptionCipherMode;
    }

    /// <summary>
    /// Gets the name encryption padding mode.
    /// </summary>
    private string GetNameEncryptionPaddingMode()
    {
        return parameters.NameEncryptionPaddingMode;
    }

    /// <summary>
    /// Gets the supported names.
    /// </summary>
    private IEnumerable<string>? GetSupportedNames()
    {
        return null;
    }

    /// <summary>
    /// Gets the fragment size.
    /// </summary>
    private int GetFragmentSize()
    {
        return parameters.FragmentSize;
    }
}
