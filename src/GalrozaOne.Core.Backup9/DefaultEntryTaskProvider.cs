using GalrozaOne;
using GalrozaOne.Aspect;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Backup;
using GalrozaOne.Core.Backup9;
using GalrozaOne.Core.Backup9.Criteria;
using GalrozaOne.Core.Backup9.EntryTaskProvider;
using GalrozaOne.Core.Backup9.State;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Filter;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects.Configuration;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Reflection;
using GalrozaOne.Security;
using GalrozaOne.Utility;
using GalrozaOne.Values;
using Event9 = GalrozaOne.Log.Event9;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using static GalrozaOne.Core.Backup9.State.IEntryBackupStateExtension;

/// <summary>
/// From FileSystem9, extracts EntryTasks (for Transfer, Delete...).
/// For objects (that is non-reparse files and directories), entry backup is not needed, but in most cases will work anyway.
/// However for reparse points, it is REALLY needed.
/// Say for example we have B:\USERS => D:\USERS.
/// Transfer B:\USERS will yield a single task, pointing to D:\USERS.
/// But Forget B:\USERS must perform Forget D:\USERS.
/// So we need a map around, that has been established during a previous transfer; hence the entry backup state.
/// </summary>
[LightDispose]
internal sealed partial class DefaultEntryTaskProvider : GalrozaOne.Core.Backup9.EntryTaskProvider.EntrySelector, IEntryTaskProvider, IDisposable, IAutoDisposable
{
    private readonly IEntryTaskCriteria _criteria;
    private readonly bool _ignoreFiles;

    // debug stuff
    private int _step;

    /// <summary>
    /// Initializes a new instance of the <see cref="DefaultEntryTaskProvider"/> class.
    /// </summary>
    /// <param name="criteria">The criteria.</param>
    /// <param name="ignoreFiles">if set to <c>true</c> files are not handled at all (dirs only).</param>
    public DefaultEntryTaskProvider(IEntryTaskCriteria criteria, bool ignoreFiles = false)
    {
        _criteria = criteria;
        _ignoreFiles = ignoreFiles;
    }

    void IAutoDisposable.LightDispose(bool fromProcess)
    {
    }

    public void PostCopy(IFileSystem9 fileSystem, EntryPath entryPath, DateTime timestamp, TransferSessionContext context, TaskCodeCriteria taskCriteria) => _criteria.ClearCriteria(fileSystem, entryPath, timestamp, null, null, context, taskCriteria);

    public void PostArchive(IFileSystem9 fileSystem, EntryPath entryPath, EntryPath archivePath, DateTime timestamp)
    {
    }

    /// <summary>
    /// Analyzes the specified source.
    /// </summary>
    /// <param name="sourceFileSystem">The source file system.</param>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="destinationFileSystem">The destination file system.</param>
    /// <param name="destinationPath">The destination path.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="entryBackupState">The backup path.</param>
    /// <param name="selectionSets">The path saves.</param>
    /// <param name="context"></param>
    /// <param name="backupComponents"></param>
    /// <param name="backup"></param>
    /// <param name="componentFileSystem"></param>
    /// <returns>A list of entries flagged for backup</returns>
    public IEnumerable<EntryTask> Analyze(IFileSystem9 sourceFileSystem, EntryPath sourcePath, IFileSystem9 destinationFileSystem, EntryPath destinationPath, FilterEngine9 filter, IEntryBackupState entryBackupState, SelectionSets selectionSets, TransferSessionContext context, BackupComponents backupComponents, IBackupController backup, IComponentSystem9? componentFileSystem)
    {
        // Destination existence is checked once, up front. When the destination exists, the path
        // is replaced by its parsed form so later child lookups use the file system's own
        // representation.
        var destinationExists = destinationFileSystem.Exists(destinationPath, EntryAccess.Exists);
        if (destinationExists)
            destinationPath = destinationFileSystem.TryParse(destinationPath, true);

        // Forecast mode stays enabled only while the inner enumeration runs. Because this is an
        // iterator, the cleanup after the loop runs only if the caller enumerates to the end.
        // Abandoning the enumeration leaves forecast on and the analyzed entries uncleared.
        context.EnableForecast(true);
        foreach (var entryTask in Analyze(sourceFileSystem, sourcePath, true, destinationFileSystem, destinationPath, destinationExists, filter, entryBackupState, selectionSets, context, backupComponents, backup, componentFileSystem))
            yield return entryTask;
        context.SetAnalyzedEntries([]);
        context.EnableForecast(false);
    }

