using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Time;

namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment;

/// <summary>
/// Writing versions: <see cref="Create"/> and <see cref="CreateFork"/> give the streams of a version being written,
/// which is stored when its stream is disposed.
/// </summary>
public partial class FragmentFileSystem9
{
    [ExecutionPoint]
    private EntryStream CreateMainFork(AnyPath path, DateTime? version, EntryAccess access, EntryVersionType type, EntryVersionAttributes attributes,
        TransactionSource transactionSource, IdentitySource identitySource, ulong? length, EntryVersionInformation previousVersion)
    {
        var entryPath = GetEntryPath(path);
        // the backing folders of the parents exist before the version is written
        GetOrCreateDirectoryEntry(entryPath.GetParent(), true, transactionSource, identitySource);
        var creationTime = (version ?? Now.DateTimeUtc).ToUniversalTime();
        var versionEntry = new FragmentVersionEntry(entryPath, creationTime, type, attributes);
        var mainFork = GetForkStream(versionEntry, EntryForkID.MainData, transactionSource, identitySource, previousVersion);
        return new ProgressEntryStream(this, versionEntry, mainFork, transactionSource, identitySource);
    }
    private static object? InvokeCreateMainFork(object? s, object?[] p) => ((FragmentFileSystem9)s!).CreateMainFork((AnyPath)p[0]!, (DateTime?)p[1], (EntryAccess)p[2]!, (EntryVersionType)p[3]!, (EntryVersionAttributes)p[4]!, (TransactionSource)p[5]!, (IdentitySource)p[6]!, (ulong?)p[7], (EntryVersionInformation)p[8]!);

    [ExecutionPoint]
    private EntryStream CreateFork2(EntryStream entryStream, EntryForkID entryFork, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource,
        ulong? length, EntryVersionInformation previousVersion)
    {
        // a fork of a version being written is a fork of that version
        if (entryStream is not ProgressEntryStream progress)
            throw Regular(new NotSupportedException("FragmentFS9: forks are created on a version being written"));
        if (entryFork.IsMainData())
            return entryStream.Reference();
        var fork = GetForkStream(progress.VersionEntry, entryFork, transactionSource, identitySource, previousVersion);
        return new EntryStream(fork, progress.EntryPath, progress.Version, entryFork);
    }
    private static object? InvokeCreateFork(object? s, object?[] p) => ((FragmentFileSystem9)s!).CreateFork2((EntryStream)p[0]!, (EntryForkID)p[1]!, (EntryAccess)p[2]!, (TransactionSource)p[3]!, (IdentitySource)p[4]!, (ulong?)p[5], (EntryVersionInformation)p[6]!);

    /// <summary>
    /// Stores a version whose stream is closed.
    /// </summary>
    internal void WriteVersion(FragmentVersionEntry version, TransactionSource? transactionSource, IdentitySource? identitySource)
        => CreateEntryVersion(version, transactionSource, identitySource);

    /// <summary>
    /// Makes sure the backing root of this file system exists.
    /// </summary>
    private void EnsureFolder()
    {
        var root = rootEntry.FullBackingDirectoryPath;
        if (root.Length > 0 && !GetInnerFileSystem().Exists(root, EntryAccess.Read))
            GetInnerFileSystem().CreateDirectory(root);
    }

    /// <summary>
    /// The attributes of the version held by the slot.
    /// </summary>
    private static FragmentEntryVersionAttributes GetSlotEntry(ref StorageSlot slot) => slot.Handle!.VersionEntry.EnsureAttributes(true)!;
}
