using GalrozaOne.Core.Backup.Rotation;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Filter;
using GalrozaOne.IO.FS9;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Backup9.State;

/// <summary>
/// Backup state inherited from the ancestors
/// </summary>
public class EntryComponentBackupState : EntryBackupState, IEntryBackupState
{
    private IConfigurationValue<IReadOnlySet<string>> _selection;
    private IConfigurationValue<IReadOnlyCollection<FileFilter9>> _inclusionFilters;
    private IConfigurationValue<IReadOnlyCollection<FileFilter9>> _exclusionFilters;
    private IConfigurationValue<IReadOnlyCollection<RetentionRule>> _retentionRules;
    private IConfigurationValue<ICredential> _credential;
    private IConfigurationValue<bool> _followSymlinks;
    private IConfigurationValue<bool> _useRct;
    private IConfigurationValue<bool> _openSymlinks;
    private IConfigurationValue<bool> _useArchiveBit;
    /// <summary>
    /// This is fixed at construction. Only the non-root constructor can set it to true.
    /// </summary>
    private readonly bool _isInherited;

    /// <summary>
    /// The root takes every setting from the source state. It has no parent node or name, so it
    /// calls the base default constructor and is never inherited.
    /// </summary>
    private EntryComponentBackupState(IEntryBackupState parent)
    {
        SetProperties(parent);
        _isInherited = false;
    }

    /// <summary>
    /// The child starts with a copy of the parent's settings as they are at this moment. Later
    /// changes to the parent are not seen here unless Set copies them explicitly.
    /// </summary>
    private EntryComponentBackupState(EntryComponentBackupState parent, ConfigurationNodeName childName, bool isInherited = false)
        : base(parent, childName)
    {
        SetProperties(parent);
        _isInherited = isInherited;
    }

    /// <summary>
    /// Which subset of the backup selection should we use.
    /// </summary>
    /// <value>
    /// The selection.
    /// </value>
    public IConfigurationValue<IReadOnlySet<string>> Selection => _selection;

    /// <summary>
    /// The selection
    /// </summary>
    private void SetSelection(IConfigurationValue<IReadOnlySet<string>> value) => _selection = value;

    /// <summary>
    /// The inclusion filters; if not defined the default value is assumed (which itself default to include all).
    /// </summary>
    /// <value>
    /// The inclusion filters.
    /// </value>
    public IConfigurationValue<IReadOnlyCollection<FileFilter9>> InclusionFilters => _inclusionFilters;

    /// <summary>
    /// The inclusion filters
    /// </summary>
    /// <value>
    /// The inclusion filters.
    /// </value>
    private void SetInclusionFilters(IConfigurationValue<IReadOnlyCollection<FileFilter9>> value) => _inclusionFilters = value;

    /// <summary>
    /// The exclusion filters; if not defined the default value is assumed (which itself defaults to exclude nothing).
    /// </summary>
    /// <value>
    /// The exclusion filters.
    /// </value>
    public IConfigurationValue<IReadOnlyCollection<FileFilter9>> ExclusionFilters => _exclusionFilters;

    /// <summary>
    /// The exclusion filters
    /// </summary>
    /// <value>
    /// The exclusion filters.
    /// </value>
    private void SetExclusionFilters(IConfigurationValue<IReadOnlyCollection<FileFilter9>> value) => _exclusionFilters = value;

    /// <summary>
    /// The retention rules; if not defined, the default value is assumed.
    /// </summary>
    /// <value>
    /// The retention rules.
    /// </value>
    public IConfigurationValue<IReadOnlyCollection<RetentionRule>> RetentionRules => _retentionRules;

    /// <summary>
    /// The retention rules
    /// </summary>
    /// <value>
    /// The retention rules.
    /// </value>
    private void SetRetentionRules(IConfigurationValue<IReadOnlyCollection<RetentionRule>> value) => _retentionRules = value;

    /// <summary>
    /// The credential.
    /// </summary>
    /// <value>
    /// The credential.
    /// </value>
    public IConfigurationValue<ICredential> Credential => _credential;

    /// <summary>
    /// The credential
    /// </summary>
    private void SetCredential(IConfigurationValue<ICredential> value) => _credential = value;

