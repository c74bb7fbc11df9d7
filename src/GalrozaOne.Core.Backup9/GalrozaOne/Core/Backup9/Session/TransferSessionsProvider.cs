/*
 * Accepts backup and restore requests, turns each into a session object and runs it through one
 * BackupEngine9 instance, logging outcomes to the server log and optionally emailing a report.
 * Backup sessions go into a shared queue that a single engine fiber drains when pulsed or after a
 * five-minute wait, while restore sessions are handed straight to StartContext. One lock object
 * guards both the queue and the map of running sessions, which status queries, Abort and the
 * periodic caller-process and keep-alive checks read. Continuous backups log into one group per
 * account per calendar day, and helpers close earlier daily groups by writing any missing metrics
 * and end entries.
 */
using GalrozaOne.Backup.Core;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using GalrozaOne.Aspect;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Backup;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects;
using GalrozaOne.Core.Objects.Configuration;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.Core.Options;
using GalrozaOne.Core.Supervision;
using GalrozaOne.Core.Values;
using GalrozaOne.Diagnostic;
using GalrozaOne.Dimensional;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO.FS9;
using GalrozaOne.Log;
using GalrozaOne.Reflection;
using GalrozaOne.Security;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Server;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Server.Objects;
using GalrozaOne.SystemService;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using GalrozaOne.Values;
using Event9 = GalrozaOne.Log.Event9;
using JetBrains.Annotations;
using GalrozaOne.Server.Client.Http;

namespace GalrozaOne.Core.Backup9.Session;

