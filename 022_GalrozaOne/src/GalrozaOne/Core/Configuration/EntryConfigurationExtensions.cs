using GalrozaOne.Utility;

namespace GalrozaOne.Core.Configuration;

/// <summary>
/// Helpers to handle <see cref="EntryConfiguration"/> more easily
/// </summary>
public static class EntryConfigurationExtensions
{

    /// <summary>
    /// Yields only the direct children, each paired with this path plus the child's name. A name
    /// whose child lookup returns null is skipped.
    /// </summary>
    private static IEnumerable<(IEntryConfiguration, ConfigurationNodePath)> GetRawDescendantsWithPath(this IEntryConfiguration self, ConfigurationNodePath path)
    {
        foreach (var rawChildName in self.RawChildrenNames)
        {
            var rawChild = self.TryGetChild(rawChildName);
            if (rawChild == null)
                continue;
            yield return (rawChild, path / rawChildName);
        }
    }

    /// <summary>
    /// Gets all raw descendants (so, including those that do not actually exist)
    /// </summary>
    /// <param name="entryConfiguration">The entry configuration.</param>
    /// <param name="entryPath">The entry path.</param>
    /// <returns>All the descendants (raw, includes those that do not exit)</returns>
    public static IEnumerable<(IEntryConfiguration, ConfigurationNodePath)> GetSelfAndRawDescendantsWithPath(this IEntryConfiguration entryConfiguration, ConfigurationNodePath entryPath) =>
        ((entryConfiguration, entryPath)).ConcatSingle(entryConfiguration.GetRawDescendantsWithPath(entryPath).SelectMany(t => t.Item1.GetSelfAndRawDescendantsWithPath(t.Item2)));

    /// <summary>
    /// Gets the self and raw descendants.
    /// </summary>
    /// <param name="entryConfiguration">The entry configuration.</param>
    /// <returns></returns>
    public static IEnumerable<IEntryConfiguration> GetSelfAndRawDescendants(this IEntryConfiguration entryConfiguration)
    {
        // The order is depth-first pre-order, with each node coming before its descendants. It is
        // evaluated lazily, so a tree changed during enumeration is read as it stands at that
        // moment.
        return entryConfiguration.GetSelfAndRawDescendantsWithPath(ConfigurationNodePath.Root).Select(t => t.Item1);
    }
}