    private static bool IsValidVirtualHardDisk(IFileSystem9 fileSystem, EntryPath entryPath)
    {
        // The name check comes first, which is cheap. Version information is fetched only for
        // .vhdx and .avhdx names, and the VirtualHardDisk attribute on the latest version decides.
        // With no versions, or no attributes, the result is false.
        if (!entryPath.Name.EndsWith(".vhdx", StringComparison.OrdinalIgnoreCase) && !entryPath.Name.EndsWith(".avhdx", StringComparison.OrdinalIgnoreCase))
            return false;
        var latestEntryVersionInformation = fileSystem.GetLatestVersions(entryPath, EntryAccess.ReadData)
            ?.FirstOrDefault();
        var versionInformationAttributes = latestEntryVersionInformation?.ExtendedAttributes;
        return versionInformationAttributes.HasValue && versionInformationAttributes.Value.HasAny(EntryVersionInformationAttributes.VirtualHardDisk);
    }

    /// <summary>
    /// Calls <see cref="IFileSystem9.GetChildren"/> when <paramref name="mute"/> is <c>true</c>, a missing entry then yields no children.
    /// </summary>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="mute">if set to <c>false</c> no children are read.</param>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="isSourceFileSystem"></param>
    /// <returns></returns>
    private static Dictionary<string, EntryPath> TryGetChildren(IFileSystem9 fileSystem, bool mute, EntryPath entryPath, bool isSourceFileSystem)
    {
        if (mute)
        {
            try
            {
                // The listing is keyed by child name. On the destination side NoTracking is added
                // so the read leaves no tracking trace. A missing entry is caught just below and
                // yields an empty dictionary, so a folder that disappeared reads the same as an
                // empty one.
                return (isSourceFileSystem ? fileSystem.GetChildren(entryPath, EntryAccess.ReadData) : fileSystem.GetChildren(entryPath, EntryAccess.ReadData | EntryAccess.NoTracking)).ToSafeDictionary(path => path.Name);
            }
            catch (FileSystem9EntryNotFoundException)
            {
                return new Dictionary<string, EntryPath>();
            }
        }

        return (isSourceFileSystem ? fileSystem.GetChildren(entryPath, EntryAccess.ReadData) : fileSystem.GetChildren(entryPath, EntryAccess.ReadData | EntryAccess.NoTracking)).ToSafeDictionary(path => path.Name);
    }

    /// <summary>
    /// Descent is allowed when symlinks are followed, when there is no version information, or when
    /// the entry is not a reparse point. A reparse point that is a drive also qualifies, as does
    /// any reparse point on a file system with no drive service. Only a non-drive reparse point on
    /// a drive-aware file system blocks it.
    /// </summary>
    private static bool CanDescendIntoReparse(IFileSystem9 fileSystem, EntryPath entryPath, EntryVersionInformation? entryVersionInformation, IEntryBackupState entryBackupState)
    {
        var followSymlinks = entryBackupState.FollowSymlinks?.Value ?? false;
        if (followSymlinks)
            return true;

        if (entryVersionInformation == null)
            return true;

        if (!entryVersionInformation.Type.IsReparse())
            return true;

        var driveFileSystem = fileSystem.AsService<IDriveFileSystem9>();
        if (driveFileSystem == null || driveFileSystem.GetDriveInformation(entryPath) != null)
            return true;

        return false;
    }

    /// <summary>
    /// This is the method that may be called in crappy test, just to throw a exception and test retry system
    /// </summary>
    /// <param name="entryPath"></param>
    /// <exception cref="System.InvalidOperationException">Man</exception>
    private void FailBad(EntryPath entryPath)
    {
        // Each of the outcomes 0 and 1 has a 1-in-10 chance per call, assuming GenerateInt(10)
        // returns 0 to 9. `_step` counts calls so a failure can be located.
        _step++;
        var s = RandomGenerator.GenerateInt(10);
        switch (s)
        {
            case 0:
                Log9.WriteFailure($"Some FS9 failure at step {_step}");
                throw new FileSystem9SecurityException("Dude", entryPath);
            case 1:
                Log9.WriteFailure($"Some total failure at step {_step}");
                throw new InvalidOperationException("Man");
        }
    }

