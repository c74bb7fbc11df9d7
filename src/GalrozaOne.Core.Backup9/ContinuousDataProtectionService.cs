using GalrozaOne.Backup.Core;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using GalrozaOne;
using GalrozaOne.Aspect;
using GalrozaOne.Backup.Api;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Backup.Rotation;
using GalrozaOne.Core.Backup9;
using GalrozaOne.Core.Backup9.Criteria;
using GalrozaOne.Core.Backup9.Retention;
using GalrozaOne.Core.Backup9.Session;
using GalrozaOne.Core.Backup9.State;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Filter;
using GalrozaOne.Core.IO.FS9;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects.Configuration;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.Core.Options;
using GalrozaOne.Information;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Log;
using GalrozaOne.Reflection;
using GalrozaOne.Server;
using GalrozaOne.Server.Client;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Server.Objects;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using GalrozaOne.Values;

/// <summary>
/// Lifetime is handled through LightDispose: Dispose forwards to the surrogate, which calls
/// IAutoDisposable.LightDispose to unregister the job handler, stop the flush fiber and release the
/// local notifying filesystem.
/// </summary>
[LightDispose]
internal sealed class ContinuousDataProtectionService : IAutoDisposable, IDisposable
{
    readonly TransferSessionsProvider _transferSessionsProvider;

    /// <summary>
    /// Keeps the notifing filesystem, when needs to be destroyed
    /// </summary>
    private IFileSystem9? _notifyFile;

    /// <summary>
    /// Settings, per selection set
    /// </summary>
    private readonly IDictionary<SelectionSets, ProtectionState> _settingsBySelectionSets = new Dictionary<SelectionSets, ProtectionState>();

    private readonly FilterEngine9 _filterEngine = new FilterEngine9();

    private readonly IEntryTaskCriteria _entryTaskCriteria = new EntryChangeCriteria(IntegrityCheckLevel.None, null);

    private readonly EntryTaskProcessorBase _delayedSave = EntryTaskProcessorBase.CreateProcessor(null);

    private readonly ISet<EntryPath> _watches = new HashSet<EntryPath>();

    private readonly TimeSpan _minimumSaveInterval = TimeSpan.FromSeconds(1);

    private readonly TimeSpan _minimumMaximumLag = TimeSpan.FromMinutes(1);

    /// <summary>
    /// The fiber that will clear the queue of remote filesystem
    /// </summary>
    private Fiber? _clearCriteriaFiber;

    private readonly ExpiringLazy<bool> _canContinuousDataProtect;

    /// <summary>
    /// Delayed changes to be saved
    /// </summary>
    readonly IDictionary<EntryPath, EntryCheckpoint> _delayedChanges = new Dictionary<EntryPath, EntryCheckpoint>();

    /// <summary>
    /// Account
    /// </summary>
    private CoreAccount? _coreAccount;

    /// <summary>
    /// Function to get server nodes
    /// </summary>
    private Func<ServerNodes?>? _serverNodes;

    /// <summary>
    /// PrilaNix client parameters
    /// </summary>
    private PrilanixClientParameters? _prilanixClientParameters;

    /// <summary>
    /// Selection root
    /// </summary>
    private IEntryConfiguration? _selectionRoot;

