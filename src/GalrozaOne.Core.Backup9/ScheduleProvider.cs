/*
 * Reads and writes backup schedules kept in configuration. Reading flattens every configuration
 * node's schedule list into one sequence. Writing replaces all nodes with a single node built from
 * the given list. The next-run query scans the flattened sequence for the earliest upcoming time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Scheduler;
using GalrozaOne.Utility;
using JetBrains.Annotations;

internal sealed class ScheduleProvider : IBackupScheduleProvider
{
	private readonly IBackupScheduleConfiguration schedulesConfiguration;

	[UsedImplicitly]
	public ScheduleProvider(IBackupScheduleConfiguration schedulesConfiguration)
	{
		this.schedulesConfiguration = schedulesConfiguration;
	}

	private IBackupScheduleConfiguration GetConfiguration()
	{
		return schedulesConfiguration;
	}

	IEnumerable<BackupSchedule> IBackupScheduleProvider.EnumerateSchedules()
	{
		return EnumerateAllSchedules();
	}

	private IEnumerable<BackupSchedule> EnumerateAllSchedules()
	{
		return GetConfiguration().Schedules.SelectMany((ConfigurationSchedule scheduleNode) => scheduleNode.Schedules);
	}

	void IBackupScheduleProvider.Set(IList<BackupSchedule> schedules, bool asCode)
	{
		// Any existing nodes are discarded, and the configuration becomes exactly one node holding
		// the new list.
		GetConfiguration().Schedules = new ConfigurationSchedule(schedules).ToSingleton();
	}

	DateTime? IBackupScheduleProvider.GetNextSchedule(out BackupSchedule schedule, DateTime? from)
	{
		// With no explicit starting point, the search begins at the current time.
		DateTime now = from ?? GalrozaOne.Time.Now.DateTime;
		DateTime? result = null;
		schedule = null;
		foreach (BackupSchedule item in EnumerateAllSchedules())
		{
			DateTime next = item.GetNext(now);
			// Only a strictly earlier time replaces the current best, so on a tie the first
			// schedule wins. With no schedules, both the result and the out schedule stay null.
			if (!result.HasValue || next < result.Value)
			{
				schedule = item;
				result = next;
			}
		}
		return result;
	}
}