    /// <summary>
    /// Inherited nodes return null rather than an empty list. Callers must check for null before
    /// enumerating.
    /// </summary>
    public IReadOnlyCollection<ConfigurationNodeName> RawChildrenNames => IsInherited ? null : this.Children.Keys.Read();

    /// <summary>
    /// Should we follow symlinks when backing up?
    /// </summary>
    public IConfigurationValue<bool> FollowSymlinks => _followSymlinks;

    /// <summary>
    /// The follow symlinks setting
    /// </summary>
    /// <value>
    /// The follow symlinks setting.
    /// </value>
    private void SetFollowSymlinks(IConfigurationValue<bool> value) => _followSymlinks = value;

    /// <summary>
    /// Should we use RCT?
    /// </summary>
    public IConfigurationValue<bool> UseRct => _useRct;

    /// <summary>
    /// The use RCT setting
    /// </summary>
    /// <value>
    /// The use RCT setting.
    /// </value>
    private void SetUseRct(IConfigurationValue<bool> value) => _useRct = value;

    /// <summary>
    /// Should we follow symlinks when accessing data?
    /// </summary>
    public IConfigurationValue<bool> OpenSymlinks => _openSymlinks;

    /// <summary>
    /// The open symlinks setting
    /// </summary>
    /// <value>
    /// The open symlinks setting.
    /// </value>
    private void SetOpenSymlinks(IConfigurationValue<bool> value) => _openSymlinks = value;

    /// <summary>
    /// Should we use archive bit semantics where possible?
    /// If yes, everything else being the same, the entry will be fetched unless archived (but new snapshot is saved in any case).
    /// If no, we don't touch archive bit (possibly setting it) and base only on date.
    /// </summary>
    public IConfigurationValue<bool> UseArchiveBit => _useArchiveBit;

    /// <summary>
    /// The use archive bit setting
    /// </summary>
    /// <value>
    /// The use archive bit setting.
    /// </value>
    private void SetUseArchiveBit(IConfigurationValue<bool> value) => _useArchiveBit = value;

    /// <summary>
    /// When true, this node stands for its whole subtree. GetChild returns the node itself, and the
    /// child-listing members report null or empty.
    /// </summary>
    public bool IsInherited => _isInherited;

    public static IEntryBackupState Root(IEntryBackupState sourceBackupState, IComponentSystem9 snapshot)
    {
        var entryComponentBackupState = new EntryComponentBackupState(sourceBackupState);
        // The walk starts at the absolute root path. Explicit settings found deeper in the source
        // overwrite the values copied from sourceBackupState at each matching snapshot entry.
        Set(EntryPath.Absolute(), sourceBackupState, entryComponentBackupState, snapshot);
        return entryComponentBackupState;
    }

    /// <summary>
    /// This copies references to the configuration values, not the values themselves. A child
    /// therefore shares the same IConfigurationValue instances as its parent until a setter
    /// replaces them.
    /// </summary>
    private void SetProperties(IEntryBackupState parent)
    {
        SetInclusionFilters(parent.InclusionFilters);
        SetExclusionFilters(parent.ExclusionFilters);
        SetRetentionRules(parent.RetentionRules);
        SetCredential(parent.Credential);
        SetFollowSymlinks(parent.FollowSymlinks);
        SetOpenSymlinks(parent.OpenSymlinks);
        SetSelection(parent.Selection);
        SetUseRct(parent.UseRct);
        SetUseArchiveBit(parent.UseArchiveBit);
    }