    /// <summary>
    /// Initializes a new instance of the <see cref="ContinuousDataProtectionService"/> class.
    /// </summary>
    /// <param name="transferSessionsProvider">The transfer sessions provider.</param>
    /// <param name="jobConfiguration">The continuous data protection configuration.</param>
    /// <param name="prilanixClientParameters">The client parameters.</param>
    public ContinuousDataProtectionService(TransferSessionsProvider transferSessionsProvider, IContinuousDataProtectionConfiguration jobConfiguration, PrilanixClientParameters prilanixClientParameters)
    {
        _transferSessionsProvider = transferSessionsProvider;

        // Protection jobs queued by FlushChanges come back through this handler, which is why it
        // casts every session to ProtectionJob.
        transferSessionsProvider.RegisterHandler(OnTransferSessionStateChanged, typeof(ProtectionJob));

        // the account is considered active until the server says otherwise
        var isActive = true;
        // The account check is cached for an hour, so a disabled account is noticed within that
        // hour, not on every change notification or flush.
        _canContinuousDataProtect =
            new ExpiringLazy<bool>(() =>
            {
                // Without an account, or when the server returns no status, the last known value
                // is kept; it starts as true.
                var coreAccount = jobConfiguration.CoreAccount;
                if (coreAccount is null)
                    return isActive;
                using (var client = PrilanixApi9Client.Create(coreAccount, jobConfiguration.CoreAccountServerNodes, prilanixClientParameters, null, false))
                {
                    var status = client.As<IAdministrationPrilanixApi9>().GetStatus(RequestedAccountRelation.Self, null, false).SingleOrDefault();
                    if (status is not null)
                        isActive = !status.IsDisabled;
                    return isActive;
                }
            }, UnitsUtility.h(1), false, true);
        // configure now, and each time something changes
        Configure(jobConfiguration, prilanixClientParameters);
        // Reconfiguring on each change replaces the stored settings and adjusts watches
        // incrementally.
        jobConfiguration.ChangeNotification.Add((_, _) => Configure(jobConfiguration, prilanixClientParameters), null, this);
    }

    /// <summary>
    /// Get notify filesystem
    /// </summary>
    /// <returns>Notify filesystem</returns>
    private IFileSystem9 GetNotifyFile()
    {
        // The local filesystem is created lazily and the change handler is attached once, so
        // repeated configuration never subscribes OnVersionChange twice.
        if (_notifyFile is null)
        {
            _notifyFile = UnifiedFileSystem9.CreateLocal();
            _notifyFile.IfService<INotifyFileSystem9>(a => a.EntryChanged += OnVersionChange);
        }

        return _notifyFile;
    }

    /// <summary>
    /// Determines whether continuous data protection is enabled.
    /// </summary>
    /// <returns><c>true</c> if this instance can continuous data protect; otherwise, <c>false</c>.</returns>
    private bool CanContinuousDataProtect() => _canContinuousDataProtect.Value;

    /// <summary>
    /// Gets a value indicating whether any path is watched.
    /// </summary>
    /// <returns>Is any path watched?</returns>
    public bool HasWatchedPaths()
    {
        lock (_watches)
            return _watches.Count > 0;
    }

    #region IAutoDisposable Members

    /// <summary>
    /// The notify filesystem is disposed after the fiber is interrupted, so the flush loop stops
    /// before the filesystem used by ProcessEntry goes away.
    /// </summary>
    void IAutoDisposable.LightDispose(bool disposing)
    {
        _transferSessionsProvider.UnregisterHandler(typeof(ProtectionJob));
        _clearCriteriaFiber?.Interrupt();
        _notifyFile?.Dispose();
        _delayedSave?.TryDispose();
    }

    #endregion

    public void Dispose() => LightDispose.DisposeSurrogate(this);

    private void Configure(IContinuousDataProtectionConfiguration jobConfiguration, PrilanixClientParameters clientParameters)
    {
        // Only sets whose enabled flag is true are kept; a set missing from the configured
        // summaries still gets a summary using its key as both values.
        var sets = new SelectionSets(jobConfiguration.ContinuousDataProtectionEnabled.Where(kv => kv.Value.Value).Select(kv => kv.Key).Select(a =>
            jobConfiguration.SelectionSets.TryGetOrDefault(a) ?? new SelectionSetSummary(a, a, null)));

        Configure(jobConfiguration.CoreAccount, () => jobConfiguration.CoreAccountServerNodes, clientParameters, jobConfiguration.GetRootNode(),
            sets, jobConfiguration.ContinuousDataProtectionType, jobConfiguration.ContinuousDataProtectionDelayBeforeSave,
            jobConfiguration.ContinuousDataProtectionSaveInterval, jobConfiguration.ContinuousDataProtectionMaximumSaveSize?.Value,
            jobConfiguration.ContinuousDataProtectionShareWrite);
    }

