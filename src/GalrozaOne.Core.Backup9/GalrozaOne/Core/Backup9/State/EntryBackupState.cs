using System.Collections.Concurrent;
using System.Collections.Generic;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Objects.Configuration;

namespace GalrozaOne.Core.Backup9.State;

public abstract class EntryBackupState
{
    protected readonly IDictionary<ConfigurationNodeName, IEntryBackupState> Children;

    private readonly ConfigurationNodePath _entryPath;

    private EntryBackupState(ConfigurationNodePath entryPath)
    {
        _entryPath = entryPath;
        // Child names are compared with the rule the entry path supplies, and the dictionary
        // tolerates concurrent access.
        Children = new ConcurrentDictionary<ConfigurationNodeName, IEntryBackupState>(entryPath.GetChildrenNamesComparer());
    }

    /// <summary>
    /// The root state, at the root path.
    /// </summary>
    protected EntryBackupState()
        : this(ConfigurationNodePath.Root)
    {
    }

    /// <summary>
    /// A child state, below its parent (at the parent's own path when no name is given).
    /// </summary>
    protected EntryBackupState(EntryBackupState parent, ConfigurationNodeName? name)
        : this(GetChildPath(parent, name))
    {
    }

    private static ConfigurationNodePath GetChildPath(EntryBackupState state, ConfigurationNodeName name)
    {
        var ret = state._entryPath;
        // A null name yields this entry's own path rather than a child path.
        if (name != null)
            ret /= name;
        return ret;
    }
}
