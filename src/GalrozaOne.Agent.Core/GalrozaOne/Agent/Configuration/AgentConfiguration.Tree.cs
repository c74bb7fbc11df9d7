using GalrozaOne.Core.Backup.Rotation;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Objects.Configuration;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Scheduler;
using GalrozaOne.IO.FS9;
using GalrozaOne.Reflection;
using GalrozaOne.Security.Credentials;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Time;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalrozaOne.Agent.Configuration;

/// <summary>
/// Agent configuration: the entry tree a backup reads (<see cref="GetRootNode()"/>), and the sets, credentials and
/// defaults the core API hands to the sessions
/// </summary>
public partial class AgentConfiguration : GalrozaOne.Core.Scheduler.IBackupScheduleConfiguration
{
    /// <summary>
    /// The flags <see cref="GetSelection"/> reads the selection with by default
    /// </summary>
    public const ConfigurationGetFlags GetSelectionDefaultFlags = ConfigurationGetFlags.None;

    /// <summary>
    /// Hour of the day the default update schedules start at
    /// </summary>
    private const double UpdateScheduleHourOfDay = 3;

    /// <summary>
    /// The default update schedules: one check a day, every day of the week, for an hour
    /// </summary>
    private static IList<ConfigurationScheduleLegacy> CreateUpdateSchedulesDefault()
        => new List<ConfigurationScheduleLegacy>
        {
            new(Enum.GetValues<DayOfWeek>().Select(d => new BackupSchedule(new HourOfWeek(d, UpdateScheduleHourOfDay), TimeSpan.FromHours(1), null, null, false)))
        };

    /// <summary>
    /// The retention rules that apply when none is set at a node (those set at the root)
    /// </summary>
    public IEnumerable<RetentionRule> DefaultRetention
        => Retention.Where(r => r.Node.Length == 0 && r.Value != null).Select(r => r.Value!);

    /// <summary>
    /// Stores the authentication key of the account the agent runs as
    /// </summary>
    /// <param name="authenticationKey">The authentication key.</param>
    public void CreateInternalAccountAuthenticationKey(AuthenticationKey authenticationKey)
        => AuthenticationKey = authenticationKey;

    /// <summary>
    /// The credentials configured at nodes (<see cref="Security"/>): an entry takes those of its nearest configured
    /// ancestor or itself
    /// </summary>
    public ICredentialsSet GetCredentialsSet() => new NodeCredentialsSet(Security, Unprotect);

    /// <summary>
    /// Hands the credentials configured at nodes to a file system that uses credentials
    /// </summary>
    /// <param name="unifiedFileSystem">The file system.</param>
    public void RefreshCredentials(IFileSystem9 unifiedFileSystem)
        => unifiedFileSystem.AsService<ICredentialFileSystem9>()?.SetCredentials(GetCredentialsSet());

    /// <summary>
    /// The selection sets to transfer, one pass per set, in the order given; with no set given, one pass of all sets
    /// </summary>
    /// <param name="selectionSetIDs">The selection set IDs.</param>
    public SelectionSetsSequence GetSelectionSetsSequence(IEnumerable<string>? selectionSetIDs)
    {
        var ids = selectionSetIDs?.ToList();
        if (ids == null || ids.Count == 0)
            return SelectionSetsSequence.FromSequence(null);
        var definitions = SelectionSets ?? ConfigurationSelectionSetDefinition.Default;
        return SelectionSetsSequence.FromSequence(ids.Select(id =>
            definitions.TryGetValue(id, out var definition) ? definition : new SelectionSetSummary(id, id, null)));
    }

    private ConfigurationSource TreeSource(EntryConfiguration root) => root.AddSelection.Source;

    /// <summary>
    /// Backup destinations on a path are kept out of the selection: a backup never backs up its own storage
    /// </summary>
    private void AddBackupTargets(EntryConfiguration root)
    {
        foreach (var target in BackupTargets?.Values ?? [])
            if (target?.Target?.UniquePath is { } path)
                root[path].RemoveSelection.Value.AddOnce("");
    }

