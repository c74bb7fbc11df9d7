using System;
using GalrozaOne.Backup.Api;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.Core.Scheduler;

/// <summary>
/// The settings of a scheduled backup, read back from the command line of its scheduled task: the task runs
/// <see cref="ICommandCore.StartBackup" />, and its parameters are replayed on this instance.
/// </summary>
public sealed class BackupScheduleCommandParameters : ICommandCore
{
    public string[]? SelectionSets { get; private set; }
    public int? Bandwidth { get; private set; }
    public TimeSpan? Duration { get; private set; }
    public string? LocalReplicationVolume { get; private set; }
    public EntryPath? LocalReplicationPath { get; private set; }
    public BackupTargetsLegacy? Targets { get; private set; }
    public int? RandomDelayMn { get; private set; }
    public bool UnmountVolume { get; private set; }
    public bool RelockVolume { get; private set; }

    /// <summary>
    /// Reads the parameters of a StartBackup command line.
    /// </summary>
    public static BackupScheduleCommandParameters Parse(string commandParameters)
    {
        var parameters = new BackupScheduleCommandParameters();
        GalrozaOne.CommandLine.LiteralParameters.Invoke(parameters, typeof(ICommandCore).GetMethod(nameof(ICommandCore.StartBackup))!, commandParameters ?? "");
        return parameters;
    }

    void ICommandCore.StartBackup(string[] selectionSets, int? bandwidth, TimeSpan? duration, string localReplicationVolume,
        string localReplicationPath, BackupTargetsLegacy? targets, int? randomDelay, bool unmountVolume, bool relockVolume, string localCopyPath)
    {
        SelectionSets = selectionSets;
        Bandwidth = bandwidth;
        Duration = duration;
        LocalReplicationVolume = localReplicationVolume;
        LocalReplicationPath = string.IsNullOrEmpty(localReplicationPath) ? null : EntryPath.FromUriOrCurrentPlatform(localReplicationPath);
        Targets = targets;
        RandomDelayMn = randomDelay;
        UnmountVolume = unmountVolume;
        RelockVolume = relockVolume;
    }
}
