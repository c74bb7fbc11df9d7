using GalrozaOne.Core.Backup9.Session;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Scheduler;
using GalrozaOne.IO.FS9;
using System.Collections.Generic;

namespace GalrozaOne.Agent.Configuration;

/// <summary>
/// Configuration as stored on client
/// </summary>
/// <remarks>
/// This encompasses resolution in order to be dynamically realised, i.e. update scheduling, seamless configuration update
/// </remarks>
public partial class AgentConfiguration : AgentBootConfiguration, IContinuousDataProtectionConfiguration, ICoreAccountConfiguration, IChangeNotificationConfiguration, IBackupScheduleConfiguration
{
    /// <summary>
    /// Defines whether or not user-configured filters are merged with global configuration
    /// </summary>
    public ConfigurationSourcedValue<bool> GetMergeUserFilters(ConfigurationGetFlags flags = ConfigurationGetFlags.None) => ConfigurationStack.Get("Configuration.Node.Filters.MergeUser", false, flags);

    /// <summary>
    /// Gets a value indicating whether this instance has the user-defined configuration filters merged with global configuration.
    /// </summary>
    /// <value><c>true</c> if user-defined filters are merged with global configuration filters; otherwise, <c>false</c>.</value>
    public bool MergeUserFilters
    {
        // Uses default flags and drops the source information. Call GetMergeUserFilters directly
        // to learn which layer supplied the value or to pass other flags.
        get => GetMergeUserFilters().Value;
        // The key must match the one read in GetMergeUserFilters.
        set => ConfigurationStack.Set("Configuration.Node.Filters.MergeUser", value);
    }

    /// <summary>
    /// Defines whether or not user-configured security level is merged with global configuration
    /// </summary>
    public ConfigurationSourcedValue<bool> GetMergeUserSecurity(ConfigurationGetFlags flags = ConfigurationGetFlags.None) => ConfigurationStack.Get("Configuration.Node.Security.MergeUser", false, flags);

    /// <summary>
    /// Gets a value indicating whether this instance has the user-defined security level merged with global one.
    /// </summary>
    /// <value><c>true</c> if user-defined security level is merged with global one; otherwise, <c>false</c>.</value>
    public bool MergeUserSecurity
    {
        // Falls back to false, so user security is not merged unless a layer sets it.
        get => GetMergeUserSecurity().Value;
        // The key must match the one read in GetMergeUserSecurity.
        set => ConfigurationStack.Set("Configuration.Node.Security.MergeUser", value);
    }

    /// <summary>
    /// Defines whether or not user-configured retention is merged with global configuration
    /// </summary>
    public ConfigurationSourcedValue<bool> GetMergeUserRetention(ConfigurationGetFlags flags = ConfigurationGetFlags.None) => ConfigurationStack.Get<bool>((IEnumerable<string>)mergeUserRetentionKeys, false, flags);

    /// <summary>
    /// Gets a value indicating whether this instance has the user-defined retention level merged with global one.
    /// </summary>
    /// <value><c>true</c> if user-defined retention level is merged with global one; otherwise, <c>false</c>.</value>
    public bool MergeUserRetention
    {
        // Reads the same mergeUserRetentionKeys list that the setter writes, so reads and writes
        // stay paired. The cast to IEnumerable<string> selects the key-list overload of Get
        // instead of the single-key one. The default passed is false.
        get => GetMergeUserRetention().Value;
        // Writes through the same key list as the getter. Changing only one of the two would make
        // a stored value unreadable.
        set => ConfigurationStack.Set<bool>((IEnumerable<string>)mergeUserRetentionKeys, value);
    }

    /// <summary>
    /// Gets the favorites.
    /// </summary>
    /// <returns></returns>
    public ConfigurationSourcedValue<ISet<EntryPath>> GetFavorites(ConfigurationGetFlags flags = ConfigurationGetFlags.None) => ConfigurationStack.Get<ISet<EntryPath>>("Configuration.Node.Favorites", null, flags);