    /// <summary>
    /// Read failures become one of three outcomes. If the path is unsupported, the error is logged
    /// and both results are default, so the entry is skipped with no task. A security failure
    /// yields an error task with the rights event. Any other failure yields an error task with the
    /// generic event.
    /// </summary>
    private static (TResult? Result, EntryTask? RemovableEntry) TryGetEntryTaskOrRemovableEntry<TResult>(EntryPath entryPath, [InstantHandle] Func<EntryPath, TResult> func, TransferSessionContext context)
    {
        try
        {
            var result = func(entryPath);
            return (result, null);
        }
        // special case when Path is not supported by any filesystem
        catch (FileSystem9PathNotSupported exception)
        {
            Event9.PersistentLog.Write(Log9Level.Error, exception);
            return default;
        }
        catch (NotSupportedException exception)
        {
            Event9.PersistentLog.Write(Log9Level.Error, exception);
            return default;
        }
        // "security", suggests that we should remove the object from the selection
        catch (FileSystem9SecurityException exception)
        {
            return (default, new EntryTask(entryPath, GetLog9Entry(CoreEvent9.TransferEntryNotProcessedErrorParseRights, exception, entryPath, context)));
        }
        // other
        catch (FileSystem9Exception exception)
        {
            return (default, new EntryTask(entryPath, GetLog9Entry(CoreEvent9.TransferEntryNotProcessedErrorParseGeneric, exception, entryPath, context)));
        }
        catch (Exception exception)
        {
            return (default, new EntryTask(entryPath, GetLog9Entry(CoreEvent9.TransferEntryNotProcessedErrorParseGeneric, exception, entryPath, context)));
        }
    }

    private static Log9Entry GetLog9Entry(ValueLog9EventDescriptor<ProtectedPathValue> eventDescriptor, Exception exception, EntryPath entryPath, TransferSessionContext context)
    {
        var log9Entry = eventDescriptor.GetLog9Entry(new(entryPath, context.EncryptionKey)).WithException(exception);
        // File system exceptions carry their own log entry, which is attached as the Error value.
        // Other exceptions are attached only as the exception.
        if (exception is FileSystem9Exception fileSystem9Exception)
            log9Entry = log9Entry.WithValue(ValueInstance.Error, fileSystem9Exception.Log9Entry);
        return log9Entry;
    }

    /// <summary>
    /// If the name is absent from the destination listing, the destination is derived from
    /// sourcePath/name and there are no version events. Otherwise the latest event is used, or all
    /// version events when `includeNearVersionEvents` is set, and the result is converted into an
    /// immutable array.
    /// </summary>
    private static (EntryPath Destination, ImmutableArray<EntryVersionEvent>? VersionEvents) DestinationVersionEvent(EntryPath sourcePath, string name, IDictionary<string, EntryPath> availableDestinations, IFileSystem9 destinationFileSystem, bool includeNearVersionEvents)
    {
        // destination is new (that is, wasn't seen during the scan).
        if (!availableDestinations.TryGetValue(name, out var destinationPath))
            return (destinationFileSystem.GetCreatablePath(sourcePath / name), null);

        // same destination already exists
        var latestVersion = includeNearVersionEvents
            ? destinationFileSystem.GetVersions(destinationPath, EntryAccess.ReadData, null, null)?.OfType<EntryVersionEvent>()
            : (IEnumerable<EntryVersionEvent>?)destinationFileSystem.GetLatestVersionEvent(destinationPath, EntryAccess.ReadData, null, null);

        var creatablePath = destinationFileSystem.GetCreatablePath(destinationPath);
        return (creatablePath, latestVersion?.ToArray().ToImmutableArray());
    }

