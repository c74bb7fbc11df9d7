using GalrozaOne.Backup.Core;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Backup;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects.Configuration;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.Http;
using GalrozaOne.Server;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Objects;
using GalrozaOne.Time;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;

/// <summary>
/// Backup session that transfers
/// </summary>
internal sealed class BackupSession : TransferSession, IEquatable<BackupSession>
{
    #region properties

    private DateTimeOffset? _end;
    private SelectionSetsSequence _selectionSetsSequence;
    private TargetUnit _target;
    private TimeSpan? _randomDelay;
    private bool _unmountVolume;
    private bool _relockVolume;
    private int? _maximumThreadsCount;
    private bool _parallelize;
    private long? _bandwidthLimit;
    private bool _postProcess;
    private bool _muteSelectionNodeNotFound;
    private bool _shutdown;
    private bool _ignoreSecurity;
    /// <summary>
    /// Default of 20 traversal queues, kept unless a caller sets another value.
    /// </summary>
    private int _queuesCount = 20;
    /// <summary>
    /// Default batch of 1000 entries per queue transfer.
    /// </summary>
    private int _queueBatchSize = 1000;
    /// <summary>
    /// Default preload depth of 2 directory levels.
    /// </summary>
    private int _cachePreloadDepth = 2;

    /// <summary>
    /// Gets the end time of the session. After this time, the session will be stopped, whatever its current state.
    /// </summary>
    /// <returns>
    /// The end.
    /// </returns>
    public DateTimeOffset? GetEndTime() => _end;

    /// <summary>
    /// Sets the end time of the session.
    /// </summary>
    /// <param name="end">The end.</param>
    public void SetEndTime(DateTimeOffset? end) => _end = end;

    /// <summary>
    /// Gets the selection sets sequence.
    /// </summary>
    /// <returns>
    /// The selection sets sequence.
    /// </returns>
    public SelectionSetsSequence GetSelectionSetsSequence() => _selectionSetsSequence;

    /// <summary>
    /// Sets the selection sets sequence.
    /// </summary>
    /// <param name="selectionSetsSequence">The selection sets sequence.</param>
    public void SetSelectionSetsSequence(SelectionSetsSequence selectionSetsSequence) => _selectionSetsSequence = selectionSetsSequence;

    /// <summary>
    /// Gets the target volume information.
    /// </summary>
    /// <returns>
    /// The target information.
    /// </returns>
    public TargetUnit GetTarget() => _target;

    /// <summary>
    /// Sets the target volume information.
    /// </summary>
    /// <param name="target">The target information.</param>
    public void SetTarget(TargetUnit target) => _target = target;

    /// <summary>
    /// Gets the randomized duration.
    /// </summary>
    /// <returns>
    /// The randomized duration.
    /// </returns>
    public TimeSpan? GetRandomDelay() => _randomDelay;

    /// <summary>
    /// Sets the randomized duration.
    /// </summary>
    /// <param name="randomDelay">The randomized duration.</param>
    public void SetRandomDelay(TimeSpan? randomDelay) => _randomDelay = randomDelay;

    /// <summary>
    /// Gets a value indicating whether the volume is unmounted.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if unmount; otherwise, <c>false</c>.
    /// </returns>
    public bool GetUnmountVolume() => _unmountVolume;

    /// <summary>
    /// Sets a value indicating whether the volume is unmounted.
    /// </summary>
    /// <param name="unmountVolume">if set to <c>true</c>, unmount.</param>
    public void SetUnmountVolume(bool unmountVolume) => _unmountVolume = unmountVolume;

    /// <summary>
    /// Gets a value indicating whether the volume is relocked.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if relock; otherwise, <c>false</c>.
    /// </returns>
    public bool GetRelockVolume() => _relockVolume;

    /// <summary>
    /// Sets a value indicating whether the volume is relocked.
    /// </summary>
    /// <param name="relockVolume">if set to <c>true</c>, relock.</param>
    public void SetRelockVolume(bool relockVolume) => _relockVolume = relockVolume;

