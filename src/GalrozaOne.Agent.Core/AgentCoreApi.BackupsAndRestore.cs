/*
 * Part of the agent's core API that queues backups and restores and edits the agent configuration.
 * Some public methods pack their arguments into an array and pass AdviceInvoker.Proceed three
 * method handles: the public method, a private instance method with the same parameter types, and
 * a static invoker of (object, object[]) that casts the target and arguments and calls that
 * method. Both backup entry points first reload the configuration, refresh credentials, open the
 * unified file system and migrate SQL settings. They then pass the configuration's limits, scripts
 * and queue settings to TransferSessionsProvider.QueueBackups. Named targets are looked up in a
 * dictionary built once per enumeration, and each name that is not found is reported and skipped.
 */
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Agent.Remoting;
using GalrozaOne.Backup.Api;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Backup9.Session;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Objects.Configuration;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.Core.Remoting.CoreApi;
using GalrozaOne.Core.Scheduler;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Security;
using GalrozaOne.Utility;
using GalrozaOne.Values;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using BackupTarget = GalrozaOne.Core.Backup9.BackupTargets.BackupTarget;

internal sealed partial class AgentCoreApi : CoreApi9, IAgentCoreApi9
{
    /// <summary>
    /// Gets the disk encryption key.
    /// </summary>
    /// <param name="volumeMountPoint">The mount point.</param>
    /// <returns></returns>
    public string GetDiskEncryptionKey(string volumeMountPoint)
    {
        // The array order must match the worker's single string parameter. Each GetMethod lookup
        // must match its name and exact parameter types; if no method matches, GetMethod returns
        // null and reading MethodHandle throws.
        var arguments = new object[] { volumeMountPoint };
        // Proceed returns object, so the result is cast back to the public return type.
        return (string)AdviceInvoker.Proceed(this, arguments,
            typeof(AgentCoreApi).GetMethod(nameof(GetDiskEncryptionKey), new[] { typeof(string) }).MethodHandle,
            typeof(AgentCoreApi).GetMethod(nameof(GetVolumeEncryptionKey), BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(string) }, null).MethodHandle,
            typeof(AgentCoreApi).GetMethod(nameof(InvokeGetDiskEncryptionKey), BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(object), typeof(object[]) }, null).MethodHandle);
    }

    /// <summary>
    /// Determines whether the disk is locked.
    /// </summary>
    /// <param name="volumeMountPoint">The mount point.</param>
    /// <returns>
    ///   <c>true</c> if [is disk locked]; otherwise, <c>false</c>.
    /// </returns>
    public bool IsDiskLocked(string volumeMountPoint)
    {
        // Same three-handle pattern as GetDiskEncryptionKey, here with IsVolumeLocked as the
        // instance method and InvokeIsDiskLocked as the static invoker.
        var arguments = new object[] { volumeMountPoint };
        return (bool)AdviceInvoker.Proceed(this, arguments,
            typeof(AgentCoreApi).GetMethod(nameof(IsDiskLocked), new[] { typeof(string) }).MethodHandle,
            typeof(AgentCoreApi).GetMethod(nameof(IsVolumeLocked), BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(string) }, null).MethodHandle,
            typeof(AgentCoreApi).GetMethod(nameof(InvokeIsDiskLocked), BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(object), typeof(object[]) }, null).MethodHandle);
    }

    /// <inheritdoc />
    bool IAgentCoreApi9.CanLocalReplication()
    {
        // Local replication is allowed unless the remote root exists and has no children. A
        // missing root makes IsRootEmpty return false, so this returns true.
        return !IsRootEmpty();
    }

    /// <summary>
    /// Determines whether the root has no entries.
    /// </summary>
    /// <returns></returns>
    private bool IsRootEmpty()
    {
        try
        {
            // Any() stops at the first child, so a large root is not fully listed. The
            // null-forgiving operator only silences the nullable warning and adds no runtime
            // check.
            return !GetRemoteFileSystem(null)!
                .GetChildren(EntryPath.Absolute(), EntryAccess.Traverse)
                .Any();
        }
        catch (FileSystem9EntryNotFoundException)
        {
            // A root that does not exist counts as not empty.
            return false;
        }
    }

    /// <inheritdoc />
    NetworkStatus IAgentCoreApi9.GetNetworkStatus()
    {
        var networkStatus = new NetworkStatus();
        // Only IsUp or Unknown can be set here. A failed HasInternet check gives Unknown, not a
        // down state.
        networkStatus.InternetConnectionStatus = GetAgentConfiguration().ProxyConfiguration.HasInternet() ? ConnectionStatus.IsUp : ConnectionStatus.Unknown;
        return networkStatus;
    }

    /// <inheritdoc />
    string[] IAgentCoreApi9.StartBackups(
                    string[] selectionSets,
                    bool queueScheduled, bool doNotAnalyze,
                    int? compressionLevel,
                    BackupTargetsLegacy backupTargets,
                    EntryPath targetBaseDirectory,
                    string encryptionKey,
                    int? maximumNumberOfFilesPerVolume,
                    int? schedulerIntervalMinutes,
                    bool doNotComputeHash,
                    bool keepDeletedEntries,
                    bool? doNotComputeDigitalSignature)
    {
        // Reload runs before the credential refresh so that the refresh reads the current values.
        var configuration = GetAgentConfiguration();
        configuration.Reload(false);
        RefreshAgentCredentials(configuration);
        // get file system now, to establish connection if needed
        GetUnifiedFileSystem();
        // Stays null when no interval is given. For example, 90 minutes becomes 01:30:00.
        TimeSpan? schedulerInterval;

        if (schedulerIntervalMinutes == null)
            schedulerInterval = null;
        else
        {
            schedulerInterval = TimeSpan.FromMinutes(schedulerIntervalMinutes.Value);
        }

        // Configuration errors found while building the root node are collected here and forwarded
        // with the queued sessions.
        IEntryConfiguration backupRootEntryConfiguration = configuration.GetRootNode(out var consoleConfigurationErrors);
        var backupAccount = CoreAccount;
        // Turns the requested selection set names into the sequence that QueueBackups consumes.
        var selectionSetsSequence = configuration.GetSelectionSetsSequence(selectionSets);

        // Runs on every queue request, before the sessions are queued with the configuration.
        MigrateSqlConfiguration();

        // A session time is stamped only for scheduled queueing. Manual backups pass null.
        var sessionTime = queueScheduled
            ? (DateTimeOffset?)GalrozaOne.Time.Now.DateTimeOffset
            : null;
        // GetAuthKeyShares is called through the ICoreApi9 view of this object.
        ICoreApi9 backupAgentCoreVersionApi = this;
        // Receives the out value of GetNextSchedule. It is not read afterwards.
        BackupSchedule schedule = default;
        // The next schedule is computed only when queueScheduled is true, starting from the
        // session time's DateTime. Otherwise null is passed.
        return TransferSessionsProvider.QueueBackups(backupAccount, CoreAccountServerNodes, backupRootEntryConfiguration,
            selectionSetsSequence, BuildEndEmail(), PrilanixClientParameters, backupTargets,
            schedulerInterval,
            targetBaseDirectory, encryptionKey, sessionTime, null,
            doNotAnalyze, compressionLevel,
            configuration.GetCredentialsSet(),
            maximumThreadsCount: configuration.MaximumParallelThreads,
            parallelize: configuration.ParallelizeTransfers,
            muteSelectionNodeNotFound: configuration.MuteSelectionNotFound,
            startScripts: configuration.BackupStartCommand,
            endScripts: configuration.BackupEndCommand,
            fileErrorScripts: configuration.BackupFileErrorCommand,
            nextSchedule: queueScheduled
                ? GetBackupScheduleProvider().GetNextSchedule(out schedule, sessionTime?.DateTime)
                : null,
            configurationErrors: consoleConfigurationErrors,
            sharedLogEncryptionKeyAccountNames: backupAgentCoreVersionApi.GetAuthKeyShares(),
            queuesCount: configuration.AnalysisQueues,
            queuesBatchSize: configuration.AnalysisQueuesBatchSize,
            cachePreloadDepth: configuration.CachePreloadDepth);
    }

    /// <summary>
    /// Queues backups for the given targets and selection sets.
    /// </summary>
    /// <param name="backupSelectionSetTargetsUnitNames">The targets the user wants to backup</param>
    /// <param name="backupSelectionSetNames">The selection sets names</param>
    /// <param name="queueScheduled">queue as a Scheduled backup, default false</param>
    /// <param name="doNotAnalyze">if set to <c>true</c>, the analysis is skipped, default true</param>
    /// <param name="compressionLevel">What level of archive compression should be made, might be null</param>
    /// <returns></returns>
    public string[] StartBackupsTargetsSelection(string[] backupSelectionSetTargetsUnitNames, string[] backupSelectionSetNames, bool queueScheduled = false, bool doNotAnalyze = true, int? compressionLevel = default)
    {
        // Argument order matches parameterTypes and the parameter list of QueueBackupTargets.
        var arguments = new object[] { backupSelectionSetTargetsUnitNames, backupSelectionSetNames, queueScheduled, doNotAnalyze, compressionLevel };
        // The same type list serves both the public lookup and the QueueBackupTargets lookup, so
        // both signatures must stay identical.
        var parameterTypes = new[] { typeof(string[]), typeof(string[]), typeof(bool), typeof(bool), typeof(int?) };
        // The invoker is looked up by its (object, object[]) signature, like the other invokers in
        // this class.
        return (string[])AdviceInvoker.Proceed(this, arguments,
            typeof(AgentCoreApi).GetMethod(nameof(StartBackupsTargetsSelection), parameterTypes).MethodHandle,
            typeof(AgentCoreApi).GetMethod(nameof(QueueBackupTargets), BindingFlags.NonPublic | BindingFlags.Instance, null, parameterTypes, null).MethodHandle,
            typeof(AgentCoreApi).GetMethod(nameof(InvokeQueueBackupTargets), BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(object), typeof(object[]) }, null).MethodHandle);
    }

    /// <inheritdoc />
    ImmutableArray<string> IAgentCoreApi9.StartBackups2(string[] selectionSets, string[] backupTargetsUnitNames,
                    DateTime? sessionTime,
                    DateTime? lastSessionTime,
                    bool doNotAnalyze,
                    bool queueScheduled,
                    bool doNotComputeDigitalSignature,
                    int? compressionLevel)
    {
        // Same preparation as StartBackups: reload the configuration, refresh credentials, then
        // open the file system.
        var configuration = GetAgentConfiguration();
        configuration.Reload(false);
        RefreshAgentCredentials(configuration);
        // get file system now, to establish connection if needed
        GetUnifiedFileSystem();

        // Scheduling is decided by whether a session time was supplied, not by queueScheduled,
        // which is forwarded separately.
        var queueSetIsScheduled = sessionTime != null;

        var backupSelectionSetsSequence = configuration.GetSelectionSetsSequence(selectionSets);

        // Lazy: no target lookup or not-found report happens until the sequence is enumerated.
        var backupTargets = EnumerateTargets(backupTargetsUnitNames, backupSelectionSetsSequence, queueSetIsScheduled);

        var backupAccount = CoreAccount;

        IEntryConfiguration backupRootEntryConfiguration = configuration.GetRootNode(out var consoleConfigurationErrors);

        MigrateSqlConfiguration();

        ICoreApi9 backupAgentCoreVersionApi = this;
        // The collection expression enumerates the targets once, after the SQL migration. Unknown
        // names are reported at this point and dropped from the list.
        IReadOnlyCollection<BackupTarget> targets = [.. backupTargets];
        BackupSchedule schedule = default;
        // Here the next schedule is computed from the nullable sessionTime itself, and only when a
        // session time was given.
        return TransferSessionsProvider.QueueBackups(targets, backupAccount, CoreAccountServerNodes, backupRootEntryConfiguration,
            backupSelectionSetsSequence, BuildEndEmail(), PrilanixClientParameters,
            sessionTime, lastSessionTime,
            compressionLevel,
            configuration.GetCredentialsSet(),
            configuration.MaximumParallelThreads,
            configuration.ParallelizeTransfers,
            configuration.MuteSelectionNotFound,
            configuration.BackupStartCommand,
            configuration.BackupEndCommand,
            configuration.BackupFileErrorCommand,
            queueSetIsScheduled
                ? GetBackupScheduleProvider().GetNextSchedule(out schedule, sessionTime)
                : null,
            queueScheduled,
            consoleConfigurationErrors,
            backupAgentCoreVersionApi.GetAuthKeyShares(),
            doNotAnalyze,
            doNotComputeDigitalSignature,
            configuration.AnalysisQueues,
            configuration.AnalysisQueuesBatchSize,
            configuration.CachePreloadDepth);
    }

    /// <summary>
    /// Gets the targets.
    /// </summary>
    /// <param name="backupTargetsUnitNames">The target name.</param>
    /// <param name="selectionSetsSequence">Selection sets sequence</param>
    /// <param name="queueSetIsScheduled">if set to <c>true</c> [target set is scheduled].</param>
    /// <returns></returns>
    private IEnumerable<BackupTarget> EnumerateTargets(IEnumerable<string> backupTargetsUnitNames, SelectionSetsSequence selectionSetsSequence, bool queueSetIsScheduled)
    {
        // Stays null until the first name is resolved. FindTarget fills it through ref and later
        // names reuse it.
        ImmutableDictionary<string, TargetUnit>? byName = null;
        // An empty name list yields no targets and builds no dictionary.
        foreach (var backupTargetUnitName in backupTargetsUnitNames)
        {
            // Passing byName by ref means the target units are built at most once per enumeration.
            var backupTarget = FindTarget(backupTargetUnitName, ref byName, selectionSetsSequence, queueSetIsScheduled);
            // Unknown names produce null and are skipped, so the result can be shorter than the
            // input.
            if (backupTarget != null)
                yield return backupTarget;
        }
    }

    /// <summary>
    /// Gets the backup target.
    /// </summary>
    /// <param name="backupTargetUnitName">The target unit name.</param>
    /// <param name="byName">of targets</param>
    /// <param name="selectionSetsSequence">selection sets sequence</param>
    /// <param name="targetSetIsScheduled">if set to <c>true</c> [target set is scheduled].</param>
    /// <returns></returns>
    private BackupTarget FindTarget(string backupTargetUnitName, ref ImmutableDictionary<string, TargetUnit>? byName, SelectionSetsSequence selectionSetsSequence, bool targetSetIsScheduled)
    {
        // Built only on the first call. ToImmutableDictionary throws if two units share an
        // identifier.
        byName ??= BuildTargetUnits(true, TargetUnitPurpose.None)
           .ToImmutableDictionary(t => t.Identifier);
        // A null or empty name falls back to the "online" unit.
        var targetUnitName = !backupTargetUnitName.IsNullOrEmpty() ? backupTargetUnitName : "online";
        // The lookup uses the dictionary's default comparer, so matching is exact and
        // case-sensitive.
        if (targetUnitName != null && byName.TryGetValue(targetUnitName, out var targetUnit))// the alias exist
            return BackupTarget.FromTargetUnit(targetUnit);

        // The original name is reported, which may be null or empty, not the "online" fallback.
        // The session type follows the scheduled flag.
        TransferSessionsProvider.SendTargetNotFound(backupTargetUnitName, selectionSetsSequence, targetSetIsScheduled ? TransferSessionType.ScheduledBackup : TransferSessionType.ManualBackup);
        // Callers treat null as "skip this target".
        return null;
    }

    /// <summary>
    /// Starts the restore.
    /// </summary>
    /// <param name="restoreRootEntryConfiguration">The restore root entry configuration.</param>
    /// <param name="timeBefore">The time before.</param>
    /// <param name="restoreDestination">The restore destination.</param>
    /// <param name="backupStorageDescriptor">The backup storage descriptor.</param>
    /// <param name="earliestVersionDate">The earliest version date.</param>
    /// <param name="decompress">Decompress data when writing it</param>
    /// <returns></returns>
    protected override string StartRestore(IEntryConfiguration restoreRootEntryConfiguration, DateTime? timeBefore,
        EntryPath restoreDestination, EntryPath backupStorageDescriptor = null, DateTime? earliestVersionDate = null,
        bool decompress = false)
    {
        ICoreApi9 backupAgentCoreApi = this;
        // The storage descriptor path is parsed to find the server that holds the backup.
        var backupStorage = StorageDescriptor9.FromPath(backupStorageDescriptor);
        var transferSessionsProvider = TransferSessionsProvider;

        var backupAccount = CoreAccount;
        // Null when the descriptor names no server. Otherwise a one-element sequence with that
        // server.
        var storageServers = backupStorage.Server?.ToSingleton();
        // The storage's own server nodes are used when FromServers yields a value. Otherwise the
        // account's server nodes are used.
        return transferSessionsProvider.QueueRestore(
            backupAccount,
            ServerNodes.FromServers(storageServers) ?? CoreAccountServerNodes,
            restoreRootEntryConfiguration,
            BuildEndEmail(),
            false,
            false,
            true,
            true,
            PrilanixClientParameters,
            backupStorageDescriptor,
            timeBefore,
            restoreDestination,
            GetAgentConfiguration().GetCredentialsSet(),
            GetAgentConfiguration().RestoreStartCommand,
            GetAgentConfiguration().RestoreEndCommand,
            earliestVersionDate,
            decompress,
            backupAgentCoreApi.GetAuthKeyShares());
    }

    /// <summary>
    /// Builds the end of session e-mail settings.
    /// </summary>
    /// <returns></returns>
    private TransferSessionEndEmail BuildEndEmail()
    {
        // If transfer reports are disabled, the criterion is Never whatever EmailOnlyOnError says.
        // If they are enabled, EmailOnlyOnError picks OnError over Always.
        TransferSessionEndEmailCriterion criterion;
        if (GetReportConfiguration().EmailTransferReports)
        {
            if (GetReportConfiguration().EmailOnlyOnError)
                criterion = TransferSessionEndEmailCriterion.OnError;
            else
                criterion = TransferSessionEndEmailCriterion.Always;
        }
        else
        {
            criterion = TransferSessionEndEmailCriterion.Never;
        }
        // Copies the recipient list into an array for the e-mail settings.
        var to = GetReportConfiguration().EmailTransferReportsTo.ToArray();
        var joinBackupDetailsReport = GetReportConfiguration().JoinBackupDetailsReport;
        // The password can be absent in two ways: no configured value at all, or a configured
        // value that is null. Both give a null password.
        var configurationSourcedValue = GetReportConfiguration().GetAttachmentsPassword(CoreAccount);

        string? password;
        if (configurationSourcedValue == null)
            password = null;
        else
        {
            var value = configurationSourcedValue.Value;
            if (value == null)
                password = null;
            else
                password = value.ToInsecureString();
        }

        // Joins the criterion, recipients, details-report flag and attachment password into one
        // settings object.
        return new TransferSessionEndEmail(criterion, to, joinBackupDetailsReport, password);
    }

    /// <summary>
    /// Refreshes the agent credentials.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    private void RefreshAgentCredentials(AgentConfiguration configuration)
    {
        // A new unified file system is created from this configuration for each refresh.
        configuration.RefreshCredentials(CreateUnifiedFileSystem(configuration));
    }

    /// <summary>
    /// Migrates the SQL Server configuration.
    /// </summary>
    private void MigrateSqlConfiguration()
    {
        // Uses a unified file system created from the current agent configuration.
        SqlServerConfigurationMigration.Migrate(GetAgentConfiguration(), CreateUnifiedFileSystem(GetAgentConfiguration()));
    }

    /// <summary>
    /// Clears the authentication.
    /// </summary>
    [ExecutionPoint]
    private void ClearAuthentication()
    {
        // Clears both the unconfirmed account and the authentication key, leaving no stored
        // authentication.
        GetAgentConfiguration().UnconfirmedAccount = null;
        GetAgentConfiguration().AuthenticationKey = null;
    }

    /// <summary>
    /// Static invoker for ClearAuthentication: casts the target, makes the call and returns null
    /// because the method is void.
    /// </summary>
    private static object InvokeClearAuthentication(object target, object[] arguments)
    {
        ((AgentCoreApi)target).ClearAuthentication();
        return null;
    }

    /// <summary>
    /// Deletes a selectionSet.
    /// </summary>
    /// <param name="backupSelectionSetName">Deletable Selection set name</param>
    [ExecutionPoint]
    private void RemoveSelectionSet(string backupSelectionSetName)
    {
        // The set is removed first, then every selection entry that names it is unassigned, and
        // finally every schedule drops the set.
        GetAgentConfiguration().SelectionSets.Remove(backupSelectionSetName);
        GetAgentConfiguration().Selection.Where(sel => sel.SelectionSetName == backupSelectionSetName)
            .Read().ForEach(sel => sel.SelectionSetName = null);
        // Every schedule is rebuilt without the removed set and the list is reassigned, so the
        // configuration setter runs.
        GetAgentConfiguration()
            .Schedules = GetAgentConfiguration()
                .Schedules.Read()
                .Select(s => RemoveSelectionSetFromSchedule(s, backupSelectionSetName)).ToList();
    }

    /// <summary>
    /// Casts the single argument to the set name and returns null because the worker is void.
    /// </summary>
    private static object InvokeRemoveSelectionSet(object target, object[] arguments)
    {
        ((AgentCoreApi)target).RemoveSelectionSet((string)arguments[0]);
        return null;
    }

    /// <summary>
    /// Applies a memory configuration to the configuration stack.
    /// </summary>
    /// <param name="session">The memory configuration name.</param>
    [ExecutionPoint]
    private void ApplyMemoryConfiguration(string session)
    {
        // A null session name is a no-op.
        if (session == null)
            return;

        // The lock is held while reading and applying, so code that locks this dictionary cannot
        // change the stack in between.
        lock (memoryConfigurations)
        {
            // An unknown session name is ignored silently.
            if (!memoryConfigurations.TryGetValue(session, out var stack))
                return;

            // Each key/value pair stored for the session is written into ConfigurationStack, in
            // the order the collection enumerates them.
            foreach (var kv in stack.Item2)
                ConfigurationStack.Set(kv.Key, kv.Value);
        }
    }

    /// <summary>
    /// Casts the session name argument and returns null.
    /// </summary>
    private static object InvokeApplyMemoryConfiguration(object target, object[] arguments)
    {
        ((AgentCoreApi)target).ApplyMemoryConfiguration((string)arguments[0]);
        return null;
    }

    /// <summary>
    /// Sets the continuous data protection per selection set.
    /// </summary>
    /// <param name="backupOptions">Backups</param>
    [ExecutionPoint]
    private void SetContinuousDataProtection(CDPSelectionSet[] backupOptions)
    {
        // Entries are keyed by SelectionSetID. If the same ID appears twice, the later entry
        // overwrites the earlier one.
        foreach (var option in backupOptions)
        {
            var configuredValue = new ConfigurationSelectionSetBool(option.SelectionSetID, option.CDP);
            GetAgentConfiguration().ContinuousDataProtectionEnabled[option.SelectionSetID] = configuredValue;
        }
    }

    /// <summary>
    /// Casts the argument to the per-selection-set array before calling
    /// SetContinuousDataProtection.
    /// </summary>
    private static object InvokeSetContinuousDataProtection(object target, object[] arguments)
    {
        ((AgentCoreApi)target).SetContinuousDataProtection((CDPSelectionSet[])arguments[0]);
        return null;
    }

    /// <summary>
    /// Sets the continuous data protection.
    /// </summary>
    /// <param name="backupSettings">Global CDP/VSF state</param>
    [ExecutionPoint]
    private void ApplyContinuousDataProtectionSettings(CDPSettings backupSettings)
    {
        // Each setting is written only if its configuration source is writable. Settings from
        // read-only sources keep their current values.
        if (GetAgentConfiguration().GetContinuousDataProtectionType().Source.IsWritable)
        {
            GetAgentConfiguration().ContinuousDataProtectionType = backupSettings.Type;
        }
        if (GetAgentConfiguration().GetContinuousDataProtectionDelayBeforeSave().Source.IsWritable)
        {
            // Delay and interval arrive as seconds. For example, 30 becomes 00:00:30.
            GetAgentConfiguration().ContinuousDataProtectionDelayBeforeSave = TimeSpan.FromSeconds(backupSettings.DelayBeforeSave);
        }
        if (GetAgentConfiguration().GetContinuousDataProtectionSaveInterval().Source.IsWritable)
        {
            GetAgentConfiguration().ContinuousDataProtectionSaveInterval = TimeSpan.FromSeconds(backupSettings.SaveInterval);
        }

        if (GetAgentConfiguration().GetContinuousDataProtectionMaximumSaveSize().Source.IsWritable)
        {
            // A missing maximum save size clears the setting instead of leaving it unchanged.
            GetAgentConfiguration().ContinuousDataProtectionMaximumSaveSize = backupSettings.MaximumSaveSize.HasValue
                ? new SizeValue(backupSettings.MaximumSaveSize.Value)
                : null;
        }
    }

    /// <summary>
    /// Casts the argument to CDPSettings and returns null after applying it.
    /// </summary>
    private static object InvokeApplyContinuousDataProtectionSettings(object target, object[] arguments)
    {
        ((AgentCoreApi)target).ApplyContinuousDataProtectionSettings((CDPSettings)arguments[0]);
        return null;
    }

    /// <summary>
    /// Deconfigures the account: clears the unconfirmed account and the authentication key.
    /// </summary>
    public void DeconfigureAccount() =>
        ProceedExecutionPoint([], nameof(DeconfigureAccount), nameof(ClearAuthentication), nameof(InvokeClearAuthentication));

    /// <summary>
    /// Deletes a selection set.
    /// </summary>
    public void DeleteSelectionSet(string selectionSetID) =>
        ProceedExecutionPoint([selectionSetID], nameof(DeleteSelectionSet), nameof(RemoveSelectionSet), nameof(InvokeRemoveSelectionSet), typeof(string));

    /// <summary>
    /// Saves an edition session into the configuration.
    /// </summary>
    public void SaveEdit(string editSet) =>
        ProceedExecutionPoint([editSet], nameof(SaveEdit), nameof(ApplyMemoryConfiguration), nameof(InvokeApplyMemoryConfiguration), typeof(string));

    /// <summary>
    /// Sets the continuous data protection per selection set.
    /// </summary>
    public void SetContinuousSchedules(CDPSelectionSet[] selectionSets) =>
        ProceedExecutionPoint([selectionSets], nameof(SetContinuousSchedules), nameof(SetContinuousDataProtection), nameof(InvokeSetContinuousDataProtection), typeof(CDPSelectionSet[]));

    /// <summary>
    /// Sets the continuous data protection settings.
    /// </summary>
    public void SetContinuousSchedulesSettings(CDPSettings? settings) =>
        ProceedExecutionPoint([settings], nameof(SetContinuousSchedulesSettings), nameof(ApplyContinuousDataProtectionSettings), nameof(InvokeApplyContinuousDataProtectionSettings), typeof(CDPSettings));

    /// <summary>
    /// Calls an execution point through its advices, as the public methods above do: the public entry point, the
    /// instance method that does the work (same parameter types) and the static invoker that calls it.
    /// </summary>
    private object ProceedExecutionPoint(object[] arguments, string publicName, string innerName, string invokerName, params Type[] parameterTypes) =>
        AdviceInvoker.Proceed(this, arguments,
            typeof(AgentCoreApi).GetMethod(publicName, parameterTypes).MethodHandle,
            typeof(AgentCoreApi).GetMethod(innerName, BindingFlags.NonPublic | BindingFlags.Instance, null, parameterTypes, null).MethodHandle,
            typeof(AgentCoreApi).GetMethod(invokerName, BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(object), typeof(object[]) }, null).MethodHandle);
}
