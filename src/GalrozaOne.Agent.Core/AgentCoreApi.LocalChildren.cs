/*
 * Resolves entries of the local file system against the agent's configuration tree and turns them
 * into File records for one entry or for a directory's children. ResolveLocalEntry finds the
 * deepest configuration node for a path, reads the path's versions, and decides whether the entry
 * counts as present and shown; ResolveLocalFile and CollectChildren both build on it.
 * CollectChildren lists children on disk, adds configured children that exist but were not listed
 * when ProbeChildren is set, and drops null entries. GetChildrenOrNull turns any exception or
 * empty result into null before GetLocalFileChildren converts the result to an array.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalrozaOne.Activity;
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Backup.Api;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Remoting.CoreApi;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Log;
using GalrozaOne.Net.Name;
using GalrozaOne.Utility;

internal sealed partial class AgentCoreApi : CoreApi9, IAgentCoreApi9, ICoreApi9, IAgentCoreVersionApi9
{
    /// <summary>
    /// Returns a null path when the entry is treated as missing or hidden, but still returns the
    /// configuration, isNew and parent, so callers can use the configuration without a local entry.
    /// </summary>
    private (EntryPath? path, IReadOnlyList<EntryVersionInformation>? versions, IEntryConfiguration configuration, bool isNew, IEntryConfiguration? parent) ResolveLocalEntry(EntryPath path, IFileSystem9 fileSystem,
        GetFileFlags flags, AgentConfiguration agentConfiguration, IEntryConfiguration? startConfiguration)
    {
        IEntryConfiguration result;
        bool isNew;
        Log9.WriteLowDebug("Getting local file node state");
        (result, isNew, IEntryConfiguration? parent) = FindDeepestConfiguration(path, agentConfiguration, startConfiguration);
        Log9.WriteLowDebug("Getting local file information");
        var nodeVersions = ((IComponentSystem9)fileSystem).GetVersions(path);
        // Without ShowMissing, an entry with no versions counts as missing unless ProbeChildren is
        // set and the path has its own configuration node. For example, with null versions,
        // ProbeChildren set and isNew false, resolution continues so that configured children can
        // still be probed.
        if (!flags.HasAny(GetFileFlags.ShowMissing))
            if (nodeVersions == null && (!flags.HasAny(GetFileFlags.ProbeChildren) || isNew))
            {
                Log9.WriteLowDebug("Local file not found");
                return (null, null, result, isNew, parent);
            }

        // The localhost check runs even when ShowMissing kept a missing entry.
        if (!IsShownPath(path))
        {
            Log9.WriteLowDebug("Local file hidden by strategy");
            return (null, null, result, isNew, parent);
        }

        Log9.WriteLowDebug("Local file found");
        return (path, nodeVersions, result, isNew, parent);
    }

    private GalrozaOne.Backup.Api.Data.File? ResolveLocalFile(EntryPath path, IFileSystem9 fileSystem, GetFileFlags flags, AgentConfiguration agentConfiguration, string? cultureNames, IEntryConfiguration? startConfiguration)
    {
        EntryPath? localPath;
        IReadOnlyList<EntryVersionInformation>? nodeVersions;
        IEntryConfiguration configuration;
        bool isNew;
        IEntryConfiguration? parent;
        (localPath, nodeVersions, configuration, isNew, parent) = ResolveLocalEntry(path, fileSystem, flags, agentConfiguration, startConfiguration);
        if (localPath == null)
            return null;
        // The entry is built with the accepted cultures parsed from cultureNames, and detailed set
        // to false.
        return BuildFileEntry(localPath, nodeVersions, fileSystem, flags, configuration, isNew, parent, agentConfiguration, GetAcceptedCultures(cultureNames), false);
    }

    private static IEntryConfiguration GetRootConfiguration(AgentConfiguration agentConfiguration) => agentConfiguration.GetRootNode();

    /// <summary>
    /// Walks the path parts from startConfiguration, or from the root when it is null. If every
    /// part has a node, it returns that node, false, and its parent. At the first missing part it
    /// returns a Clone(false) of the deepest existing node, true, and that node as the parent.
    /// Example: for a/b/c where only a/b is configured, it returns a clone of b, true, and b. An
    /// empty path returns the start node, false, and null.
    /// </summary>
    private static (IEntryConfiguration, bool, IEntryConfiguration?) FindDeepestConfiguration(EntryPath path, AgentConfiguration agentConfiguration, IEntryConfiguration? startConfiguration)
    {
        var configuration = startConfiguration ?? GetRootConfiguration(agentConfiguration);
        IEntryConfiguration? parent = null;
        foreach (string part in path.Parts)
        {
            IEntryConfiguration? child = configuration.TryGetChild(part);
            if (child == null)
                return (configuration.Clone(false), true, configuration);
            parent = configuration;
            configuration = child;
        }
        return (configuration, false, parent);
    }

    [ActivityKeepAlive]
    public override GalrozaOne.Backup.Api.Data.File[]? GetLocalFileChildren(EntryPath path, 
        GetFileFlags flags = GetFileFlags.Default, string? configurationName = null, string? cultureNames = null)
    {
        return GetChildrenOrNull(path, flags, configurationName, cultureNames).ToArrayOrEmpty();
    }

    /// <summary>
    /// Any exception is swallowed and an empty list also becomes null, so a failure cannot be told
    /// apart from having no children.
    /// </summary>
    private IReadOnlyCollection<GalrozaOne.Backup.Api.Data.File>? GetChildrenOrNull(EntryPath path, GetFileFlags flags, string? configurationName, string? cultureNames)
    {
        try
        {
            var ret = CollectChildren(path, false, flags, configurationName, cultureNames, out _);
            if (ret.Count > 0)
                return ret;
        }
        catch { }

        return null;
    }

    private IReadOnlyCollection<GalrozaOne.Backup.Api.Data.File> CollectChildren(EntryPath path, bool recursive, GetFileFlags flags, string? configurationName, string? cultureNames, out AgentConfiguration agentConfiguration)
    {
        agentConfiguration = GetAgentConfigurationFor(configurationName);
        var fileSystem9 = CreateUnifiedFileSystem(agentConfiguration);
        (EntryPath? localPath, _, IEntryConfiguration configuration, bool isNew, _) = ResolveLocalEntry(path, fileSystem9, flags, agentConfiguration, null);

        if (localPath == null)
            Log9.WriteDebug($"Local path for {path} is null");
        var acceptedCultures = GetAcceptedCultures(cultureNames);
        IReadOnlyCollection<GalrozaOne.Backup.Api.Data.File> localChildren;

        // A local copy is needed because C# lambdas cannot capture an out parameter such as
        // agentConfiguration.
        var currentAgentConfiguration = agentConfiguration;
        // Disk children are read wherever the path resolves to a local entry.
        if (localPath == null)
            localChildren = [];
        else
            localChildren = GetChildPaths(fileSystem9, path, agentConfiguration, flags).Select(childPath => CreateFileEntry(
                childPath, fileSystem9, flags, configuration, isNew, currentAgentConfiguration, acceptedCultures, false)).Read();
        // Probing runs even when localPath is null, so configured children can appear for a path
        // that did not resolve locally.
        if (flags.HasAny(GetFileFlags.ProbeChildren))
            localChildren = AddFavoriteChildren(path, flags, configuration, localPath, localChildren, fileSystem9, isNew, agentConfiguration, acceptedCultures);
        // Drops null entries from both the disk list and the added favorites.
        localChildren = localChildren.Where(c => {
            if (c is null)
                return false;
            return true;
        }).Read();

        return localChildren;
    }

    private IReadOnlyCollection<GalrozaOne.Backup.Api.Data.File> AddFavoriteChildren(EntryPath path, GetFileFlags flags, IEntryConfiguration configuration, EntryPath? localPath, IReadOnlyCollection<GalrozaOne.Backup.Api.Data.File> children, IFileSystem9 fileSystem, bool isNew, AgentConfiguration agentConfiguration, IEnumerable<CultureInfo> cultures)
    {
        // Candidates are the configured child names, compared with the local comparer chosen for
        // localPath. Names already returned from disk are removed so that no child is listed
        // twice.
        HashSet<string> tryChildrenNames = new HashSet<string>(configuration.RawChildrenNames.Select(n => n.Name), EntryPathComparer.Local.GetEqualityComparer(localPath));
        foreach (var child in children)
            tryChildrenNames.Remove(child.Name);

        var favorites = tryChildrenNames.Where(c =>
        {
            // A node with no AddSelection entries contributes no favorites. Otherwise a candidate
            // is kept only when the file system returns versions for it.
            if (configuration.AddSelection.Value.Count <= 0)
            {
                return false;
            }
            
            var versions = fileSystem.GetVersions(path / c, GetEntryAccess(flags));
            return versions is not null;
        }).Read();

        if (favorites.Count > 0)
        {
            foreach (var name in favorites)
                Log9.WriteDebug($"Adding favorite {name} to {path} children");
            // This is enumerated lazily and only materialised by Read after the BackupIgnore
            // filter.
            var addedChildren = favorites.Select(name => CreateFileEntry(path / name, fileSystem, flags, configuration, isNew, agentConfiguration, cultures, false));
            
            // Hidden entries (BackupIgnore) are removed unless ShowHidden or ShowDirectories is set.
            if (!flags.HasAny(GetFileFlags.ShowHidden | GetFileFlags.ShowDirectories))
                addedChildren = addedChildren.Where(c => !c.BackupIgnore);
            children = children.Concat(addedChildren).Read();
        }
        return children;
    }

    private static IEnumerable<EntryPath> GetChildPaths(IComponentSystem9 componentSystem, EntryPath path, 
        AgentConfiguration agentConfiguration, GetFileFlags flags)
    {
        // Hidden entries are skipped unless both ShowHidden and ShowDirectories are set.
        // AddFavoriteChildren instead keeps BackupIgnore entries when either flag is set.
        EntryAccess options = (flags & (GetFileFlags.ShowHidden | GetFileFlags.ShowDirectories))
                        == (GetFileFlags.ShowHidden | GetFileFlags.ShowDirectories)
                        ? EntryAccess.Configuration : EntryAccess.Configuration | EntryAccess.SkipHidden;
        try
        {
            return componentSystem.GetChildren(path, options);
        }
        catch (FileSystem9EntryNotFoundException)
        {
            (IEntryConfiguration configuration, bool isNew, _) = FindDeepestConfiguration(path.GetParent(), agentConfiguration, null);
            // A missing directory yields an empty listing only when its parent is configured and
            // has a configured child with this name. In every other case the not-found exception
            // propagates.
            if (isNew)
                throw;
            if (configuration.TryGetChild(path.Name) != null)
                return Array.Empty<EntryPath>();
            throw;
        }
    }

    private bool IsShownPath(ConfigurationNodePath path)
    {
        if (GetAgentConfiguration().ShowLocalhost)
            return true;
        // With ShowLocalhost every path is shown. Otherwise a zero-length path is shown, and any
        // other path is hidden when its host is the local host.
        return path.Length <= 0 || !DnsEx.IsLocalHost(path.Host);
    }

    /// <summary>
    /// True when this node has any add or remove selection, or when any configured descendant does,
    /// checked recursively through RawChildrenNames.
    /// </summary>
    private static bool ShouldIncludeNode(IEntryConfiguration configuration)
    {
        if (configuration.AddSelection.Value.Count <= 0)
            if (configuration.RemoveSelection.Value.Count <= 0)
                return configuration.RawChildrenNames.Select(name => configuration.TryGetChild(name)).Any(ShouldIncludeNode);
        return true;
    }

    private GalrozaOne.Backup.Api.Data.File CreateFileEntry(EntryPath path, IFileSystem9 fileSystem, GetFileFlags flags, IEntryConfiguration parentConfiguration, bool parentIsNew, AgentConfiguration agentConfiguration, IEnumerable<CultureInfo> cultures, bool detailed)
    {
        IReadOnlyList<EntryVersionInformation>? versions = null;
        // A FileSystem9Exception is logged and versions stay null, so an entry is still built for
        // a path whose versions cannot be read.
        try
        {
            versions = ((IComponentSystem9)fileSystem).GetVersions(path);
        }
        catch (FileSystem9Exception exception)
        {
            Log9.WriteError($"Error while getting versions from {path}: {exception}");
        }
        (var configuration, var isNew) = ResolveNodeConfiguration(parentConfiguration, parentIsNew, path.Name);
        // The parent configuration is passed along together with the child's resolved
        // configuration.
        return BuildFileEntry(path, versions, fileSystem, flags, configuration, isNew, parentConfiguration, agentConfiguration, cultures, detailed);
    }

    private static (IEntryConfiguration configuration, bool isNew) ResolveNodeConfiguration(IEntryConfiguration parentConfiguration, bool parentIsNew, string name)
    {
        // A new parent is already a clone with no configured children, so the child reuses it and
        // stays new. Otherwise the child's own node is used, or a clone of the parent when the
        // child has no node.
        if (parentIsNew)
            return (parentConfiguration, true);
        var configuration = parentConfiguration.TryGetChild(name);
        if (configuration != null)
            return (configuration, false);
        return (parentConfiguration.Clone(false), true);
    }
}
