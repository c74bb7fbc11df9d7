/*
 * Builds per-directory size tables for the configured selection sets, keyed by entry path.
 * GetSubKeys lists the child directories worth descending into, GetValue adds up, per selection
 * set, the sizes of a directory's direct children that the set selects, and Combine merges two
 * tables. Both walk the backup state from a lazily built root scope, which Reset discards so the
 * next call rebuilds it from the configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Backup9.State;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Filter;
using GalrozaOne.Core.Objects.Configuration;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Log;
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Core.Backup9.EntryTaskProvider;
using GalrozaOne.Utility;

internal sealed class EntrySizeLoader : GalrozaOne.Partial.ILoader<EntryPath, SelectionSizeTable>
{
    private readonly AgentConfiguration _configuration;
    private readonly IFileSystem9 _fileSystem9;
    private EntryRawBackupState? _scope;
    private readonly EntrySelector _entrySelector = new();
    private readonly FilterEngine9 _filterEngine = new();
    private readonly EntryPath _rootPrefix = EntryPath.Absolute();

    public EntrySizeLoader(AgentConfiguration configuration, IFileSystem9 fileSystem9)
    {
        _configuration = configuration;
        _fileSystem9 = fileSystem9;
    }

    /// <summary>
    /// Built once from the configuration's root node and reused until Reset clears it, so
    /// configuration changes only take effect after a Reset.
    /// </summary>
    private EntryRawBackupState Scope => _scope ??= EntryRawBackupState.Root(_configuration.GetRootNode(), EntryPathComparer.Local);

    public EntryPath RootKey => _rootPrefix;

    public void Reset()
    {
        _scope = null;
    }

    private bool IsSelfOrDescendantsSelected(EntryPath entryPath, IEntryBackupState parentState)
    {
        var versions = _fileSystem9.GetLatestVersions(entryPath);
        if (versions == null) return false;
        // Only directories are descended into; files and entries with no versions never become
        // subkeys. A directory is descended into when any selection set selects it or a descendant.
        if (!_entrySelector.IsDirectory(versions)) return false;
        return _entrySelector.IsSelfOrDescendantsSelected(entryPath, versions,
            parentState.GetChild(entryPath.Name),
            _filterEngine,
            parentState, new SelectionSets(null)).Item1;
    }

    public SelectionSizeTable GetValue(EntryPath key)
    {
        // The key's own state serves as the parent state for judging each child.
        var parentState = Scope.GetChild(key);
        var value = new SelectionSizeTable();
        var selectionSets = _configuration.SelectionSets.Values;
        // Every set gets an entry up front, so sets that select nothing still appear with an empty
        // size.
        foreach (var selectionSet in selectionSets)
            value.Put(selectionSet.ID, new SelectionSize());
        Log9.WriteDebug($"Counting {key}");
        foreach (var subKey in ReadChildren(key))
        {
            try
            {
                var versions = _fileSystem9.GetLatestVersions(subKey);
                // Each set is tested alone through a one-element SelectionSets, so a child
                // selected by two sets is counted in both.
                foreach (var selectionSet in selectionSets.Where(h => _entrySelector.IsSelfSelected(subKey, versions, _filterEngine, parentState, new SelectionSets(h.ToSingleton()))))
                {
                    // The size comes from the first of the latest versions; children without
                    // versions or without a size add nothing.
                    var size = versions?.FirstOrDefault()?.Size;
                    if (size != null)
                        value.SetFromEntry(selectionSet.ID, size, _entrySelector.IsDirectory(versions));
                }
            }
            catch (FileSystem9Exception)
            {
                // I don't do anything, I'll see it next time
            }
        }
        return value;
    }

    public IEnumerable<EntryPath> GetSubKeys(EntryPath key)
    {
        try
        {
            var parentState = Scope.GetChild(key);
            var knownChildren = _fileSystem9.GetChildren(key).Read();
            var extraChildren = knownChildren.Where(h => parentState.HasChild(h.Name));
            // ToList runs the selection checks inside the try, so a FileSystem9Exception they
            // raise also yields an empty list.
            return knownChildren.Union(extraChildren).Where(k => IsSelfOrDescendantsSelected(k, parentState)).ToList();
        }
        catch (FileSystem9Exception)
        {
            return Array.Empty<EntryPath>();
        }
    }

    private IEnumerable<EntryPath> ReadChildren(EntryPath key)
    {
        try
        {
            return _fileSystem9.GetChildren(key).Read();
        }
        catch (FileSystem9Exception)
        {
            return Array.Empty<EntryPath>();
        }
    }

    public SelectionSizeTable Combine(SelectionSizeTable a, SelectionSizeTable b)
    {
        // Relies on the table's addition operator to merge the per-set sizes.
        return a + b;
    }
}
