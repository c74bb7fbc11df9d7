using FileOptions = GalrozaOne.Backup.Api.Data.FileOptions;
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
    /// This node and its raw descendants by their path from this node (see <see cref="GetSelfAndRawDescendantsWithPath"/>).
    /// </summary>
    public static IReadOnlyDictionary<ConfigurationNodePath, IEntryConfiguration> GetSubNodeDictionary(this IEntryConfiguration entryConfiguration)
        => entryConfiguration.GetSelfAndRawDescendantsWithPath(ConfigurationNodePath.Root).ToDictionary(t => t.Item2, t => t.Item1);

    /// <summary>
    /// The node at which a node setting stands, null where the tree holds none.
    /// </summary>
    public static IEntryConfiguration? GetNode(this IReadOnlyDictionary<ConfigurationNodePath, IEntryConfiguration> subNodes, ConfigurationNode node)
        => subNodes.GetValueOrDefault(node.Node);

    /// <summary>
    /// The options that the node itself holds: its selection sets, filters and switches.
    /// </summary>
    public static FileOptions GetFileOptions(this IEntryConfiguration entryConfiguration) => new()
    {
        IncludedSelectionSets = entryConfiguration.AddSelection.Value?.ToArray(),
        ExcludedSelectionSets = entryConfiguration.RemoveSelection.Value?.ToArray(),
        ClearFilters = entryConfiguration.ClearFilters.Value,
        InclusionFilters = entryConfiguration.InclusionFilters.Value?.ToArray(),
        ExclusionFilters = entryConfiguration.ExclusionFilters.Value?.ToArray(),
        FollowSymlinks = entryConfiguration.FollowSymlinks?.Value,
        OpenSymlinks = entryConfiguration.OpenSymlinks?.Value,
        UseRct = entryConfiguration.UseRct?.Value,
        UseArchiveBit = entryConfiguration.UseArchiveBit?.Value,
        HasSubOptions = entryConfiguration.RawChildrenNames.Any(),
    };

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
