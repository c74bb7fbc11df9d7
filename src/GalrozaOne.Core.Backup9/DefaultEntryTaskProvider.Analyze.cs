/*
 * Recursively turns one source directory and its destination listing into a lazy stream of
 * EntryTasks, with child names paired across the two sides. Source children come from
 * ExploreFileSystem, destination children from TryGetChildren, and each selected pair gets its
 * task code from _criteria. Destination names never seen on the source side are handled after all
 * source children. The child backup state goes down with each recursive call, so selection,
 * retention and options follow the tree.
 */
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Backup;
using GalrozaOne.Core.Backup9;
using GalrozaOne.Core.Backup9.Criteria;
using GalrozaOne.Core.Backup9.State;
using GalrozaOne.Core.Configuration.Filter;
using GalrozaOne.Core.Objects.Configuration;
using GalrozaOne.IO.FS9;
using System.Collections.Generic;
using System.Linq;

internal sealed partial class DefaultEntryTaskProvider
{
    /// <summary>
    /// Walks a source directory and its destination side by side. For each selected source entry that the filters keep,
    /// the criteria tell what to do with its destination (transfer it, or nothing when it is up to date); a selected
    /// destination entry whose source is gone gets the criteria's answer for a missing source (removal). A directory's
    /// own task comes before those of its children, and the walk goes down every directory that holds a selection.
    /// </summary>
    private IEnumerable<EntryTask> Analyze(IFileSystem9 sourceFileSystem, EntryPath sourcePath, bool isRoot,
        IFileSystem9 destinationFileSystem, EntryPath destinationPath, bool destinationExists,
        FilterEngine9 filter, IEntryBackupState entryBackupState, SelectionSets selectionSets, TransferSessionContext context,
        BackupComponents backupComponents, IBackupController backup, IComponentSystem9? componentFileSystem)
    {
        // A read failure here either yields an error task that ends this directory, or leaves both
        // results null for an unsupported path, so the directory is skipped with no task.
        var (sourceChildren, exploreError) = TryGetEntryTaskOrRemovableEntry(sourcePath,
            path => ExploreFileSystem(sourceFileSystem, path, true, entryBackupState, selectionSets, context, componentFileSystem).ToList(), context);
        if (exploreError != null)
        {
            yield return exploreError;
            yield break;
        }
        if (sourceChildren == null)
            yield break;

        // With no destination, the listing is empty, so every source child gets a creatable path
        // and the removal loop below finds nothing.
        var destinationChildren = destinationExists
            ? TryGetChildren(destinationFileSystem, true, destinationPath, false)
            : new Dictionary<string, EntryPath>();
        var sourceNames = new HashSet<string>();

        // Ordinal order keeps task order independent of listing order: "B" (0x42) comes before "a"
        // (0x61).
        foreach (var sourceChild in sourceChildren.OrderBy(c => c.Name, System.StringComparer.Ordinal))
        {
            // Interruption ends this level, including its removal pass; the caller's loop stops at
            // its next child check.
            if (backup is { ControllerState: BackupControllerState.UserInterrupted })
                yield break;
            // The name is recorded before versions are read, so a child whose version read fails
            // is still counted as present and its destination is not treated as orphaned.
            sourceNames.Add(sourceChild.Name);

            // A version read failure affects only this child; its siblings are still analyzed.
            var (latestVersions, versionsError) = TryGetEntryTaskOrRemovableEntry(sourceChild,
                path => (IReadOnlyCollection<EntryVersionInformation>?)sourceFileSystem.GetLatestVersions(path, EntryAccess.ReadData), context);
            if (versionsError != null)
            {
                yield return versionsError;
                continue;
            }
            if (latestVersions == null)
                continue;

            var childState = entryBackupState.GetChild(sourceChild.Name);
            var (isSelfOrDescendantsSelected, isExcluded) = IsSelfOrDescendantsSelected(sourceChild, latestVersions, childState, filter, entryBackupState, selectionSets);
            // A child that is not selected itself but has selected descendants passes here and is
            // only walked into.
            if (isExcluded || !isSelfOrDescendantsSelected)
                continue;

            var isDirectory = IsDirectory(latestVersions);
            var (destinationChild, destinationVersions) = DestinationVersionEvent(destinationPath, sourceChild.Name, destinationChildren, destinationFileSystem, false);

            // With _ignoreFiles set, files get no task, but directories still do.
            if (childState.IsSelected(selectionSets) && (isDirectory || !_ignoreFiles))
            {
                // With no latest version there is no task here, but a directory is still walked
                // into below.
                var sourceVersion = latestVersions.SingleOrDefault();
                if (sourceVersion != null)
                {
                    var taskCodeCriteria = GetTaskCodeCriteria(childState);
                    var code = _criteria.GetTaskCode(sourceChild, sourceVersion, destinationChild, destinationVersions?.ToList(), taskCodeCriteria);
                    yield return new EntryTask(code, sourceChild, sourceVersion, destinationChild, destinationVersions, sourceVersion.Version,
                        childState.RetentionRules?.Value, context.Start, GetEntryTaskOptions(childState), taskCodeCriteria);
                }
            }

            if (isDirectory && CanDescendIntoReparse(sourceFileSystem, sourceChild, latestVersions.SingleOrDefault(), childState))
            {
                // Whether the child's destination exists is taken from this level's listing, so no
                // second existence probe is made.
                foreach (var childTask in Analyze(sourceFileSystem, sourceChild, false, destinationFileSystem, destinationChild,
                             destinationChildren.ContainsKey(sourceChild.Name), filter, childState, selectionSets, context, backupComponents, backup, componentFileSystem))
                    yield return childTask;
            }
        }

        // destination entries whose source is gone
        foreach (var (name, destinationChild) in destinationChildren.OrderBy(c => c.Key, System.StringComparer.Ordinal))
        {
            if (sourceNames.Contains(name))
                continue;
            var childState = entryBackupState.GetChild(name);
            if (!childState.IsSelected(selectionSets))
                continue;
            var (destination, destinationVersions) = DestinationVersionEvent(destinationPath, name, destinationChildren, destinationFileSystem, false);
            var taskCodeCriteria = GetTaskCodeCriteria(childState);
            // The null source version is what marks the source as gone for the criteria.
            var code = _criteria.GetTaskCode(sourcePath / name, null!, destination, destinationVersions?.ToList(), taskCodeCriteria);
            // A None code means the criteria want nothing done, so no task is emitted.
            if (code.IsNone())
                continue;
            // With no source version, the session start stands in as the task's version time.
            yield return new EntryTask(code, sourcePath / name, null!, destination, destinationVersions, context.Start.UtcDateTime,
                childState.RetentionRules?.Value, context.Start, GetEntryTaskOptions(childState), taskCodeCriteria);
        }
    }

    /// <summary>
    /// An entry is compared by its last write time, and by its archive bit where the configuration uses it.
    /// </summary>
    private static TaskCodeCriteria GetTaskCodeCriteria(IEntryBackupState entryBackupState)
        => entryBackupState.UseArchiveBit?.Value == true ? TaskCodeCriteria.Default : TaskCodeCriteria.CheckLastWriteTime;

    /// <summary>
    /// The copy options that the configuration sets for an entry.
    /// </summary>
    private static EntryTaskOptions GetEntryTaskOptions(IEntryBackupState entryBackupState)
    {
        // The flags combine, so an entry can have both change tracking and symlink opening.
        var options = EntryTaskOptions.None;
        if (entryBackupState.UseRct?.Value == true)
            options |= EntryTaskOptions.UseChangeTracking;
        if (entryBackupState.OpenSymlinks?.Value == true)
            options |= EntryTaskOptions.OpenSymlink;
        return options;
    }
}