    /// <summary>
    /// Configures this instance.
    /// </summary>
    /// <param name="coreAccount">The core account.</param>
    /// <param name="serverNodes">Function to get <see cref="ServerNodes"/>.</param>
    /// <param name="clientParameters">The client parameters.</param>
    /// <param name="selectionRoot">The selection root.</param>
    /// <param name="selectionSets">The selection sets.</param>
    /// <param name="continuousDataProtectionType">Type of the continuous data protection.</param>
    /// <param name="delayBeforeSave">The delay before save.</param>
    /// <param name="saveInterval">The save interval.</param>
    /// <param name="maximumSaveSize">Maximum size of the save.</param>
    /// <param name="shareWrite">if set to <c>true</c> [share write].</param>
    private void Configure(CoreAccount coreAccount, Func<ServerNodes?> serverNodes, PrilanixClientParameters clientParameters,
        IEntryConfiguration selectionRoot, SelectionSets selectionSets, ContinuousDataProtectionType continuousDataProtectionType,
        TimeSpan delayBeforeSave, TimeSpan saveInterval,
        long? maximumSaveSize, bool shareWrite)
    {
        // ShareWrite is toggled on the shared processor's existing options, so the other copy
        // flags are preserved.
        if (shareWrite)
            _delayedSave.SetCopyOptions(_delayedSave.GetCopyOptions() | EntryCopyOptions.ShareWrite);
        else
            _delayedSave.SetCopyOptions(_delayedSave.GetCopyOptions() & ~EntryCopyOptions.ShareWrite);

        _prilanixClientParameters = clientParameters;
        _coreAccount = coreAccount;
        _serverNodes = serverNodes;
        _selectionRoot = selectionRoot;

        // With no set selected, the account and client data are still updated, but no fiber is
        // started and every watch and stored setting is dropped.
        if (!selectionSets.AllSets && !selectionSets.Sets!.Value.Any())
        {
            lock (_settingsBySelectionSets)
                _settingsBySelectionSets.Clear();
            lock (_watches)
            {
                if (_notifyFile?.AsService<INotifyFileSystem9>() is { } stopNotify)
                    foreach (var watch in _watches)
                        stopNotify.StopListen(watch);
                _watches.Clear();
            }
            return;
        }

        Log9.Write("Starting CDP");
        // If the local filesystem cannot notify, nothing is watched and no flush fiber is started.
        if (GetNotifyFile().AsService<INotifyFileSystem9>() is not { } notify)
            return;

        // we need to start a fiber always
        _clearCriteriaFiber ??= Fiber.Start("TransferSessions", ClearCriteria, coreAccount, serverNodes, clientParameters, selectionRoot);

        // Lower bounds: at least 1 second before saving and at least 1 minute between interval
        // saves, even when the configuration asks for less.
        if (delayBeforeSave < _minimumSaveInterval)
            delayBeforeSave = _minimumSaveInterval;
        if (saveInterval < _minimumMaximumLag)
            saveInterval = _minimumMaximumLag;
        // Change notifications are matched against this backup state; it is rebuilt on each
        // configuration so new filters and selections apply.
        var state = EntryRawBackupState.Root(selectionRoot, EntryPathComparer.Local);
        lock (_settingsBySelectionSets)
        {
            _settingsBySelectionSets.Clear();
            _settingsBySelectionSets[selectionSets] =
                new ProtectionState { protectionType = continuousDataProtectionType, delayBeforeSave = delayBeforeSave, saveInterval = saveInterval, maximumSaveSize = maximumSaveSize, rawBackupState = state };
        }

        lock (_watches)
        {
            // The copy starts with every current watch; AddWatch drops from it each path still
            // configured. Whatever remains is no longer selected and is stopped below. Paths newly
            // added go only into _watches, so they are never in the copy.
            var newWatches = new HashSet<EntryPath>(_watches);
            // Configuration
            foreach (var selectionTop in state.EnumerateSelectionTops(selectionSets).Select(CorrectCaseEntryPath))
                AddWatch(selectionTop, newWatches, notify);
            // stop all watches that are no longer configured
            foreach (var watch in newWatches)
            {
                notify.StopListen(watch);
                _watches.Remove(watch);
            }
        }
    }

