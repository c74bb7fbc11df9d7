/*
 * Builds selection-set options from the layered agent configuration, tracks which selection sets
 * the entry tree uses, edits per-entry include and exclude selections, converts retention steps
 * into rules, keeps one selection-size loader per edit session, and lists storage units.
 * Configuration edits go to the configuration that GetAgentConfigurationFor returns for an
 * edit-session ID. After SetSelections applies its changes, it starts a size load under the same
 * session key. GetSelectionSize then reads whatever that loader has produced so far. RevertEdit
 * drops the session's in-memory configuration.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using GalrozaOne.Backup.Api;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Core.Backup.Rotation;
using GalrozaOne.Core.Backup9.State;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.Core.Remoting.CoreApi;
using GalrozaOne.Core.Scheduler;
using GalrozaOne.Drawing;
using GalrozaOne.IO.FS9;
using GalrozaOne.Partial;
using GalrozaOne.Server.Client;
using GalrozaOne.Utility;
using SelectionSetOptions = GalrozaOne.Backup.Api.Objects.SelectionSetOptions;

internal sealed partial class AgentCoreApi : CoreApi9, IAgentCoreApi9, ICoreApi9, IAgentCoreVersionApi9
{
    /// <summary>
    /// Each option takes its value from a per-selection-set map, looked up by the set's ID. Its
    /// read-only flag comes from whether the configuration source that supplied the map is
    /// writable. A set with no entry gets null events and false for both SRC and CDP.
    /// </summary>
    private SelectionSetOptions BuildSelectionSetOptions(ConfigurationSelectionSetDefinition selectionSet)
    {
        var (smartRestoreCheck, smartRestoreCheckSource) = GetAgentConfiguration().GetSmartRestoreCheckEnabled();
        var (continuousDataProtection, continuousDataProtectionSource) = GetAgentConfiguration().GetContinuousDataProtectionEnabled();
        var (backupStartCommands, backupStartSource) = GetAgentConfiguration().GetBackupStartCommand();
        var (backupEndCommands, backupEndSource) = GetAgentConfiguration().GetBackupEndCommand();
        var (backupFileErrorCommands, backupFileErrorSource) = GetAgentConfiguration().GetBackupFileErrorCommand();
        return new SelectionSetOptions
        {
            BackupStartEvent = BuildCustomEvent(backupStartCommands.TryGetOrDefault(selectionSet.ID), !backupStartSource.IsWritable),
            BackupEndEvent = BuildCustomEvent(backupEndCommands.TryGetOrDefault(selectionSet.ID), !backupEndSource.IsWritable),
            BackupFileErrorEvent = BuildCustomEvent(backupFileErrorCommands.TryGetOrDefault(selectionSet.ID), !backupFileErrorSource.IsWritable),
            CanRunScripts = AccessControlConfiguration.CanRunScripts,
            SRC = smartRestoreCheck.TryGetOrDefault(selectionSet.ID)?.Value ?? false,
            IsSRCReadOnly = !smartRestoreCheckSource.IsWritable,
            CDP = continuousDataProtection.TryGetOrDefault(selectionSet.ID)?.Value ?? false,
            IsCDPReadOnly = !continuousDataProtectionSource.IsWritable
        };
    }

    /// <summary>
    /// A missing command gives a null event, so the option carries no event at all rather than one
    /// with an empty command.
    /// </summary>
    private static CustomEvent? BuildCustomEvent(ConfigurationSelectionSetCommand? command, bool readOnly)
    => command is null
    ? null
    : new CustomEvent
    {
        Command = command.Command,
        IgnoreResult = command.IgnoreResult,
        IsReadOnly = readOnly
    };

    /// <summary>
    /// Walks the entry configuration tree depth-first and marks every selection set ID listed in
    /// AddSelection as used. IDs absent from the dictionary are added with the ID also as their
    /// label and a null third argument.
    /// </summary>
    private void AddUsedSelectionSets(IEntryConfiguration entryConfiguration,
        IDictionary<string, UsedSelectionSet> selectionSets)
    {
        foreach (var selectionSetId in entryConfiguration.AddSelection.Value)
        {
            // An entry is created only when missing, so an existing entry keeps its data and only
            // its IsUsed flag changes.
            if (!selectionSets.ContainsKey(selectionSetId))
                selectionSets[selectionSetId] = ToUsedSelectionSet(new(selectionSetId, selectionSetId,
                    null));
            selectionSets[selectionSetId].IsUsed = true;
        }

        // Recurses into every raw child, passing on whatever TryGetChild returns.
        foreach (var name in entryConfiguration.RawChildrenNames)
            AddUsedSelectionSets(entryConfiguration.TryGetChild(name), selectionSets);
    }

    /// <summary>
    /// Adds or overwrites the definition keyed by the set's ID in the agent configuration, not in
    /// an edit session's.
    /// </summary>
    void IAgentCoreApi9.SetSelectionSet(SelectionSet selectionSet)
        => GetAgentConfiguration().SelectionSets[selectionSet.ID] = ToSelectionSetDefinition(selectionSet);

    /// <summary>
    /// Rebuilds the schedule with the selection set removed from each backup schedule. Schedules
    /// that did not contain it are returned unchanged.
    /// </summary>
    private ConfigurationSchedule RemoveSelectionSetFromSchedule(ConfigurationSchedule schedule, string selectionSetID)
     => new(from s in schedule.Schedules select RemoveSelectionSetFromBackupSchedule(s, selectionSetID));

    private BackupSchedule RemoveSelectionSetFromBackupSchedule(BackupSchedule backupSchedule, string selectionSetID)
    {
        // A null list is treated as all currently defined selection sets. For example, with sets
        // A, B and C, removing B turns a null list into [A, C].
        var selectionSets = (backupSchedule.SelectionSets ?? GetAgentConfiguration().SelectionSets.Keys).ToList();

        // List.Remove drops only the first occurrence. When the ID is not present, the original
        // record is returned as is.
        if (!selectionSets.Remove(selectionSetID))
            return backupSchedule;

        // AsImmutableArray wraps the new array without copying it. Nothing else holds a reference
        // to that array.
        return backupSchedule with { SelectionSets = ImmutableCollectionsMarshal.AsImmutableArray(selectionSets.ToArray()) };
    }

    private static ConfigurationSelectionSetDefinition ToSelectionSetDefinition(SelectionSet selectionSet)
        => new(selectionSet.ID, selectionSet.Label, RgbColor.FromString(selectionSet.Color));

    /// <summary>
    /// A null event or an empty command gives null, so clearing the command text removes the stored
    /// command instead of saving an empty one.
    /// </summary>
    private static ConfigurationSelectionSetCommand? ToSelectionSetCommand(string key, CustomEvent? customEvent)
    {
        if (customEvent is null || customEvent.Command.IsNullOrEmpty())
            return null;

        return new ConfigurationSelectionSetCommand(key, customEvent.IgnoreResult, customEvent.Command!);
    }

    /// <summary>
    /// Returns true without changing anything when the path's current selection source has a
    /// strategy. Otherwise it replaces every node selection for the path and returns false.
    /// SetSelections ignores this return value.
    /// </summary>
    private static bool ApplyEntrySelections(EntryPath path, string[] addSelectionSets, string[] removeSelectionSets, EntryRawBackupState children,
        AgentConfiguration agentConfiguration)
    {
        var pathChildState = children.GetChild(path);
        if (pathChildState.Selection.Source.HasStrategy())
            return true;

        var parent = path.GetParent();
        if (parent != null)
        {
            var parentChildState = children.GetChild(parent);
            // The predicates ignore the selection set and test only the parent's source, so either
            // every ID is kept or none is. If the parent's source is not writable, both arrays
            // become empty and the path's existing selections are simply removed.
            addSelectionSets = addSelectionSets.Where(selectionSet => parentChildState.Selection.Source.IsWritable).ToArray();
            removeSelectionSets = removeSelectionSets.Where(selectionSet => parentChildState.Selection.Source.IsWritable).ToArray();
        }
        var selection = agentConfiguration.GetSelection(AgentConfiguration.GetSelectionDefaultFlags | ConfigurationGetFlags.Initialize).Value!;
        // Removing first leaves the path with exactly the given includes and excludes. For
        // example, includes [A] and excludes [B] leave two entries for the path.
        selection.Remove(nodeSelection => nodeSelection.Node == path);
        foreach (var addSelectionSet in addSelectionSets)
            selection.Add(new ConfigurationNodeSelection(path, addSelectionSet, ConfigurationNodeSelectionType.IncludeNode));
        foreach (var removeSelectionSet in removeSelectionSets)
            selection.Add(new ConfigurationNodeSelection(path, removeSelectionSet, ConfigurationNodeSelectionType.ExcludeNode));
        return false;
    }

    void IAgentCoreApi9.SetSelections(SelectionChange[] changes, string? editionSessionID)
    {
        var agentConfiguration = GetAgentConfigurationFor(editionSessionID);
        // The state tree is built once, before the loop, so later changes within this call are not
        // reflected in it.
        var children = EntryRawBackupState.Root(GetRootConfiguration(agentConfiguration), EntryPathComparer.Local);
        // Called only for its effect with the Initialize flag; the value is discarded, so this
        // runs even when changes is empty.
        _ = agentConfiguration.GetSelection(AgentConfiguration.GetSelectionDefaultFlags | ConfigurationGetFlags.Initialize).Value;

        foreach (var change in changes)
        {
            var path = change.Path;
            // Null include or exclude arrays are treated as empty.
            var addSelectionSets = change.IncludeSelectionSets ?? Array.Empty<string>();
            var removeSelectionSets = change.ExcludeSelectionSets ?? Array.Empty<string>();
            ApplyEntrySelections(path, addSelectionSets, removeSelectionSets, children, agentConfiguration);
        }

        StartSelectionSizeLoad(editionSessionID);
    }

    /// <summary>
    /// Creates an agent configuration over an empty source stack. It returns true if any of its
    /// filters' Update returns true for the path with a "has-configuration" include at ".".
    /// </summary>
    private static bool HasMatchingFilter(EntryPath entryPath)
        => new AgentConfiguration(ConfigurationStack.FromSources(Array.Empty<IConfigurationSource>())).Filters.Any(filter =>
            filter.Update(new(
                entryPath,
                null,
                [ConfigurationNodeSelection.FromSelectionSet(".", "has-configuration", ConfigurationNodeSelectionType.IncludeNode)],
                CurrentState: null
            )));

    /// <summary>
    /// A null value removes the path's entry; a value stores a ConfigurationNodeBool for that path.
    /// SetUseRct and SetUseArchiveBit follow the same pattern.
    /// </summary>
    public void SetFollowSymlinks(EntryPath entryPath, bool? value, string? editionSessionID = null)
        => GetAgentConfigurationFor(editionSessionID).FollowSymlinks.SetOrRemove(entryPath, value is { } set ? new ConfigurationNodeBool(entryPath, set) : null);

    public void SetUseRct(EntryPath entryPath, bool? value, string? editionSessionID = null)
        => GetAgentConfigurationFor(editionSessionID).UseRct.SetOrRemove(entryPath, value is { } set ? new ConfigurationNodeBool(entryPath, set) : null);

    public void SetUseArchiveBit(EntryPath entryPath, bool? value, string? editionSessionID = null)
        => GetAgentConfigurationFor(editionSessionID).UseArchiveBit.SetOrRemove(entryPath, value is { } set ? new ConfigurationNodeBool(entryPath, set) : null);

    public RetentionStep[] GetDefaultRetention()
        => GetAgentConfiguration().DefaultRetention.Select(ToRetentionStep).ToArray();

    /// <summary>
    /// Picks the largest unit that divides the hours exactly. For example, 336 hours becomes 2
    /// weeks, 48 becomes 2 days and 30 stays 30 hours. Zero or negative values go to
    /// RemoveAfterHours unchanged.
    /// </summary>
    private static RetentionRule ToRetentionRule(RetentionStep retentionStep)
    {
        var rr
            = retentionStep.AfterHours > 0 && retentionStep.AfterHours % 168 == 0
                ? RetentionRule.RemoveAfterWeeks(retentionStep.AfterHours / 168)
                : retentionStep.AfterHours > 0 && retentionStep.AfterHours % 24 == 0
                    ? RetentionRule.RemoveAfterDays(retentionStep.AfterHours / 24)
                    : RetentionRule.RemoveAfterHours(retentionStep.AfterHours);
        // A null or non-positive KeepEveryHours gives KeepNone. Otherwise the same reduction
        // applies: 24 gives keep every 1 day and 168 gives every 1 week.
        rr = retentionStep.KeepEveryHours is > 0
            ? retentionStep.KeepEveryHours % 168 == 0
                ? rr.KeepEveryWeeks(retentionStep.KeepEveryHours.Value / 168)
                : retentionStep.KeepEveryHours % 24 == 0
                    ? rr.KeepEveryDays(retentionStep.KeepEveryHours.Value / 24)
                    : rr.KeepEveryHours(retentionStep.KeepEveryHours.Value)
            : rr.KeepNone();
        return rr;
    }

    private void RemoveEditedConfiguration(string? editionSessionID)
    {
        // A null session means the agent's own configuration, which is never removed here.
        if (editionSessionID is null)
            return;
        // The lock guards memoryConfigurations against concurrent calls that read or change it.
        lock(memoryConfigurations)
            memoryConfigurations.Remove(editionSessionID);
    }

    void IAgentCoreApi9.RevertEdit(string? editionSessionID)
        => RemoveEditedConfiguration(editionSessionID);

    // the agent's own configuration (no edit session) is cached under "", as the cache takes no null key
    private PartialLoader<EntryPath, SelectionSizeTable> GetSelectionSizeLoader(string? editionSessionID)
        => loaderCache.Get(editionSessionID ?? "", _ => CreateSelectionSizeLoader(editionSessionID!));

    /// <summary>
    /// sessionID receives null from GetSelectionSizeLoader for the agent's own configuration. The
    /// loader starts loading as soon as it is created.
    /// </summary>
    private PartialLoader<EntryPath, SelectionSizeTable> CreateSelectionSizeLoader(string sessionID)
    {
        var agentConfiguration = GetAgentConfigurationFor(sessionID);
        var loader = new PartialLoader<EntryPath, SelectionSizeTable>(new EntrySizeLoader(agentConfiguration, CreateUnifiedFileSystem(agentConfiguration)));
        loader.StartLoad();
        return loader;
    }

    private void StartSelectionSizeLoad(string? editionSessionID)
    {
        // On a first call, the factory has already started the new loader, so StartLoad runs a
        // second time.
        GetSelectionSizeLoader(editionSessionID).StartLoad();
    }

    private void RemoveLoader(string editionSessionID)
    {
        // Uses the same null-to-"" key mapping as GetSelectionSizeLoader, so a null ID removes the
        // agent's own loader.
        loaderCache.Remove(editionSessionID ?? "");
    }

    /// <summary>
    /// Returns an empty array while nothing has been loaded yet.
    /// </summary>
    SelectionSize[] IAgentCoreApi9.GetSelectionSize(string? editionSessionID)
        => GetSelectionSizeLoader(editionSessionID).Value?.GetAll() ?? Array.Empty<SelectionSize>();

    /// <summary>
    /// A null isRestoreSource is treated as false, and the result is copied into a new array.
    /// </summary>
    public IReadOnlyList<StorageUnit> GetBackupStorageUnits(bool? isRestoreSource)
    => GetStorageUnitsList(isRestoreSource ?? false).ToArray();

    private IReadOnlyList<StorageUnit> GetStorageUnitsList(bool isRestoreSource)
    {
        // The list always starts from the units whose purpose is backup destination.
        var storageUnits = GetStorageUnits(false, TargetUnitPurpose.BackupDestination);

        // As a restore source, only units with at least one configured target unit are useful.
        if (isRestoreSource)
        {
            // ToDictionary throws if two units share a path. Each configured backup target is
            // resolved to a target unit through this dictionary.
            var resolver = new TargetUnitResolver { Owner = this, StorageUnits = storageUnits.ToDictionary(u => u.Path) };
            resolver.TargetUnits = GetAgentConfiguration().BackupTargets.Values.Select(resolver.FindTargetUnit).ToList();
            // Keeps a unit only if some resolved target points to it. A null result from
            // FindTargetUnit matches nothing.
            storageUnits = storageUnits.Where(unit => resolver.TargetUnits.Any(t => t?.StorageUnit == unit));
        }

        var result = new List<StorageUnit>();
        result.AddRange(storageUnits);
        return new ReadOnlyListWrapper<StorageUnit>(result);
    }

    protected override IFileSystem9 LoadRemoteFileSystem((CoreAccount CoreAccount, ServerNodes Servers, EntryPath? StoragePath) remoteLocation)
    {
        var nextServers = default(ImmutableArray<ServerNode>);
        EntryPath nextStoragePath = default!;
        // Opens the remote storage from the account, the server list and the storage path, which
        // is assumed to be non-null. The server list and storage path returned through the out
        // parameters are discarded.
        return PrilanixFileSystem9Factory.OpenStorage(remoteLocation.CoreAccount, remoteLocation.Servers, StorageDescriptor9.FromPath(remoteLocation.StoragePath!), PrilanixClientParameters, out nextServers, BrandingConfiguration, PresentationConfiguration, out nextStoragePath);
    }
}
