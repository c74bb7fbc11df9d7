/*
 * Base for comparing entry paths by equality, hash code and order, and for asking whether one path
 * lies under another. Subclasses supply the comparisons and one protected ancestry check.
 */
namespace GalrozaOne.IO.FS9;

public abstract class EntryPathComparer : IEqualityComparer<EntryPath>, IComparer<EntryPath>
{
    /// <summary>
    /// Default wraps no component system and Local wraps UnifiedFileSystem9.Local; Create wraps any
    /// other.
    /// </summary>
    public static readonly EntryPathComparer Default = new FileSystemPathComparer(null);
    public static readonly EntryPathComparer Local = new FileSystemPathComparer(UnifiedFileSystem9.Local);

    public static EntryPathComparer Create(IComponentSystem9 componentSystem)
    {
        return new FileSystemPathComparer(componentSystem);
    }

    public abstract bool Equals(EntryPath? x, EntryPath? y);
    public abstract int GetHashCode(EntryPath entryPath);
    public abstract int Compare(EntryPath? x, EntryPath? y);
    /// <summary>
    /// Every public ancestry query routes here. The descendant forms only swap their arguments, and
    /// the "Same" forms pass canBeSame as true so that equal paths count.
    /// </summary>
    protected abstract bool IsAncestorOf(EntryPath testedParentPath, EntryPath testedChildPath, bool canBeSame);
    public abstract IEqualityComparer<string> GetEqualityComparer(EntryPath parent);

    public bool IsAncestorOf(EntryPath testedParentPath, EntryPath testedChildPath)
    {
        return IsAncestorOf(testedParentPath, testedChildPath, false);
    }

    public bool IsDescendantOf(EntryPath testedChildPath, EntryPath testedParentPath)
    {
        return IsAncestorOf(testedParentPath, testedChildPath);
    }

    public bool IsSameOrAncestorOf(EntryPath testedParentPath, EntryPath testedChildPath)
    {
        return IsAncestorOf(testedParentPath, testedChildPath, true);
    }

    public bool IsSameOrDescendantOf(EntryPath testedChildPath, EntryPath testedParentPath)
    {
        return IsSameOrAncestorOf(testedParentPath, testedChildPath);
    }
}