    /// <summary>
    /// Retention rules (<see cref="Retention"/>) at their nodes; "none" leaves a node with an empty rule list
    /// </summary>
    private void AddRetention(EntryConfiguration root)
    {
        foreach (var retention in Retention)
        {
            var node = root[retention.Node];
            var rules = node.RetentionRules.Value ?? [];
            if (retention.Value != null)
                rules.Add(retention.Value);
            node.RetentionRules = new(rules, TreeSource(root));
        }
    }

    /// <summary>
    /// Credentials (<see cref="Security"/>) at their nodes
    /// </summary>
    private void AddSecurity(EntryConfiguration root)
    {
        foreach (var (path, security) in Security ?? new Dictionary<ConfigurationNodePath, ConfigurationNodeSecurity>())
            root[path].Credential = new(security, TreeSource(root));
    }

    /// <summary>
    /// Follow-symlinks switches (<see cref="FollowSymlinks"/>) at their nodes
    /// </summary>
    private void AddFollowSymlinks(EntryConfiguration root)
    {
        foreach (var (path, value) in FollowSymlinks ?? new Dictionary<ConfigurationNodePath, ConfigurationNodeBool>())
            root[path].FollowSymlinks = new(value.Value, TreeSource(root));
    }

    /// <summary>
    /// Selection (<see cref="Selection"/>: the set names included or excluded at nodes) and filters
    /// (<see cref="Filters"/>: inclusion and exclusion patterns, clearing of the inherited ones) at their nodes
    /// </summary>
    private void AddIncludeExclude(EntryConfiguration root)
    {
        foreach (var selection in Selection ?? new HashSet<ConfigurationNodeSelection>())
        {
            var node = root[selection.Node];
            var setName = selection.SelectionSetName ?? "";
            if (selection.Type == ConfigurationNodeSelectionType.IncludeNode)
                node.AddSelection.Value.AddOnce(setName);
            else if (selection.Type == ConfigurationNodeSelectionType.ExcludeNode)
                node.RemoveSelection.Value.AddOnce(setName);
        }
        foreach (var filter in Filters ?? new HashSet<ConfigurationNodeFilter>())
        {
            var node = root[filter.Node];
            switch (filter.Type)
            {
                case ConfigurationNodeFilterType.Include:
                    node.InclusionFilters.Value.AddOnce(filter.Filter);
                    break;
                case ConfigurationNodeFilterType.Exclude:
                    node.ExclusionFilters.Value.AddOnce(filter.Filter);
                    break;
                case ConfigurationNodeFilterType.Clear:
                    node.ClearFilters = new(true, TreeSource(root));
                    break;
            }
        }
    }

    /// <summary>
    /// The user's trash folder (freedesktop.org layout, under the data home) stays out of the selection
    /// </summary>
    private void AddTrash(EntryConfiguration root)
    {
        var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME").ToNullIfEmpty()
                       ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
        if (EntryPath.FromUriOrCurrentPlatform(Path.Combine(dataHome, "Trash")) is { } trash)
            root[trash].RemoveSelection.Value.AddOnce("");
    }

    /// <summary>
    /// The trash folders that volumes hold at their root (".Trash", ".Trash-«uid»") are excluded wherever they are
    /// </summary>
    private void AddTrashExclude(EntryConfiguration root)
    {
        root.ExclusionFilters.Value.AddOnce(".Trash");
        root.ExclusionFilters.Value.AddOnce(".Trash-*");
    }

    /// <summary>
    /// Credentials set at nodes, looked up from an entry towards the root, given as password credentials (the
    /// password unprotected with the account's key)
    /// </summary>
    private sealed class NodeCredentialsSet(IDictionary<ConfigurationNodePath, ConfigurationNodeSecurity>? security,
        Func<ProtectedNetworkCredential, System.Net.NetworkCredential> unprotect) : ICredentialsSet
    {
        public ICredential? GetCredential(EntryPath path, Type? typePreselect = null)
        {
            if (security == null || security.Count == 0 || path == null)
                return null;
            for (ConfigurationNodePath? node = path; node != null; node = node.GetParent())
                if (security.TryGetValue(node, out var credential))
                    return new PasswordCredential(unprotect(credential.Credential), credential.ExpiresOn);
            return null;
        }
    }
}
