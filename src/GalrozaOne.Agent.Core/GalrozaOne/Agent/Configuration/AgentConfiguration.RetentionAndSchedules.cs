using GalrozaOne.Core.Aspect;
using GalrozaOne.Core.Backup9.Session;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Stack;
using GalrozaOne.Core.Scheduler;
using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalrozaOne.Agent.Configuration;

/// <summary>
/// Agent configuration
/// </summary>
public partial class AgentConfiguration : AgentBootConfiguration,
	IContinuousDataProtectionConfiguration, ICoreAccountConfiguration, IChangeNotificationConfiguration, IBackupScheduleConfiguration
{
	/// <summary>
	/// Gets retention
	/// </summary>
	/// <param name="flags">The flags.</param>
	/// <returns></returns>
	public ConfigurationSourcedValue<ConfigurationGroupedSets<ConfigurationNodePath, ConfigurationNodeRetention>> GetRetention(ConfigurationGetFlags flags = default)
		=> ConfigurationStack.Get(retentionKeys, RetentionDefault, flags);

	/// <summary>
	/// Retention
	/// </summary>
	public ConfigurationGroupedSets<ConfigurationNodePath, ConfigurationNodeRetention> Retention
	{
		// RetentionDefault is passed as the fallback when no layer sets the key.
		get => GetRetention().Value;
		set => ConfigurationStack.Set(retentionKeys, value);
	}

	/// <summary>
	/// Gets the security.
	/// </summary>
	/// <param name="flags">The flags.</param>
	public ConfigurationSourcedValue<IDictionary<ConfigurationNodePath, ConfigurationNodeSecurity>?> GetSecurity(ConfigurationGetFlags flags = default)
		=> ConfigurationStack.Get<IDictionary<ConfigurationNodePath, ConfigurationNodeSecurity>>("Configuration.Node.Security", null!, flags);

	/// <summary>
	/// Security
	/// </summary>
	public IDictionary<ConfigurationNodePath, ConfigurationNodeSecurity>? Security
	{
		// The fallback is null, so this returns null when no layer sets the key; callers must
		// check before use.
		get => GetSecurity().Value;
		set => ConfigurationStack.Set("Configuration.Node.Security", value!);
	}

	/// <summary>
	/// Gets a value indicating whether to use statistical method for fast restore check.
	/// </summary>
	/// <param name="flags">The flags.</param>
	/// <returns><c>true</c> if to use statistical engine</returns>
	public ConfigurationSourcedValue<bool> GetSmartRestoreCheckUseStatistical(ConfigurationGetFlags flags = default)
		=> ConfigurationStack.Get("Configuration.SmartRestoreCheckUseStatistical", false, flags);

	/// <summary>
	/// Whether or not to use statistical engine
	/// </summary>
	public bool SmartRestoreCheckUseStatistical
	{
		get => GetSmartRestoreCheckUseStatistical().Value;
		set => ConfigurationStack.Set("Configuration.SmartRestoreCheckUseStatistical", value);
	}

	/// <summary>
	/// Gets a value indicating whether to check for latest version only.
	/// </summary>
	/// <param name="flags">The flags.</param>
	/// <returns><c>true</c> if to use only most recent version</returns>
	public ConfigurationSourcedValue<bool> GetSmartRestoreCheckLatestOnly(ConfigurationGetFlags flags = default)
		=> ConfigurationStack.Get("Configuration.SmartRestoreCheckLatestOnly", false, flags);

	/// <summary>
	/// Whether or not to check only latest version
	/// </summary>
	public bool SmartRestoreCheckLatestOnly
	{
		get => GetSmartRestoreCheckLatestOnly().Value;
		set => ConfigurationStack.Set("Configuration.SmartRestoreCheckLatestOnly", value);
	}

	/// <summary>
	/// Gets a value indicating whether to find a valid neighbor version instead of exact version.
	/// </summary>
	/// <param name="flags">The flags.</param>
	/// <returns><c>true</c> if to find valid neighbor versions</returns>
	public ConfigurationSourcedValue<bool> GetSmartRestoreCheckFindValidNeighborVersions(ConfigurationGetFlags flags = default)
		=> ConfigurationStack.Get(neighborVersionsPath, false, flags);

	/// <summary>
	/// Whether or not to find valid neighbor versions instead of exact version
	/// </summary>
	public bool SmartRestoreCheckFindValidNeighborVersions
	{
		get => GetSmartRestoreCheckFindValidNeighborVersions().Value;
		// The getter and setter share neighborVersionsPath, so both always address the same key.
		set => ConfigurationStack.Set(neighborVersionsPath, value);
	}

	/// <summary>
	/// Configuration.Schedule property
	/// </summary>
	private ConfigurationSourcedValue<IList<ConfigurationScheduleLegacy>> GetScheduleLegacy(ConfigurationGetFlags flags)
		=> ConfigurationStack.Get("Configuration.Schedule", legacySchedulesDefault, flags);

	/// <summary>
	/// Reads with default flags.
	/// </summary>
	private IList<ConfigurationScheduleLegacy> LoadLegacySchedules()
		=> GetScheduleLegacy(default).Value;

	private void SaveLegacySchedules(IList<ConfigurationScheduleLegacy> schedules)
		=> ConfigurationStack.Set("Configuration.Schedule", schedules);

	/// <summary>
	/// Configuration.BackupSchedules property
	/// </summary>
	private ConfigurationSourcedValue<IList<ConfigurationSchedule>> GetBackupSchedules(ConfigurationGetFlags flags)
		=> ConfigurationStack.Get("Configuration.BackupSchedules", backupSchedulesDefault, flags);

	private IList<ConfigurationSchedule> LoadBackupSchedules()
		=> GetBackupSchedules(default).Value;

	private void SaveBackupSchedules(IList<ConfigurationSchedule> schedules)
		=> ConfigurationStack.Set("Configuration.BackupSchedules", schedules);

	/// <summary>
	/// The backup schedules (Configuration.BackupSchedules)
	/// </summary>
	/// <summary>
	/// The backup schedules, with the source they come from
	/// </summary>
	public ConfigurationSourcedValue<IList<ConfigurationSchedule>> GetSchedules(ConfigurationGetFlags flags = default)
		=> GetBackupSchedules(flags);

	public IList<ConfigurationSchedule> Schedules
	{
		// none configured reads as an empty list (the schedule provider enumerates it)
		get => LoadBackupSchedules() ?? new List<ConfigurationSchedule>();
		set => SaveBackupSchedules(value);
	}

	/// <summary>
	/// Configuration.BackupTargets property
	/// </summary>
	private ConfigurationSourcedValue<IDictionary<string, ConfigurationTarget>> GetBackupTargets(ConfigurationGetFlags flags)
		=> ConfigurationStack.Get<IDictionary<string, ConfigurationTarget>>("Configuration.BackupTargets", null!, flags);

	/// <summary>
	/// The fallback is null, so the result can be null even though the return type is not nullable.
	/// </summary>
	private IDictionary<string, ConfigurationTarget> LoadBackupTargets()
		=> GetBackupTargets(default).Value;

	private void SaveBackupTargets(IDictionary<string, ConfigurationTarget> targets)
		=> ConfigurationStack.Set("Configuration.BackupTargets", targets);

	/// <summary>
	/// The backup targets, by key (Configuration.BackupTargets)
	/// </summary>
	public IDictionary<string, ConfigurationTarget> BackupTargets
	{
		get => LoadBackupTargets();
		set => SaveBackupTargets(value);
	}

	/// <summary>
	/// Gets the scheduler version
	/// </summary>
	public ConfigurationSourcedValue<int> GetSchedulerVersion(ConfigurationGetFlags flags = default)
		=> ConfigurationStack.Get("Configuration.SchedulerVersion", SchedulerVersionDefault, flags);

	/// <summary>
	/// Scheduler version
	/// </summary>
	public int SchedulerVersion
	{
		get => GetSchedulerVersion().Value;
		set => ConfigurationStack.Set("Configuration.SchedulerVersion", value);
	}

	/// <summary>
	/// Configuration.ShowNotification property
	/// </summary>
	public ConfigurationSourcedValue<bool> GetShowNotification(ConfigurationGetFlags flags = default)
		=> ConfigurationStack.Get("Configuration.ShowNotification", true, flags);

	/// <summary>
	/// Configuration.ShowNotification property
	/// </summary>
	public bool ShowNotification
	{
		get => GetShowNotification().Value;
		set => ConfigurationStack.Set("Configuration.ShowNotification", value);
	}

	/// <summary>
	/// Configuration.Update.Schedule property
	/// </summary>
	public ConfigurationSourcedValue<IList<ConfigurationScheduleLegacy>> GetUpdateSchedules(ConfigurationGetFlags flags = default)
		=> ConfigurationStack.Get("Configuration.Update.Schedule", UpdateSchedulesDefault, flags);

	/// <summary>
	/// Configuration.Update.Schedule property
	/// </summary>
	public IList<ConfigurationScheduleLegacy> UpdateSchedules
	{
		get => GetUpdateSchedules().Value;
		set => ConfigurationStack.Set("Configuration.Update.Schedule", value);
	}

	/// <summary>
	/// Gets the root node.
	/// </summary>
	public IEntryConfiguration GetRootNode()
		=> GetRootNode(out _);

	/// <summary>
	/// Gets the root node.
	/// </summary>
	public IEntryConfiguration GetRootNode(out IReadOnlyCollection<ConfigurationStackErrorEventArgs> errors)
	{
		// The tree is built as a User-sourced entry.
		var root = EntryConfiguration.New(ConfigurationSource.User);
		// A set, so an error reported more than once during one build is returned once, as judged
		// by the event args' own equality.
		var errorSink = new HashSet<ConfigurationStackErrorEventArgs>();
		// The handler is kept in a variable so that the same delegate instance is removed in the
		// finally block; a second lambda written inline would be a different instance and would
		// stay subscribed.
		EventHandler<ConfigurationStackErrorEventArgs> collectError = (_, a) => errorSink.Add(a);
		// Root builds are serialized, so two builds are never subscribed at the same time and one
		// build's sink never collects the other's errors.
		lock (lockObject)
		{
			try
			{
				// The handler is attached before any Add call so errors raised while reading each
				// part are captured. It is detached in finally even if a part throws, so the stack
				// does not keep a reference to this sink.
				ConfigurationStack.Error += collectError;
				AddBackupTargets(root);
				AddRetention(root);
				AddSecurity(root);
				AddFollowSymlinks(root);
				AddIncludeExclude(root);
				AddTrash(root);
				AddTrashExclude(root);
				if (!ShowLocalhost)
					root = root.RemoveChild(EntryPath.Absolute("localhost"));
			}
			finally
			{
				ConfigurationStack.Error -= collectError;
			}
		}

		// The sink is read only after the handler is detached, so no error is added while it is
		// being read.
		errors = errorSink.Read();
		// When localhost is hidden, root is the value returned by RemoveChild, not the node
		// created above.
		return root;
	}

	/// <summary>
	/// Removes specified path.
	/// </summary>
	/// <param name="path">The path.</param>
	[AggregateCommit]
	public void Remove(EntryPath path)
	{
		// Security, retention and follow-symlinks rules for the path are removed in that order,
		// all under the AggregateCommit aspect.
		RemoveSecurityForPath(path);
		RemoveRetentionForPath(path);
		RemoveFollowSymlinksForPath(path);
	}

	/// <summary>
	/// Paths are matched exactly, so rules stored under a child or parent path are kept.
	/// </summary>
	private void RemoveSecurityForPath(EntryPath path)
		=> GetSecurity().Value!.Remove(i => i.Key == path);

	/// <summary>
	/// The stored rules are read as a new set each time, so the set is written back once rules are removed from it.
	/// </summary>
	private void RemoveRetentionForPath(EntryPath path)
	{
		var retention = GetRetention().Value;
		if (retention.Remove(i => i.Path == path.StringValue) > 0)
			Retention = retention;
	}

	private void RemoveFollowSymlinksForPath(EntryPath path)
		=> GetFollowSymlinks().Value.Remove(i => i.Key == path);
}
