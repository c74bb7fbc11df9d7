using System;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Filter;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Core.Backup.Rotation;
using GalrozaOne.IO.FS9;
using GalrozaOne.Security.Credentials.Universal;

namespace GalrozaOne.Core.Backup9.State;

/// <summary>
/// Entry configuration, for backup purpose
/// </summary>
/// <seealso cref="GalrozaOne.Core.Configuration.IEntryConfiguration" />
public partial class EntryRawBackupState : EntryBackupState, IEntryBackupState
{
    /// <summary>
    /// Shared empty filter list marked as coming from the default source, so callers can use one
    /// instance wherever no filters are configured.
    /// </summary>
    private static readonly ConfigurationValue<IReadOnlyCollection<FileFilter9>> DefaultFileFilters = new(Array.Empty<FileFilter9>(), ConfigurationSource.Default);

    private IEntryConfiguration? _entryConfiguration;

    /// <summary>
    /// Gets the selection, which represents the root folders that need to be backed up.
    /// </summary>
    /// <value>
    /// The selection.
    /// </value>
    public IConfigurationValue<IReadOnlySet<string>> Selection { get; private set; }

    private void SetSelection(IConfigurationValue<IReadOnlySet<string>> source)
    {
        Selection = source;
    }

    /// <summary>
    /// Inclusion filters.
    /// </summary>
    /// <value>
    /// The inclusion filters.
    /// </value>
    public IConfigurationValue<IReadOnlyCollection<FileFilter9>> InclusionFilters { get; private set; }

    private void SetInclusionFilters(IConfigurationValue<IReadOnlyCollection<FileFilter9>> source)
    {
        InclusionFilters = source;
    }

    /// <summary>
    /// Exclusion filters.
    /// </summary>
    /// <value>
    /// The exclusion filters.
    /// </value>
    public IConfigurationValue<IReadOnlyCollection<FileFilter9>> ExclusionFilters { get; private set; }

    private void SetExclusionFilters(IConfigurationValue<IReadOnlyCollection<FileFilter9>> source)
    {
        ExclusionFilters = source;
    }

    /// <summary>
    /// Gets the retention rules.
    /// </summary>
    /// <value>
    /// The retention rules.
    /// </value>
    public IConfigurationValue<IReadOnlyCollection<RetentionRule>> RetentionRules { get; private set; }

    private void SetRetentionRules(IConfigurationValue<IReadOnlyCollection<RetentionRule>> source)
    {
        RetentionRules = source;
    }

    /// <summary>
    /// Gets or sets the password credential.
    /// </summary>
    /// <value>
    /// The credential.
    /// </value>
    public IConfigurationValue<ICredential?> Credential { get; set; }

    /// <summary>
    /// Gets the children names.
    /// </summary>
    /// <value>
    /// The children names.
    /// </value>
    public IReadOnlyCollection<ConfigurationNodeName> RawChildrenNames => _entryConfiguration?.RawChildrenNames!;