    /// <summary>
    /// Gets the maximum thread count for small files.
    /// </summary>
    /// <returns>
    /// The maximum threads count.
    /// </returns>
    public int? GetMaximumThreadsCount() => _maximumThreadsCount;

    /// <summary>
    /// Sets the maximum thread count for small files.
    /// </summary>
    /// <param name="maximumThreadsCount">The maximum threads count.</param>
    public void SetMaximumThreadsCount(int? maximumThreadsCount) => _maximumThreadsCount = maximumThreadsCount;

    /// <summary>
    /// Gets a value indicating whether this <see cref="BackupSession"/> is parallelized.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if parallelize; otherwise, <c>false</c>.
    /// </returns>
    public bool GetParallelize() => _parallelize;

    /// <summary>
    /// Sets a value indicating whether this <see cref="BackupSession"/> is parallelized.
    /// </summary>
    /// <param name="parallelize">if set to <c>true</c>, parallelize.</param>
    public void SetParallelize(bool parallelize) => _parallelize = parallelize;

    /// <summary>
    /// Gets the bandwidth limit.
    /// </summary>
    /// <returns>
    /// The bandwidth limit.
    /// </returns>
    public long? GetBandwidthLimit() => _bandwidthLimit;

    /// <summary>
    /// Sets the bandwidth limit.
    /// </summary>
    /// <param name="bandwidthLimit">The bandwidth limit.</param>
    public void SetBandwidthLimit(long? bandwidthLimit) => _bandwidthLimit = bandwidthLimit;

    /// <summary>
    /// Gets a value indicating whether to run post-process on success (like server-side deduplication).
    /// </summary>
    /// <returns>
    ///   <c>true</c> if post-process; otherwise, <c>false</c>.
    /// </returns>
    public bool GetPostProcess() => _postProcess;

    /// <summary>
    /// Sets a value indicating whether to run post-process on success.
    /// </summary>
    /// <param name="postProcess">if set to <c>true</c>, post-process.</param>
    public void SetPostProcess(bool postProcess) => _postProcess = postProcess;

    /// <summary>
    /// Gets a value indicating whether not to raise an event when a selection set node is not found on the device
    /// </summary>
    /// <returns>
    /// <c>true</c> if mute; otherwise, <c>false</c>.
    /// </returns>
    public bool GetMuteSelectionNodeNotFound() => _muteSelectionNodeNotFound;

    /// <summary>
    /// Sets a value indicating whether not to raise an event when a selection set node is not found on the device
    /// </summary>
    /// <param name="muteSelectionNodeNotFound">if set to <c>true</c>, mute.</param>
    public void SetMuteSelectionNodeNotFound(bool muteSelectionNodeNotFound) => _muteSelectionNodeNotFound = muteSelectionNodeNotFound;

    /// <summary>
    /// Gets a value indicating whether to shutdown computer after success.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if shutdown; otherwise, <c>false</c>.
    /// </returns>
    public bool GetShutdown() => _shutdown;

    /// <summary>
    /// Sets a value indicating whether to shutdown computer after success.
    /// </summary>
    /// <param name="shutdown">if set to <c>true</c>, shutdown.</param>
    public void SetShutdown(bool shutdown) => _shutdown = shutdown;

    /// <summary>
    /// Do not check security whatsoever
    /// </summary>
    public bool GetIgnoreSecurity() => _ignoreSecurity;

    /// <summary>
    /// Sets whether not to check security whatsoever
    /// </summary>
    /// <param name="ignoreSecurity">if set to <c>true</c>, ignore security.</param>
    public void SetIgnoreSecurity(bool ignoreSecurity) => _ignoreSecurity = ignoreSecurity;

    /// <summary>
    /// Number of directory traversal queues
    /// </summary>
    public int GetQueuesCount() => _queuesCount;