    /// <summary>
    /// Favorite entries (purely informational, not used in backup)
    /// </summary>
    /// <value>
    /// The favorites.
    /// </value>
    public ISet<EntryPath> Favorites
    {
        // The default is null, so an unset favourite list reads as null rather than an empty set.
        // Check for null before enumerating.
        get => GetFavorites().Value;
        // The key must stay identical to the one in GetFavorites, or written favourites are never
        // read back.
        set => ConfigurationStack.Set("Configuration.Node.Favorites", value);
    }

    /// <summary>
    /// Gets the local replication targets.
    /// </summary>
    /// <returns></returns>
    private ConfigurationSourcedValue<ISet<EntryPath>> GetLocalReplicationTargetsInternal(ConfigurationGetFlags flags) => ConfigurationStack.Get<ISet<EntryPath>>("Configuration.Node.LocalReplicationTargetsInternal", null, flags);

    /// <summary>
    /// Reads the local replication targets.
    /// </summary>
    /// <returns></returns>
    private ISet<EntryPath> ReadLocalReplicationTargets() => GetLocalReplicationTargetsInternal(ConfigurationGetFlags.None).Value;

    /// <summary>
    /// Sets the local replication targets.
    /// </summary>
    /// <param name="targets">The targets.</param>
    private void SetLocalReplicationTargets(ISet<EntryPath> targets) => ConfigurationStack.Set("Configuration.Node.LocalReplicationTargetsInternal", targets);

    /// <summary>
    /// Gets or sets the local replication targets.
    /// </summary>
    public ISet<EntryPath> LocalReplicationTargets { get => ReadLocalReplicationTargets(); set => SetLocalReplicationTargets(value); }

    /// <summary>
    /// Gets the selection.
    /// </summary>
    /// <returns></returns>
    public ConfigurationSourcedValue<ISet<ConfigurationNodeSelection>> GetSelection(ConfigurationGetFlags flags = ConfigurationGetFlags.None) => ConfigurationStack.Get<ISet<ConfigurationNodeSelection>>("Configuration.Node.Selection", null, flags);

    /// <summary>
    /// Gets or sets the selection (for backup).
    /// </summary>
    /// <value>
    /// The selection.
    /// </value>
    public ISet<ConfigurationNodeSelection> Selection
    {
        // Reads as null, not an empty set, when no selection is configured.
        get => GetSelection().Value;
        // The key must match the one read in GetSelection.
        set => ConfigurationStack.Set("Configuration.Node.Selection", value);
    }

    /// <summary>
    /// Gets the mute selection not found.
    /// </summary>
    /// <returns></returns>
    public ConfigurationSourcedValue<bool> GetMuteSelectionNotFound(ConfigurationGetFlags flags = ConfigurationGetFlags.None) => ConfigurationStack.Get("Configuration.Node.Selection.MuteNotFound", false, flags);

    /// <summary>
    /// Gets or sets whether or not a warning will be produced when a selection path is not found
    /// </summary>
    public bool MuteSelectionNotFound
    {
        // The default of false means a missing selection path still produces a warning unless a
        // layer sets this to true.
        get => GetMuteSelectionNotFound().Value;
        set => ConfigurationStack.Set("Configuration.Node.Selection.MuteNotFound", value);
    }

    /// <summary>
    /// Gets the filters.
    /// </summary>
    /// <returns></returns>
    public ConfigurationSourcedValue<ISet<ConfigurationNodeFilter>> GetFilters(ConfigurationGetFlags flags = ConfigurationGetFlags.None) => ConfigurationStack.Get<ISet<ConfigurationNodeFilter>>("Configuration.Node.Filters", null, flags);

    /// <summary>
    /// Gets or sets the filters (for backup).
    /// </summary>
    /// <value>
    /// The filters.
    /// </value>
    public ISet<ConfigurationNodeFilter> Filters
    {
        // Reads as null when no filter set is configured. Whether user filters combine with global
        // ones is controlled separately by MergeUserFilters.
        get => GetFilters().Value;
        // The key must match the one read in GetFilters.
        set => ConfigurationStack.Set("Configuration.Node.Filters", value);
    }