    /// <summary>
    /// Adds the watch.
    /// </summary>
    /// <param name="path">The file path.</param>
    /// <param name="watchesToRemove">The watches to remove.</param>
    /// <param name="notify">The notify file system.</param>
    private void AddWatch(EntryPath path, ISet<EntryPath> watchesToRemove, INotifyFileSystem9 notify)
    {
        // A selection top that no longer exists or cannot be listened to is skipped silently; it
        // is not added to _watches, so the next configuration tries it again.
        try
        {
            if (!_watches.Contains(path))
            {
                notify.Listen(path, true, true);
                _watches.Add(path);
                return;
            }

            // From now, this path is not to be removed: it still exists
            watchesToRemove.Remove(path);
        }
        catch (FileSystem9EntryNotFoundException)
        {
        }
        catch (NotSupportedException)
        {
        }
        catch (FileSystem9PathNotSupported)
        {
        }
    }

    /// <summary>
    /// Combines the settings of every selection set that includes one entry: highest protection
    /// type by enum order, shortest delay, shortest interval, smallest size limit. A null size
    /// limit counts as no limit only while every set has none; any set with a limit wins.
    /// </summary>
    private static (ContinuousDataProtectionType? Type, TimeSpan? DelayBeforeSave, TimeSpan? SaveInterval, long? MaximumSaveSize) Aggregate(IEnumerable<(SelectionSets SelectionSet, ProtectionState Settings)> settingsPerSelectionSet)
    {
        ProtectionState? maximum = null;
        TimeSpan? delayBeforeSave = null;
        TimeSpan? saveInterval = null;
        long? maximumSaveSize = null;
        foreach (var (_, settings) in settingsPerSelectionSet)
        {
            if (maximum is null || maximum.protectionType < settings.protectionType)
                maximum = settings;
            if (delayBeforeSave is null || delayBeforeSave > settings.delayBeforeSave)
                delayBeforeSave = settings.delayBeforeSave;
            if (saveInterval is null || saveInterval > settings.saveInterval)
                saveInterval = settings.saveInterval;
            if (maximumSaveSize is null || maximumSaveSize > settings.maximumSaveSize)
                maximumSaveSize = settings.maximumSaveSize;
        }

        // With an empty input every element is null, which ChangeOccurred treats as an entry
        // outside all selections.
        return new ValueTuple<ContinuousDataProtectionType?, TimeSpan?, TimeSpan?, long?>(maximum?.protectionType, delayBeforeSave, saveInterval, maximumSaveSize);
    }

    /// <summary>
    /// Gets the settings for a specific file
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <returns>Configuration for this file</returns>
    private IEnumerable<(SelectionSets SelectionSet, ProtectionState)> GetSelectionSetsForEntryPath(EntryPath entryPath)
    {
        // The lock is held for the whole enumeration, so the caller must consume the sequence
        // fully; Aggregate does.
        lock (_settingsBySelectionSets)
            foreach (var (selectionSets, settings) in _settingsBySelectionSets)
            {
                var state = settings.rawBackupState.GetChild(entryPath);
                if (state.IsSelected(selectionSets)
                    && _filterEngine.Include(entryPath, null, state.InclusionFilters!.Value, state.ExclusionFilters!.Value))
                    yield return (selectionSets, settings);
            }
    }

    /// <summary>
    /// Gets the log and encryption settings for the current account session.
    /// </summary>
    /// <returns>Log and encryption settings</returns>
    private LogEncryptionSettings GetLogEncryptionSettings()
    {
        // The account session covers all configured selection sets at once, flattened into one
        // sequence.
        lock (_settingsBySelectionSets)
            return _transferSessionsProvider.EnsureAccountSession(_coreAccount!, _serverNodes!()!, _prilanixClientParameters!,
                new SelectionSetsSequence(_settingsBySelectionSets.Keys).Flatten(), false);
    }

    /// <summary>
    /// Get the best name that represents this file (based on configuration, or simple file name)
    /// </summary>
    /// <param name="selectionTop">The file path</param>
    /// <returns>Entry path with a good set of cases</returns>
    private EntryPath CorrectCaseEntryPath(ConfigurationNodePath selectionTop) => selectionTop.GetCorrectCaseEntryPath(GetNotifyFile());

