using GalrozaOne.Core.Backup9.State;
using GalrozaOne.IO.FS9;
using System.Collections.Generic;

namespace GalrozaOne.Core.Configuration;

/// <summary>
/// An entry that the node filters are applied to (<see cref="ConfigurationNodeFilter.Update"/>): its path, the state of
/// its parent, the selections that reach it and its own state so far (null where none is built yet).
/// </summary>
public sealed record ConfigurationNodeFilterUpdate(EntryPath Path, IEntryBackupState? ParentState, IReadOnlyCollection<ConfigurationNode> Selection, IEntryBackupState? CurrentState);