    /// <summary>
    /// Gets the value indicating if the node use RCT
    /// </summary>
    /// <param name="flags">The flags.</param>
    /// <returns></returns>
    public ConfigurationSourcedValue<IDictionary<ConfigurationNodePath, ConfigurationNodeBool>> GetUseRct(ConfigurationGetFlags flags = ConfigurationGetFlags.None) => ConfigurationStack.Get<IDictionary<ConfigurationNodePath, ConfigurationNodeBool>>("Configuration.Node.UseRct", null, flags);

    /// <summary>
    /// Gets or sets the value indicating of the node use RCT
    /// </summary>
    /// <value>
    /// Use RCT
    /// </value>
    public IDictionary<ConfigurationNodePath, ConfigurationNodeBool> UseRct
    {
        // This is a per-path switch map that reads as null when unset. An absent map and a path
        // with no entry are therefore different cases for callers.
        get => GetUseRct().Value;
        // The key must match the one read in GetUseRct.
        set => ConfigurationStack.Set("Configuration.Node.UseRct", value);
    }

    /// <summary>
    /// Gets the value indicating if the node use archive bit
    /// </summary>
    /// <param name="flags">The flags.</param>
    /// <returns></returns>
    public ConfigurationSourcedValue<IDictionary<ConfigurationNodePath, ConfigurationNodeBool>> GetUseArchiveBit(ConfigurationGetFlags flags = ConfigurationGetFlags.None) => ConfigurationStack.Get<IDictionary<ConfigurationNodePath, ConfigurationNodeBool>>("Configuration.Node.UseArchiveBit", null, flags);

    /// <summary>
    /// Gets or sets the value indicating of the node use archive bit
    /// </summary>
    /// <value>
    /// Use ARCHIVE bit
    /// </value>
    public IDictionary<ConfigurationNodePath, ConfigurationNodeBool> UseArchiveBit
    {
        // This per-path map reads as null when unset, like UseRct.
        get => GetUseArchiveBit().Value;
        // The key must match the one read in GetUseArchiveBit.
        set => ConfigurationStack.Set("Configuration.Node.UseArchiveBit", value);
    }

    /// <summary>
    /// Gets the value indicating whether or not to follow symbolic links.
    /// </summary>
    /// <returns></returns>
    public ConfigurationSourcedValue<IDictionary<ConfigurationNodePath, ConfigurationNodeBool>> GetFollowSymlinks(ConfigurationGetFlags flags = ConfigurationGetFlags.None) => ConfigurationStack.Get<IDictionary<ConfigurationNodePath, ConfigurationNodeBool>>("Configuration.Node.FollowSymlinks", null, flags);

    /// <summary>
    /// Whether or not to follow symbolic links
    /// </summary>
    /// <value>
    /// To follow or not to follow, that is the question
    /// </value>
    public IDictionary<ConfigurationNodePath, ConfigurationNodeBool> FollowSymlinks
    {
        // This per-path map reads as null when unset. Check it before looking up a path.
        get => GetFollowSymlinks().Value;
        set => ConfigurationStack.Set("Configuration.Node.FollowSymlinks", value);
    }

    /// <summary>
    /// Gets the value whether or not the agent can open junctions (symlinks) using CreateFile.
    /// </summary>
    /// <param name="flags">The flags.</param>
    /// <returns></returns>
    public ConfigurationSourcedValue<IDictionary<ConfigurationNodePath, ConfigurationNodeBool>> GetOpenSymlinks(ConfigurationGetFlags flags = ConfigurationGetFlags.None) => ConfigurationStack.Get<IDictionary<ConfigurationNodePath, ConfigurationNodeBool>>("Configuration.Node.OpenSymlinks", null, flags);

    /// <summary>
    /// Gets or sets the value whether or not the agent can open junctions (symlinks) using CreateFile.
    /// </summary>
    /// <value>
    ///   <c>true</c> if allow open symbolic links; otherwise, <c>false</c>.
    /// </value>
    public IDictionary<ConfigurationNodePath, ConfigurationNodeBool> OpenSymlinks
    {
        // This per-path map reads as null when unset. It is kept under a key separate from
        // FollowSymlinks, so the two switches resolve independently.
        get => GetOpenSymlinks().Value;
        // The key must match the one read in GetOpenSymlinks.
        set => ConfigurationStack.Set("Configuration.Node.OpenSymlinks", value);
    }
}
