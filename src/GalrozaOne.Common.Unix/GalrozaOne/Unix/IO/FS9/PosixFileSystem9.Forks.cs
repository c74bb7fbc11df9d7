using System.Collections;
using System.Collections.Immutable;
using System.IO;
using System.Text;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using Mono.Unix.Native;

namespace GalrozaOne.Unix.IO.FS9;

/// <summary>
/// Written forks (symlink target, security, mode, other forks as extended attributes), the root levels of the
/// listing, and the state classes that the other parts hand to LINQ and to stream events.
/// </summary>
public abstract partial class PosixFileSystem9
{
    /// <inheritdoc />
    protected override EntryStream? CreateNonMainDataFork(EntryStream? stream, EntryForkID forkID, EntryAccess access, TransactionSource? transactionSource, IdentitySource? identitySource, ulong? length, EntryVersionInformation? previousVersion)
        => OpenForkStream(stream!, forkID, access, transactionSource!, identitySource!, length, previousVersion!);

    /// <summary>
    /// The entry of <paramref name="path"/>, which must exist.
    /// </summary>
    private PosixEntry ValidateEntry(AnyPath path) => GetStat(path);

    /// <summary>
    /// The root of the local paths holds one host, this one.
    /// </summary>
    private IEnumerable<EntryPath> EnumerateRootChildren()
    {
        yield return EntryPath.Absolute(EntryPath.LocalHostName);
    }

    /// <summary>
    /// A host holds the local file protocol, under which the file tree stands.
    /// </summary>
    private IEnumerable<EntryPath> EnumerateRoot(EntryPath hostPath)
    {
        yield return hostPath / EntryPath.FileProtocol;
    }

    /// <summary>
    /// The children of a directory of the file tree.
    /// </summary>
    private IEnumerable<EntryPath> GetEntriesChildren(EntryPath entryPath)
    {
        var entry = entryPath as PosixEntry ?? new PosixEntry(entryPath, null, null, null);
        entry.CheckExists();
        return GetEntries(entry);
    }

    /// <summary>
    /// A stream whose content, once it is closed, becomes the target of the symbolic link <paramref name="entry"/>.
    /// </summary>
    private EntryStream CreateSymlinkStream(EntryStream stream, EventStream eventStream, MemoryStream serializedStream, PosixEntry entry)
    {
        eventStream.Disposed += (_, _) =>
        {
            var target = Encoding.UTF8.GetString(serializedStream.ToArray());
            // The entry is replaced by the link
            if (Syscall.unlink(entry.LiteralPath) != 0 && Stdlib.GetLastError() != Errno.ENOENT)
                throw ToException(Stdlib.GetLastError(), entry);
            if (Syscall.symlink(target, entry.LiteralPath) != 0)
                throw ToException(Stdlib.GetLastError(), entry);
        };
        return new EntryStream(eventStream, entry, stream.Version, SymlinkForkID, null, null);
    }

    /// <summary>
    /// A stream whose content ("owner:group:mode", as the security fork reads), once it is closed, is applied to <paramref name="entry"/>.
    /// </summary>
    private EntryStream CreateSecurityStream(EntryStream stream, EntryForkID forkId, PosixEntry entry, EventStream eventStream, MemoryStream serializedStream)
    {
        eventStream.Disposed += (_, _) => ApplySecurity(entry, Encoding.UTF8.GetString(serializedStream.ToArray()));
        return new EntryStream(eventStream, entry, stream.Version, forkId, null, null);
    }

    /// <summary>
    /// Applies "owner:group:mode" to the entry; the mode is not applied to a symbolic link.
    /// </summary>
    private static void ApplySecurity(PosixEntry entry, string security)
    {
        var parts = security.Trim().Split(':');
        if (parts.Length != 3)
            throw new InvalidDataException($"Invalid security “{security}” for {entry.LiteralPath}");
        if (Syscall.lchown(entry.LiteralPath, uint.Parse(parts[0]), unchecked((uint)int.Parse(parts[1]))) != 0)
            throw ToException(Stdlib.GetLastError(), entry);
        if (!entry.IsSymlink && Syscall.chmod(entry.LiteralPath, (FilePermissions)System.Convert.ToUInt32(parts[2], 8)) != 0)
            throw ToException(Stdlib.GetLastError(), entry);
    }

    /// <summary>
    /// A fork being written: its data is kept in memory and applied to the entry when the stream is closed.
    /// </summary>
    private sealed class ForkStreamContext
    {
        public PosixFileSystem9 fileSystem;
        public EntryForkID forkId;
        public PosixEntry entry;
        public MemoryStream serializedStream;
        public int? fileDescriptor;

        /// <summary>
        /// Applies the mode (octal text, as the attribute fork reads).
        /// </summary>
        public void ApplyPermissions(object? sender, EventStreamDisposedEventArgs e)
        {
            var mode = (FilePermissions)System.Convert.ToUInt32(Encoding.UTF8.GetString(serializedStream.ToArray()).Trim(), 8);
            var result = fileDescriptor.HasValue ? Syscall.fchmod(fileDescriptor.Value, mode) : Syscall.chmod(entry.LiteralPath, mode);
            if (result != 0)
                throw ToException(Stdlib.GetLastError(), entry);
        }

        /// <summary>
        /// Writes the fork as the extended attribute "user.&lt;fork name&gt;".
        /// </summary>
        public void WriteFork(object? sender, EventStreamDisposedEventArgs e)
        {
            var name = "user." + (forkId.Name ?? forkId.Type);
            var data = serializedStream.ToArray();
            var result = fileDescriptor.HasValue ? Syscall.fsetxattr(fileDescriptor.Value, name, data) : Syscall.lsetxattr(entry.LiteralPath, name, data);
            if (result != 0)
                throw ToException(Stdlib.GetLastError(), entry);
        }
    }

    /// <summary>
    /// Pairs each child with its versions.
    /// </summary>
    private sealed class ChildrenContext
    {
        public PosixFileSystem9 FileSystem;
        public TransactionSource Transaction;
        public IdentitySource IdentitySource;

        public (EntryPath Path, ImmutableArray<EntryVersionInformation> Versions) GetVersionsWithPath(EntryPath path)
            => (path, FileSystem.GetVersions(path, EntryAccess.Read, Transaction, IdentitySource) ?? ImmutableArray<EntryVersionInformation>.Empty);
    }

    /// <summary>
    /// The entries of all drives.
    /// </summary>
    private sealed class DriveEntryEnumerator(int state) : IEnumerable<PosixEntry>
    {
        public PosixFileSystem9 owner;

        public IEnumerator<PosixEntry> GetEnumerator() => owner.GetDrives().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// The drives that hold <see cref="Path"/>, nearest last.
    /// </summary>
    private sealed class DriveAncestorEnumerator(int state) : IEnumerable<EntryPath>
    {
        public PosixFileSystem9 FileSystem;
        public AnyPath Path;

        public IEnumerator<EntryPath> GetEnumerator()
        {
            var entryPath = FileSystem.GetEntryPath(Path);
            return FileSystem.GetCachedDrives().Keys.Where(entryPath.StartsWith).OrderBy(d => d.Length).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
