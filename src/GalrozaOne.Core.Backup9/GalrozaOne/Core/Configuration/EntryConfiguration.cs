using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Backup.Rotation;
using GalrozaOne.IO.FS9;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Utility;
#nullable disable
namespace GalrozaOne.Core.Configuration;

/// <summary>
/// Entry configuration (backup selection and match rules)
/// </summary>
public class EntryConfiguration: IEntryConfiguration
{
    private readonly ConfigurationNodePath _nodePath;
    private readonly ConfigurationSource _configurationSource;

    /// <inheritdoc/>
    IConfigurationValue<IReadOnlyCollection<string>> IEntryConfiguration.AddSelection => AddSelection;

    /// <summary>
    /// Entries to add in the selection
    /// </summary>
    public ConfigurationValue<List<string>> AddSelection;

    /// <inheritdoc/>
    IConfigurationValue<IReadOnlyCollection<string>> IEntryConfiguration.RemoveSelection => RemoveSelection;

    /// <summary>
    /// Entries to remove in the selection
    /// </summary>
    public ConfigurationValue<List<string>> RemoveSelection;

    /// <inheritdoc/>
    IConfigurationValue<bool> IEntryConfiguration.ClearFilters => ClearFilters;

    /// <summary>
    /// Clear previous filters before matching
    /// </summary>
    public ConfigurationValue<bool> ClearFilters;

    /// <inheritdoc/>
    IConfigurationValue<IReadOnlyCollection<string>> IEntryConfiguration.InclusionFilters => InclusionFilters;

    /// <summary>
    /// Inclusion patterns
    /// </summary>
    public ConfigurationValue<List<string>> InclusionFilters;

    /// <inheritdoc/>
    IConfigurationValue<IReadOnlyCollection<string>> IEntryConfiguration.ExclusionFilters => ExclusionFilters;

    /// <summary>
    /// Exclusion patterns
    /// </summary>
    public ConfigurationValue<List<string>> ExclusionFilters;

    /// <inheritdoc/>
    IConfigurationValue<IReadOnlyCollection<RetentionRule>> IEntryConfiguration.RetentionRules => RetentionRules;

    /// <summary>Retention rules</summary>
    public ConfigurationValue<List<RetentionRule>> RetentionRules;

    /// <inheritdoc/>
    IConfigurationValue<ICredential> IEntryConfiguration.Credential => Credential;

    /// <summary>Credential</summary>
    public ConfigurationValue<ICredential> Credential;

    private readonly Dictionary<ConfigurationNodeName, EntryConfiguration> _entries;

    /// <inheritdoc />
    public IReadOnlyCollection<ConfigurationNodeName> RawChildrenNames => _entries.Keys;

    /// <inheritdoc/>
    IConfigurationValue<bool> IEntryConfiguration.FollowSymlinks => FollowSymlinks;

    /// <inheritdoc/>
    IConfigurationValue<bool> IEntryConfiguration.UseRct => UseRct;

    /// <inheritdoc/>
    IConfigurationValue<bool> IEntryConfiguration.OpenSymlinks => OpenSymlinks;

    /// <inheritdoc/>
    IConfigurationValue<bool> IEntryConfiguration.UseArchiveBit => UseArchiveBit;

    /// <summary>
    /// Determines if to follow symlinks, when scanning the directories
    /// </summary>
    public ConfigurationValue<bool> FollowSymlinks;

    /// <summary>
    /// Determines if to UseRct, when scanning the directories
    /// </summary>
    public ConfigurationValue<bool> UseRct;

    /// <summary>
    /// Determines if to OpenReparsePoints, when scanning the directories
    /// </summary>
    public ConfigurationValue<bool> OpenSymlinks;
    
    /// <summary>
    /// Determines if to UseArchiveBit
    /// </summary>
    public ConfigurationValue<bool> UseArchiveBit;

