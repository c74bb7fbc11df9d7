using System;
using System.Collections.Immutable;
using System.Linq;
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.IO.FS9;
using GalrozaOne.Log;
using GalrozaOne.Utility;

namespace GalrozaOne.Agent.Remoting;

/// <summary>
/// Migrates legacy SQL configuration
/// </summary>
public static class SqlServerConfigurationMigration
{
    /// <summary>
    /// Gets the component root path.
    /// </summary>
    /// <returns></returns>
    private static ConfigurationNodePath GetComponentRootPath()
    {
        return EntryPath.Absolute("localhost", "component");
    }

    /// <summary>
    /// Migrates the specified configuration.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <param name="fileSystem9"></param>
    public static void Migrate(AgentConfiguration configuration, IFileSystem9 fileSystem9)
    {
        // Any failure is logged and swallowed, so the caller carries on even if migration stops
        // partway.
        try
        {
            // This keeps selections whose node is neither a component path with a ">" part nor a
            // three-part installation path. If none remain, nothing is migrated.
            var legacySelections = configuration.Selection.Where(cns => !IsLegacyComponentPath(cns.Node) && !IsLegacy2008InstallationPath(cns.Node)).ToImmutableArray();
            if (legacySelections.Length == 0)
                return;
            Log9.WriteDebug($"Legacy SQL Server configuration found");
            // Grouping by parent means each parent directory is listed on the host only once.
            var groupedSelections = legacySelections.GroupBy(cns => cns.Node.GetParent());
            foreach (var groupedSelection in groupedSelections)
            {
                // The stored path may differ in case from the host, so the real casing is resolved
                // before listing.
                var path = groupedSelection.Key.GetCorrectCaseEntryPath(fileSystem9);
                var servers = fileSystem9.GetChildren(path).Where(p => IsLegacyComponentPath(p)).ToImmutableArray();
                // If the host has no matching component entries, these selections are left as they
                // are.
                if (servers.Length == 0)
                {
                    Log9.WriteDebug($"No SQL component found on this host");
                    continue;
                }
                var legacyServers = groupedSelection.GroupBy(cns => cns.Node);
                foreach (var legacyServer in legacyServers)
                {
                    var lastPathPart = legacyServer.Key.Parts.Last().Name;
                    // Duplicate selection sets are removed so each include is added only once per
                    // entry.
                    var selectionSets = legacyServer.Select(cns => cns.SelectionSetName).Distinct().ToArray();
                    // The fourth part is split on '>'. For "X>Y" the last piece "Y" must equal the
                    // selected node's last name.
                    foreach (var source in servers.Where(cns => lastPathPart == cns.Parts.ElementAt(3).Split('>').Last()))
                        Migrate(source, selectionSets, configuration);
                    // "simple" migration, to make sure old names are OK
                    Migrate(legacyServer.Key, Array.Empty<string>(), configuration);
                }
            }
        }
        catch (Exception ex)
        {
            // because this is not "core", let's be graceful here
            Log9.WriteDebug($"Error during SQL migration: {ex}");
        }
    }

    /// <summary>
    /// Determines whether the specified path is a legacy component path.
    /// </summary>
    /// <param name="h">The path.</param>
    /// <returns></returns>
    private static bool IsLegacyComponentPath(ConfigurationNodePath h)
    {
        // Requiring more than three parts keeps ElementAt(3) in range below.
        if (h.Length <= 3 || !h.IsDescendantOf(GetComponentRootPath()))
            return false;
        if (!h.Parts.ElementAt(2).Name.Contains("Microsoft SQL Server "))
            return false;
        return h.Parts.ElementAt(3).Name.Contains(">");
    }

    /// <summary>
    /// Determines whether the specified path is a legacy SQL Server installation path.
    /// </summary>
    /// <param name="h">The path.</param>
    /// <returns></returns>
    private static bool IsLegacy2008InstallationPath(ConfigurationNodePath h)
    {
        // Only a path of exactly three parts counts, the third part naming the installation.
        if (h.Length != 3 || !h.IsDescendantOf(GetComponentRootPath()))
            return false;
        return h.Parts.ElementAt(2).Name.StartsWith("Microsoft SQL Server ");
    }

    /// <summary>
    /// Migrates the specified source.
    /// </summary>
    /// <param name="source">The source.</param>
    /// <param name="selectionSets">The selection sets.</param>
    /// <param name="configuration">The configuration.</param>
    private static void Migrate(ConfigurationNodePath source, string[] selectionSets, AgentConfiguration configuration)
    {
        var selection = configuration.GetSelection(AgentConfiguration.GetSelectionDefaultFlags | ConfigurationGetFlags.Default).Value;
        // The matches are copied before removal so the selection is not changed while it is being
        // enumerated. With no selection sets, this call only removes.
        selection.Where(cns => cns.Node == source).ToImmutableArray().ForEach(h => selection.Remove(h));
        foreach (var selectionSet in selectionSets)
            selection.Add(new ConfigurationNodeSelection(source, selectionSet, ConfigurationNodeSelectionType.IncludeNode));
    }
}