    /// <summary>
    /// Sets the number of directory traversal queues
    /// </summary>
    /// <param name="queuesCount">The queues count.</param>
    public void SetQueuesCount(int queuesCount) => _queuesCount = queuesCount;

    /// <summary>
    /// Queue batch size; larger number allow to spend less time in synchronization, though smaller might be better with small number of files
    /// </summary>
    /// <returns>
    /// The size of the queue batch.
    /// </returns>
    public int GetQueueBatchSize() => _queueBatchSize;

    /// <summary>
    /// Sets the queue batch size
    /// </summary>
    /// <param name="queueBatchSize">The size of the queue batch.</param>
    public void SetQueueBatchSize(int queueBatchSize) => _queueBatchSize = queueBatchSize;

    /// <summary>
    /// The number of directories to preload within cache
    /// </summary>
    public int GetCachePreloadDepth() => _cachePreloadDepth;

    /// <summary>
    /// Sets the number of directories to preload within cache
    /// </summary>
    /// <param name="cachePreloadDepth">The cache preload depth.</param>
    public void SetCachePreloadDepth(int cachePreloadDepth) => _cachePreloadDepth = cachePreloadDepth;

    private BackupControllerState _controllerState;
    private readonly object _state = new();
    readonly List<Action<BackupControllerState>> _stateTriggers = [];

    private IDictionary<string, ConfigurationSelectionSetCommand> _startScripts;
    private IDictionary<string, ConfigurationSelectionSetCommand> _endScripts;
    private IDictionary<string, ConfigurationSelectionSetCommand> _fileErrorScripts;

    public IDictionary<string, ConfigurationSelectionSetCommand> GetStartScripts() => _startScripts;
    public void SetStartScripts(IDictionary<string, ConfigurationSelectionSetCommand> startScripts) => _startScripts = startScripts;
    public IDictionary<string, ConfigurationSelectionSetCommand> GetEndScripts() => _endScripts;
    public void SetEndScripts(IDictionary<string, ConfigurationSelectionSetCommand> endScripts) => _endScripts = endScripts;
    public IDictionary<string, ConfigurationSelectionSetCommand> GetFileErrorScripts() => _fileErrorScripts;
    public void SetFileErrorScripts(IDictionary<string, ConfigurationSelectionSetCommand> fileErrorScripts) => _fileErrorScripts = fileErrorScripts;

    /// <summary>
    /// Controller state
    /// </summary>
    public override BackupControllerState ControllerState
    {
        get
        {
            // Reading and caching the state under one lock keeps two concurrent readers from both
            // seeing the same transition and firing the triggers twice.
            lock (_state)
            {
                // The computed state is compared with the cached one so that triggers fire once
                // per transition rather than on every read of the property.
                var controllerState = ComputeControllerState();
                if (controllerState != _controllerState)
                {
                    // The cache is updated before the triggers run, so a trigger that reads
                    // ControllerState again sees no change and does not fire a second time.
                    _controllerState = controllerState;
                    // Only timeout and user interruption notify listeners; any other change is
                    // cached silently.
                    if (controllerState == BackupControllerState.ScheduleTimeout
                        || controllerState == BackupControllerState.UserInterrupted)
                        ControllerStateChanged(controllerState);
                }
                return controllerState;
            }
        }
    }

    /// <summary>
    /// Sets the controller state.
    /// </summary>
    /// <param name="controllerState">State of the controller.</param>
    public override void SetControllerState(BackupControllerState controllerState)
        => base.SetControllerState(controllerState);

