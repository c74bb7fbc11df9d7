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

    private static ConfigurationNodePath GetChildPath(EntryBackupState state, ConfigurationNodeName name)
    {
        var ret = state._entryPath;
        // A null name yields this entry's own path rather than a child path.
        if (name != null)
            ret /= name;
        return ret;
    }
}
