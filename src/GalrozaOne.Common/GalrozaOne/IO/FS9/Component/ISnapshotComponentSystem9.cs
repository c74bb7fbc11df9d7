using System.Collections.Generic;

namespace GalrozaOne.IO.FS9.Component;

/// <summary>
///     A snapshot method to call against the file system
/// </summary>
/// <param name="componentPath">The component path.</param>
/// <param name="componentFiles">The component files.</param>
public delegate void SnapshotComponentSystemPrepareComponent(EntryPath componentPath, IReadOnlyList<EntryPath> componentFiles);

/// <summary>
///     Optional component interface, providing snapshotting support
///     Whenever a path is accessed out of a snapshot, an unsafe version is required.
///     Whenever a path is accessed via a snapshot, a safe version is required
///     Safe path can also be created inside a snapshot
/// </summary>
public interface ISnapshotComponentSystem9
{
    /// <summary>
    /// Creates a snapshot.
    /// Prior to calling it, ensure to have those files in the snapshot: backup target path and otherSelectionComponentsSnapshot;
    /// other tops will be handled individually.
    /// </summary>
    /// <param name="paths">The paths.</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="prepareComponent">The optional delegate for specific application like SQL, Exchange or VSS.</param>
    /// <param name="pathsNotFound">The paths that aren't recognized as components.</param>
    /// <returns>
    /// Handlable snapshot component system.
    /// </returns>
    IComponentSystem9 CreateSnapshot(IEnumerable<AnyPath> paths, EntryPath targetPath,
        SnapshotComponentSystemPrepareComponent prepareComponent, out List<EntryPath> pathsNotFound);

    /// <summary>
    ///     Gets the safe path (first time when accessing a path in the snapshot).
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    EntryPath GetSafePath(EntryPath path);

    /// <summary>
    ///     Gets the unsafe path (when moving out of a snapshot).
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    EntryPath GetUnSafePath(EntryPath path);

    /// <summary>
    ///     Determines whether specified path was crated during the backup process.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    bool IsCreatedDuringBackup(EntryPath path);

    /// <summary>
    /// Gets the paths of the specified path.
    /// </summary>
    /// <param name="sourcePath">The source path.</param>
    /// <returns></returns>
    IEnumerable<EntryPath> GetChildPathsInSnapshot(EntryPath sourcePath);

    /// <summary>
    /// Adds the other selection components (paths that manage both VSS backup and direct-access) snapshot to an existing snapshot.
    /// Since this call might take a while, the snapshot shouldn't be used anywhere.
    /// </summary>
    /// <param name="allSelectionTops">All selection tops, including the "good ones".</param>
    void AddOtherSelectionComponentsSnapshot(IEnumerable<EntryPath> allSelectionTops);
}