    /// <summary>
    /// Reports this exact type so base-class logic that depends on the runtime type treats clones
    /// the same way.
    /// </summary>
    protected override Type ActualType => typeof(BackupSession);
    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="BackupSession" /> class.
    /// </summary>
    /// <param name="coreAccount">The core account.</param>
    /// <param name="serverNodes">The server nodes.</param>
    /// <param name="storageDescriptor9">The storage descriptor9.</param>
    /// <param name="endTime">The end time.</param>
    /// <param name="entryConfiguration"></param>
    /// <param name="isBackup">Whether this is a scheduled backup (given its schedule's start), or a manual one.</param>
    /// <param name="prilanixParameters">The prilanix parameters.</param>
    public BackupSession(CoreAccount coreAccount, ServerNodes serverNodes, StorageDescriptor9 storageDescriptor9,
        DateTimeOffset? endTime, IEntryConfiguration entryConfiguration, bool isBackup, PrilanixClientParameters prilanixParameters)
        : base(coreAccount, serverNodes, isBackup ? TransferSessionType.ScheduledBackup : TransferSessionType.ManualBackup, endTime, entryConfiguration, storageDescriptor9,
            prilanixParameters)
    {
    }

    /// <summary>
    /// Every field declared here must be copied in this constructor and listed in Equals,
    /// GetHashCode and PrintMembers, or clones and comparisons will silently ignore it.
    /// </summary>
    protected BackupSession(BackupSession model) : base(model)
    {
        _end = model._end;
        _selectionSetsSequence = model._selectionSetsSequence;
        _target = model._target;
        _randomDelay = model._randomDelay;
        _unmountVolume = model._unmountVolume;
        _relockVolume = model._relockVolume;
        _maximumThreadsCount = model._maximumThreadsCount;
        _parallelize = model._parallelize;
        _bandwidthLimit = model._bandwidthLimit;
        _postProcess = model._postProcess;
        _muteSelectionNodeNotFound = model._muteSelectionNodeNotFound;
        _shutdown = model._shutdown;
        _ignoreSecurity = model._ignoreSecurity;
        _queuesCount = model._queuesCount;
        _queueBatchSize = model._queueBatchSize;
        _cachePreloadDepth = model._cachePreloadDepth;
        _controllerState = model._controllerState;
        // Sharing the model's lock object means the copy and the original serialize their state
        // checks on the same monitor; a fresh object here would let the two update the cached
        // state independently.
        _state = model._state;
        _startScripts = model._startScripts;
        _endScripts = model._endScripts;
        _fileErrorScripts = model._fileErrorScripts;
        // The trigger list is shared, not copied, so a trigger registered on a clone also fires
        // for the original and the reverse.
        _stateTriggers = model._stateTriggers;
    }

    /// <summary>
    /// Test current session's state, possibly mutating it (not exceedingly clean).
    /// </summary>
    /// <returns></returns>
    private BackupControllerState ComputeControllerState()
    {
        // This reads the base state without taking the lock; the caller in ControllerState holds
        // it.
        var controllerState = base.ControllerState;
        // User interruption wins over the end time: a session interrupted after its end time still
        // reports UserInterrupted.
        if (controllerState == BackupControllerState.UserInterrupted)
            return BackupControllerState.UserInterrupted;
        // The comparison is strict, so the session only times out once the clock is past the end
        // time; at exactly the end time it keeps its base state. No end time means it never times
        // out here.
        if (GetEndTime().HasValue && Now.DateTimeOffset > GetEndTime().Value)
            return BackupControllerState.ScheduleTimeout;
        return controllerState;
    }

    /// <summary>
    /// Registers a trigger for state change.
    /// </summary>
    /// <param name="action">The action.</param>
    public override void RegisterStateTrigger(Action<BackupControllerState> action)
    {
        // The list lock, separate from _state, lets registration happen while a state read is in
        // progress.
        lock (_stateTriggers)
            _stateTriggers.Add(action);
    }

    /// <summary>
    /// Controls state: execute the triggers
    /// </summary>
    /// <param name="controllerState">State of the controller.</param>
    private void ControllerStateChanged(BackupControllerState controllerState)
    {
        // Triggers run while the list lock is held, so a trigger that registers another trigger
        // from a different thread would wait; on the same thread, adding to the list during the
        // foreach throws because the list changes under enumeration.
        lock (_stateTriggers)
            foreach (var trigger in _stateTriggers)
                trigger(controllerState);
    }

