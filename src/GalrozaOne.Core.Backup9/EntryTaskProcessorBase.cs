using GalrozaOne.Aspect;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Backup;
using GalrozaOne.Core.Backup.Rotation;
using GalrozaOne.Core.Backup9;
using GalrozaOne.Core.Backup9.Criteria;
using GalrozaOne.Core.Backup9.EntryTaskProcessor;
using GalrozaOne.Backup.Impl;
using GalrozaOne.Core.Backup9.Retention;
using GalrozaOne.Core.Log;
using GalrozaOne.Drawing;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Log.Parameters;
using GalrozaOne.Reflection;
using GalrozaOne.Transactions;
using GalrozaOne.Utility;
using GalrozaOne.Values;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using EntryVersionEventCache = System.Collections.Generic.ICollection<GalrozaOne.IO.FS9.EntryVersionEvent>;

/// <summary>
/// Implements a task (copy, etc.) processor
/// </summary>
/// <seealso cref="IEntryTaskProcessor" />
[LightDispose]
internal abstract class EntryTaskProcessorBase : IEntryTaskProcessor, IDisposable, global::GalrozaOne.IAutoDisposable
{

private EntryCopyOptions _copyOptions;

protected abstract void ProcessTransfer(Event9Transfer mode, IFileSystem9 sourceFileSystem, EntryPath sourcePath, EntryVersionEvent? sourceEvent, IFileSystem9 targetFileSystem, EntryPath targetPath, EntryVersionEventCache? targetVersions, DateTime targetVersion, System.Collections.Generic.IReadOnlyCollection<RetentionRule> rules, global::GalrozaOne.Core.Backup9.Retention.RetentionPlan? retentionPlan, DateTimeOffset retentionDate, global::GalrozaOne.Core.Backup.IBackupController backupController, global::GalrozaOne.Core.Backup9.PostCopy? postCopy, TransferSessionContext context, global::GalrozaOne.Core.Log.Event9TransferMode? transferMode, global::GalrozaOne.Core.Backup9.OnTransferError? onTransferError, IComponentSystem9? targetComponentSystem, EntryTaskOptions options, TaskCodeCriteria integrity);

protected abstract void OnArchiveEntry(Event9Archive mode, IFileSystem9 fileSystem, EntryPath? path, EntryVersionEventCache? versions, DateTime version, EntryVersionEvent? targetEvent, System.Collections.Generic.IReadOnlyCollection<RetentionRule> rules, global::GalrozaOne.Core.Backup9.Retention.RetentionPlan? retentionPlan, DateTimeOffset purgeDate, global::GalrozaOne.Core.Backup.IBackupController backupController, TransferSessionContext context);

protected abstract void OnReplaceTarget(IFileSystem9 fileSystem, EntryPath sourcePath, EntryPath targetPath, global::GalrozaOne.Core.Backup.IBackupController backupController);

/// <summary>
/// Copy options
/// </summary>
public EntryCopyOptions GetCopyOptions() => _copyOptions;

/// <summary>
/// Sets copy options.
/// </summary>
public void SetCopyOptions(EntryCopyOptions value) => _copyOptions = value;

/// <summary>
/// Creates an <see cref="IEntryTaskProcessor"/>
/// </summary>
/// <param name="threadCount">The thread count.</param>
public static EntryTaskProcessorBase CreateProcessor(int? threadCount)
{
    // When no count is given, the default is Math.Clamp(4, 1, 16), which is 4.
    var maxThreadCount = threadCount ?? Math.Clamp(4, 1, 16);
    // A count of 1 or less, including 0 or a negative value, selects the sequential processor. Any
    // higher count goes to the parallel one.
    return maxThreadCount <= 1 ? new BackupTaskProcessor() : (EntryTaskProcessorBase)new ParallelEntryTaskProcessor(maxThreadCount);
}

/// <summary>
/// Light dispose
/// </summary>
void global::GalrozaOne.IAutoDisposable.LightDispose(bool disposing) => LightDispose(disposing);

/// <summary>
/// Light dispose
/// </summary>
protected virtual void LightDispose(bool disposing) { }

/// <summary>
/// Processes the source entry to target (copy or delete).
/// </summary>
public void Process(TaskCode codes, IFileSystem9 sourceFileSystem, EntryPath sourcePath, EntryVersionEvent? sourceEvent, IFileSystem9 targetFileSystem, EntryPath targetPath,
    ICollection<EntryVersionEvent>? targetVersions, DateTime targetVersion, IReadOnlyCollection<RetentionRule> rules, RetentionPlan? retentionPlan,
DateTimeOffset retentionDate, IBackupController backupController, PostCopy? postCopy, TransferSessionContext context,
Event9TransferMode? transferMode = null, OnTransferError? onTransferError = null, IComponentSystem9? targetComponentSystem = null, EntryTaskOptions options = EntryTaskOptions.None, TaskCodeCriteria integrity = TaskCodeCriteria.Default)
{
    // The codes are checked in a fixed order: transfer, then archive, then replace. When none of
    // them applies, the entry is treated as up to date, and only its current target version is
    // purged.
    if (codes.Transfer is {} transfer)
        ProcessTransfer(transfer, sourceFileSystem, sourcePath, sourceEvent, targetFileSystem, targetPath, targetVersions, targetVersion, rules, retentionPlan, retentionDate, backupController, postCopy, context, transferMode, onTransferError, targetComponentSystem, options, integrity);
    else if (codes.Archive is {} archive)
        ProcessArchive(archive, targetFileSystem, targetPath, targetVersions, targetVersion, rules, retentionPlan, retentionDate, backupController, context);
    else if (codes.IsReplaceTarget)
        OnReplaceTarget(targetFileSystem, sourcePath, targetPath, backupController);
    else
        ProcessArchive(sourcePath, targetFileSystem, targetPath, targetVersions, rules, retentionPlan, retentionDate, context);
}

/// <summary>
/// Processes the archive.
/// </summary>
/// <param name="unprotectedPath">The unprotected path.</param>
/// <param name="targetFileSystem">The target file system.</param>
/// <param name="targetPath">The target path.</param>
/// <param name="targetVersions">The purge target versions.</param>
/// <param name="rules">The rules.</param>
/// <param name="retentionPlan">The purge.</param>
/// <param name="retentionDate">The purge date.</param>
/// <param name="context">The context.</param>
private void ProcessArchive(EntryPath unprotectedPath,
    IFileSystem9 targetFileSystem, EntryPath targetPath, ICollection<EntryVersionEvent>? targetVersions,
    IReadOnlyCollection<RetentionRule> rules, RetentionPlan? retentionPlan, DateTimeOffset retentionDate, TransferSessionContext context)
{
    // we don't archive, so we plan the deletion of current target version
    Purge(retentionPlan, rules, targetFileSystem, null,
        targetPath, targetVersions, retentionDate, RetentionOperation.PurgeNow);
    LogNotProcessedUpToDate(unprotectedPath, context);
}

/// <summary>
/// Processes archive. The default implementation is just a placeholder, returning a log record.
/// </summary>
/// <param name="unprotectedPath">The unprotected path.</param>
/// <param name="context">The context.</param>
protected virtual void LogNotProcessedUpToDate(EntryPath unprotectedPath, TransferSessionContext context)
{
    context.Record(CoreEvent9.TransferEntryNotProcessedUpToDate.GetLog9Entry(new ProtectedPathValue(unprotectedPath, context.EncryptionKey)));
}

/// <summary>
/// Aborts this instance.
/// </summary>
public virtual void Abort() { }

/// <summary>
/// Ends this instance.
/// </summary>
public virtual void End() { }

/// <summary>
/// Flushes this instance.
/// </summary>
public virtual void Flush() { }

/// <summary>
/// Performs single copy
/// </summary>
/// <param name="mode">The transfer mode.</param>
/// <param name="sourceFileSystem">The source file system.</param>
/// <param name="sourcePath">The source path.</param>
/// <param name="sourceEvent">The source event.</param>
/// <param name="targetFileSystem">The target file system.</param>
/// <param name="targetPath">The target path.</param>
/// <param name="targetVersions">The target versions.</param>
/// <param name="targetVersion">The target version.</param>
/// <param name="rules">The rules.</param>
/// <param name="retentionPlan">The purge.</param>
/// <param name="retentionDate">The purge date.</param>
/// <param name="backupController">The backup controller.</param>
/// <param name="postCopy">The post copy.</param>
/// <param name="context">The context.</param>
/// <param name="options">The options.</param>
protected void TransferEntry(Event9Transfer mode, IFileSystem9 sourceFileSystem, EntryPath sourcePath, EntryVersionEvent? sourceEvent,
    IFileSystem9 targetFileSystem, EntryPath targetPath, ICollection<EntryVersionEvent>? targetVersions, DateTime targetVersion,
    IReadOnlyCollection<RetentionRule> rules, RetentionPlan? retentionPlan, DateTimeOffset retentionDate, global::GalrozaOne.Core.Backup.IBackupController backupController, global::GalrozaOne.Core.Backup9.PostCopy postCopy,
    TransferSessionContext context, global::GalrozaOne.Core.Log.Event9TransferMode? transferMode, global::GalrozaOne.Core.Backup9.OnTransferError onTransferError,
    IComponentSystem9? targetComponentSystem, EntryTaskOptions options, TaskCodeCriteria integrity)
{
    if (backupController.HasSessionEnded())
        ProcessStop(mode, sourcePath, backupController, context);
    else
        CopyAndPurge(mode, sourceFileSystem, sourcePath, sourceEvent, targetFileSystem, targetPath, targetVersions, targetVersion, rules, retentionPlan, retentionDate, postCopy, backupController, context, transferMode, onTransferError, targetComponentSystem, options, integrity);
}

/// <summary>
/// Logs an entry that was not processed because the backup was stopped.
/// </summary>
/// <param name="mode">The mode.</param>
/// <param name="sourcePath">The source path.</param>
/// <param name="backupController">The backup controller.</param>
/// <param name="context">The context.</param>
private static void ProcessStop(Event9Transfer mode, EntryPath sourcePath, IBackupController? backupController, TransferSessionContext context)
{
    switch (backupController?.ControllerState)
    {
        case BackupControllerState.UserInterrupted:
            LogInterrupted(mode, sourcePath, context);
            break;
        // Only a timeout counts the entry as not processed. A user interrupt logs it without
        // counting.
        case BackupControllerState.ScheduleTimeout:
            LogTimeout(mode, sourcePath, context);
            break;
    }
}

private static void LogInterrupted(Event9Transfer mode, EntryPath sourcePath, TransferSessionContext context)
{
    CoreEvent9.TransferEntryNotProcessedInterruptedTransferred.Write(mode, new ProtectedPathValue(sourcePath, context.EncryptionKey));
}

private static void LogTimeout(Event9Transfer mode, EntryPath sourcePath, TransferSessionContext context)
{
    context.AddNotProcessedEntriesCount(mode, 1);
    CoreEvent9.TransferEntryNotProcessedTimeoutTransferred.Write(mode, new ProtectedPathValue(sourcePath, context.EncryptionKey));
}

/// <summary>
/// Copies the entry, then plans the purge of the target's versions.
/// </summary>
/// <param name="mode">The mode.</param>
/// <param name="sourceFileSystem">The source file system.</param>
/// <param name="sourcePath">The source path.</param>
/// <param name="sourceEvent">The source event.</param>
/// <param name="targetFileSystem">The target file system.</param>
/// <param name="targetPath">The target path.</param>
/// <param name="targetVersions">The target purge versions.</param>
/// <param name="targetVersion">The target version.</param>
/// <param name="rules">The rules.</param>
/// <param name="retentionPlan">The purge.</param>
/// <param name="retentionDate">The purge date.</param>
/// <param name="postCopy">The post copy.</param>
/// <param name="backupController">The backup controller.</param>
/// <param name="context">The context.</param>
/// <param name="transferMode">The transfer mode.</param>
/// <param name="onTransferError">The on transfer error.</param>
/// <param name="targetComponentSystem">The target component system.</param>
/// <param name="options">The options.</param>
/// <param name="integrity">The criteria.</param>
private bool CopyAndPurge(Event9Transfer mode, IFileSystem9 sourceFileSystem, EntryPath sourcePath, EntryVersionEvent? sourceEvent,
    IFileSystem9 targetFileSystem, EntryPath targetPath, ICollection<EntryVersionEvent>? targetVersions, DateTime targetVersion, IReadOnlyCollection<RetentionRule> rules, RetentionPlan? retentionPlan,
    DateTimeOffset retentionDate, PostCopy? postCopy, global::GalrozaOne.Core.Backup.IBackupController backupController, TransferSessionContext context, global::GalrozaOne.Core.Log.Event9TransferMode? transferMode, OnTransferError? onTransferError,
    IComponentSystem9? targetComponentSystem, EntryTaskOptions options, TaskCodeCriteria integrity)
{
    Log9.WriteDebug($"Starting copy from {sourcePath.ToPlatformOrUri()}");
    // The purge below runs even when the copy failed or was stopped.
    var isCopySuccessful = TryCopyAndRecord(mode, sourceFileSystem, sourcePath, sourceEvent, targetFileSystem, targetPath, targetVersion, postCopy, backupController, context, transferMode, onTransferError, targetComponentSystem, options, integrity);
    try
    {
        // after copy, we do some cleaning
        var currentEvent = new EntryVersionEvent(targetVersion, default(EntryState));
        // CopyPurge skips the post-copy purge. PurgeLater only queues the current version; nothing
        // is purged immediately.
        if (mode != Event9Transfer.CopyPurge)
            Purge(retentionPlan, rules, targetFileSystem, currentEvent, targetPath, targetVersions, retentionDate, RetentionOperation.PurgeLater);
    }
    catch (Exception ex)
    {
        // Only file-system errors, including those wrapped in an AggregateException, are recorded,
        // one record per inner error that carries a path. Any other exception is dropped here, so
        // the copy result is still returned.
        if (ex is FileSystem9Exception or AggregateException)
            foreach (var errorPath in ex.GetAllInnerExceptions().OfType<FileSystem9Exception>().Select(a => a.EntryPath))
            {
                if (errorPath is { })
                {
                    var log9Entry = CoreEvent9.TransferEntryRetentionError.GetLog9Entry(new ProtectedPathValue(errorPath, context.EncryptionKey));
                    context.Record(log9Entry);
                }
            }
    }
    return isCopySuccessful;
}

/// <summary>
/// Copies the entry and records a failed copy.
/// </summary>
/// <param name="mode">The mode.</param>
/// <param name="sourceFileSystem">The source file system.</param>
/// <param name="sourcePath">The source path.</param>
/// <param name="sourceEvent">The source event.</param>
/// <param name="targetFileSystem">The target file system.</param>
/// <param name="targetPath">The target path.</param>
/// <param name="targetVersion">The target version.</param>
/// <param name="postCopy">The post copy.</param>
/// <param name="backupController">The backup controller.</param>
/// <param name="context">The context.</param>
/// <param name="transferMode">The transfer mode.</param>
/// <param name="onTransferError">The on transfer error.</param>
/// <param name="targetComponentSystem">The target component system.</param>
/// <param name="options">The options.</param>
/// <param name="criteria">The criteria.</param>
private bool TryCopyAndRecord(Event9Transfer mode, IFileSystem9 sourceFileSystem, EntryPath sourcePath, EntryVersionEvent? sourceEvent,
    IFileSystem9 targetFileSystem, EntryPath targetPath, DateTime targetVersion, global::GalrozaOne.Core.Backup9.PostCopy postCopy,
    global::GalrozaOne.Core.Backup.IBackupController backupController, TransferSessionContext context, global::GalrozaOne.Core.Log.Event9TransferMode? transferMode, global::GalrozaOne.Core.Backup9.OnTransferError onTransferError,
    IComponentSystem9 targetComponentSystem, global::GalrozaOne.Core.Backup9.EntryTaskOptions options, TaskCodeCriteria criteria)
{
    var result = false;
    try
    {
        // An entry that disappears during the copy is ignored without any record or callback.
        result = CopyAndRecord(mode, sourceFileSystem, sourcePath, sourceEvent, targetFileSystem, targetPath, targetVersion, postCopy, backupController, context, transferMode, targetComponentSystem, options, criteria);
    }
    catch (FileSystem9EntryNotFoundException)
    {
        // if entry was here and is gone, then just ignore it
    }
    catch (FileSystem9PathNotSupported fileSystem9PathNotSupported)
    {
        {
            var log9Entry = CoreEvent9.TransferEntryNotProcessedLocalOnly.GetLog9Entry(new ProtectedPathValue(sourcePath, context.EncryptionKey)).WithException(fileSystem9PathNotSupported);
            context.Record(log9Entry);
        }
    }
    catch (FileSystem9Exception ex)
    {
        Log9.WriteError($"Filesystem error during copy: {ex}");
        {
            var log9Entry = CoreEvent9.TransferEntryNotProcessedErrorTransferred.Get(mode)
                .GetLog9Entry(new ProtectedPathValue(sourcePath, context.EncryptionKey))
                .WithValue(global::GalrozaOne.ValueInstance.Error, ex.Log9Entry).WithException(ex);
            context.Record(log9Entry);
        }
        // The error callback runs only after the failure has been recorded. It is not run for
        // missing entries or unsupported paths.
        if (onTransferError is { })
            onTransferError(sourcePath, ex);
    }
    catch (Exception ex)
    {
        Log9.WriteError($"Error during copy: {ex}");
        {
            var log9Entry = CoreEvent9.TransferEntryNotProcessedErrorTransferred.Get(mode)
                .GetLog9Entry(new ProtectedPathValue(sourcePath, context.EncryptionKey))
                .WithException(ex);
            context.Record(log9Entry);
        }
        if (onTransferError is { })
            onTransferError(sourcePath, ex);
    }
    finally
    {
        Log9.WriteDebug($"Ended copy from {sourcePath.ToPlatformOrUri()}");
    }
    return result;
}

private bool CopyAndRecord(Event9Transfer mode, IFileSystem9 sourceFileSystem, EntryPath sourcePath, EntryVersionEvent? sourceEvent,
    IFileSystem9 targetFileSystem, EntryPath targetPath, DateTime targetVersion, global::GalrozaOne.Core.Backup9.PostCopy postCopy,
    global::GalrozaOne.Core.Backup.IBackupController backupController, TransferSessionContext context, global::GalrozaOne.Core.Log.Event9TransferMode? transferMode,
    IComponentSystem9 targetComponentSystem, global::GalrozaOne.Core.Backup9.EntryTaskOptions options, TaskCodeCriteria criteria)
{
    var result = false;
    try
    {
        // The processing scope is left before postCopy runs.
        using (context.Processing(sourcePath, false))
        {
            // note that sourcePath is still the real one when CopyMode.Hotbackup
            var targetCreatablePath = targetFileSystem.GetCreatablePath(targetPath);
            Log9.WriteDebug($"Starting copy");
            // A null copy mode means nothing was copied: test read, stop, locked entry without a
            // component system, or a failed copy. In that case no success record is written.
            var (copyMode, logLevel, ioEvent, hadFork) = ProcessCopy(mode, sourceFileSystem, sourcePath, sourceEvent, targetFileSystem, targetCreatablePath, targetVersion, backupController, context, transferMode, targetComponentSystem, options);
            Log9.WriteDebug($"Post copy: copy mode={copyMode}");
            if (copyMode is { })
            {
                result = true;
                {
                    // logLevel is never null when copyMode is set, because CopyEntry always
                    // returns both together. The level is Warning for the hot-backup fallback and
                    // Information otherwise.
                    var log9Entry = CoreEvent9.TransferEntryProcessedTransferred.Get(mode, copyMode.Value, hadFork ? Event9TransferForks.WithAlternativeData : Event9TransferForks.WithData)
                        .GetLog9Entry(new ProtectedPathValue(sourcePath, context.EncryptionKey)).RaiseLevel(logLevel!.Value).WithValue(global::GalrozaOne.Core.ValueInstance.ProcessedSize, ioEvent.Logical).WithValue(global::GalrozaOne.Core.ValueInstance.TransferredSize, ioEvent.Physical);
                    context.Record(log9Entry);
                }
                context.AddProcessedEntriesCounts(mode, 1);
            }
            else
            {
                if (backupController.HasSessionEnded())
                    ProcessStop(mode, sourcePath, backupController, context);
            }
        }
    }
    catch (FileSystem9EntryAlreadyExistsException) { }
    // postCopy runs whenever a source event exists, whether the copy succeeded or not, including
    // for TestRead.
    if (postCopy is not null && sourceEvent is not null)
        postCopy(sourceFileSystem, sourcePath, sourceEvent.Version, context, criteria);
    return result;
}

private (Event9TransferMode? TransferMode, Log9Level? LogLevel, IOEvent IOEvent, bool HadFork) ProcessCopy(Event9Transfer mode, IFileSystem9 sourceFileSystem,
    EntryPath sourcePath, EntryVersionEvent? sourceEvent, IFileSystem9 targetFileSystem,
    EntryPath targetPath, DateTime targetVersion, IBackupController backupController, TransferSessionContext context, Event9TransferMode? transferMode,
    IComponentSystem9? targetComponentSystem, EntryTaskOptions options)
{
    // skip this step if just testing
    if (mode == Event9Transfer.TestRead)
        return (null, null, default(IOEvent), false);
    return CopyEntry(mode, sourceFileSystem, sourcePath, sourceEvent, targetFileSystem, targetPath, targetVersion, backupController, context, transferMode,
        targetComponentSystem, options);
}

/// <summary>
/// Copies the entry, using a snapshot when available and falling back to the unsafe path when the entry is locked.
/// </summary>
private (Event9TransferMode? TransferMode, Log9Level? LogLevel, IOEvent IOEvent, bool HadFork) CopyEntry(Event9Transfer mode, IFileSystem9 sourceFileSystem,
    EntryPath sourcePath, EntryVersionEvent? sourceEvent, IFileSystem9 targetFileSystem,
    EntryPath targetPath, DateTime targetVersion, IBackupController backupController, TransferSessionContext context, Event9TransferMode? transferMode,
    IComponentSystem9? componentSystem, EntryTaskOptions options)
{
    if (backupController.HasSessionEnded())
        return (null, null, default(IOEvent), false);
    using var auditScope = AuditScope.New(targetFileSystem);
    // This handler adds physical bytes written on the target to the transfer totals. Progress
    // callbacks add logical bytes read.
    auditScope.DataWritten += (_, e) => context.AddTransferredTotalSizes(mode, e.Physical);
    var copyOptions = GetCopyOptions();
    if (options.HasAny(EntryTaskOptions.UseChangeTracking))
        copyOptions = GetCopyOptions() | EntryCopyOptions.UseChangeTracking;
    try
    {
        // When a snapshot path exists, it is copied instead of the live source. The source path is
        // still used in every log record.
        transferMode = GetTransferMode(sourcePath, componentSystem, out var copyPath);
        return CopyVersion(mode, sourceFileSystem, copyPath, sourceEvent, targetFileSystem, targetPath, targetVersion, backupController, context, auditScope, Log9Level.Information, transferMode.Value, copyOptions);
    }
    catch (FileSystem9SharingViolationException)
    {
        // the entry is locked, so try to read it through the component system
        if (componentSystem is null)
            return (null, null, default(IOEvent), false);
        // This is set before the unsafe path is requested, so the open-file mode applies to this
        // fallback attempt.
        transferMode = Event9TransferMode.Open;
        var unsafePath = componentSystem.GetUnSafePath(sourcePath);
        // When no unsafe path is available, the original sharing violation is rethrown to
        // TryCopyAndRecord, which records it as an error.
        if (unsafePath is null)
            throw;
        try
        {
            return CopyVersion(mode, sourceFileSystem, unsafePath, sourceEvent, targetFileSystem, targetPath, targetVersion, backupController, context, auditScope, Log9Level.Warning, transferMode.Value, copyOptions);
        }
        catch (FileSystem9EntryNotFoundException) when (sourceFileSystem.Exists(sourcePath))
        {
            context.Record(CoreEvent9.TransferEntryNotProcessedErrorNoHotbackup.GetLog9Entry(new ProtectedPathValue(sourcePath, context.EncryptionKey)));
            return (null, null, default(IOEvent), false);
        }
    }
    catch (FileSystem9UnsupportedException)
    {
        transferMode = GetTransferMode(sourcePath, componentSystem, out var copyPath);
        // The retry uses the stored copy options without the change-tracking flag. This is the
        // case where UseChangeTracking had been added.
        return CopyVersion(mode, sourceFileSystem, copyPath, sourceEvent, targetFileSystem, targetPath, targetVersion, backupController, context, auditScope, Log9Level.Information, transferMode.Value, GetCopyOptions());
    }
    catch (FileSystem9EntryNotFoundException) when (transferMode == Event9TransferMode.Open && sourceFileSystem.Exists(sourcePath))
    {
        context.Record(CoreEvent9.TransferEntryNotProcessedErrorNoHotbackup.GetLog9Entry(new ProtectedPathValue(sourcePath, context.EncryptionKey)));
        return (null, null, default(IOEvent), false);
    }
}

/// <summary>
/// Gets the transfer mode and the path to copy from (snapshot path when available).
/// </summary>
private static Event9TransferMode GetTransferMode(EntryPath sourcePath, IComponentSystem9? componentSystem, out EntryPath copyPath)
{
    if (componentSystem is not null && componentSystem.TryGetPathInSnapshot(sourcePath, out var snapshotPath))
    {
        copyPath = snapshotPath;
        return Event9TransferMode.Snapshot;
    }
    copyPath = sourcePath;
    return Event9TransferMode.Closed;
}

/// <summary>
/// Copies a single version within a transaction.
/// </summary>
private (Event9TransferMode? TransferMode, Log9Level? LogLevel, IOEvent IOEvent, bool HadFork) CopyVersion(Event9Transfer mode, IFileSystem9 sourceFileSystem,
    EntryPath sourcePath, EntryVersionEvent? sourceEvent, IFileSystem9 targetFileSystem, EntryPath targetPath, DateTime targetVersion,
    IBackupController backupController, TransferSessionContext context, AuditScope auditScope, Log9Level logLevel, Event9TransferMode transferMode,
    EntryCopyOptions copyOptions)
{
    if (backupController.HasSessionEnded())
        return (null, null, default(IOEvent), false);
    var hadFork = false;
    using var aggregate = global::GalrozaOne.Transactions.Aggregate.NewOrExisting(Guid.NewGuid().ToString("N"));
    // sourceEvent must be non-null here. Its version selects which source version is copied.
    var copied = sourceFileSystem.Copy(sourcePath, sourceEvent!.Version, targetFileSystem, targetPath, targetVersion, copyOptions, status =>
    {
        switch (status.Operation)
        {
            case FileSystem9CopyOperation.Copy:
                context.AddProcessedTotalSizes(mode, status.BytesCopied);
                // The callback's return value tells the copy whether to go on. It is evaluated
                // against the controller on every progress step.
                return !backupController.HasSessionEnded();
            case FileSystem9CopyOperation.Fork:
                hadFork = true;
                return true;
            default:
                // Any copy operation other than progress or fork aborts the copy with an
                // exception.
                throw new ArgumentOutOfRangeException($"Unsupported operation {status.Operation}");
        }
    });
    // Returning before Commit leaves the transaction uncommitted when the aggregate is disposed.
    if (!copied)
        return (null, null, default(IOEvent), false);
    aggregate.Commit();
    // The sizes come from the audit scope over the target file system. They cover everything
    // this entry's fiber wrote during its scope.
    return (transferMode, logLevel, auditScope.FiberLocalWritten, hadFork);
}

private void Purge(RetentionPlan? retentionPlan, IReadOnlyCollection<RetentionRule> rules, IFileSystem9 fileSystem, EntryVersionEvent? versionEvent, EntryPath path, ICollection<EntryVersionEvent>? versions,
    DateTimeOffset retentionDate, RetentionOperation operation)
{
    // Without a retention plan, no retention work is done.
    if (retentionPlan is null)
        return;
    var targetVersions = versions ?? GetVersions(fileSystem, path);
    if (targetVersions is null)
    {
        // versions may be missing from the cache, so refresh it
        targetVersions = RefreshVersions(fileSystem, path);
    }
    var processOperation = retentionPlan.GetProcessOperation(path, versionEvent, targetVersions, rules, retentionDate.UtcDateTime);
    // This relies on the declaration order of RetentionOperation. A plan that only asks for
    // PurgeLater is skipped when the caller requires PurgeNow.
    if (processOperation < operation)
        return;
    retentionPlan.Process(path, versionEvent, targetVersions, rules, retentionDate.UtcDateTime);
    // The plan is flushed early when it grows large; see FlushLargeRotationPlan.
    FlushLargeRotationPlan(fileSystem, retentionPlan);
}

/// <summary>
/// Gets versions events
/// </summary>
/// <param name="fileSystem">The file system.</param>
/// <param name="path">The path.</param>
/// <returns>
/// cached versions
/// </returns>
private static EntryVersionEventCache? GetVersions(IFileSystem9 fileSystem, EntryPath path)
    => (fileSystem.GetVersions(path))?.OfType<EntryVersionEvent>().ToArray();

/// <summary>
/// Refreshes the file system cache, then gets versions events
/// </summary>
/// <param name="fileSystem">The file system.</param>
/// <param name="path">The path.</param>
/// <returns>
/// cached versions
/// </returns>
private static EntryVersionEventCache? RefreshVersions(IFileSystem9 fileSystem, EntryPath path)
{
    Log9.WriteDebug($"{new ColorMetaParameter(RgbColor.FromRgb(255, 112, 0), RgbColor.FromRgb(112, 49, 0))}Refreshing cache from EntryTaskProcessor");
    // A file system without a cache service is not refreshed, and the versions are read again as
    // they are.
    ServiceProviderUtility.AsService<ICacheFileSystem9>(fileSystem)?.RefreshCache(path);
    return GetVersions(fileSystem, path);
}

/// <summary>
/// Gets cached versions events
/// </summary>
/// <param name="cache">The cache.</param>
/// <param name="fileSystem">The file system.</param>
/// <param name="path">The path.</param>
/// <returns>
/// cached versions
/// </returns>
private static EntryVersionEventCache? GetCache(ref EntryVersionEventCache? cache, IFileSystem9 fileSystem, EntryPath path)
{
    // The versions are read at most once per cache variable. Later calls reuse the array stored
    // through ref.
    return cache ??= fileSystem.GetVersions(path)?.Cast<EntryVersionEvent>().ToArray();
}

/// <summary>
/// Processes the archive.
/// </summary>
/// <param name="mode">The mode.</param>
/// <param name="targetFileSystem">The target file system.</param>
/// <param name="targetPath">The target path.</param>
/// <param name="targetPurgeVersions">The target purge versions.</param>
/// <param name="targetVersion">The target version.</param>
/// <param name="rules">The rules.</param>
/// <param name="retentionPlan">The purge.</param>
/// <param name="purgeDate">The purge date.</param>
/// <param name="backupController">The backup controller.</param>
/// <param name="context">The context.</param>
private void ProcessArchive(global::GalrozaOne.Core.Log.Event9Archive mode, IFileSystem9 targetFileSystem,
    EntryPath targetPath, EntryVersionEventCache? targetPurgeVersions, DateTime targetVersion,
    IReadOnlyCollection<RetentionRule> rules, global::GalrozaOne.Core.Backup9.Retention.RetentionPlan? retentionPlan, DateTimeOffset purgeDate,
    global::GalrozaOne.Core.Backup.IBackupController backupController, TransferSessionContext context)
{
    // A null path still reaches the derived class so its rules are processed. ArchiveEntry returns
    // at once for a null path.
    if (targetPath == null)
    {
        // if there is no path (means there is no file), we still have to process rules
        OnArchiveEntry(mode, targetFileSystem, null, null, targetVersion, null, rules, retentionPlan, purgeDate, backupController, context);
        return;
    }
    // delete (or no copy) is generally used with retention rules, it's time to do that...
    var cache = targetPurgeVersions ?? targetFileSystem.GetLatestVersionEvent(targetPath);
    // The passed-in versions may hold every version of the entry; the latest one is the target
    // event, as when the task code was chosen.
    var targetEvent = cache?.MaxBy(v => v.Version);
    // important note: there are several kind of "no file here" possibilities
    // 1. there was a file, but now we consider the file was deleted because it doesn't exist any more
    // 2. we know that there the file was deleted (use case: sync) - GetEvent is a deletion event
    // 3. as 2. but there is no purge activity here
    if (targetEvent is null)
        return;
    // (2): here, GetEvent is some kind of event that means file does not exist
    // because here we don't have archive versions
    if (targetEvent.State.HasAny(EntryState.Deleted))
    {
        // (3): skip if there is no process retention (used when only archive is enabled)
        if (retentionPlan is null)
            return;
        // A deleted entry is purged only when the plan asks for an immediate purge. Otherwise,
        // nothing is done for it.
        if (retentionPlan.GetProcessOperation(targetPath, null, cache, rules, purgeDate.UtcDateTime) >= RetentionOperation.PurgeNow)
            Purge(retentionPlan, rules, targetFileSystem, null, targetPath, GetCache(ref targetPurgeVersions, targetFileSystem, targetPath), purgeDate, RetentionOperation.PurgeNow);
        return;
    }
    // GetCache reuses the passed-in versions. It reads from the file system only when none were
    // given.
    OnArchiveEntry(mode, targetFileSystem, targetPath, GetCache(ref targetPurgeVersions, targetFileSystem, targetPath),
        targetVersion, targetEvent, rules, retentionPlan, purgeDate, backupController, context);
}

/// <summary>
/// Archives the entry, unless the backup was interrupted or timed out.
/// </summary>
/// <param name="mode">The mode.</param>
/// <param name="fileSystem">The file system.</param>
/// <param name="path">The path.</param>
/// <param name="purgeVersions">The purge versions.</param>
/// <param name="version">The version.</param>
/// <param name="targetEvent">The target event.</param>
/// <param name="rules">The rules.</param>
/// <param name="retentionPlan">The retention plan.</param>
/// <param name="purgeDate">The purge date.</param>
/// <param name="backupController">The backup controller.</param>
/// <param name="context">The context.</param>
protected void ArchiveEntry(Event9Archive mode, IFileSystem9 fileSystem, EntryPath? path, EntryVersionEventCache? purgeVersions, DateTime version, EntryVersionEvent? targetEvent, IReadOnlyCollection<RetentionRule> rules,
    global::GalrozaOne.Core.Backup9.Retention.RetentionPlan? retentionPlan, DateTimeOffset purgeDate, global::GalrozaOne.Core.Backup.IBackupController? backupController, TransferSessionContext context)
{
    if (path == null)
        return;
    // A null controller is treated as running, and the archive goes ahead.
    switch (backupController?.ControllerState)
    {
        case BackupControllerState.UserInterrupted:
            LogArchiveInterrupted(mode, path, context);
            return;
        case BackupControllerState.ScheduleTimeout:
            LogArchiveTimeout(mode, path, context);
            return;
    }
    DeleteArchived(mode, fileSystem, path, purgeVersions, version, targetEvent, rules, retentionPlan, purgeDate, context);
}

private static void LogArchiveInterrupted(Event9Archive mode, EntryPath path, TransferSessionContext context)
{
    CoreEvent9.TransferEntryNotProcessedInterruptedArchived.Write(mode, new ProtectedPathValue(path, context.EncryptionKey));
}

/// <summary>
/// Timeouts increment the not-archived counter, while interrupts only log. This mirrors the
/// transfer side.
/// </summary>
private static void LogArchiveTimeout(Event9Archive mode, EntryPath path, TransferSessionContext context)
{
    context.AddNotArchivedEntriesCounts(mode, 1);
    CoreEvent9.TransferEntryNotProcessedTimeoutArchived.Write(mode, new ProtectedPathValue(path, context.EncryptionKey));
}

/// <summary>
/// Deletes the archived entry and applies retention.
/// </summary>
private void DeleteArchived(Event9Archive mode, IFileSystem9 fileSystem, EntryPath path, EntryVersionEventCache? purgeVersions, DateTime version, EntryVersionEvent? targetEvent,
    IReadOnlyCollection<RetentionRule> rules, global::GalrozaOne.Core.Backup9.Retention.RetentionPlan? retentionPlan, DateTimeOffset purgeDate, TransferSessionContext context)
{
    var protectedPath = new ProtectedPathValue(path, context.EncryptionKey);
    try
    {
        using (context.Processing(path, true))
        {
            // The deletion is written as a new version at the given date, with data-write access,
            // and is not recursive. A non-empty directory therefore ends up in the not-empty
            // branch.
            fileSystem.Delete(path, version, EntryAccess.DataWrite, false);
            CoreEvent9.TransferEntryProcessedArchived.Write(mode, protectedPath);
            context.AddArchivedEntriesCounts(mode, 1);
            // A delete event is passed to retention only when a target event existed. Otherwise,
            // retention sees no new event.
            var deleteEvent = targetEvent is not null ? new EntryVersionEvent(version, EntryState.Deleted) : null;
            Purge(retentionPlan, rules, fileSystem, deleteEvent, path, purgeVersions, purgeDate, RetentionOperation.PurgeLater);
        }
    }
    catch (FileSystem9EntryAlreadyExistsException)
    {
        // An existing entry is logged as archived but not counted, and no retention is applied to
        // it.
        CoreEvent9.TransferEntryProcessedArchived.Write(mode, protectedPath);
    }
    catch (FileSystem9DirectoryNotEmptyException)
    {
        CoreEvent9.TransferEntryNotProcessedNotEmpty.GetLog9Entry(protectedPath).Write();
    }
    catch (FileSystem9EntryNotFoundException)
    {
        CoreEvent9.TransferEntryNotProcessedNoVersion.GetLog9Entry(protectedPath).Write();
    }
    catch (FileSystem9Exception ex)
    {
        Log9.WriteError($"Filesystem error during copy: {ex}");
        var log9Entry = CoreEvent9.TransferEntryNotProcessedErrorArchived.Get(mode).GetLog9Entry(protectedPath)
            .WithException(ex).WithValue(global::GalrozaOne.ValueInstance.Error, ex.Log9Entry);
        context.Record(log9Entry);
    }
    catch (Exception ex)
    {
        Log9.WriteError($"Error during copy: {ex}");
        var log9Entry = CoreEvent9.TransferEntryNotProcessedErrorArchived.Get(mode).GetLog9Entry(protectedPath)
            .WithException(ex);
        context.Record(log9Entry);
    }
}

/// <summary>
/// Flushes the purge.
/// </summary>
/// <param name="fileSystem">The file system.</param>
/// <param name="rotationPlan">The rotation plan.</param>
protected virtual void FlushLargeRotationPlan(IFileSystem9 fileSystem, global::GalrozaOne.Core.Backup9.Retention.RetentionPlan? rotationPlan)
{
    // we should flush rotation plan when there are too many deletions to do
    if (rotationPlan?.Count > 1000)
    {
        global::GalrozaOne.Log.Event9.LogRootPersistent.WriteFormat(Log9Level.Verbose, $"Flushing rotation plan (because of more than 1000 items)...");
        rotationPlan.Flush(fileSystem);
        global::GalrozaOne.Log.Event9.LogRootPersistent.WriteFormat(Log9Level.Verbose, $"Rotation plan flushed.");
    }
}

/// <summary>
/// Replaces the target entry with the temporary one, unless the backup was interrupted or timed out
/// </summary>
/// <param name="targetFileSystem">The target file system.</param>
/// <param name="tempPath">The temporary entry path.</param>
/// <param name="incrementalBackupPath">The incremental backup directory path.</param>
/// <param name="backupController">The backup controller.</param>
protected static void ReplaceEntryIfNotInterrupted(IFileSystem9 targetFileSystem, EntryPath tempPath, EntryPath incrementalBackupPath, IBackupController? backupController)
{
    // A null controller does not match either stop state, so the replacement still happens. Only a
    // user interrupt or a schedule timeout skips it.
    if (backupController?.ControllerState is not (global::GalrozaOne.Core.Backup.BackupControllerState.ScheduleTimeout or global::GalrozaOne.Core.Backup.BackupControllerState.UserInterrupted))
        RecoverForked(targetFileSystem, tempPath, incrementalBackupPath);
}

private static void RecoverForked(IFileSystem9 targetFileSystem, EntryPath tempPath, EntryPath incrementalBackupPath)
{
    // When there is no temporary entry, nothing was produced to swap in, and the existing target
    // stays untouched.
    if (!targetFileSystem.Exists(tempPath))
        return;
    var parentPath = incrementalBackupPath.GetParent();
    // The current entry is moved aside under a name that is unique per call (name, a dot, then a
    // new GUID), so the temporary entry can take its place without overwriting it.
    var path = parentPath / $"{incrementalBackupPath.Name}.{Guid.NewGuid():D}";
    var movedAside = targetFileSystem.Exists(incrementalBackupPath);
    if (movedAside)
        targetFileSystem.Move(incrementalBackupPath, targetFileSystem, path);
    try
    {
        // If this move fails, the catch puts the set-aside entry back and rethrows, so the
        // incremental backup path keeps its previous content.
        targetFileSystem.Move(tempPath, targetFileSystem, incrementalBackupPath);
    }
    catch
    {
        if (movedAside)
            targetFileSystem.Move(path, targetFileSystem, incrementalBackupPath);
        throw;
    }
    // The set-aside copy is deleted only after the temporary entry is in place. The final argument
    // requests a recursive delete, because the entry may be a directory.
    if (movedAside)
        targetFileSystem.Delete(path, null, EntryAccess.DataWrite, true);
}

/// <summary>
/// Disposes this instance.
/// </summary>
public void Dispose() => global::GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);
}