/// <summary>
/// Main 9 session provider. That is, relays backup and restore requests
/// to the 9-specific backup engine, and forwards status requests.
/// </summary>
[LightDispose, SuppressMessage("ReSharper", "AccessToDisposedClosure")]
[SuppressMessage("Microsoft.Usage", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
[SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly")]
public class TransferSessionsProvider : IAutoDisposable, IDisposable
{
    /// <summary>
    /// Read only by RunningCheck, and only when no session is running.
    /// </summary>
    private bool sendIdleKeepAlive;

    /// <summary>
    /// Gets or sets a value indicating whether to send the idle keep alive.
    /// </summary>
    public bool SendIdleKeepAlive { get => sendIdleKeepAlive; set => sendIdleKeepAlive = value; }

    private readonly PresentationConfiguration presentationConfiguration;
    private readonly BrandingConfiguration brandingConfiguration;
    private readonly AccountConfiguration accountConfiguration;
    private readonly AccessControlConfiguration accessControlConfiguration;
    private readonly ICoreAccountConfiguration coreAccountConfiguration;
    private readonly PrilanixClientParameters prilanixClientParameters;
    /// <summary>
    /// Created lazily by the first EnqueueSessions call and cleared on dispose, so a later enqueue
    /// after disposal starts a new engine fiber.
    /// </summary>
    private Fiber engineFiber;
    /// <summary>
    /// Periodic fiber running CheckCallerProcesses once a minute; disposed in LightDispose.
    /// </summary>
    readonly IDisposable wake;
    /// <summary>
    /// Periodic fiber running RunningCheck every thirty minutes; disposed in LightDispose.
    /// </summary>
    readonly IDisposable keepAlive;
    /// <summary>
    /// Per-account cache of the current day's continuous log settings, so EnsureAccountSession
    /// queries the server at most until the day's settings are stored.
    /// </summary>
    private readonly IDictionary<CoreAccount, LogEncryptionSettings> previousContexts = new ConcurrentDictionary<CoreAccount, LogEncryptionSettings>();
    /// <summary>
    /// Number of live ActiveSessionLease objects, changed only through Interlocked; HasActivity
    /// treats any value above zero as activity.
    /// </summary>
    private int runnersCount;

    /// <summary>
    /// Single engine shared by every backup and restore this provider runs.
    /// </summary>
    private readonly BackupEngine9 backupEngine = new();

    /// <summary>
    /// Protected presentation configuration
    /// </summary>
    // ReSharper disable InconsistentNaming
    protected PresentationConfiguration PresentationConfiguration => presentationConfiguration;

    /// <summary>
    /// Protected branding configuration
    /// </summary>
    protected BrandingConfiguration BrandingConfiguration => brandingConfiguration;

    /// <summary>
    /// Protected account configuration
    /// </summary>
    protected AccountConfiguration AccountConfiguration => accountConfiguration;

    /// <summary>
    /// Protected access control configuration
    /// </summary>
    protected AccessControlConfiguration AccessControlConfiguration => accessControlConfiguration;

    /// <summary>
    /// Protected core account configuration
    /// </summary>
    protected ICoreAccountConfiguration CoreAccountConfiguration => coreAccountConfiguration;

    /// <summary>
    /// Protected prilanix client parameters
    /// </summary>
    protected PrilanixClientParameters PrilanixClientParameters => prilanixClientParameters;

    /// <summary>
    /// The backup engines' TransferSessionQueue
    /// </summary>
    private readonly object queueMonitor = new();
    /// <summary>
    /// Pending sessions in arrival order; PullEngineContext removes the first match, so the queue
    /// is first in, first out. Guarded by queueMonitor.
    /// </summary>
    private readonly List<TransferSession> threadContextsQueue = new();
    /// <summary>
    /// Sessions currently holding a running lock, keyed by session id; a second session with the
    /// same id would overwrite the entry. Guarded by queueMonitor.
    /// </summary>
    private readonly IDictionary<string, TransferSession> running = new Dictionary<string, TransferSession>();
    /// <summary>
    /// Auto-reset, so several Set calls before the engine waits collapse into one wake-up; this is
    /// harmless because the engine drains the whole queue each time it wakes.
    /// </summary>
    private readonly AutoResetEvent pulse = new(false);
    /// <summary>
    /// Keyed by the exact runtime type of a session; Engine sends matching sessions here instead of
    /// running them as backups, so subclasses of a registered type do not match.
    /// </summary>
    private readonly Dictionary<Type, Action<TransferSession>> backupTransferForwarders = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="TransferSessionsProvider"/> class.
    /// </summary>
    public TransferSessionsProvider(PresentationConfiguration presentationConfiguration, BrandingConfiguration brandingConfiguration, AccountConfiguration accountConfiguration,
        AccessControlConfiguration accessControlConfiguration, ICoreAccountConfiguration coreAccountConfiguration, PrilanixClientParameters prilanixClientPrilanixClientParameters)
    {
        // The constructor only stores its arguments and starts the two periodic fibers; the engine
        // fiber is not started until something is enqueued.
        this.presentationConfiguration = presentationConfiguration;
        this.brandingConfiguration = brandingConfiguration;
        this.accountConfiguration = accountConfiguration;
        this.accessControlConfiguration = accessControlConfiguration;
        this.coreAccountConfiguration = coreAccountConfiguration;
        prilanixClientParameters = prilanixClientPrilanixClientParameters;
        // Both periodic fibers start here, so RunningCheck and CheckCallerProcesses can run before
        // any session is queued.
        wake = Fiber.StartEvery(CheckCallerProcesses, UnitsUtility.mn(1), "TransferSessionsProvider", true);
        keepAlive = Fiber.StartEvery(RunningCheck, UnitsUtility.mn(30), "Keep alive Thread", true);
    }

    /// <summary>
    /// Starts continuous data protection
    /// </summary>
    public IDisposable Continuous(IContinuousDataProtectionConfiguration continuousDataProtectionConfiguration, PrilanixClientParameters parameters)
        => new ContinuousDataProtectionService(this, continuousDataProtectionConfiguration, parameters);

    /// <summary>
    /// Ensures the daily continuous session exists for the account and returns its log settings
    /// </summary>
    internal LogEncryptionSettings EnsureAccountSession(CoreAccount coreAccount, ServerNodes serverNodes, PrilanixClientParameters parameters, SelectionSets selectionSets, bool continuous)
    {
        // The log group ID embeds the current date twice, in compact and dashed form, so a new
        // group, and thus a new continuous session, starts each calendar day.
        var now = Time.Now.DateTimeOffset;
        // The settings start with a null key; they are returned unchanged only when the day's
        // group already exists on the server but no key could be recovered.
        var settings = new LogEncryptionSettings($"c-9x{now:yyyyMMdd}@{now:yyyy}-{now:MM}-{now:dd}", null);
        var previous = previousContexts.TryGetOrDefault(coreAccount);
        // Same-day fast path: when this account already has settings for today's group, the server
        // is not contacted at all.
        if (settings.GetLogPath() == previous?.GetLogPath())
            return previous;

        // From here the cache is empty, or holds a previous day's group, as after a restart or a
        // date change.
        using var client = PrilanixApi9Client.Create(coreAccount, serverNodes, parameters);
        var dataService = ServiceProviderUtility.AsService<IDataPrilanixApi9>(client);
        // Fetches only the newest continuous start entry, whose group tells whether today's
        // session was already opened.
        var latestEntry = dataService.GetLatestData(CoreEvent9.TransferAssessmentStartBackupContinuous, 0, null, null, false, true).FirstOrDefault();
        var latestGroup = latestEntry?.Group;
        // Today's session already exists on the server, so its encryption key is read back and
        // decrypted with the account's private key instead of starting a new session.
        if (latestGroup?.ID == settings.GetLogPath())
        {
            var encryptionKeyEntries = dataService.GetData(CoreEvent9.TransferAssessmentEncryptionKey, null, null, null, Log9Group.FromString(settings.GetLogPath()), 0, null, null, false);
            var encryptionKey = ProtectedEncryptionKey.GetKey(encryptionKeyEntries, coreAccount.PrivateKeyCredential);
            // Only a recovered key is cached; if none is found the bare settings are returned
            // uncached, so the next call queries the server again.
            if (encryptionKey != null)
                return previousContexts[coreAccount] = new LogEncryptionSettings(settings.GetLogPath(), encryptionKey);
            return settings;
        }

        // Every entry written inside this scope belongs to today's new group: the start entry, the
        // stored encryption key and the involved selection sets.
        using (Log9Group.Scope(settings.GetLogPath()))
        {
            var clientIPAddress = client.GetService<ISecurityPrilanixApi9>().GetClientIPAddress();
            CoreEvent9.TransferAssessmentStartBackupContinuous.GetLog9Entry()
                .WithValues(BackupEngine9.GetSessionStartValues(StorageDescriptor9.Online(), true, clientIPAddress, TargetUnit.Create(new StorageUnit { Path = EntryPathBuilder.Create([]) }, false)))
                .WithTime(now.GetDate())
                .Write();
            var sharedTargets = ServiceProviderUtility.AsService<ISharePrilanixApi9>(client).GetSharedDataTargets("authkey", null);
            // Writes the key together with the share targets fetched just above, which are read
            // with the literal "authkey" argument.
            BackupEngine9.WriteEncryptionKey(settings.GetEncryptionKey(), coreAccount, serverNodes, parameters, sharedTargets);
            CoreEvent9.TransferAssessmentSelectionSetsInvolved.Write((SelectionSetsValue)selectionSets);
        }

        // The group found on the server belongs to an earlier day and is closed using its start
        // time, so its closing entries are dated one day after that start.
        if (latestGroup != null)
            CloseContinuousSession(dataService, latestGroup, latestEntry.Time);
        // Cached only after the new session's entries were written, so an exception above leaves
        // the cache unchanged and the next call retries.
        previousContexts[coreAccount] = settings;
        return settings;
    }

    /// <summary>
    /// Closes continuous sessions from previous days which were not ended
    /// </summary>
    public static void CheckUnendedContinuousSessions(CoreAccount coreAccount, ServerNodes serverNodes, PrilanixClientParameters parameters)
    {
        // Both null checks make this a silent no-op rather than a failure; any later error is
        // logged and swallowed by the catch below.
        if (coreAccount == null)
            return;
        using var client = PrilanixApi9Client.Create(coreAccount, serverNodes, parameters);
        var dataService = ServiceProviderUtility.AsService<IDataPrilanixApi9>(client);
        if (dataService == null)
            return;
        try
        {
            var now = Time.Now.DateTimeOffset;
            // Only Information entries from the last ten days are scanned, so continuous sessions
            // left open longer than that are never closed here.
            var entries = dataService.GetData(CoreEvent9.TransferAssessment, now.UtcDateTime - UnitsUtility.days(10), null, Log9Kind.Information, null, 0, null, null, false);
            // Groups continuous start entries by log group; the first entry's date stands for the
            // day of that session.
            foreach (var sessionEntries in entries.OfType(CoreEvent9.TransferAssessmentStartBackupContinuous).GroupBy(e => e.Group))
            {
                var day = sessionEntries.First().Time.GetDate();
                var sessionGroup = sessionEntries.Key;
                // Today's group is still in use and is skipped, as are start entries without a
                // group.
                if (sessionGroup == null || day >= now.GetDate())
                    continue;
                // A legacy end entry also counts as an ending; otherwise an end entry is written
                // at midnight following the session's day.
                if (!entries.OfType(CoreEvent9.TransferAssessmentEndBackupCycleFinished, CoreEvent9.TransferAssessmentLegacyEnd).Any(e => e.Group == sessionGroup))
                    CoreEvent9.TransferAssessmentEndBackupCycleFinished.GetLog9Entry().WithTime(day + UnitsUtility.days(1)).WithGroup(sessionGroup).Write();
                // Unlike CloseContinuousSession, the presence check here uses the entries already
                // fetched rather than a new server query.
                if (!entries.OfType(CoreEvent9.TransferAssessmentMetrics).Any(e => e.Group == sessionGroup))
                    WriteContinuousSessionMetrics(dataService, sessionGroup, day);
            }
            // Flushed once after the loop, so all entries written for all groups go out together.
            Log9.Flush();
        }
        catch (Exception ex)
        {
            // Errors are only logged; the caller never sees an exception from this check.
            Log9.WriteError($"Error while checking for unended sessions: {ex}");
        }
    }

    /// <summary>
    /// Metrics are written before the end entry; each write happens only if the server has no such
    /// entry for the group yet.
    /// </summary>
    private static void CloseContinuousSession(IDataPrilanixApi9 dataService, Log9Group group, DateTimeOffset time)
    {
        WriteMissingMetrics(dataService, group, time);
        WriteMissingCycleEnd(dataService, group, time);
    }

    /// <summary>
    /// Queries the server for an existing metrics entry in the group, so a repeated call does not
    /// write metrics twice.
    /// </summary>
    private static void WriteMissingMetrics(IDataPrilanixApi9 dataService, Log9Group group, DateTimeOffset time)
    {
        var metricsEntries = dataService.GetData(CoreEvent9.TransferAssessmentMetrics, null, null, Log9Kind.Information, group, 0, null, null, false);
        if (metricsEntries.Length > 0)
            return;
        // Falls through to writing fresh metrics only when that query returned nothing.
        WriteContinuousSessionMetrics(dataService, group, time);
    }

    /// <summary>
    /// The zero-valued metrics are added to the computed metrics before writing, so the logged
    /// totals start from an explicit zero for every counter.
    /// </summary>
    private static void WriteContinuousSessionMetrics(IDataPrilanixApi9 dataService, Log9Group group, DateTimeOffset time)
    {
        var emptyCounts = ImmutableDictionary<Event9Transfer, long>.Empty;
        var emptyMetrics = TransferSessionMetrics.Create(0L, ImmutableDictionary<Event9Transfer, long>.Empty, 0L, 0L, ImmutableDictionary<Event9Archive, long>.Empty, 0L,
            emptyCounts, emptyCounts, 0, 0, null, null, null, null, null);
        // Reads the group's Details entries through the paged query, passing 10000 as one of its
        // arguments, and the metrics are derived from those entries alone.
        var entries = dataService.GetPagedData(null, null, null, Log9Kind.Details, group, 0, null, null, false, 10000, null, false);
        // The written entry is dated one day after the given time, matching the end entry that
        // WriteMissingCycleEnd writes.
        var metrics = TransferSessionMetrics.FromContinuousSessionEntries([.. entries]);
        (emptyMetrics + metrics).ToLog9Entry(CoreEvent9.TransferAssessmentMetricsBackup.GetLog9Entry()).WithTime(time + UnitsUtility.days(1)).WithGroup(group).Write();
    }

    /// <summary>
    /// Queries the server for an existing end entry in the group and writes one dated a day after
    /// the given time only when none exists.
    /// </summary>
    private static void WriteMissingCycleEnd(IDataPrilanixApi9 dataService, Log9Group group, DateTimeOffset time)
    {
        var endEntries = dataService.GetData(CoreEvent9.TransferAssessmentEndBackupCycleFinished, null, null, Log9Kind.Information, group, 0, null, null, false);
        // Only the end-of-cycle event is checked here, not the legacy end event that
        // CheckUnendedContinuousSessions also accepts.
        if (endEntries.Length == 0)
            CoreEvent9.TransferAssessmentEndBackupCycleFinished.GetLog9Entry().WithTime(time + UnitsUtility.days(1)).WithGroup(group).Write();
    }

    /// <summary>
    /// Backup information
    /// </summary>
    public ImmutableArray<TransferSessionInformation> Informations => GetInformations(false);

    /// <summary>
    /// Backup information, including terminated sessions
    /// </summary>
    public ImmutableArray<TransferSessionInformation> AllInformations => GetInformations(true);

    /// <summary>
    /// Gets the queued backup sessions
    /// </summary>
    private ImmutableArray<BackupSession> GetQueuedContexts()
    {
        // Returns a snapshot taken under the lock, so callers can enumerate it while the engine
        // changes the queue; sessions that are not backup sessions are left out.
        lock (queueMonitor)
            return [.. threadContextsQueue.OfType<BackupSession>()];
    }

    /// <summary>
    /// Gets the running sessions
    /// </summary>
    private ImmutableArray<TransferSession> GetRunningContexts()
    {
        // Snapshot of the running map taken under the lock; it can be stale as soon as the lock is
        // released.
        lock (queueMonitor)
            return [.. running.Values];
    }

    /// <summary>
    /// Gets a value indicating whether sessions are active.
    /// </summary>
    public bool HasActivity
    {
        // Reads runnersCount without the lock; a pulled session raises the count while it is still
        // in the queue, so it is never missing from both checks.
        get
        {
            // A lease lives from the moment a session is pulled until its backup or forwarder
            // returns, covering the gap before it registers as running.
            if (runnersCount > 0)
                return true;
            // Counts queued and running sessions whose status is not End.
            return Informations.Length > 0;
        }
    }

    /// <summary>
    /// Checks for running state
    /// </summary>
    private void RunningCheck()
    {
        // Uses the provider's own account configuration, not the accounts of the running sessions,
        // to open the client for this check.
        using var client = PrilanixApi9Client.Create(CoreAccountConfiguration.CoreAccount, CoreAccountConfiguration.CoreAccountServerNodes, PrilanixClientParameters);
        var dataService = client.GetService<IDataPrilanixApi9>();
        var runningContexts = GetRunningContexts();
        foreach (var c in runningContexts)
            c.ConfigurePrilanixApi(dataService);
        // Running sessions get their keep-alive through ConfigurePrilanixApi. The idle event is sent
        // only when nothing runs and the flag is set.
        if (runningContexts.Length == 0 && SendIdleKeepAlive)
            dataService.WriteData([CoreEvent9.ServiceKeepaliveIdle.GetLog9Entry()], null);
    }

    /// <summary>
    /// For interface only
    /// </summary>
    public void LightDispose(bool disposing)
    {
        // Stops both periodic fibers before interrupting the engine, so no timer callback starts
        // new work during shutdown.
        wake.Dispose();
        keepAlive.Dispose();
        engineFiber?.Interrupt();
        // Cleared so StartEngineRunningIfNotStarted would create a fresh engine fiber if sessions
        // are enqueued after disposal.
        engineFiber = null;
    }

    /// <summary>
    /// Disposes this instance.
    /// </summary>
    public void Dispose() => global::GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);

    /// <summary>
    /// Queue a backup using its full description
    /// </summary>
    public string[] QueueBackups(CoreAccount coreAccount, ServerNodes serverNodes, IEntryConfiguration entryConfiguration, SelectionSetsSequence selectionSetsSequence, TransferSessionEndEmail transferSessionEndEmail, PrilanixClientParameters parameters = null,
        BackupTargetsLegacy backupTargets = BackupTargetsLegacy.Online, TimeSpan? randomDelay = default, EntryPath physicalBackupPath = default, string physicalBackupVolume = default, DateTimeOffset? scheduleStart = default, DateTimeOffset? end = default,
        bool useSnapshot = true, int? callerPid = default, ICredentialsSet credentialsSet = default, bool unmountVolume = default, bool relockVolume = default,
        int? maximumThreadsCount = default, bool parallelize = true, bool muteSelectionNodeNotFound = false, int? bandwidthLimit = default,
        IDictionary<string, ConfigurationSelectionSetCommand> startScripts = default, IDictionary<string, ConfigurationSelectionSetCommand> endScripts = default, IDictionary<string, ConfigurationSelectionSetCommand> fileErrorScripts = default, DateTimeOffset? nextSchedule = default, bool shutdown = default,
        bool? ignoreSecurity = true, IReadOnlyCollection<ConfigurationStackErrorEventArgs> configurationErrors = default, IEnumerable<AccountName> sharedLogEncryptionKeyAccountNames = default,
        int queuesCount = 20, int queuesBatchSize = 1000, int cachePreloadDepth = 2)
    {
        // Legacy overload: targets come from the BackupTargetsLegacy flags rather than from target
        // objects.
        Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Queuing backup");
        // The caller process lets CheckCallerProcesses time a running session out once that
        // process exits; with no pid the session has no caller process.
        var processRequester = callerPid.HasValue ? SystemProcess.Find(callerPid.Value) : null;
        // Read gives a counted collection; it must be materialized here because the session lambda
        // below compares each index with its Count.
        var targetDescriptors = QueueTargetsFromBackupTarget(backupTargets, physicalBackupPath, physicalBackupVolume, coreAccount).Read();
        // A schedule start marks the run as continuous; only continuous runs log the next
        // schedule.
        var isContinuousBackup = scheduleStart != null;
        // Applies only when the caller passes null explicitly; security is then ignored only for a
        // physical path on another host.
        ignoreSecurity ??= physicalBackupPath != null && !physicalBackupPath.LocalHost;
        var transferContextsRead = targetDescriptors.Select((a, e) =>
        {
            var session = new BackupSession(coreAccount, serverNodes, a, scheduleStart, entryConfiguration, isContinuousBackup, parameters);
            session.SetEndEmail(transferSessionEndEmail);
            session.SetUseSnapshot(useSnapshot);
            session.SetSelectionSetsSequence(selectionSetsSequence);
            session.SetEndTime(end);
            session.SetRandomDelay(randomDelay);
            session.SetCallerProcess(processRequester);
            session.SetCredentialsSet(credentialsSet);
            session.SetUnmountVolume(unmountVolume);
            session.SetRelockVolume(relockVolume);
            session.SetMaximumThreadsCount(maximumThreadsCount);
            session.SetParallelize(parallelize);
            session.SetBandwidthLimit(bandwidthLimit);
            // Only the last target's session gets post-processing; for LocalCopyAndOnline, index 0
            // is the local copy and index 1, the online target, gets it.
            session.SetPostProcess(e == targetDescriptors.Count - 1);
            session.SetMuteSelectionNodeNotFound(muteSelectionNodeNotFound);
            // Scripts are dropped unless the access control configuration allows running them,
            // whatever the caller asked for.
            session.SetStartScripts(AccessControlConfiguration.CanRunScripts ? startScripts : default);
            session.SetEndScripts(AccessControlConfiguration.CanRunScripts ? endScripts : default);
            session.SetFileErrorScripts(AccessControlConfiguration.CanRunScripts ? fileErrorScripts : default);
            // Shutdown is set on the last session only, and only when the caller asked for it and
            // shutdown is permitted, so the machine goes down after the final target.
            session.SetShutdown(AccessControlConfiguration.CanShutdown && e == targetDescriptors.Count - 1 && shutdown);
            session.SetIgnoreSecurity(ignoreSecurity ?? true);
            session.SharedLogKeyAccountNames = sharedLogEncryptionKeyAccountNames != null ? sharedLogEncryptionKeyAccountNames.Read() : null;
            session.SetQueuesCount(queuesCount);
            session.SetQueueBatchSize(queuesBatchSize);
            session.SetCachePreloadDepth(cachePreloadDepth);
            return session;
        }).Read();
        Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Queuing {transferContextsRead.Count} session(s)");
        // Sessions are queued before the next-schedule entry and error reports are written, so the
        // engine may already be running them.
        EnqueueSessions(transferContextsRead);
        if (isContinuousBackup && nextSchedule != null)
            CoreEvent9.TransferAssessmentNextSchedule.GetLog9Entry(nextSchedule.Value).Write();
        SendSelectionNodeNotFound(transferContextsRead, configurationErrors);
        // Ids are returned in target order, matching the order the sessions were queued.
        return transferContextsRead.Select(a => a.GetSessionId()).ToArray();
    }

    /// <summary>
    /// Queues the backups.
    /// </summary>
    /// <returns></returns>
    public ImmutableArray<string> QueueBackups(IReadOnlyCollection<Backup9.BackupTargets.BackupTarget> targets,
        CoreAccount coreAccount, ServerNodes serverNodes, IEntryConfiguration entryConfiguration, SelectionSetsSequence selectionSetsSequence, TransferSessionEndEmail transferSessionEndEmail, PrilanixClientParameters parameters = default, DateTimeOffset? scheduleStart = default, DateTimeOffset? end = default,
        int? callerPid = default, ICredentialsSet credentialsSet = default,
        int? maximumThreadsCount = default, bool parallelize = true, bool muteSelectionNodeNotFound = false,
        IDictionary<string, ConfigurationSelectionSetCommand> startScripts = default, IDictionary<string, ConfigurationSelectionSetCommand> endScripts = default, IDictionary<string, ConfigurationSelectionSetCommand> fileErrorScripts = default, DateTimeOffset? nextSchedule = default, bool shutdown = default,
        IReadOnlyCollection<ConfigurationStackErrorEventArgs> configurationErrors = default, IEnumerable<AccountName> sharedLogEncryptionKeyAccountNames = default, bool useSnapshot = true, bool integrationBackup = default,
        int queuesCount = 20, int queuesBatchSize = 1000, int cachePreloadDepth = 2)
    {
        // This overload builds each session from a target object, which supplies the storage
        // descriptor and the target unit and can reconfigure the session.
        Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Queuing backup");
        SystemProcess processRequester = callerPid.HasValue ? SystemProcess.Find(callerPid.Value) : null;
        bool isContinuousBackup = scheduleStart != null;
        // Materialized once and shared by every session created below.
        IReadOnlyCollection<AccountName> accountNames = sharedLogEncryptionKeyAccountNames != null ? sharedLogEncryptionKeyAccountNames.Read() : null;
        var targetDescriptors = targets.Select((a, e) =>
        {
            // The storage descriptor comes from the target and depends on whether this is an
            // integration backup.
            var session = new BackupSession(coreAccount, serverNodes, a.GetStorageDescriptor(integrationBackup, coreAccount.AccountName), scheduleStart, entryConfiguration, isContinuousBackup, parameters);
            session.SetUseSnapshot(useSnapshot);
            // Unlike the legacy overload, security is always ignored here.
            session.SetIgnoreSecurity(true);
            session.SetEndEmail(transferSessionEndEmail);
            session.SetSelectionSetsSequence(selectionSetsSequence);
            session.SetTarget(a.TargetUnit);
            session.SetEndTime(end);
            session.SetCallerProcess(processRequester);
            session.SetCredentialsSet(credentialsSet);
            session.SetMaximumThreadsCount(maximumThreadsCount);
            session.SetParallelize(parallelize);
            // As in the legacy overload, only the last target's session gets post-processing and
            // the possible shutdown.
            session.SetPostProcess(e == targets.Count - 1);
            session.SetMuteSelectionNodeNotFound(muteSelectionNodeNotFound);
            session.SetStartScripts(AccessControlConfiguration.CanRunScripts ? startScripts : default);
            session.SetEndScripts(AccessControlConfiguration.CanRunScripts ? endScripts : default);
            session.SetFileErrorScripts(AccessControlConfiguration.CanRunScripts ? fileErrorScripts : default);
            session.SetShutdown(AccessControlConfiguration.CanShutdown && e == targets.Count - 1 && shutdown);
            session.SharedLogKeyAccountNames = accountNames;
            session.SetQueuesCount(queuesCount);
            session.SetQueueBatchSize(queuesBatchSize);
            session.SetCachePreloadDepth(cachePreloadDepth);
            // The target may return a different session object, and that object is the one queued
            // and reported.
            var configuredSession = a.ConfigureSession(session, integrationBackup, coreAccount.AccountName);
            // For an unscheduled run, the random start delay is removed from a clone of the
            // configured session; only continuous runs keep a delay.
            if (!isContinuousBackup)
            {
                var clone = configuredSession.Clone();
                clone.SetRandomDelay(null);
                configuredSession = clone;
            }
            return configuredSession;
        }).Read();
        Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Queuing {targetDescriptors.Count} session(s)");
        EnqueueSessions(targetDescriptors);
        if (isContinuousBackup && nextSchedule != null)
            CoreEvent9.TransferAssessmentNextSchedule.GetLog9Entry(nextSchedule.Value).Write();
        SendSelectionNodeNotFound(targetDescriptors, configurationErrors);
        return targetDescriptors.Select(c => c.GetSessionId()).ToImmutableArray();
    }

    /// <summary>
    /// Warns user that some selection node could not be found
    /// </summary>
    /// <param name="targetID"></param>
    /// <param name="selectionSetsSequence"></param>
    /// <param name="transferSessionType"></param>
    public void SendTargetNotFound(string targetID, [CanBeNull] SelectionSetsSequence selectionSetsSequence, TransferSessionType transferSessionType)
        => backupEngine.SendTargetNotFound(targetID, selectionSetsSequence, transferSessionType);

    /// <summary>
    /// Sends the selection node not found.
    /// </summary>
    private static void SendSelectionNodeNotFound(IReadOnlyCollection<BackupSession> backupContexts, IReadOnlyCollection<ConfigurationStackErrorEventArgs> errors)
    {
        // Only convert errors are reported; every other error type is skipped.
        if (errors == null || errors.Count <= 0) return;
        foreach (var b in backupContexts)
        {
            // Each session gets its own copy of the error entries, written inside that session's
            // log group.
            using (Log9Group.Scope(b.GetSessionId()))
            {
                // The literal values are joined with newlines into a single logged value.
                foreach (var e in errors)
                    if (e is ConfigurationStackConvertErrorEventArgs c)
                        CoreEvent9.TransferAssessmentConfigurationErrorParse.GetLog9Entry()
                            .WithValue("literal", (AnyValue)(RawValue)string.Join(Environment.NewLine, c.LiteralValues))
                            .WithValue("target-type", (AnyValue)(RawValue)c.TargetType.Name)
                            .Write();
            }
        }
    }

    /// <summary>
    /// Queues a task for restore.
    /// </summary>
    /// <param name="coreAccount"></param>
    /// <param name="serverNodes"></param>
    /// <param name="entryConfiguration"></param>
    /// <param name="transferSessionEndEmail"></param>
    /// <param name="useSnapshot"></param>
    /// <param name="ignoreSecurity"></param>
    /// <param name="isAgent"></param>
    /// <param name="registerCurrentHost"></param>
    /// <param name="prilanixClientParameters"></param>
    /// <param name="physicalRestorePath"></param>
    /// <param name="version"></param>
    /// <param name="customRestoreLocation"></param>
    /// <param name="credentialsSet"></param>
    /// <param name="startScript"></param>
    /// <param name="endScript"></param>
    /// <param name="minimumVersion"></param>
    /// <param name="restoreDeleted"></param>
    /// <param name="sharedLogEncryptionKeyAccountNames"></param>
    public string QueueRestore(CoreAccount coreAccount, ServerNodes serverNodes, IEntryConfiguration entryConfiguration, TransferSessionEndEmail transferSessionEndEmail,
        bool useSnapshot, bool ignoreSecurity, bool isAgent, bool registerCurrentHost,
        PrilanixClientParameters prilanixClientParameters = null, EntryPath physicalRestorePath = default,
        DateTime? version = default, EntryPath customRestoreLocation = default, ICredentialsSet credentialsSet = default,
        ConfigurationCommand startScript = default, ConfigurationCommand endScript = default, DateTime? minimumVersion = default, bool restoreDeleted = default, IEnumerable<AccountName> sharedLogEncryptionKeyAccountNames = default)
    {
        // Restores skip the queue and the engine fiber; the session is built here and passed
        // straight to StartContext.
        Log9.WriteDebug("Queuing restore");
        // The session type depends only on isAgent; the storage descriptor comes from the physical
        // restore path, which may be default.
        var threadContext = new RestoreSession(coreAccount, serverNodes,
            isAgent ? TransferSessionType.AgentRestore : TransferSessionType.ConsoleRestore, null, entryConfiguration, StorageDescriptor9.From(physicalRestorePath), prilanixClientParameters)
        {
            SharedLogKeyAccountNames = sharedLogEncryptionKeyAccountNames != null? sharedLogEncryptionKeyAccountNames.Read(): default,
        };
        {
            threadContext.SetUseSnapshot(useSnapshot);
            threadContext.SetCustomRestoreLocation(customRestoreLocation);
            threadContext.SetVersion(version);
            threadContext.SetIgnoreSecurity(ignoreSecurity);
            threadContext.SetRegisterCurrentHost(registerCurrentHost);
            threadContext.SetEndEmail(transferSessionEndEmail);
            threadContext.SetCredentialsSet(credentialsSet);
            threadContext.SetStartScript(startScript);
            threadContext.SetEndScript(endScript);
            threadContext.SetMinimumVersion(minimumVersion);
            threadContext.SetRestoreDeleted(restoreDeleted);
        }
        // The id returned is the one this session was created with, whatever StartContext does.
        StartContext(threadContext);
        return threadContext.GetSessionId();
    }

    /// <summary>
    /// Starts the context.
    /// </summary>
    /// <param name="threadContext">The restore session.</param>
    [Fork]
    private void StartContext(RestoreSession threadContext)
    {
        // The finally block flushes the log even when the restore or the notification throws.
        try
        {
            // Registers the restore in the running map, so a backup pulled meanwhile sees it as
            // another running session and refuses to start; the returned locks are not checked.
            using (GetRunningLock(threadContext, out _))
            {
                // The engine's result level decides whether the end email is sent.
                var level = backupEngine.Restore(threadContext, BrandingConfiguration, PresentationConfiguration);
                Log9.WriteDebug("Restore ended");
                NotifyUser(threadContext, level, PresentationConfiguration, BrandingConfiguration);
            }
        }
        finally
        {
            Log9.Flush();
        }
    }

    /// <summary>
    /// Transactions the information.
    /// </summary>
    /// <returns>a <see cref="TransferSessionInformation" /> instance</returns>
    private ImmutableArray<TransferSessionInformation> GetInformations(bool includeTerminated)
    {
        // Queued sessions come first, then running ones; each session's information is cast and
        // copied through TransferSessionInformation.From.
        var informations = Enumerable.Concat<TransferSession>(GetQueuedContexts(), GetRunningContexts())
            .Select(r => TransferSessionInformation.From((TransferSessionInformation)r.GetTransferContext()));
        // Ended sessions are treated as terminated and are hidden unless
        // includeTerminated is set.
        if (!includeTerminated)
            informations = informations.Where(t => t.Status != TransferSessionStatus.End);
        // Materialized so callers get a fixed array rather than a lazy query over snapshots.
        return [.. informations];
    }

    /// <summary>
    /// Adds sessions to the queue
    /// </summary>
    /// <param name="sessions"></param>
    internal void EnqueueSessions(IEnumerable<TransferSession> sessions)
    {
        // Started before adding, so the engine exists before the pulse below is set.
        StartEngineRunningIfNotStarted();
        // Adds under the lock, in the order given, because the engine fiber removes from the same
        // list.
        lock (queueMonitor)
            sessions.ForEach(threadContextsQueue.Add);
        // hey! someone's waiting!
        pulse.Set();
    }

    /// <summary>
    /// Locks the queue, and registers the engine run context
    /// </summary>
    /// <returns></returns>
    private IDisposable GetRunningLock(TransferSession run, out ImmutableArray<GalrozaOne.Server.Objects.Lock> locks)
    {
        // Acquiring the session's lock and adding it to the running map happen in one critical
        // section, so no reader sees only one of the two.
        IDisposable sessionLock;
        lock (queueMonitor)
        {
            // The default lock can be null; the release below uses a null check for that reason.
            sessionLock = run.AcquireDefaultLock(out locks);
            running[run.GetSessionId()] = run;
        }

        // Disposing the returned object removes the session from the running map and releases its
        // lock, again under queueMonitor.
        return Disposable.Create(r =>
        {
            // Run under the same lock as registration, so removal and release are seen together.
            lock (queueMonitor)
            {
                // Removal is by id, so disposing twice just finds nothing to remove the second
                // time.
                running.Remove(r.GetSessionId());
                sessionLock?.Dispose();
            }
        }, run);
    }

    /// <summary>
    /// Pulls the engine context.
    /// </summary>
    /// <returns></returns>
    private TransferSession PullEngineContext(Predicate<TransferSession> predicate, Action onFoundAndLocked, params Type[] types)
    {
        // The whole search, the callback and the removal run under queueMonitor, so two pullers
        // cannot take the same session.
        lock (queueMonitor)
        {
            // A null type list or null predicate matches every session; IndexOf returns a nullable
            // index.
            var index = threadContextsQueue.IndexOf(threadContext => (types == null || types.Any(t => t.IsInstanceOfType(threadContext))) && (predicate == null || predicate(threadContext)));
            if (index == null) return null;
            var c = threadContextsQueue[index.Value];
            // Invoked before removal, while the session is still queued, so a lease created here
            // is counted before the session leaves the queue.
            onFoundAndLocked?.Invoke();

            threadContextsQueue.RemoveAt(index.Value);
            return c;

        }
    }

    /// <summary>
    /// Pulls the engine context.
    /// </summary>
    /// <returns></returns>
    private TransferSession PullEngineContext(out ActiveSessionLease locker)
    {
        // The lease is created only when a session is found; when the queue is empty the out value
        // is null.
        ActiveSessionLease l = null;
        var c = PullEngineContext(null, () => l = new ActiveSessionLease(this), null);
        locker = l;
        return c;
    }

    /// <summary>
    /// Pulls the engine context
    /// </summary>
    /// <returns></returns>
    private TransferSession GetEngineContext(string id)
    {
        // The lock is reentrant, so the nested lock in PullEngineContext does not block.
        lock (queueMonitor)
        {
            // A running session is returned and stays registered.
            if (running.TryGetValue(id, out var c)) return c;
            // A queued session is removed from the queue here, so Abort on a queued session also
            // stops it from ever running.
            return PullEngineContext(a => a.GetSessionId() == id, null, null);
        }
    }

    /// <summary>
    /// Ensures the engine is running
    /// </summary>
    private void StartEngineRunningIfNotStarted()
    {
        // The check and assignment are not under queueMonitor.
        engineFiber ??= Fiber.Start("Backup9 runner", Engine, null, ThreadPriority.Normal);
    }

    /// <summary>
    /// Runs for the life of the fiber: each wake drains the queue one session at a time on this
    /// single fiber, so backups run one after another.
    /// </summary>
    private void Engine()
    {
        // The empty catch below keeps the loop alive after any exception; the session being
        // handled is lost and the next wake continues with the rest.
        while (true)
        {
            try
            {
                // pulse every 5 minutes in case someone is waiting for us
                pulse.WaitOne(UnitsUtility.mn(5));
                // Stops draining when the queue is empty or a non-backup session without a
                // forwarder is pulled; the latter is already out of the queue and is dropped.
                for (; ; )
                {
                    var context = PullEngineContext(out var locker);
                    if (context == null)
                        break;
                    // A registered forwarder takes the session instead of the backup engine, and
                    // the lease is released when the forwarder returns.
                    if (backupTransferForwarders.TryGetValue(context.GetType(), out var backupTransferForwarder))
                        using (locker)
                            backupTransferForwarder(context);
                    else
                    {
                        if (context is not BackupSession sessionContext)
                            break;
                        Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Pulled backup session {sessionContext.GetSessionId()} (targeting {sessionContext.GetStorageDescriptor()})");
                        // Disposing the lease after ExecuteBackupSession returns lowers runnersCount.
                        // For non-backup sessions the lease is never disposed here, so the
                        // count stays raised.
                        using (locker)
                            ExecuteBackupSession(sessionContext);
                    }
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Backups up.
    /// </summary>
    /// <param name="threadContext">The backup session.</param>
    // ReSharper disable once FunctionComplexityOverflow
    [SuppressMessage("ReSharper", "FunctionComplexityOverflow")]
    private void ExecuteBackupSession(BackupSession threadContext)
    {
        // Checked before the try block, so a session already ended skips notification, shutdown
        // and the idle keep-alive.
        if (BackupControllerExtensions.HasSessionEnded(threadContext))
            return;
        // Every entry written during this backup, including failures and quota, goes into the
        // session's own log group.
        using (Log9Group.Scope(threadContext.GetSessionId()))
        {
            // Early returns below that do not change this keep Information, which is the level the
            // end email is judged by.
            var level = Log9Level.Information;
            using PrilanixApi9Client server = PrilanixApi9Client.Create(threadContext.GetCoreAccount(), threadContext.GetServerNodes(), threadContext.GetPrilanixClientParameters());
            try
            {
                Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Random sleep");
                // The delay is a random span between zero and the configured maximum, so scheduled
                // machines do not all start at once.
                var randomDelay = threadContext.GetRandomDelay();
                if (randomDelay.HasValue)
                    Fiber.Sleep(RandomGenerator.GenerateTimeSpanMinutes(TimeSpan.Zero, randomDelay.Value));
                // Rechecked because Abort or a caller-process timeout may end the session during
                // the random sleep; the finally block still sends notifications.
                if (BackupControllerExtensions.HasSessionEnded(threadContext))
                {
                    Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Session has ended while sleeping");
                    return;
                }
                Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Getting status");
                // Status of the session's own account; a missing status is treated as enabled.
                var accountStatus = ServiceProviderUtility.AsService<IAdministrationPrilanixApi9>(server)
                    .GetStatus(RequestedAccountRelation.Self).SingleOrDefault();
                // A disabled account logs a no-backup entry and returns without running; the level
                // stays Information.
                if (accountStatus?.IsDisabled == true)
                {
                    Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Disabled, exiting");
                    var requestIPAddress = ServiceProviderUtility.AsService<ISecurityPrilanixApi9>(server).GetClientIPAddress();
                    backupEngine.LogNoBackup(threadContext.GetStorageDescriptor(), threadContext.GetSelectionSetsSequence(), threadContext.GetTransferContext(), requestIPAddress, CoreEvent9.TransferAssessmentEndBackupFailureDisabled);
                    Log9.WriteDebug("Backup ended");
                    return;
                }
                Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Enabled for backup");
                // The current session is not registered yet, so any entry here is another backup
                // or a restore, and this backup is refused.
                var runningContextsRead = GetRunningContexts();
                if (runningContextsRead.Length > 0)
                {
                    Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Other sessions running: {string.Join(" ", runningContextsRead.Select(c => c.GetSessionId()))}");
                    var requestIPAddress = ServiceProviderUtility.AsService<ISecurityPrilanixApi9>(server).GetClientIPAddress();
                    backupEngine.LogNoBackup(threadContext.GetStorageDescriptor(), threadContext.GetSelectionSetsSequence(), threadContext.GetTransferContext(), requestIPAddress, CoreEvent9.TransferAssessmentEndBackupFailureOtherBackup);
                    level = Log9Level.Critical;
                    return;
                }
                Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Running session");
                // From here the session is in the running map until the using block ends, so Abort
                // and the caller-process check can reach it.
                using (GetRunningLock(threadContext, out var locks))
                {
                    // An integration lock makes this backup log a locked failure and return; the
                    // using block still releases the lock and unregisters the session.
                    if (locks.Any(l => l.Origin == LockOrigin.Integration))
                    {
                        backupEngine.LogNoBackup(threadContext.GetStorageDescriptor(), threadContext.GetSelectionSetsSequence(), threadContext.GetTransferContext(), null, CoreEvent9.TransferAssessmentEndBackupFailureLockedIntegration);
                        level = Log9Level.Critical;
                        return;
                    }

                    // The quota entry is written only when an allowed space is configured.
                    var allowedSpace = AccountConfiguration.AllowedSpace;
                    if (allowedSpace is not null)
                        CoreEvent9.QuotaAllowed.GetLog9Entry(allowedSpace).Write();
                    // The engine returns the level that drives the end email; integrity checking
                    // is set to none for this run.
                    level = backupEngine.Backup(threadContext, new EntryChangeCriteria(IntegrityCheckLevel.None, null), BrandingConfiguration, PresentationConfiguration);
                    Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Debug, $"Backup has exited");
                }
                Log9.WriteDebug("Backup ended");
            }
            catch (Exception ex)
            {
                // Any failure above, including the status call, is logged as a server connection
                // failure with Critical level.
                var requestIPAddress = ServiceProviderUtility.AsService<ISecurityPrilanixApi9>(server).GetClientIPAddress();
                backupEngine.LogNoBackup(threadContext.GetStorageDescriptor(), threadContext.GetSelectionSetsSequence(), threadContext.GetTransferContext(), requestIPAddress, CoreEvent9.TransferAssessmentEndBackupFailureConnectionServer);
                Log9Utility.WriteFormat(Event9.LogRootPersistent, Log9Level.Error, $"Error while trying to start backup: {ex}");
                level = Log9Level.Critical;
            }
            finally
            {
                // Flushed before notifying so the session's entries reach the server before the
                // report email is requested.
                Log9.Flush();
                // The session has already left the running map here, so an idle keep-alive is
                // written when no other session is running.
                if (GetRunningContexts().Length == 0)
                    CoreEvent9.ServiceKeepaliveIdle.GetLog9Entry().Write();
                NotifyUser(threadContext, level, PresentationConfiguration, BrandingConfiguration);
                NotifyUserOfAccountSupervision(threadContext, server);
                Log9.Flush();
                // Runs even after the early returns inside the try block; the system is asked to
                // shut down after sixty seconds.
                if (threadContext.GetShutdown())
                    PlatformProvider.GetImplementation<ISystemProvider>().Shutdown(UnitsUtility.s(60), BrandingConfiguration.ProductName);
            }
        }
    }

    /// <summary>
    /// Notifies user of supervision events
    /// </summary>
    /// <param name="transferContext"></param>
    /// <param name="client"></param>
    private static void NotifyUserOfAccountSupervision(BackupSession transferContext, PrilanixApi9Client client)
    {
        // The log group comes from the session information ID, so only supervision events tied to
        // this session are fetched.
        var log9Group = new Log9Group(((TransferSessionInformation)transferContext.GetTransferContext())?.ID);
        var accountEvents = ServiceProviderUtility.AsService<ISupervisionPrilanixApi9>(client).GetEvents(RequestedAccountRelation.Self, null, log9Group);
        // Each event goes to the platform system logger, prefixed with its literal id or, when
        // that is missing, its type.
        foreach (var accountEvent in accountEvents)
            foreach (var supervisionEvent in accountEvent.Events)
                PlatformProvider.GetImplementation<GalrozaOne.Log.ISystemLogger>().Write((supervisionEvent.EventID?.LiteralID ?? supervisionEvent.Type.ToString()) + " : " + supervisionEvent.GetDescription(true), supervisionEvent.Severity);
    }

    /// <summary>
    /// Forwards backup transfer contexts
    /// </summary>
    /// <param name="forwarder"></param>
    /// <param name="handledType"></param>
    internal void RegisterHandler(Action<TransferSession> forwarder, Type handledType)
    {
        // Replaces any forwarder already registered for the same type.
        backupTransferForwarders[handledType] = forwarder;
    }

    /// <summary>
    /// Unlinks backup transfer context forwarding
    /// </summary>
    /// <param name="handledType"></param>
    internal void UnregisterHandler(Type handledType)
        => backupTransferForwarders.Remove(handledType);

    /// <summary>
    /// Notifies the user.
    /// </summary>
    /// <param name="runContext">The run context.</param>
    /// <param name="level"></param>
    /// <param name="presentationConfiguration"></param>
    /// <param name="brandingConfiguration"></param>
    private static void NotifyUser(TransferSession runContext, Log9Level level, PresentationConfiguration presentationConfiguration, BrandingConfiguration brandingConfiguration)
    {
        // The end email is optional; without one, or when its rule rejects this level, nothing is
        // sent.
        var restoreEmail = runContext.GetEndEmail();
        if (restoreEmail == null || !restoreEmail.ShouldSend(level)) return;
        // Failures while sending are logged and swallowed, so they do not stop the caller's
        // remaining cleanup such as shutdown.
        try
        {
            Log9.WriteDebug("Sending email");
            // Flushed so the report built from the server log includes entries written so far.
            Log9.Flush();
            // Picks one of four report kinds from two choices: restore or transfer, and attached
            // detailed report or default report.
            var detailedReport = ((TransferSessionInformation)runContext.GetTransferContext()).IsRestore
                ? restoreEmail.AttachDetailedReport
                    ? SessionReportKind.AttachmentRestoreReport
                    : SessionReportKind.DefaultRestoreReport
                : restoreEmail.AttachDetailedReport
                    ? SessionReportKind.AttachmentTransferReport
                    : SessionReportKind.DefaultTransferReport;
            // Uses the session's own account and server nodes, not the provider's configuration.
            using var client = PrilanixApi9Client.Create(runContext.GetCoreAccount(), runContext.GetServerNodes(), runContext.GetPrilanixClientParameters());
            global::GalrozaOne.Backup.Core.Report.Report9.SendEmail(runContext.GetCoreAccount().AccountName, client,
                presentationConfiguration, brandingConfiguration,
                restoreEmail.Targets, detailedReport, presentationConfiguration.CultureInfo,
                runContext.GetReportReference(), restoreEmail.AttachmentsPassword);
            Log9.WriteDebug($"Email sent to {string.Join(" ", restoreEmail.Targets)}");
        }
        catch (Exception ex)
        {
            Log9.WriteError($"Error while sending report: {ex}");
        }
    }

    /// <summary>
    /// Aborts the session.
    /// </summary>
    /// <param name="id"></param>
    /// <param name="reason"></param>
    public bool Abort(string id, BackupControllerState reason)
    {
        // Finds the session among running ones first, then among queued ones, removing a queued
        // one from the queue.
        var c = GetEngineContext(id);
        // Returns false only when the id is neither running nor queued.
        if (c == null)
            return false;
        // The engine stops because of this state; for a queued session that was removed, no engine
        // run happens at all.
        c.SetControllerState(reason);
        return true;
    }

    /// <summary>
    /// Times out running sessions whose caller process has exited
    /// </summary>
    private void CheckCallerProcesses()
    {
        // Only running sessions are checked; queued sessions keep waiting even if their caller has
        // exited.
        foreach (var session in GetRunningContexts())
        {
            var callerProcess = session.GetCallerProcess();
            // A session whose controller state is already set keeps it, so a user abort is not
            // replaced by a timeout.
            if (callerProcess != null && callerProcess.HasExited && session.ControllerState == default)
                session.SetControllerState(BackupControllerState.ScheduleTimeout);
        }
    }

    /// <summary>
    /// Maps each legacy target value to descriptors in run order; the combined values differ only
    /// in whether the local copy or the online target runs first, and any other value throws before
    /// anything is queued.
    /// </summary>
    private static IEnumerable<StorageDescriptor9> QueueTargetsFromBackupTarget(BackupTargetsLegacy targets, EntryPath physicalBackupPath, string physicalBackupVolume, CoreAccount coreAccount)
        => targets switch
        {
            BackupTargetsLegacy.FirstDiskBackup => [StorageDescriptor9.ForDiskFirstBackup(physicalBackupPath, coreAccount.AccountName.UserName)],
            BackupTargetsLegacy.Online => [StorageDescriptor9.Online()],
            BackupTargetsLegacy.LocalCopy => [StorageDescriptor9.FromVolume(physicalBackupVolume, physicalBackupPath)],
            BackupTargetsLegacy.LocalCopyAndOnline => [StorageDescriptor9.FromVolume(physicalBackupVolume, physicalBackupPath), StorageDescriptor9.Online()],
            BackupTargetsLegacy.OnlineAndLocalCopy => [StorageDescriptor9.Online(), StorageDescriptor9.FromVolume(physicalBackupVolume, physicalBackupPath)],
            _ => throw new ArgumentOutOfRangeException(nameof(targets), targets, null)
        };

    /// <summary>
    /// Counts an active runner while alive
    /// </summary>
    [LightDispose]
    private sealed class ActiveSessionLease : IAutoDisposable, IDisposable
    {
        /// <summary>
        /// The provider whose runnersCount this lease raises for as long as it lives.
        /// </summary>
        private readonly TransferSessionsProvider provider;

        /// <summary>
        /// Created inside the queue lock by PullEngineContext, so the count rises before the
        /// session leaves the queue.
        /// </summary>
        public ActiveSessionLease(TransferSessionsProvider provider)
        {
            this.provider = provider;
            // Interlocked because HasActivity reads the count from other threads without the lock.
            Interlocked.Increment(ref this.provider.runnersCount);
        }

        void IAutoDisposable.LightDispose(bool disposing)
        {
            // Undoes the constructor's increment; a lease that is never disposed leaves the count
            // raised.
            Interlocked.Decrement(ref provider.runnersCount);
        }

        /// <summary>
        /// Disposal goes through the aspect surrogate rather than calling LightDispose directly.
        /// </summary>
        public void Dispose() => global::GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);
    }
}