    /// <summary>
    /// Controls state: get shared lock
    /// </summary>
    /// <returns></returns>
    public override IDisposable AcquireDefaultLock(out ImmutableArray<Lock> locks)
    {
        // The client is created only for the duration of the lock acquisition and disposed before
        // returning, even though the returned lock outlives it.
        using (CreatePrilanixClient())
        {
            switch (((TransferSessionInformation)GetTransferContext()).StorageDescriptor.Type)
            {
                // Filesystem storage takes the application support lock and also the client object
                // lock, in that order.
                case StorageType.Filesystem:
                    return AcquireLock(LockOrigin.ApplicationSupport, out locks, GetTransferContext(),
                        LockOrigin.ClientObject);
                // Incremental journal storage only takes the application support lock.
                case StorageType.IncrementalJournal:
                    return AcquireLock(LockOrigin.ApplicationSupport, out locks, GetTransferContext());
                // Any other storage type takes no lock: locks is empty and the result is null, so
                // callers must tolerate a null disposable.
                default:
                    return AcquireNoLock(out locks);
            }
        }
    }

    private static IDisposable AcquireNoLock(out ImmutableArray<Lock> locks)
    {
        // The out parameter must be assigned before returning, so it is set to the empty array
        // rather than left as default, which would be an uninitialized ImmutableArray.
        locks = ImmutableArray<Lock>.Empty;
        return null;
    }

