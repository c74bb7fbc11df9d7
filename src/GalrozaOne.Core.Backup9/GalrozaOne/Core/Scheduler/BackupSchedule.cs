using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.IO.FS9;
using GalrozaOne.Time;

namespace GalrozaOne.Core.Scheduler;

/// <summary>
/// One weekly backup slot: when it starts, how long it may run, and what it backs up where.
/// </summary>
public sealed record BackupSchedule
{
    /// <summary>
    /// A slot as the scheduled task that runs it describes it.
    /// </summary>
    public BackupSchedule(DayOfWeek dayOfWeek, double startHourOfDay, TimeSpan duration, IEnumerable<string>? selectionSets,
        int? bandwidth, string? localReplicationVolume, EntryPath? localReplicationPath, BackupTargetsLegacy? targets,
        int? randomDelayMn, bool unmountVolume, bool relockVolume)
    {
        HourOfWeek = new HourOfWeek(dayOfWeek, startHourOfDay);
        Duration = duration;
        SelectionSets = selectionSets?.ToImmutableArray();
        Bandwidth = bandwidth;
        LocalReplicationVolume = localReplicationVolume;
        LocalReplicationPath = localReplicationPath;
        Targets = targets;
        RandomDelayMn = randomDelayMn;
        UnmountVolume = unmountVolume;
        RelockVolume = relockVolume;
    }

    /// <summary>
    /// A slot as the agent's configuration describes it: the targets by key, and whether the machine shuts down after.
    /// </summary>
    public BackupSchedule(HourOfWeek startHourOfWeek, TimeSpan duration, IEnumerable<string>? selectionSets, IEnumerable<string>? targetsSet, bool shutdown)
    {
        HourOfWeek = startHourOfWeek;
        Duration = duration;
        SelectionSets = selectionSets?.ToImmutableArray();
        TargetsSet = targetsSet?.ToImmutableArray() ?? ImmutableArray<string>.Empty;
        Shutdown = shutdown;
    }

    /// <summary>
    /// Read back from the configuration (the JSON of its members)
    /// </summary>
    [Newtonsoft.Json.JsonConstructor]
    private BackupSchedule()
    {
    }

    public HourOfWeek HourOfWeek { get; init; }
    public TimeSpan Duration { get; init; }
    public ImmutableArray<string>? SelectionSets { get; init; }
    public int? Bandwidth { get; init; }
    public string? LocalReplicationVolume { get; init; }
    public EntryPath? LocalReplicationPath { get; init; }
    public BackupTargetsLegacy? Targets { get; init; }
    public int? RandomDelayMn { get; init; }
    public bool UnmountVolume { get; init; }
    public bool RelockVolume { get; init; }
    public ImmutableArray<string> TargetsSet { get; init; } = ImmutableArray<string>.Empty;
    public bool Shutdown { get; init; }

    /// <summary>
    /// Gets the next start at or after a time.
    /// </summary>
    public DateTime GetNext(DateTime from)
    {
        var previous = HourOfWeek.ApplyTo(from);
        return previous < from ? previous.AddDays(7) : previous;
    }

    /// <summary>
    /// Two slots are the same when they start at the same hour of the week, for the same time, with the same settings;
    /// selection sets and targets compare by content.
    /// </summary>
    public bool Equals(BackupSchedule? other)
        => other is not null && HourOfWeek == other.HourOfWeek && Duration == other.Duration
           && (SelectionSets ?? []).SequenceEqual(other.SelectionSets ?? []) && Bandwidth == other.Bandwidth
           && LocalReplicationVolume == other.LocalReplicationVolume && Equals(LocalReplicationPath, other.LocalReplicationPath)
           && Targets == other.Targets && RandomDelayMn == other.RandomDelayMn && UnmountVolume == other.UnmountVolume
           && RelockVolume == other.RelockVolume && TargetsSet.SequenceEqual(other.TargetsSet) && Shutdown == other.Shutdown;

    public override int GetHashCode() => HashCode.Combine(HourOfWeek, Duration, Bandwidth, Targets, RandomDelayMn, Shutdown);
}
