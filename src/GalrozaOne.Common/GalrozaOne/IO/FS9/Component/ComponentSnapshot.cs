using System.Collections.Generic;
using System.Linq;

namespace GalrozaOne.IO.FS9.Component;

/// <summary>
/// The files captured for one component, each known by its display path and its logical (safe) path.
/// </summary>
public class ComponentSnapshot
{
    private readonly IEqualityComparer<EntryPath> _comparer;

    public ComponentSnapshot(ComponentEntry component, IEnumerable<ComponentSnapshotFile> files, IEqualityComparer<EntryPath>? comparer)
    {
        Component = component;
        Files = files.ToList();
        _comparer = comparer ?? EqualityComparer<EntryPath>.Default;
        DisplayFiles = new HashSet<EntryPath>(Files.Select(f => f.DisplayPath), _comparer);
        LogicalFiles = new HashSet<EntryPath>(Files.Select(f => f.LogicalPath), _comparer);
    }

    public ComponentEntry Component { get; }

    public IReadOnlyList<ComponentSnapshotFile> Files { get; }

    public ISet<EntryPath> DisplayFiles { get; }

    public ISet<EntryPath> LogicalFiles { get; }

    /// <summary>
    /// The file whose display or logical path is the given path, or null.
    /// </summary>
    public ComponentSnapshotFile? GetComponentSnapshotFile(EntryPath path)
        => Files.FirstOrDefault(f => _comparer.Equals(f.DisplayPath, path))
           ?? Files.FirstOrDefault(f => _comparer.Equals(f.LogicalPath, path));
}