    private void ClearCriteria(CoreAccount coreAccount, Func<ServerNodes?> serverNodes, PrilanixClientParameters clientParameters,
        IEntryConfiguration selectionRoot)
    {
        // Polls once per second; a change whose timestamp falls between polls is sent within about
        // a second of becoming due. The loop only ends when the fiber is interrupted at dispose.
        while (true)
        {
            FiberUtility.Sleep(UnitsUtility.s(1));
            FlushChanges(_coreAccount ?? coreAccount, _serverNodes ?? serverNodes, _prilanixClientParameters ?? clientParameters, _selectionRoot ?? selectionRoot);
        }
    }

    private void FlushChanges(CoreAccount coreAccount, Func<ServerNodes?> serverNodes, PrilanixClientParameters clientParameters,
        IEntryConfiguration selectionRoot)
    {
        var commitableChanges = GetCommitableChanges();
        if (!commitableChanges.Any())
            return;

        // All due changes go into one ProtectionJob, so one transfer session handles them
        // together.
        _transferSessionsProvider.EnqueueSessions(new SingleItemReadOnlyList<TransferSession>(new ProtectionJob(coreAccount, serverNodes(), GalrozaOne.Time.Now.DateTimeOffset, selectionRoot,
            StorageDescriptor9.Online(null), clientParameters, commitableChanges)));
    }

    /// <summary>
    /// Called when [file notification].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="NotifyFileSystem9EventArgs"/> instance containing the event data.</param>
    private void OnVersionChange(object? sender, NotifyFileSystem9EventArgs e)
    {
        // A rename or move can report both a removed and an existing entry; each is scheduled
        // separately, and null sides are ignored.
        ChangeOccurred(e.RemovedEntry);
        ChangeOccurred(e.ExistingEntry);
    }

    /// <summary>
    /// Called when [version change].
    /// </summary>
    /// <param name="notifiedEntry">The notified entry.</param>
    private void ChangeOccurred(EntryPath? notifiedEntry)
    {
        if (notifiedEntry is null)
            return;
        // we must identify top of this file
        // there may be multiple top, so we must choose the smallest delay & interval
        var (cdpType, delayBeforeSave, saveInterval, maximumSaveSize) = Aggregate(GetSelectionSetsForEntryPath(notifiedEntry));
        // we have found nothing ???
        if (cdpType is null || (delayBeforeSave is null && saveInterval is null))
            return;
        // If the chosen type's value is missing, the delay is used when present, otherwise the
        // interval.
        DateTime cdpTimeUtc;
        switch (cdpType)
        {
            case ContinuousDataProtectionType.DelayBeforeSave when delayBeforeSave is not null:
                cdpTimeUtc = GalrozaOne.Time.Now.DateTimeUtc + delayBeforeSave.Value;
                break;
            case ContinuousDataProtectionType.SaveInterval when saveInterval is not null:
                cdpTimeUtc = GetNextIntervalDateTimeUtc(saveInterval.Value);
                break;
            default:
                cdpTimeUtc = delayBeforeSave.HasValue ? GalrozaOne.Time.Now.DateTimeUtc + delayBeforeSave.Value : GetNextIntervalDateTimeUtc(saveInterval!.Value);
                break;
        }

        // The due time is computed first, but nothing is recorded while the account is disabled;
        // those changes are dropped, not kept.
        if (!CanContinuousDataProtect())
            return;

        Log9.WriteDebug($"Got CDP notification for {notifiedEntry.ToPlatformOrUri()}");

        lock (_delayedChanges)
        {
            // The checkpoint carries the size limit, not the file size; ProcessEntry reads it back
            // as maximumSaveSize.
            var checkpoint = new EntryCheckpoint();
            checkpoint.SetEntryPath(notifiedEntry);
            checkpoint.SetTimestamp(cdpTimeUtc);
            checkpoint.SetSize(maximumSaveSize);
            // A new notification replaces the pending checkpoint for the same path, so with a
            // delay a file that keeps changing is pushed back until it stays unchanged for the
            // whole delay.
            _delayedChanges[notifiedEntry] = checkpoint;
        }
    }

