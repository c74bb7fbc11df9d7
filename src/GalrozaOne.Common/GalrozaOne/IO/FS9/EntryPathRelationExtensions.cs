using System;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// Ancestry of paths by their parts, names compared as asked (when no file system tells how).
/// </summary>
public static class EntryPathRelationExtensions
{
    /// <summary>
    /// Determines whether the path is a strict ancestor of the other.
    /// </summary>
    public static bool IsAncestorOf(this EntryPath path, EntryPath other, StringComparison comparison)
        => IsAncestorOf(path, other, comparison, false);

    /// <summary>
    /// Determines whether the path is the other or one of its ancestors.
    /// </summary>
    public static bool IsSameOrAncestorOf(this EntryPath path, EntryPath other, StringComparison comparison)
        => IsAncestorOf(path, other, comparison, true);

    /// <summary>
    /// Determines whether the path is a strict descendant of the other.
    /// </summary>
    public static bool IsDescendantOf(this EntryPath path, EntryPath other, StringComparison comparison)
        => IsAncestorOf(other, path, comparison, false);

    private static bool IsAncestorOf(EntryPath parent, EntryPath child, StringComparison comparison, bool canBeSame)
    {
        if (parent is null || child is null || parent.IsAbsolute != child.IsAbsolute)
            return false;
        if (parent.Length > child.Length || (parent.Length == child.Length && !canBeSame))
            return false;
        for (var index = 0; index < parent.Length; index++)
            if (!string.Equals(parent[index], child[index], comparison))
                return false;
        return true;
    }
}
