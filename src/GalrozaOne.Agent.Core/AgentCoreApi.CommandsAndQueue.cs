/*
 * Stores per-selection-set start, end and file-error commands and per-path archive-bit and RCT
 * flags in the agent configuration, queues backup runs, and registers backup targets. Queuing
 * first reloads the configuration and refreshes credentials. It then hands the command
 * dictionaries written by the setters to TransferSessionsProvider.QueueBackups, together with the
 * selection-set sequence, the targets and the schedule data. Registering a target stores it under
 * its key and resolves it against the writable storage units.
 */
using System;
using System.Linq;
using GalrozaOne;
using GalrozaOne.Agent.Configuration;
using GalrozaOne.Backup.Api;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Backup9.BackupTargets;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Objects.Configuration;
using GalrozaOne.Core.Scheduler;
using GalrozaOne.IO.FS9;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Utility;

internal sealed partial class AgentCoreApi : GalrozaOne.Core.Remoting.CoreApi.CoreApi9, GalrozaOne.Backup.Api.IAgentCoreApi9, GalrozaOne.Backup.Api.ICoreApi9, GalrozaOne.Backup.Api.IAgentCoreVersionApi9
{
	/// <summary>
	/// Sets the backup end command.
	/// </summary>
	[ExecutionPoint]
	void SetBackupEndCommand(string selectionSetID, CustomEvent executionMethod)
		=> GetAgentConfiguration().BackupEndCommand.SetOrRemove(selectionSetID, ToSelectionSetCommand(selectionSetID, executionMethod));

	/// <summary>
	/// Sets the backup file error command.
	/// </summary>
	[ExecutionPoint]
	void SetBackupFileErrorCommand(string selectionSetID, CustomEvent executionMethod)
		=> GetAgentConfiguration().BackupFileErrorCommand.SetOrRemove(selectionSetID, ToSelectionSetCommand(selectionSetID, executionMethod));

	/// <summary>
	/// Sets the backup start command.
	/// </summary>
	[ExecutionPoint]
	void SetBackupStartCommand(string selectionSetID, CustomEvent executionMethod)
		=> GetAgentConfiguration().BackupStartCommand.SetOrRemove(selectionSetID, ToSelectionSetCommand(selectionSetID, executionMethod));

	/// <summary>
	/// Specifies whether a path should be backed-up using archive bit for this user.
	/// </summary>
	[ExecutionPoint]
	void SetUseArchiveBit2(EntryPath path, bool? use, string userName)
	{
		// The configuration is looked up for the given user, whereas the command setters above
		// write to the agent-wide configuration.
		AgentConfiguration config = GetAgentConfigurationFor(userName);
		// The flag has three states: true or false stores an explicit node for the path, and null
		// removes the path's entry instead of storing false.
		if (use.HasValue)
			config.UseArchiveBit[path] = new ConfigurationNodeBool(path, use.Value);
		else
			config.UseArchiveBit.Remove(path);
	}

	/// <summary>
	/// Specifies whether a path should be backup-up using Resilient Change Tracking (Windows 8+) for this user.
	/// </summary>
	[ExecutionPoint]
	void SetUseRct2(EntryPath path, bool? use, string userName)
	{
		AgentConfiguration config = GetAgentConfigurationFor(userName);
		// Same three-state rule as the archive-bit setter: a value stores a node for the path, and
		// null removes it.
		if (use.HasValue)
			config.UseRct[path] = new ConfigurationNodeBool(path, use.Value);
		else
			config.UseRct.Remove(path);
	}

	/// <summary>
	/// Starts backups asynchronously.
	/// </summary>
	[ExecutionPoint]
	string[] QueueBackupTargets(string[] selectionSetIDs, string[] correlationIDs, bool isSchedule, bool isSilent, int? parallelThreads)
	{
		// Reloading comes first so that the sequence, commands and limits read below reflect the
		// current stored configuration.
		GetAgentConfiguration().Reload(false);
		RefreshAgentCredentials(GetAgentConfiguration());
		// Called only for its effect; the returned value is discarded.
		GetUnifiedFileSystem();

		// The sequence is used twice: it drives target enumeration and is passed unchanged to
		// QueueBackups.
		var sequence = GetAgentConfiguration().GetSelectionSetsSequence(selectionSetIDs);
		var targets = EnumerateTargets(correlationIDs, sequence, isSchedule);
		var user = CoreAccount;

		DateTimeOffset? scheduleTime;
		// A scheduled run is stamped with the current time, which is also the reference time for
		// GetNextSchedule. A manual run passes null for both the time and the next schedule.
		if (isSchedule)
			scheduleTime = GalrozaOne.Time.Now.DateTimeOffset;
		else
			scheduleTime = null;

		// configurationEvents is produced alongside the root node and forwarded to QueueBackups.
		var rootNode = GetAgentConfiguration().GetRootNode(out var configurationEvents);

		MigrateSqlConfiguration();
		// schedule exists only as the out slot for GetNextSchedule; its value is not read
		// afterwards.
		BackupSchedule schedule = default;
		// The provider's result is copied into a new array through AsSpan().ToArray() before it is
		// returned.
		return TransferSessionsProvider.QueueBackups([.. targets], user, CoreAccountServerNodes, rootNode, sequence, BuildEndEmail(), PrilanixClientParameters, scheduleTime, null, parallelThreads, GetAgentConfiguration().GetCredentialsSet(), GetAgentConfiguration().MaximumParallelThreads, GetAgentConfiguration().ParallelizeTransfers, GetAgentConfiguration().MuteSelectionNotFound, GetAgentConfiguration().BackupStartCommand, GetAgentConfiguration().BackupEndCommand, GetAgentConfiguration().BackupFileErrorCommand, isSchedule ? GetBackupScheduleProvider().GetNextSchedule(out schedule, scheduleTime?.DateTime) : null, false, configurationEvents, ((ICoreApi9)this).GetAuthKeyShares(), isSilent, false, GetAgentConfiguration().AnalysisQueues, GetAgentConfiguration().AnalysisQueuesBatchSize, GetAgentConfiguration().CachePreloadDepth).AsSpan().ToArray();
	}

	/// <summary>
	/// Gets a valid target to be saved to.
	/// </summary>
	[ExecutionPoint]
	GalrozaOne.Backup.Api.Objects.TargetUnit RegisterBackupTarget(GalrozaOne.Backup.Api.Objects.TargetUnit target)
	{
		ConfigurationTarget configTarget = new ConfigurationTarget(target);
		// The key check must run before the store below. Schedules are renamed only for a key not
		// yet present, and the check would always fail once the target is stored.
		if (!GetAgentConfiguration().BackupTargets.ContainsKey(configTarget.Target.Key))
			RenameTargetInSchedules(target, configTarget);
		// Assigning through the indexer replaces any existing target with the same key.
		GetAgentConfiguration().BackupTargets[configTarget.Target.Key] = configTarget;

		// ToDictionary throws if two writable storage units share a UniquePath.
		var dictionary = GetStorageUnits(true, TargetUnitPurpose.Write).ToDictionary(s => s.UniquePath);
		return ResolveTargetUnit(dictionary, configTarget);
	}
}
