using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Backup;
using GalrozaOne.Core.Backup9;
using GalrozaOne.Core.Backup9.Criteria;
using GalrozaOne.Core.Backup9.State;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects.Configuration;
using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed partial class ForecastTaskProvider
{
    public void Dispose() => global::GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);

    /// <summary>
    /// Walks a stored directory and makes a task for each selected entry: the version to bring back is the latest one
    /// at or before the transfer time (and not older than the end bound, when one is given). An entry deleted at that
    /// time comes back only when deleted entries are wanted (<see cref="add" />), from its latest version before the
    /// deletion. A directory's task comes before those of its children.
    /// </summary>
    private IEnumerable<EntryTask> CreateTasks(IFileSystem9 sourceFileSystem, EntryPath sourcePath, DateTime transferTime,
        IFileSystem9 destinationFileSystem, EntryPath destinationPath, bool isRoot, IEntryBackupState entryState,
        SelectionSets selectionSets, TransferSessionContext context, IBackupController controller)
    {
        foreach (var sourceChild in sourceFileSystem.GetChildren(sourcePath, EntryAccess.ReadData).OrderBy(c => c.Name, StringComparer.Ordinal))
        {
            if (controller is { ControllerState: BackupControllerState.UserInterrupted })
                yield break;
            var childState = entryState.GetChild(sourceChild.Name);
            if (!IsSelfOrDescendantsSelected(childState, selectionSets))
                continue;
            var version = SelectVersion(sourceFileSystem.GetVersions(sourceChild, EntryAccess.ReadData), transferTime);
            if (version == null)
                continue;

            var destinationChild = destinationPath / sourceChild.Name;
            if (childState.IsSelected(selectionSets))
            {
                var destinationVersions = destinationFileSystem.Exists(destinationChild, EntryAccess.Exists)
                    ? destinationFileSystem.GetLatestVersionEvent(destinationChild, EntryAccess.ReadData, null, null)?.ToArray()
                    : null;
                TaskCode code = destinationVersions is { Length: > 0 } ? Event9Transfer.Changed : Event9Transfer.New;
                if (wantFullUpload || destinationVersions is not { Length: > 0 })
                    yield return new EntryTask(code, sourceChild, version, destinationChild, destinationVersions, version.Version,
                        null, context.Start, EntryTaskOptions.None, TaskCodeCriteria.Default);
            }

            if (version.IsDirectory)
                foreach (var childTask in CreateTasks(sourceFileSystem, sourceChild, transferTime, destinationFileSystem, destinationChild, false,
                             childState, selectionSets, context, controller))
                    yield return childTask;
        }
    }

    /// <summary>
    /// The version to restore at a time: the latest at or before it and not before the end bound; when that one is a
    /// deletion, the latest earlier version if deleted entries are wanted, else none.
    /// </summary>
    private EntryVersionInformation? SelectVersion(IEnumerable<EntryVersionInformation>? versions, DateTime transferTime)
    {
        var candidates = (versions ?? [])
            .Where(v => v.Version <= transferTime && (end == null || v.Version >= end.Value))
            .OrderByDescending(v => v.Version)
            .ToList();
        var latest = candidates.FirstOrDefault();
        if (latest == null || !latest.State.HasAny(EntryState.Deleted))
            return latest;
        return add ? candidates.FirstOrDefault(v => !v.State.HasAny(EntryState.Deleted)) : null;
    }

    /// <summary>
    /// Whether an entry or any entry below it is selected.
    /// </summary>
    private static bool IsSelfOrDescendantsSelected(IEntryBackupState entryBackupState, SelectionSets selectionSets)
    {
        if (entryBackupState.IsSelected(selectionSets))
            return true;
        if (entryBackupState.IsInherited)
            return false;
        return entryBackupState.RawChildrenNames.Any(n => IsSelfOrDescendantsSelected(entryBackupState.GetChild(n), selectionSets));
    }
}