    private IEnumerable<EntryPath> ExploreFileSystem(IFileSystem9 fileSystem, EntryPath path, bool isSource, IEntryBackupState entryBackupState, SelectionSets selectionSets, TransferSessionContext context, IComponentSystem9? componentFileSystem)
    {
        Dictionary<string, EntryPath> children;
        ExceptionDispatchInfo? mayBeDispatchInfo = null;
        try
        {
            // A missing destination is muted; errors reading the source reach the catch below.
            children = TryGetChildren(fileSystem, !isSource, path, isSource);
            if (ShouldForecastPath(path))
            {
                if (isSource)
                    Log9.WriteDebug("Children for {0}", path);
                else
                    Log9.WriteDebug("No children for {0} (does not exist)", path);
                foreach (var availableChild in children)
                    Log9.WriteDebug("found: {0}", availableChild.Value);
            }
        }
        catch (FileSystem9AccessException _)
        {
            children = new Dictionary<string, EntryPath>();
            mayBeDispatchInfo = ExceptionDispatchInfo.Capture(_);
        }

        // Names recorded in the backup state that the listing did not return. These are items
        // remembered from earlier backups, such as reparse targets or entries the listing hides.
        // They are re-checked so that a selected item that has vanished is reported instead of
        // silently dropped.
        var unknownChildren = entryBackupState.GetRemainingChildren(children.Keys)
            .Select(name => name.Name)
            .Read();
        if (unknownChildren is { Count: > 0 })
            AddUnknownChildren(fileSystem, path, entryBackupState, selectionSets, context, componentFileSystem, unknownChildren, children);
        else
        {
            if (ShouldForecastPath(path))
                Log9.WriteDebug("No known children");
            // The access failure is rethrown only when the state has nothing to add. If remembered
            // children exist, they are still explored from an empty listing and the failure is
            // swallowed, so that a partly readable folder still yields work.
            mayBeDispatchInfo?.Throw();
        }

        return children.Values;
    }

    private void AddUnknownChildren(IFileSystem9 fileSystem, EntryPath entryPath, IEntryBackupState entryBackupState, SelectionSets selectionSets, TransferSessionContext context, IComponentSystem9? componentFileSystem, IReadOnlyCollection<string> unknownChildren, Dictionary<string, EntryPath> children)
    {
        foreach (var unknownChild in unknownChildren)
        {
            var child = entryPath / unknownChild;
            if (ShouldForecastPath(entryPath))
                Log9.WriteDebug("added: {0} ; IsAbsolute = {1}", child, child.IsAbsolute);
            // A remembered child that exists on disk is merged into the listing under its name and
            // overwrites nothing. An existing key cannot occur, because GetRemainingChildren
            // excludes listed names.
            if (EntryExists(fileSystem, child, componentFileSystem))
            {
                // found a yet unknown component, but avail on disk
                children[unknownChild] = child;
            }
            else if (!_ignoreFiles && IsSelfOrDescendantsSelected(entryBackupState.GetChild(unknownChild), selectionSets))
            {
                // warn about a not found entry, except if it's new
                if (componentFileSystem == null || !componentFileSystem.IsCreatedDuringBackup(child))
                {
                    var log9Entry = CoreEvent9.TransferEntryNotProcessedNotFoundSelected.GetLog9Entry(new(child, context.EncryptionKey));
                    context.Record(log9Entry);
                }
                else if (ShouldForecastPath(entryPath))
                    Log9.WriteDebug("Mute : {0} because Is CreatedDuringBackup", child);
            }
        }
    }

    private static bool EntryExists(IFileSystem9 fileSystem, EntryPath child, IComponentSystem9? componentFileSystem)
    {
        // An empty path counts as existing and is never probed.
        if (child.Length < 1)
            return true;

        try
        {
            bool exists;

            exists = fileSystem.Exists(child, EntryAccess.Exists);

            // there is a link maybe...
            if (!exists && componentFileSystem != null)
                if (componentFileSystem.TryGetPathInSnapshot(child, out var snapChild))
                    exists = fileSystem.Exists(snapChild, EntryAccess.Exists);

            if (!exists)
                if (ShouldForecastPath(child))
                    Log9.WriteDebug("{0} not found", child);
            return exists;
        }
        catch (FileSystem9SecurityException)
        {
            // security issue => exists, and wait for error on get version information (!)
            return true;
        }
    }

    /// <summary>
    /// This always returns false, so every forecast debug line guarded by it never runs.
    /// </summary>
    private static bool ShouldForecastPath(EntryPath entryPath)
    {
        return false;
    }

    public void Dispose()
    {
        LightDispose.DisposeSurrogate(this);
    }

    private record struct ArchiveEntryKey(EntryPath TargetEntry, EntryPath SourceEntry, Event9Archive Archive)
    {
        /// <summary>
        /// Output takes the form "ToBeDeleted { members }". The extra space is written only when
        /// PrintMembers reports that something was written.
        /// </summary>
        public override readonly string ToString()
        {
            var builder = new StringBuilder("ToBeDeleted");
            builder.Append(" { ");
            if (PrintMembers(builder))
                builder.Append(' ');
            builder.Append('}');
            return builder.ToString();
        }
    }
}