    private static void Set(EntryPath entryPath, IEntryBackupState entryBackupState, EntryComponentBackupState entryComponentBackupState, IComponentSystem9 snapshot)
    {
        // RawChildrenNames is null for inherited states, so the source passed in here must not be
        // inherited. Otherwise the foreach would throw.
        foreach (var childName in entryBackupState.RawChildrenNames)
        {
            var childEntryPath = entryPath / childName.Name;
            var childEntryBackupState = entryBackupState.GetChild(childName);
            // Each snapshot path that matches this configured child gets its own copy of the
            // explicit settings. When the snapshot reports no child paths (null), the configured
            // path itself is materialised as a single entry instead.
            foreach (var childEntryComponentBackupState in GetChildren(entryComponentBackupState, snapshot, childEntryPath))
            {
                childEntryComponentBackupState.SetInclusionFilters(childEntryBackupState.InclusionFilters);
                childEntryComponentBackupState.SetExclusionFilters(childEntryBackupState.ExclusionFilters);
                childEntryComponentBackupState.SetRetentionRules(childEntryBackupState.RetentionRules);
                childEntryComponentBackupState.SetCredential(childEntryBackupState.Credential);
                childEntryComponentBackupState.SetUseRct(childEntryBackupState.UseRct);
                childEntryComponentBackupState.SetFollowSymlinks(childEntryBackupState.FollowSymlinks);
                childEntryComponentBackupState.SetOpenSymlinks(childEntryBackupState.OpenSymlinks);
                childEntryComponentBackupState.SetSelection(childEntryBackupState.Selection);
                childEntryComponentBackupState.SetUseArchiveBit(childEntryBackupState.UseArchiveBit);
            }

            // The recursion passes the root component state on, not the child, because
            // childEntryPath is absolute. GetChild(EntryPath) walks it from the root each time,
            // creating any missing direct nodes along the way.
            Set(childEntryPath, childEntryBackupState, entryComponentBackupState, snapshot);
        }
    }

    /// <summary>
    /// Return all unknown children, ie. all children coming from target snapshot but not included
    /// in backup spec's "include".
    /// </summary>
    public IEnumerable<ConfigurationNodeName> GetRemainingChildren(IEnumerable<ConfigurationNodeName> exclude)
    {
        // Inherited nodes never hold children, so there is nothing left over to report.
        if (IsInherited)
            return Array.Empty<ConfigurationNodeName>();
        // Matching is by Name only. Two node names with the same Name count as one, whatever else
        // differs between them.
        var names = exclude.Select(c => c.Name).ToSet();
        return Children.Keys.Where(c => !names.Contains(c.Name));
    }

    /// <summary>
    /// Determines whether children with the specified name is defined specifically for this entry
    /// </summary>
    public bool HasChild(ConfigurationNodeName childName) => Children.ContainsKey(childName);

    /// <summary>
    /// Gets a child for entry; creates anyway because child may be implicitly included
    /// because it is part of filter name, or (in the future), defined with wild cards
    /// </summary>
    public IEntryBackupState GetChild(ConfigurationNodeName childName) => GetChild(childName, false);

    /// <summary>
    /// Gets all children (defined explicitly, or through inheritance
    /// </summary>
    /// <param name="entryComponentBackupState">The backup state.</param>
    /// <param name="snapshot">The snapshot.</param>
    /// <param name="entry">The entry.</param>
    private static IEnumerable<EntryComponentBackupState> GetChildren(EntryComponentBackupState entryComponentBackupState, IComponentSystem9 snapshot, EntryPath entry) =>
        snapshot.GetChildPathsInSnapshot(entry)?.Select(entryComponentBackupState.GetChild)
        ?? entryComponentBackupState.GetChild(entry).ToReadOnlySingleton();

    /// <summary>
    /// Gets the child corresponding to the entry path; scans each child to create it
    /// </summary>
    private EntryComponentBackupState GetChild(EntryPath name) =>
        name.Parts.Aggregate(this, (backupState, childName) => backupState.GetChild(childName, true));

    /// <summary>
    /// Children that already exist are returned as they are. An inherited node returns itself, so
    /// every descendant of an inherited entry resolves to that one node and shares its settings. A
    /// missing child is stored in Children only when create is true. Otherwise a throwaway
    /// inherited node is returned and the tree is left unchanged.
    /// </summary>
    private EntryComponentBackupState GetChild(ConfigurationNodeName name, bool create)
    {
        if (IsInherited)
            return this;
        if (Children.TryGetValue(name, out var child))
            return (EntryComponentBackupState)child;
        // A direct node is built for a path that really exists in the snapshot. An inherited node
        // stands for everything below it without storing any children.
        var childEntryComponentBackupState = create
            ? NewDirect(name)
            : NewInherited(name);
        if (create)
            Children[name] = childEntryComponentBackupState;
        return childEntryComponentBackupState;
    }

    /// <summary>
    /// New direct
    /// </summary>
    private EntryComponentBackupState NewDirect(ConfigurationNodeName name) => new(this, name);

    /// <summary>
    /// New inherited
    /// </summary>
    private EntryComponentBackupState NewInherited(ConfigurationNodeName name) => new(this, name, true);
}
