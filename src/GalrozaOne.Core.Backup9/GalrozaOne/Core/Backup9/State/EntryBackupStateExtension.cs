/*
 * Extension methods that walk a tree of entry backup states and answer selection questions about
 * it. GetChild folds a path into repeated single-name lookups, IsSelected tests a node's selection
 * IDs against the chosen sets, and EnumerateSelectionTops recursively yields the paths of selected
 * nodes. GetSelectionTop reduces those paths to their common ancestor, and GetOptions turns two
 * settings into task flags.
 */
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Objects.Configuration;

namespace GalrozaOne.Core.Backup9.State;

public static class EntryBackupStateExtension
{
    public static IEntryBackupState GetChild(this IEntryBackupState state, ConfigurationNodePath entryPath)
    {
        // An empty path returns the starting state itself, because Aggregate with a seed and no
        // elements yields the seed.
        return entryPath.Parts.Aggregate(state, (current, name) => current.GetChild(name));
    }

    public static bool IsSelected(this IEntryBackupState state, SelectionSets selectionSets = null)
    {
        var selections = state.Selection.Value;
        // With no sets given, or with all sets requested, any selection at all counts.
        if (selectionSets is null || selectionSets.AllSets)
            return selections.Count > 0;

        return selectionSets.Sets.Value.Any(set => selections.Contains(set.ID));
    }

    public static IEnumerable<ConfigurationNodePath> EnumerateSelectionTops(this IEntryBackupState state, SelectionSets selectionSets)
    {
        return EnumerateSelectionTops(state, selectionSets, ConfigurationNodePath.Root);
    }

    private static IEnumerable<ConfigurationNodePath> EnumerateSelectionTops(this IEntryBackupState state, SelectionSets selectionSets, ConfigurationNodePath path)
    {
        if (state.IsSelected(selectionSets))
            yield return path;

        // An inherited node yields at most its own path, and its children are never visited.
        if (state.IsInherited)
            yield break;

        foreach (var name in state.RawChildrenNames)
        {
            var childPath = path / name;
            foreach (var entryBackupState in state.GetChild(name).EnumerateSelectionTops(selectionSets, childPath))
                yield return entryBackupState;
        }
    }

    public static ConfigurationNodePath GetSelectionTop(this IEntryBackupState state, SelectionSets selectionSets)
    {
        var entryPath = EnumerateSelectionTops(state, selectionSets).GetCommonAncestor();
        // When the common ancestor is itself selected, the result moves up to its parent.
        if (entryPath != null && state.GetChild(entryPath).IsSelected(selectionSets))
            entryPath = entryPath.GetParent();
        return entryPath;
    }

    public static IEnumerable<ConfigurationNodeName> GetRemainingChildren(this IEntryBackupState entryBackupState, IEnumerable<string> exclude)
    {
        return entryBackupState.GetRemainingChildren(exclude.Select(name => new ConfigurationNodeName(name)));
    }

    public static EntryTaskOptions GetOptions(this IEntryBackupState entryBackupState)
    {
        var options = EntryTaskOptions.None;
        // A missing setting is treated the same as false, so that flag stays unset.
        if (entryBackupState.UseRct?.Value == true)
            options |= EntryTaskOptions.UseChangeTracking;
        if (entryBackupState.OpenSymlinks?.Value == true)
            options |= EntryTaskOptions.OpenSymlink;

        return options;
    }
}