    /// <summary>
    /// Children are created lazily, so every node keeps its own source and its own path, and child
    /// names use the comparer supplied by that path.
    /// </summary>
    private EntryConfiguration(ConfigurationSource configurationSource, ConfigurationNodePath nodePath)
    {
        _configurationSource = configurationSource;
        _nodePath = nodePath;
        _entries = new(nodePath.GetChildrenNamesComparer());

        // Credential and RetentionRules start as null, while list values start empty and
        // ClearFilters starts false. Callers of RetentionRules.Value must therefore handle null.
        Credential = new(null, configurationSource);
        RetentionRules = new(null, configurationSource);
        ExclusionFilters = new([], configurationSource);
        InclusionFilters = new([], configurationSource);
        ClearFilters = new(false, configurationSource);
        RemoveSelection = new([], configurationSource);
        AddSelection = new([], configurationSource);
    }

    /// <summary>
    /// Access a child path
    /// </summary>
    /// <value>The entry.</value>
    /// <param name="entryPath">The entry path.</param>
    public EntryConfiguration this[ConfigurationNodePath entryPath]
    {
        // The getter walks the path one part at a time and creates any missing node as it goes.
        // Reading an entry therefore grows the tree. An empty path returns this node itself.
        get
        {
            ConfigurationNodeName childName = default;
            var path = this;
            foreach (var pathPart in entryPath.Parts)
            {
                childName = pathPart;
                path = path.GetChild(childName);
            }
            return path;
        }
    }

    /// <summary>
    /// Returns the existing child if there is one. Otherwise it creates the child with this node's
    /// source and stores it under the name it was asked for.
    /// </summary>
    private EntryConfiguration GetChild(ConfigurationNodeName childName)
    {
        if (_entries.TryGetValue(childName, out var configurationChild))
            return configurationChild;
        configurationChild = new(_configurationSource, _nodePath / childName);
        _entries[childName] = configurationChild;
        return configurationChild;
    }

    /// <summary>
    /// Removes child path from the configuration.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <returns></returns>
    public EntryConfiguration RemoveChild(ConfigurationNodePath entryPath)
    { 
        // this configuration when the path does not exist
        var grandParent = GetParent(entryPath);
        // GetParent returns this node when any part of the path is missing, so nothing gets
        // copied. Otherwise the result is a clone of the tree with the last part removed, and this
        // tree is left unchanged.
        return grandParent ?? GetCopyWithChildRemoved(entryPath);
    }

    /// <summary>
    /// Returns a copy of the configuration, with a given path removed.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <returns></returns>
    private EntryConfiguration GetCopyWithChildRemoved(ConfigurationNodePath entryPath)
    {
        // The whole tree is deep-cloned first, so the removal only affects the copy. The clone's
        // own source becomes User, while each value keeps the source it had.
        var root = Clone();
        var self = root;
        var count = entryPath.Length;
        foreach (var childName in entryPath.Parts)
        {
            // When count reaches zero the loop is on the last path part. That name is removed from
            // the current node of the copy, and the copied root is returned.
            if (--count == 0)
            {
                self._entries.Remove(childName);
                return root;
            }
            self = self.TryGetChild(childName);
            if (self == null)
                return null;
        }
        // This is reached only when the path has no parts, and it returns the original instance
        // rather than a copy.
        return this;
    }

    /// <summary>
    /// Walks the child path to check that it exists
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <returns>This entry configuration when a part of the path is missing, otherwise null</returns>
    private EntryConfiguration GetParent(ConfigurationNodePath entryPath)
    {
        // The walk uses TryGetChild, so checking for a path never creates nodes. It returns null
        // only when every part exists, which includes an empty path.
        ConfigurationNodeName childName = default ;
        IEntryConfiguration parent = this;
        foreach (var pathPart in entryPath.Parts)
        {
            childName = pathPart;
            parent = parent.TryGetChild(childName);
            if (parent == null)
                return this;
        }
        return null;
    }

    /// <inheritdoc />
    IEntryConfiguration IEntryConfiguration.TryGetChild(ConfigurationNodeName childName) => _entries.TryGetValue(childName, out var child) ? child : null;

    private EntryConfiguration TryGetChild(ConfigurationNodeName childName) => _entries.TryGetValue(childName, out var child) ? child : null;

