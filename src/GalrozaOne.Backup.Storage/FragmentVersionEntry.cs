/*
 * Holds one version of a backup entry: its path, creation time, an optional attribute block and a
 * list of forks, each a FragmentStream paired with a fork ID. The constructor creates the
 * attribute block only when there is something to store, and it flags directory versions. Forks
 * are found by matching fork IDs and are created on demand through GetOrAddFork. DisposeForks
 * finishes every fork.
 */
using GalrozaOne;
using GalrozaOne.Backup.Storage.IO.FS9.Fragment;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class FragmentVersionEntry
{
    private FragmentEntryVersionAttributes? _nullableAttributes;
    private readonly EntryPath _path;
    private readonly DateTime _creationTime;
    private readonly FragmentEntryVersionFlags _flags;
    private readonly IList<(EntryForkID forkId, FragmentStream fork)> _forkList = new List<(EntryForkID forkId, FragmentStream fork)>();

    public FragmentVersionEntry(EntryPath path, DateTime creationTime, EntryVersionType type, EntryVersionAttributes attributes)
    {
        _path = path;
        _creationTime = creationTime;
        // The Invariant bits are stripped so they are never stored. For example, if only Invariant
        // is set, the result is zero and no attribute block is created for it.
        var entryVersionAttributes = attributes & ~EntryVersionAttributes.Invariant;
        // no need to instantiate
        if (entryVersionAttributes != 0) EnsureAttributes(true).Attributes = entryVersionAttributes;
        // still doing it, because it is a way to instantiate
        if (type != 0)
        {
            EnsureAttributes(true).Type = type;
            if (type == EntryVersionType.Directory) _flags |= FragmentEntryVersionFlags.IsFolder;
        }
    }
    public EntryPath GetPath() => _path;
    public DateTime GetCreationTime() => _creationTime;
    public IList<(EntryForkID forkId, FragmentStream fork)> Forks => _forkList;
    public FragmentEntryVersionFlags GetFlags() => _flags;

    public FragmentStream GetOrAddFork(FragmentFileSystem9 fileSystem, EntryForkID forkId, TransactionSource? source, IdentitySource identitySource, EntryVersionInformation versionInformation)
    {
        FragmentStream fork;
        if ((fork = FindFork(forkId)) == null)
            fork = AddFork(fileSystem, forkId, source, identitySource, versionInformation);
        return fork;
    }

    /// <summary>
    /// With no match, FirstOrDefault yields a default tuple whose fork is null. If several entries
    /// match, the first one wins.
    /// </summary>
    public FragmentStream? FindFork(EntryForkID forkId) => Forks.FirstOrDefault(t => t.forkId.Matches(forkId)).fork;

    public FragmentStream AddFork(
        FragmentFileSystem9 fileSystem, EntryForkID forkId,
        TransactionSource? source, IdentitySource identitySource, EntryVersionInformation versionInformation)
    {
        // Each new fork gets the version's creation time, so all forks of a version share it.
        var fork = new FragmentStream2(fileSystem, GetCreationTime(), null, source, identitySource, versionInformation);
        Forks.Add((forkId, fork));
        return fork;
    }

    public FragmentEntryVersionAttributes? EnsureAttributes(bool create)
    {
        // With create false this only reads and returns null if no block exists. Otherwise the
        // block is built once and then reused, with LastWriteTime set to the current UTC time when
        // it is built.
        if (!create || _nullableAttributes != null)
            return _nullableAttributes;
        var now = GalrozaOne.Time.Now.DateTimeUtc;
        _nullableAttributes = new()
        {
            CreationTime = GetCreationTime(),
            LastWriteTime = now
        };
        return _nullableAttributes;
    }

    public void DisposeForks()
    {
        foreach (var fork in _forkList)
            fork.fork.Finish();
    }
}
