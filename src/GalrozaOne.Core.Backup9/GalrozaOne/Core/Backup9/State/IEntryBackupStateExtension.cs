using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Core.Objects.Configuration;
using GalrozaOne.Core.Configuration;
// ReSharper disable InconsistentNaming

namespace GalrozaOne.Core.Backup9.State;

public static class IEntryBackupStateExtension
{
    /// <summary>
    /// Determines whether the specified entry backup state is selected.
    /// </summary>
    /// <param name="state">The state.</param>
    /// <param name="selectionSets">SelectionSets, as configured.</param>
    /// <returns>
    ///   <c>true</c> if the specified state is selected; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsSelected(this IEntryBackupState state, SelectionSets? selectionSets = null)
    {
        var selection = state.Selection.Value;
        // A null or all-sets filter counts any selection; otherwise only selections whose ID
        // matches one of the listed sets count.
        if (selectionSets is not null && !selectionSets.AllSets)
            return selectionSets.Sets.Value.Any(s => selection.Contains(s.ID));
        return selection.Count > 0;
    }

    /// <summary>
    /// Enumerates the selection tops.
    /// </summary>
    /// <param name="state">The state.</param>
    /// <param name="selectionSets">The selection sets. Top should be selectable from selection sets.</param>
    /// <returns></returns>
    public static IEnumerable<ConfigurationNodePath> EnumerateSelectionTops(this IEntryBackupState state, SelectionSets selectionSets)
    {
        // Walks down from the root, building each child path as it recurses.
        return EnumerateSelectionTopsFrom(state, selectionSets, ConfigurationNodePath.Root);
    }

    private static IEnumerable<ConfigurationNodePath> EnumerateSelectionTopsFrom(this IEntryBackupState state, SelectionSets selectionSets, ConfigurationNodePath top)
    {
        if (state.IsSelected(selectionSets))
        {
            yield return top;
            // Stop at the first selected node: its descendants are covered by it, so only the
            // highest selected entries are reported.
            yield break;
        }

        // An inherited node has no own selection below it, so its subtree cannot hold a separate
        // top.
        if (state.IsInherited)
            yield break;
        foreach (var childName in state.RawChildrenNames)
        {
            var childPath = top / childName;
            var childState = state.GetChild(childName);
            foreach (var childTop in EnumerateSelectionTopsFrom(childState, selectionSets, childPath))
                yield return childTop;
        }
    }

    /// <summary>
    /// Gets the selection top.
    /// </summary>
    /// <param name="state">The state.</param>
    /// <param name="selectionSets">The selection sets.</param>
    /// <returns></returns>
    public static ConfigurationNodePath GetSelectionTop(this IEntryBackupState state, SelectionSets selectionSets)
    {
        // The common ancestor may be null, which is returned as is.
        var commonAncestor = state.EnumerateSelectionTops(selectionSets).GetCommonAncestor();

        // When the common ancestor is itself a selected top, stepping to its parent gives a node
        // that contains that selection rather than being it.
        if (commonAncestor is not null && state.GetChild(commonAncestor).IsSelected(selectionSets))
            // if common ancestor is selected itself, return parent instead
            commonAncestor = commonAncestor.GetParent();
        return commonAncestor;
    }

    /// <summary>
    /// Gets the remaining children.
    /// </summary>
    /// <param name="entryBackupState">State of the entry backup.</param>
    /// <param name="exclude">The exclude.</param>
    /// <returns></returns>
    public static IEnumerable<ConfigurationNodeName> GetRemainingChildren(this IEntryBackupState entryBackupState, IEnumerable<string> exclude)
    {
        // Wraps each excluded name as a node name before delegating to the typed overload.
        return entryBackupState.GetRemainingChildren(exclude.Select(s => new ConfigurationNodeName(s)));
    }

    /// <summary>
    /// Gets the child by configuration node path.
    /// </summary>
    public static IEntryBackupState GetChild(this IEntryBackupState state, ConfigurationNodePath entryPath)
    {
        // Walks the path one part at a time from this state; the root path has no parts and
        // returns the state itself.
        return entryPath.Parts.Aggregate(state, (s, n) => s.GetChild(n));
    }
}