    /// <summary>
    /// Creates a new configuration
    /// </summary>
    public static EntryConfiguration New(ConfigurationSource source = ConfigurationSource.Local)
    {
        // The root node uses an absolute entry path, so descendant paths are built from it with
        // "/".
        return new(source, EntryPath.Absolute());
    }

    /// <summary>
    /// Creates a new config from a selection
    /// </summary>
    /// <param name="selection">The selection.</param>
    /// <returns>Config that matches </returns>
    public static EntryConfiguration From(Selection selection, ConfigurationSource source = ConfigurationSource.Local)
    {
        // Selection may look like:
        // Include: [root], [home/folder1]
        // Exclude: [home/folder1/file1]
        var configuration = New(source);
        // An empty string is added under each include and exclude path, marking that node itself.
        // AddOnce keeps a path that is listed twice from producing a duplicate marker.
        foreach (var include in selection.Include)
            configuration[include].AddSelection.Value.AddOnce("");
        foreach (var exclude in selection.Exclude)
            configuration[exclude].RemoveSelection.Value.AddOnce("");
        return configuration;
    }

    /// <summary>
    /// Configures the specified path.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="configure">The configure.</param>
    /// <returns>This configuration</returns>
    public EntryConfiguration With(EntryPath path, Action<EntryConfiguration> configure)
    {
        // Indexing creates any missing nodes, so configure always receives a node that exists in
        // this tree.
        configure(this[path]);
        return this;
    }

    /// <summary>
    /// Clones this configuration
    /// </summary>
    /// <returns>Cloned configuration</returns>
    IEntryConfiguration IEntryConfiguration.Clone(bool cloneContent) => Clone(cloneContent);

    /// <summary>
    /// Enumerates the remaining child names
    /// </summary>
    /// <param name="exclude">The child names to exclude from the results.</param>
    /// <returns>The list of child names that have not been excluded.</returns>
    public IEnumerable<ConfigurationNodeName> GetRemainingChildren(IEnumerable<ConfigurationNodeName> exclude)
    {
        // The exclusion set uses the same name comparer as the children dictionary, so names are
        // matched the same way in both.
        var excludeSet = exclude.ToSet(_nodePath.GetChildrenNamesComparer());
        return _entries.Keys.Where(name => !excludeSet.Contains(name));
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <returns></returns>
    public EntryConfiguration Clone(bool cloneContent = true)
    {
        // Lists are copied with ToList, so editing the clone never changes this node's lists. The
        // Credential object itself is shared, not copied.
        var clone = new EntryConfiguration(ConfigurationSource.Local, _nodePath)
        {
            AddSelection = new(cloneContent ? AddSelection.Value.ToList() : [], AddSelection.Source),
            RemoveSelection = new(cloneContent ? RemoveSelection.Value.ToList() : [], RemoveSelection.Source),
            ClearFilters = new(cloneContent ? ClearFilters.Value : false, ClearFilters.Source),
            InclusionFilters = new(cloneContent ? InclusionFilters.Value.ToList() : [], InclusionFilters.Source),
            ExclusionFilters = new(cloneContent ? ExclusionFilters.Value.ToList() : [], ExclusionFilters.Source),
            RetentionRules = new(cloneContent ? RetentionRules.Value?.ToList() : null, RetentionRules.Source),
            Credential = new(cloneContent ? Credential.Value : null, Credential.Source),
            FollowSymlinks = cloneContent ? FollowSymlinks : null,
            UseRct = cloneContent ? UseRct : null,
            OpenSymlinks = cloneContent ? OpenSymlinks : null,
            UseArchiveBit = cloneContent ? UseArchiveBit : null,
        };
        // When cloneContent is false the clone has no children as well as empty values. When it is
        // true, children are cloned deeply and recursively.
        if (cloneContent)
        foreach (var childName in RawChildrenNames)
            clone._entries[childName] = this.GetChild(childName).Clone();

        // The clone's own path is the same as this node's path, not a new root path.
        return clone;
    }
}