    /// <summary>
    /// Keeps client session alive
    /// </summary>
    /// <param name="dataPrilanixApi">The data prilanix API.</param>
    public override void ConfigurePrilanixApi(IDataPrilanixApi9 dataPrilanixApi)
    {
        // The keep-alive entry is written first, for every storage type, before any early return.
        WriteLogEntry(dataPrilanixApi, CoreEvent9.ServiceKeepaliveBackup.GetLog9Entry());
        // Remote storage stops after the keep-alive; no lock is refreshed for it.
        if (((TransferSessionInformation)GetTransferContext()).StorageDescriptor.Type == StorageType.Remote)
            return;
        // test for controller state
        if (ControllerState == BackupControllerState.None)
            RefreshLock(LockOrigin.ApplicationSupport);
    }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
        var builder = new StringBuilder(nameof(BackupSession));
        builder.Append(" { ");
        // The separating space is only added when members were printed, giving "BackupSession {
        // ... }" or "BackupSession {}".
        if (PrintMembers(builder))
            builder.Append(' ');
        builder.Append('}');
        return builder.ToString();
    }

    /// <summary>
    /// Prints the members.
    /// </summary>
    /// <param name="builder">The builder.</param>
    /// <returns></returns>
    protected override bool PrintMembers(StringBuilder builder)
    {
        // The comma is only added when the base printed something, so the list never starts with a
        // separator.
        if (base.PrintMembers(builder)) builder.Append(", ");
        builder.Append("End = ");
        // A null end time prints as an empty string, since ToString on an empty nullable returns
        // "".
        builder.Append(GetEndTime().ToString());
        builder.Append(", SelectionSetsSequence = ");
        builder.Append(GetSelectionSetsSequence());
        builder.Append(", Target = ");
        builder.Append(GetTarget());
        builder.Append(", RandomDelay = ");
        builder.Append(GetRandomDelay().ToString());
        builder.Append(", UnmountVolume = ");
        builder.Append(GetUnmountVolume().ToString());
        builder.Append(", RelockVolume = ");
        builder.Append(GetRelockVolume().ToString());
        builder.Append(", MaximumThreadsCount = ");
        builder.Append(GetMaximumThreadsCount().ToString());
        builder.Append(", Parallelize = ");
        builder.Append(GetParallelize().ToString());
        builder.Append(", BandwidthLimit = ");
        builder.Append(GetBandwidthLimit().ToString());
        builder.Append(", PostProcess = ");
        builder.Append(GetPostProcess().ToString());
        builder.Append(", MuteSelectionNodeNotFound = ");
        builder.Append(GetMuteSelectionNodeNotFound().ToString());
        builder.Append(", Shutdown = ");
        builder.Append(GetShutdown().ToString());
        builder.Append(", IgnoreSecurity = ");
        builder.Append(GetIgnoreSecurity().ToString());
        builder.Append(", QueuesCount = ");
        builder.Append(GetQueuesCount().ToString());
        builder.Append(", QueueBatchSize = ");
        builder.Append(GetQueueBatchSize().ToString());
        builder.Append(", CachePreloadDepth = ");
        builder.Append(GetCachePreloadDepth().ToString());
        builder.Append(", StartScripts = ");
        // The script dictionaries are appended through their own ToString, which prints the type
        // name rather than the entries.
        builder.Append(GetStartScripts());
        builder.Append(", EndScripts = ");
        builder.Append(GetEndScripts());
        builder.Append(", FileErrorScripts = ");
        builder.Append(GetFileErrorScripts());
        return true;
    }

    /// <summary>
    /// Implements the operator !=.
    /// </summary>
    /// <param name="a">a.</param>
    /// <param name="b">The b.</param>
    /// <returns>
    /// The result of the operator.
    /// </returns>
    public static bool operator !=(BackupSession a, BackupSession b)
        => !(a == b);

    /// <summary>
    /// Implements the operator ==.
    /// </summary>
    /// <param name="a">a.</param>
    /// <param name="b">The b.</param>
    /// <returns>
    /// The result of the operator.
    /// </returns>
    public static bool operator ==(BackupSession a, BackupSession b)
    {
        // Two nulls are equal here; a null on the left and a non-null on the right fall through to
        // false.
        if (ReferenceEquals(a, b))
            return true;
        // With a non-null left side, a null right side is handled by Equals, which returns false
        // for it through base.Equals or the field access.
        if (a is not null)
            return a.Equals(b);
        return false;
    }

    /// <summary>
    /// Serves as the default hash function.
    /// </summary>
    /// <returns>
    /// A hash code for the current object.
    /// </returns>
    public override int GetHashCode()
    {
        // Each step multiplies by the same constant and adds the next field's hash; the arithmetic
        // wraps silently in the default unchecked context.
        var hashCode = base.GetHashCode() * -1521134295;
        hashCode = (hashCode + EqualityComparer<DateTimeOffset?>.Default.GetHashCode(_end)) * -1521134295;
        hashCode = (hashCode + EqualityComparer<SelectionSetsSequence>.Default.GetHashCode(_selectionSetsSequence)) * -1521134295;
        // The hash includes the cached controller state, the lock object and the trigger list, so
        // it changes when the cached state changes; a session stored in a hash set or dictionary
        // key can become unreachable after a state transition.
        hashCode = (((((((((((((((((((hashCode + EqualityComparer<TargetUnit>.Default.GetHashCode(_target)) * -1521134295 + EqualityComparer<TimeSpan?>.Default.GetHashCode(_randomDelay)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(_unmountVolume)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(_relockVolume)) * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(_maximumThreadsCount)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(_parallelize)) * -1521134295 + EqualityComparer<long?>.Default.GetHashCode(_bandwidthLimit)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(_postProcess)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(_muteSelectionNodeNotFound)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(_shutdown)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(_ignoreSecurity)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(_queuesCount)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(_queueBatchSize)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(_cachePreloadDepth)) * -1521134295 + EqualityComparer<BackupControllerState>.Default.GetHashCode(_controllerState)) * -1521134295 + EqualityComparer<object>.Default.GetHashCode(_state)) * -1521134295 + EqualityComparer<IDictionary<string, ConfigurationSelectionSetCommand>>.Default.GetHashCode(_startScripts)) * -1521134295 + EqualityComparer<IDictionary<string, ConfigurationSelectionSetCommand>>.Default.GetHashCode(_endScripts)) * -1521134295 + EqualityComparer<IDictionary<string, ConfigurationSelectionSetCommand>>.Default.GetHashCode(_fileErrorScripts)) * -1521134295 + EqualityComparer<List<Action<BackupControllerState>>>.Default.GetHashCode(_stateTriggers);
        return hashCode;
    }

    /// <summary>
    /// Determines whether the specified <see cref="object" />, is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(object obj)
        => Equals(obj as BackupSession);

    /// <summary>
    /// Determines whether the specified <see cref="TransferSession" />, is equal to this instance.
    /// </summary>
    /// <param name="other">The <see cref="TransferSession" /> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="TransferSession" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public sealed override bool Equals(TransferSession other)
        => Equals((object)other);

    /// <summary>
    /// Determines whether the specified <see cref="BackupSession" />, is equal to this instance.
    /// </summary>
    /// <param name="a">The <see cref="BackupSession" /> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="BackupSession" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public bool Equals(BackupSession a)
    {
        if (ReferenceEquals(this, a))
            return true;
        else
        {
            // The lock object and trigger list are compared by reference, so only a session and
            // its clones, which share them, can be equal; two separately constructed sessions with
            // identical settings never are.
            if (base.Equals((TransferSession)a) && EqualityComparer<DateTimeOffset?>.Default.Equals(_end, a._end) &&  EqualityComparer<SelectionSetsSequence>.Default.Equals(_selectionSetsSequence, a._selectionSetsSequence) &&  EqualityComparer<TargetUnit>.Default.Equals(_target, a._target) &&  EqualityComparer<TimeSpan?>.Default.Equals(_randomDelay, a._randomDelay) &&  EqualityComparer<bool>.Default.Equals(_unmountVolume, a._unmountVolume) &&  EqualityComparer<bool>.Default.Equals(_relockVolume, a._relockVolume) &&  EqualityComparer<int?>.Default.Equals(_maximumThreadsCount, a._maximumThreadsCount) &&  EqualityComparer<bool>.Default.Equals(_parallelize, a._parallelize) &&  EqualityComparer<long?>.Default.Equals(_bandwidthLimit, a._bandwidthLimit) &&  EqualityComparer<bool>.Default.Equals(_postProcess, a._postProcess) &&  EqualityComparer<bool>.Default.Equals(_muteSelectionNodeNotFound, a._muteSelectionNodeNotFound) &&  EqualityComparer<bool>.Default.Equals(_shutdown, a._shutdown) &&  EqualityComparer<bool>.Default.Equals(_ignoreSecurity, a._ignoreSecurity) &&  EqualityComparer<int>.Default.Equals(_queuesCount, a._queuesCount) &&  EqualityComparer<int>.Default.Equals(_queueBatchSize, a._queueBatchSize) &&  EqualityComparer<int>.Default.Equals(_cachePreloadDepth, a._cachePreloadDepth) &&  EqualityComparer<BackupControllerState>.Default.Equals(_controllerState, a._controllerState) &&  EqualityComparer<object>.Default.Equals(_state, a._state) &&  EqualityComparer<IDictionary<string, ConfigurationSelectionSetCommand>>.Default.Equals(_startScripts, a._startScripts) &&  EqualityComparer<IDictionary<string, ConfigurationSelectionSetCommand>>.Default.Equals(_endScripts, a._endScripts) &&  EqualityComparer<IDictionary<string, ConfigurationSelectionSetCommand>>.Default.Equals(_fileErrorScripts, a._fileErrorScripts) &&  EqualityComparer<List<Action<BackupControllerState>>>.Default.Equals(_stateTriggers, a._stateTriggers))
                return true;

        }
        return false;
    }

    /// <summary>
    /// Creates a new <see cref="BackupSession" /> with all member fields copied from the original
    /// <see cref="BackupSession" />.
    /// </summary>
    /// <returns>A copy of this instance.</returns>
    public override BackupSession Clone()
    {
        // The clone shares the lock, trigger list, script dictionaries and other reference fields
        // with this instance; only value fields are independent.
        return new BackupSession(this);
    }

}