    /// <summary>
    /// Gets the commitable changes.
    /// </summary>
    /// <returns>Returns changes that we're ready to commit</returns>
    private ImmutableArray<EntryCheckpoint> GetCommitableChanges()
    {
        // While the account is disabled, pending changes stay queued and are not sent.
        if (!CanContinuousDataProtect())
            return ImmutableArray<EntryCheckpoint>.Empty;

        var commitableChanges = new List<EntryCheckpoint>();

        var now = GalrozaOne.Time.Now.DateTimeUtc;
        // Due entries are collected first and removed afterwards, because the dictionary cannot be
        // changed while it is being enumerated.
        lock (_delayedChanges)
        {
            // capture delayed changes that are ready to be committed
            foreach (var pendingChange in _delayedChanges.Values)
                if (pendingChange.GetTimestamp() <= now)
                    commitableChanges.Add(pendingChange);
            // those changes shall be removed from the list
            foreach (var commitedChange in commitableChanges)
                _delayedChanges.Remove(commitedChange.GetEntryPath());
        }

        return commitableChanges.ToArray().ToImmutableArray();
    }

    /// <summary>
    /// Called when a transfer session is to be processed.
    /// </summary>
    /// <param name="transferSession">The transfer session.</param>
    private void OnTransferSessionStateChanged(TransferSession transferSession)
    {
        OnTransferSessionStateChanged((ProtectionJob)transferSession);
    }

    /// <summary>
    /// Saves the changes held by the protection job to the online storage.
    /// </summary>
    /// <param name="job">The protection job.</param>
    [Fork]
    private void OnTransferSessionStateChanged(ProtectionJob job)
    {
        var coreAccount = job.GetCoreAccount();
        // The retention rules come from the configuration the job carries, not from the current
        // settings.
        var rawBackupState = EntryRawBackupState.Root(job.GetEntryConfiguration(), EntryPathComparer.Local);
        var clientParameters = job.GetPrilanixClientParameters();
        var start = GalrozaOne.Time.Now.DateTimeOffset;
        var logEncryptionSettings = GetLogEncryptionSettings();
        var changes = job.GetProcessEntries();
        var session = new TransferSessionContext(logEncryptionSettings.GetLogPath(), TransferSessionType.ContinuousDataProtection, StorageDescriptor9.Online(null),
            PlatformProvider.Kernel, start)
        { EncryptionKey = logEncryptionSettings.GetEncryptionKey() };
        using (var client = PrilanixApi9Client.Create(coreAccount, job.GetServerNodes(), clientParameters, null, false))
        {
            ImmutableArray<ServerNode> serverNodes = default;
            EntryPath? rootPath = default;
            // The session lock, log scope and target storage stay open for the whole batch, so all
            // changes and the retention flush share one session.
            using (BackupEngine9.LockSession(client, LockOrigin.ContinuousDataProtection, session, job, false))
            using (Log9Group.Scope(session.ID))
            using (var targetFileSystem = PrilanixFileSystem9Factory.OpenStorage(coreAccount, job.GetServerNodes(), session.StorageDescriptor, clientParameters, out serverNodes,
                       null, null, out rootPath, PrilanixFileSystem9FactoryAccess.Write, new FileSystemParameters { Cache = FileSystemParametersCache.Volatile },
                       null, false, false, null, null))
            {
                var retentionPlan = new RetentionPlan();
                foreach (var change in changes)
                    ProcessEntry(change.GetEntryPath(), change.GetSize(), targetFileSystem, rawBackupState.GetChild(change.GetEntryPath()).RetentionRules.Value, retentionPlan, session);
                // Retention is applied once after every entry of the batch has been processed.
                retentionPlan.Flush(targetFileSystem, EntryAccess.ReadWrite, null, null);
            }
        }
    }