    /// <summary>
    /// Gets or sets a value indicating whether symlinks are followed.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the symlinks are to be explored and used for backup; otherwise, <c>false</c>.
    /// </value>
    public IConfigurationValue<bool> FollowSymlinks { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether deleted files are to be used for backups.
    /// </summary>
    /// <value>
    /// <c>true</c> to use deleted files for backup; otherwise, <c>false</c>.
    /// </value>
    public IConfigurationValue<bool> UseRct { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether symlinks should be opened: true if symlinks should be resolved until concrete files.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the symlinks are to be opened; otherwise, <c>false</c>.
    /// </value>
    public IConfigurationValue<bool> OpenSymlinks { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether archive bits are used (T) or should not (F).
    /// </summary>
    /// <value>
    /// <c>true</c> if archive bits are to be used and reset; otherwise, <c>false</c>.
    /// </value>
    public IConfigurationValue<bool> UseArchiveBit { get; set; }

    /// <summary>
    /// Gets a value indicating whether is inherited (no child else than this one has been found).
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance contains the configuration of the child; <c>false</c> if this is inherited from parent.
    /// </value>
    public bool IsInherited => _entryConfiguration == null;

    /// <summary>
    /// Root node. It has no parent, so Assign receives null and every value comes from the given
    /// configuration.
    /// </summary>
    private EntryRawBackupState(IEntryConfiguration entryConfiguration, EntryPathComparer? entryPathComparer)
    {
        Assign(null, entryConfiguration);
    }

    /// <summary>
    /// Builds a child with no configuration entry of its own. It copies each parent value, and
    /// _entryConfiguration stays null, so IsInherited is true for it.
    /// </summary>
    private EntryRawBackupState(EntryRawBackupState parent)
        : base(parent, null)
    {
        SetSelection(parent.Selection);
        SetInclusionFilters(parent.InclusionFilters);
        SetExclusionFilters(parent.ExclusionFilters);
        SetRetentionRules(parent.RetentionRules);
        Credential = parent.Credential;
        FollowSymlinks = parent.FollowSymlinks;
        OpenSymlinks = parent.OpenSymlinks;
        UseRct = parent.UseRct;
        UseArchiveBit = parent.UseArchiveBit;
    }

    /// <summary>
    /// Builds a child that has its own configuration entry. Assign resolves its values against the
    /// parent's.
    /// </summary>
    private EntryRawBackupState(EntryRawBackupState parent, ConfigurationNodeName name, IEntryConfiguration entryConfiguration)
        : base(parent, name)
    {
        Assign(parent, entryConfiguration);
    }

    /// <summary>
    /// Make the root configuration out of an entry configurations.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <param name="entryPathComparer">The entry path comparer.</param>
    /// <returns></returns>
    public static EntryRawBackupState Root(IEntryConfiguration configuration, EntryPathComparer? entryPathComparer = null)
    {
        // A null comparer falls back to EntryPathComparer.Default.
        entryPathComparer ??= EntryPathComparer.Default;
        return new EntryRawBackupState(configuration, entryPathComparer);
    }

    /// <summary>
    /// Takes this node's values from its configuration entry, resolved against the parent's (null for the root): the
    /// selection is the parent's plus the added and less the removed selection sets; the filters add to the parent's
    /// unless they are cleared; every other value that the entry leaves unset comes from the parent.
    /// </summary>
    private void Assign(EntryRawBackupState? parent, IEntryConfiguration entryConfiguration)
    {
        _entryConfiguration = entryConfiguration;

        var addSelection = entryConfiguration.AddSelection;
        var removeSelection = entryConfiguration.RemoveSelection;
        var parentSelection = parent?.Selection.Value ?? (IReadOnlySet<string>)new HashSet<string>();
        if ((addSelection?.Value?.Count ?? 0) == 0 && (removeSelection?.Value?.Count ?? 0) == 0)
            SetSelection(parent?.Selection ?? new ConfigurationValue<IReadOnlySet<string>>(parentSelection, ConfigurationSource.Default));
        else
        {
            var selection = new HashSet<string>(parentSelection);
            selection.UnionWith(addSelection?.Value ?? Array.Empty<string>());
            selection.ExceptWith(removeSelection?.Value ?? Array.Empty<string>());
            SetSelection(new ConfigurationValue<IReadOnlySet<string>>(selection, (addSelection?.Source ?? 0) | (removeSelection?.Source ?? 0)));
        }

        var clearFilters = entryConfiguration.ClearFilters?.Value ?? false;
        SetInclusionFilters(AssignFilters(parent?.InclusionFilters, entryConfiguration.InclusionFilters, clearFilters));
        SetExclusionFilters(AssignFilters(parent?.ExclusionFilters, entryConfiguration.ExclusionFilters, clearFilters));

        SetRetentionRules(entryConfiguration.RetentionRules?.Value != null || parent == null
            ? entryConfiguration.RetentionRules!
            : parent.RetentionRules);
        Credential = entryConfiguration.Credential?.Value != null || parent == null
            ? entryConfiguration.Credential!
            : parent.Credential;
        FollowSymlinks = AssignValue(parent?.FollowSymlinks, entryConfiguration.FollowSymlinks);
        OpenSymlinks = AssignValue(parent?.OpenSymlinks, entryConfiguration.OpenSymlinks);
        UseRct = AssignValue(parent?.UseRct, entryConfiguration.UseRct);
        UseArchiveBit = AssignValue(parent?.UseArchiveBit, entryConfiguration.UseArchiveBit);
    }

    /// <summary>
    /// The entry's filters, after the parent's unless they are cleared.
    /// </summary>
    private static IConfigurationValue<IReadOnlyCollection<FileFilter9>> AssignFilters(IConfigurationValue<IReadOnlyCollection<FileFilter9>>? parentFilters,
        IConfigurationValue<IReadOnlyCollection<string>>? filters, bool clearFilters)
    {
        var ownFilters = filters?.Value ?? Array.Empty<string>();
        if (!clearFilters && ownFilters.Count == 0)
            return parentFilters ?? DefaultFileFilters;
        IEnumerable<FileFilter9> resolved = ownFilters.Select(FileFilter9.Create);
        if (!clearFilters && parentFilters != null)
            resolved = parentFilters.Value.Concat(resolved);
        return new ConfigurationValue<IReadOnlyCollection<FileFilter9>>(resolved.ToArray(), filters!.Source);
    }

    /// <summary>
    /// The entry's value where it sets one, otherwise the parent's (false at the root).
    /// </summary>
    private static IConfigurationValue<bool> AssignValue(IConfigurationValue<bool>? parentValue, IConfigurationValue<bool>? value)
    {
        if (value != null && (parentValue == null || value.Source != ConfigurationSource.Default))
            return value;
        return parentValue ?? new ConfigurationValue<bool>(false, ConfigurationSource.Default);
    }

    /// <summary>
    /// Gets the remaining children, that is to say, the ones that are not explicitly configured
    /// </summary>
    /// <param name="exclude">The configured children.</param>
    /// <returns>
    /// Remaining children.
    /// </returns>
    public IEnumerable<ConfigurationNodeName> GetRemainingChildren(IEnumerable<ConfigurationNodeName> exclude)
    {
        // An inherited node has no configuration to enumerate, so it reports no remaining
        // children.
        if (!IsInherited)
            return _entryConfiguration!.GetRemainingChildren(exclude);
        return Array.Empty<ConfigurationNodeName>();
    }

    /// <summary>
    /// Tells if a child exists.
    /// </summary>
    /// <param name="childName">Name of the child.</param>
    /// <returns><c>true</c> if the child exists, <c>false</c> otherwise</returns>
    public bool HasChild(ConfigurationNodeName childName)
    {
        return Children.ContainsKey(childName);
    }

    /// <summary>
    /// Gets a child configuration (should be used only when exists).
    /// </summary>
    /// <param name="childName">Name of the child.</param>
    /// <returns>
    /// Child configuration
    /// </returns>
    public IEntryBackupState GetChild(ConfigurationNodeName childName)
    {
        // An inherited node returns itself for any name. Every descendant of an inherited node
        // shares its settings, so no further nodes are created or cached below it.
        if (IsInherited)
            return this;
        // Children are created once and cached, so repeated lookups of the same name return the
        // same instance.
        if (Children.TryGetValue(childName, out var child))
            return child;
        child = CreateChild(childName);
        Children[childName] = child;
        return child;
    }

    public IEntryBackupState GetChild(EntryPath entryPath)
    {
        // An entry path with no parts resolves to this node.
        IEntryBackupState state = this;
        // The path is walked one segment at a time. Once an inherited node is reached, each later
        // step returns that same node.
        foreach (var segment in entryPath.Parts)
            state = state.GetChild((ConfigurationNodeName)segment)!;
        return state;
    }

    /// <summary>
    /// Gets a child, whether it exists or not.
    /// </summary>
    /// <param name="childName">Name of the child.</param>
    /// <returns>
    /// Child configuration
    /// </returns>
    private IEntryBackupState CreateChild(ConfigurationNodeName childName)
    {
        // A name with no configuration entry gets an inherited copy of this node's values. A name
        // with an entry gets its own node.
        var entryConfiguration = _entryConfiguration!.TryGetChild(childName);
        if (entryConfiguration == null)
            return new EntryRawBackupState(this);
        return new EntryRawBackupState(this, childName, entryConfiguration);
    }
}
