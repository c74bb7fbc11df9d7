using System.Diagnostics;

namespace GalrozaOne.IO.FS9;

public static class EntryPathExtensions
{
    /// <summary>
    /// Gets common ancestor.
    /// </summary>
    /// <param name="entryPaths">The entry paths.</param>
    /// <param name="comparer">The comparer.</param>
    /// <returns>maximum ancestor of a list of es, or <c>null</c> if there is no common ancestor.</returns>
    public static EntryPath? GetCommonAncestor(this IEnumerable<EntryPath> entryPaths, EntryPathComparer comparer)
    {
        // Starts from null and folds each path into the running common ancestor; an empty sequence
        // returns null.
        return entryPaths.Aggregate<EntryPath?, EntryPath?>(null,
            (a, b) => EntryPath.GetCommonAncestor(a, b, comparer));
    }

    /// <summary>
    /// get itself and all ancestors
    /// </summary>
    /// <returns>iterator that iterate over path and successive parent</returns>
    public static IEnumerable<EntryPath> GetSelfAndAncestors(this EntryPath entryPath)
    {
        // The path itself is yielded first, then each parent until GetParent returns null.
        EntryPath? current = entryPath;
        while (current != null)
        {
            yield return current;
            current = current.GetParent();
        }
    }

    /// <summary>
    /// Gets the ancestors.
    /// </summary>
    public static IEnumerable<EntryPath> GetAncestors(this EntryPath entryPath)
    {
        // Unlike GetSelfAndAncestors, the path itself is never yielded.
        EntryPath? current = entryPath;
        while ((current = current?.GetParent()) != null) yield return current;
    }
    
    /// <summary>
    /// Get relative path by <c>new EntryPath(fileName, EntryPathKind.Relative)</c>
    /// </summary>
    /// <returns>relative path</returns>
    [DebuggerStepThrough]
    public static EntryPath ToRelativePath(this string fileName) => EntryPath.Relative(fileName);

    /// <summary>
    /// Get absolute path by <c>new EntryPath(fileName, EntryPathKind.Absolute)</c>
    /// </summary>
    /// <returns>absolute path</returns>
    [DebuggerStepThrough]
    public static EntryPath ToAbsolutePath(this string fileName) => EntryPath.Absolute(fileName);
    
    /// <summary>
    /// Tries to rebase path using specified shortcuts.
    /// e.g. input <c>/home/data/example/photo.jpg</c>;
    /// drive <c>/home/data</c> =&gt; <c>C:/</c> ⇒ output <c>C:/example/photo.jpg</c>
    /// If input path doesn't use any drive, it is returned unchanged.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="drives">The drives.</param>
    /// <param name="entryPathComparer">The comparer.</param>
    /// <returns>
    /// rebased path
    /// </returns>
    public static EntryPath TryRebase(this EntryPath path, IReadOnlyDictionary<EntryPath, EntryPath>? drives, EntryPathComparer entryPathComparer)
    {
        // The first drive whose key contains the path wins, so with overlapping keys the result
        // depends on dictionary order. A default pair, null key and value, means no match. The
        // key's segment count is cut from the path, so an exact match leaves an empty relative
        // part.
        if (drives?.FirstOrDefault(d => entryPathComparer.IsSameOrDescendantOf(path, d.Key)) is { } dr and not (null, null))
            return dr.Value / path[dr.Key.Length..];
        return path;
    }
}
