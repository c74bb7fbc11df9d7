using System.Collections.Generic;

namespace GalrozaOne.IO.FS9.Component;

/// <summary>
///     A component system with added file support
/// </summary>
public interface IFileComponentSystem9 : IComponentSystem9
{
    /// <summary>
    ///     Returns all files that are part of this component
    ///     Files are not all necessary handlable
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>
    ///     Component files
    /// </returns>
    IEnumerable<EntryPath> GetComponentFiles(AnyPath path);

    /// <summary>
    ///     Determines whether local replication only component type (VSS) is used for the specified path.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>
    ///     <c>true</c> if we can't simply remove a checkpoint for this component because it would be replicated
    ///     to the target, with no way to specify the checkpoint is new.
    /// </returns>
    bool IsLocalReplicationOnly(AnyPath path);

    /// <summary>
    /// Determines whether the version at the specified path has a production checkpoint.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>
    ///   <c>true</c> if the version at the specified path has a production checkpoint; otherwise, <c>false</c>.
    /// </returns>
    bool HasProductionCheckpoint(AnyPath path);
}
