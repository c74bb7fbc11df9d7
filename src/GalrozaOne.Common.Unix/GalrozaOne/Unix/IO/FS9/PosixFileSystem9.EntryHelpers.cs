/*
 * Provides entry-level helpers for a POSIX-backed file system. Copy and move calls made through
 * the interface are forwarded to the base class. Fork streams are opened over an in-memory buffer,
 * and handlers are hooked onto that buffer's Disposed event. Directories are created with mkdir,
 * which is retried once after the parent tree has been created. Deletion removes a container's
 * children bottom-up before the container itself. Several enumerations return enumerator objects
 * whose fields are set after construction, so they must be configured before anyone iterates them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using GalrozaOne.Collections;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using Mono.Unix.Native;

namespace GalrozaOne.Unix.IO.FS9;

public abstract partial class PosixFileSystem9 : FileSystem9<PosixEntry>, IAuditFileSystem9, ICopyFileSystem9, INotifyFileSystem9, IDriveFileSystem9, INameFileSystem9, IAttributesFileSystem9, IOwnerFileSystem9, IChildrenComponentSystem
{
    /// <summary>
    /// Each explicit ICopyFileSystem9 member passes its arguments unchanged to the base method of
    /// the same name.
    /// </summary>
    bool ICopyFileSystem9.TryMoveTo(AnyPath sourcePath, IFileSystem9 target, AnyPath targetPath, EntryMoveOptions options, TransactionSource transactionSource, IdentitySource identitySource)
        => base.TryMoveTo(sourcePath, target, targetPath, options, transactionSource, identitySource);

    bool ICopyFileSystem9.TryMoveFrom(IFileSystem9 source, AnyPath sourcePath, AnyPath targetPath, EntryMoveOptions options, TransactionSource transactionSource, IdentitySource identitySource)
        => base.TryMoveFrom(source, sourcePath, targetPath, options, transactionSource, identitySource);

    bool ICopyFileSystem9.TryCopyTo(AnyPath sourcePath, DateTime?[] times, IComponentSystem9 target, AnyPath targetPath, EntryCopyOptions copyOptions, FileSystem9CopyCallback? callback, TransactionSource transactionSource, IdentitySource identitySource)
        => base.TryCopyTo(sourcePath, times, target, targetPath, copyOptions, callback, transactionSource, identitySource);

    bool ICopyFileSystem9.TryCopyFrom(IComponentSystem9 source, AnyPath sourcePath, DateTime?[] times, AnyPath targetPath, EntryCopyOptions copyOptions, FileSystem9CopyCallback? callback, TransactionSource transactionSource, IdentitySource identitySource)
        => base.TryCopyFrom(source, sourcePath, times, targetPath, copyOptions, callback, transactionSource, identitySource);

    /// <summary>
    /// Serves as the fold step in ResolveEntry: the name is first passed through
    /// GetCreatableEntryName against the current root, and the result is appended.
    /// </summary>
    private EntryPath AppendEntryName(EntryPath root, string entryName)
        => root / GetCreatableEntryName(root, entryName);

    /// <summary>
    /// The path argument is ignored. Ordinal comparison orders by char code, so "B" (66) sorts
    /// before "a" (97), regardless of culture or case rules.
    /// </summary>
    private int CompareNamesOrdinal(AnyPath path, string x, string y)
        => string.Compare(x, y, StringComparison.Ordinal);

    private EntryStream GetMainDataStream(EntryStream stream, EntryForkID forkID, EntryAccess entryAccess, TransactionSource transactionSource, IdentitySource identitySource, ulong? entryStreamID, EntryVersionInformation versionInformation)
    {
        // The incoming stream is reused only when both the requested fork and the stream's own
        // fork are main data. It is retained and rewrapped with the same path, version, fork, MIME
        // type and serialized type.
        if (forkID.IsMainData() && stream.ForkID.IsMainData())
            return new(StreamRetainer.Retain(stream), stream.EntryPath, stream.Version, stream.ForkID, stream.MimeType, stream.SerializedType);

        return CreateNonMainDataFork(stream, forkID, entryAccess, transactionSource, identitySource, entryStreamID, versionInformation);
    }

    private EntryStream OpenForkStream(EntryStream stream, EntryForkID forkID, EntryAccess entryAccess, TransactionSource transactionSource, IdentitySource identitySource, ulong? entryStreamID, EntryVersionInformation versionInformation)
    {
        // The context carries the state that the Disposed handlers registered below need after
        // this method has returned.
        var context = new ForkStreamContext();
        context.fileSystem = this;
        context.forkId = forkID;
        context.entry = (PosixEntry)stream.EntryPath;
        // Writes to the returned stream land in this buffer, and the registered Disposed handler
        // acts on it later.
        context.serializedStream = new MemoryStream();
        var eventStream = new EventStream(context.serializedStream, context.entry);
        // The symlink fork is special-cased only for entries that really are symlinks; any other
        // entry falls through to the later checks.
        if (context.forkId.Matches(SymlinkForkID) && context.entry.IsSymlink)
            return CreateSymlinkStream(stream, eventStream, context.serializedStream, context.entry);

        if (context.forkId.IsSecurity())
            return CreateSecurityStream(stream, context.forkId, context.entry, eventStream, context.serializedStream);

        // The descriptor is null when the stream is not a PosixFileStream.
        context.fileDescriptor = (stream as PosixFileStream)?.Handle;

        if (context.forkId.Matches(AttributeForkID))
        {
            // For the attribute fork, disposing the stream runs ApplyPermissions rather than
            // WriteFork.
            eventStream.Disposed += context.ApplyPermissions;

            return new EntryStream(
                eventStream,
                context.entry, stream.Version,
                AttributeForkID,
                null, null);
        }

        // Every other fork runs WriteFork when the stream is disposed.
        eventStream.Disposed += context.WriteFork;

        return new EntryStream(eventStream, context.entry, stream.Version, context.forkId, null, null);
    }

    private static void CreateDirectory(EntryPath path)
    {
        // A zero-length path is the root, which cannot be created.
        if (path.Length == 0)
            throw new ArgumentException("Can’t create /");
        if (Syscall.mkdir(ToPath(path), FilePermissions.ACCESSPERMS) == 0)
            return;
        var error = Stdlib.GetLastError();
        // An existing entry at the path is treated as success.
        if (error == Errno.EEXIST)
            return;
        // On ENOENT or ENOTEMPTY, the parent tree is built and mkdir is tried once more. Any other
        // errno is thrown right away.
        if (error is Errno.ENOENT or Errno.ENOTEMPTY)
        {
            CreateTree(path.GetParent());
            if (Syscall.mkdir(ToPath(path), FilePermissions.ACCESSPERMS) == 0)
                return;
            error = Stdlib.GetLastError();
            if (error is Errno.EEXIST or Errno.ENOTEMPTY)
                // directory does exist (race)
                return;
            throw ToException(error, path);
        }
        throw ToException(error, path);
    }

    private void DeleteEntry(AnyPath path, DateTime? version, EntryAccess access, bool recurse, TransactionSource transactionSource, IdentitySource identitySource)
    {
        var pathEntry = ValidateEntry(path);
        if (pathEntry.IsContainer)
        {
            // Children arrive bottom-up, so each one is already empty when it is removed. Each is
            // deleted non-recursively because the recursive enumeration already reaches deeper
            // levels.
            if (recurse)
                foreach (var child in this.GetChildrenRecursive(pathEntry, RecursionDirection.DownTop, transactionSource, identitySource))
                    Delete(child, version, access, false, transactionSource, identitySource);
            // An empty errno list means any failure of the directory removal is thrown, including
            // a directory that is not empty when recurse is false.
            ThrowUnlessErrnoAllowed(pathEntry, DelegateCache.Instance.RemoveDirectory, Array.Empty<Errno>());
            return;
        }
        ThrowUnlessErrnoAllowed(pathEntry, DelegateCache.Instance.UnlinkEntry, Array.Empty<Errno>());
    }

    private IEnumerable<EntryPath> EnumerateEntryChildren(AnyPath path, EntryAccess entryAccess, TransactionSource transactionSource, IdentitySource identitySource)
    {
        var entryRoot = base.GetEntryPath(path);
        // The choice depends on path depth: 0 is the root, 1 is a first-level entry, and anything
        // deeper goes through GetEntriesChildren.
        switch (entryRoot.Length)
        {
            case 0: return EnumerateRootChildren();
            case 1: return EnumerateRoot(entryRoot);
            default: return GetEntriesChildren(entryRoot);
        }
    }

    private IEnumerable<(EntryPath Path, ImmutableArray<EntryVersionInformation> Versions)> EnumerateChildrenWithVersions(AnyPath path, EntryAccess entryAccess, TransactionSource transactionSource, IdentitySource identitySource)
    {
        // The context holds the transaction and identity used by each GetVersionsWithPath
        // projection, which runs lazily as the result is enumerated.
        var context = new ChildrenContext();
        context.FileSystem = this;
        context.Transaction = transactionSource;
        context.IdentitySource = identitySource;
        return GetChildren(path, entryAccess, context.Transaction, context.IdentitySource)
            .Select(context.GetVersionsWithPath);
    }

    /// <summary>
    /// Returns its argument unchanged.
    /// </summary>
    private EntryPath NormalizeEntryPath(EntryPath entryPath) => entryPath;

    /// <summary>
    /// Replaces each '/' with the fullwidth solidus U+FF0F so that a name cannot split into path
    /// segments; for example, "a/b" becomes "a／b".
    /// </summary>
    private string EscapeNameSlashes(AnyPath path, string name)
        => name.Replace('/', '／');

    /// <summary>
    /// A PosixEntry is returned as is. Any other path is rebuilt from the absolute root by folding
    /// its parts through AppendEntryName.
    /// </summary>
    private EntryPath ResolveEntry(EntryPath entryPath)
        => entryPath is PosixEntry posixEntry
               ? posixEntry
               : entryPath.Parts.Aggregate(EntryPath.Absolute(), AppendEntryName);

    private DriveInformation GetDriveInformation2(AnyPath path, TransactionSource transactionSource, IdentitySource identitySource)
    {
        var entryPath = base.GetEntryPath(path);
        return BuildDriveInformation(entryPath);
    }

    private static DriveType? GetDriveTypeOf(IDriveInfo driveInfo) => driveInfo.DriveType;

    private IEnumerable<PosixEntry> EnumerateAllEntries()
    {
        // The owner field is assigned after construction and must be set before enumeration
        // starts.
        var enumerator = new DriveEntryEnumerator(-2);
        enumerator.owner = this;
        return enumerator;
    }

    private IEnumerable<EntryPath> EnumerateEntryPaths(AnyPath path, TransactionSource transactionSource, IdentitySource identitySource)
    {
        // FileSystem and Path are assigned after construction, and the enumerator reads them when
        // iterated.
        var enumerator = new DriveAncestorEnumerator(-2);
        enumerator.FileSystem = this;
        enumerator.Path = path;
        return enumerator;
    }

    /// <summary>
    /// Delegates directly to GetEntries.
    /// </summary>
    private IEnumerable<PosixEntry> EnumerateEntries(EntryPath entryPath) => GetEntries(entryPath);
}