    private void ProcessEntry(EntryPath entryPath, long? maximumSaveSize, IFileSystem9 targetFileSystem, IReadOnlyCollection<RetentionRule> retentionRules, RetentionPlan retentionPlan, TransferSessionContext session)
    {
        // get the fresh version of this file from the local file system
        var sourceVersionInformation = _notifyFile!.GetLatestVersions(entryPath, EntryAccess.Read)?.FirstOrDefault();
        // A file deleted before its turn has no latest version and is skipped.
        if (sourceVersionInformation is null)
            return;
        var returnEntryPath = entryPath;
        // get the version at the destination
        var destinationEntryVersionInformation = targetFileSystem.GetVersions(entryPath, EntryAccess.Read)?.ToArray();
        // entry task code
        var taskCodeCriteria = TaskCodeCriteria.Default;
        // this is what should be done with the file
        var taskCode = _entryTaskCriteria.GetTaskCode(entryPath, sourceVersionInformation, returnEntryPath, destinationEntryVersionInformation, taskCodeCriteria);
        // apply only if size is okay
        if (IsHandledEntryNotBigEnough(taskCode, sourceVersionInformation, maximumSaveSize))
        {
            CoreEvent9.TransferEntryNotProcessedTooBig.Write(new ProtectedPathValue(entryPath, session.EncryptionKey));
            return;
        }

        _delayedSave.Process(taskCode,
            _notifyFile!, entryPath, sourceVersionInformation,
            targetFileSystem, returnEntryPath, destinationEntryVersionInformation, GalrozaOne.Time.Now.DateTimeUtc,
            retentionRules, retentionPlan, session.Start,
            null, PostCopy,
            session, null,
            null, null,
            EntryTaskOptions.None, taskCodeCriteria);
    }

    /// <summary>
    /// Determines whether the entry to be transferred exceeds the maximum save size.
    /// </summary>
    /// <param name="taskCode">The task code.</param>
    /// <param name="entryVersionInformation">The entry version information.</param>
    /// <param name="maximumSaveSize">The maximum save size.</param>
    /// <returns><c>true</c> if raw entry is above maximum save size.</returns>
    private static bool IsHandledEntryNotBigEnough(TaskCode taskCode, EntryVersionInformation entryVersionInformation, long? maximumSaveSize)
    {
        if (maximumSaveSize is null)
            return false;
        // The size used is the logical length, then the main data fork length, then the physical
        // length; with none known it is 0, so the entry is never too big.
        return taskCode.IsTransfer() && (entryVersionInformation.Size.LogicalLength ?? entryVersionInformation.Size.MainDataForkLength ?? entryVersionInformation.Size.PhysicalLength ?? 0) > maximumSaveSize.Value;
    }

    /// <summary>
    /// Posts the copy.
    /// </summary>
    /// <param name="targetFileSystem">The target file system.</param>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="entryWriteTime">The entry write time.</param>
    /// <param name="session">The session.</param>
    /// <param name="taskCodeCriteria">The task code criteria.</param>
    private void PostCopy(IFileSystem9 targetFileSystem, EntryPath entryPath, DateTime entryWriteTime, TransferSessionContext session, TaskCodeCriteria taskCodeCriteria)
    {
        // After a copy, the change criteria for that entry are updated on the target, so the next
        // comparison sees it as current.
        _entryTaskCriteria.ClearCriteria(targetFileSystem, entryPath, entryWriteTime, null, null, session, taskCodeCriteria);
    }

    /// <summary>
    /// Gets the next interval date time.
    /// </summary>
    /// <param name="interval">The interval.</param>
    /// <returns>The next UTC date time aligned on the interval.</returns>
    private static DateTime GetNextIntervalDateTimeUtc(TimeSpan interval)
    {
        var ticks = interval.Ticks;
        // Rounds the current time up to the next multiple of the interval since DateTime ticks
        // zero. Example: with a 1 minute interval, 10:00:30 gives 10:01:00; an exact 10:01:00
        // stays 10:01:00. Every changed file therefore shares the same due times.
        return new(((GalrozaOne.Time.Now.DateTimeUtc.Ticks + ticks - 1) / ticks) * ticks);
    }

    private sealed class ProtectionState
    {
        public ContinuousDataProtectionType protectionType;
        public TimeSpan delayBeforeSave;
        public TimeSpan saveInterval;
        public long? maximumSaveSize;
        public EntryRawBackupState rawBackupState = null!;
    }
}
