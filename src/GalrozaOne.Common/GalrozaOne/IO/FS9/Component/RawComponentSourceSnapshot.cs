using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace GalrozaOne.IO.FS9.Component;

/// <summary>
/// What a component source captured: the snapshot files of each component, the drive map and the cleanup.
/// </summary>
public class RawComponentSourceSnapshot
{
    public RawComponentSourceSnapshot(IReadOnlyDictionary<ComponentKey, ImmutableArray<SnapshotFile>> files,
        IReadOnlyDictionary<EntryPath, EntryPath>? drives, Action? dispose)
    {
        Files = files;
        Drives = drives ?? ImmutableDictionary<EntryPath, EntryPath>.Empty;
        Dispose = dispose;
    }

    public IReadOnlyDictionary<ComponentKey, ImmutableArray<SnapshotFile>> Files { get; }

    public IReadOnlyDictionary<EntryPath, EntryPath> Drives { get; }

    public Action? Dispose { get; }
}
