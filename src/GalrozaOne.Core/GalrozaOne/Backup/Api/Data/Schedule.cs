using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using GalrozaOne.IO.FS9;
using GalrozaOne.Time;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Api.Data;

/// <summary>
/// Record equality compares every instance field, including startHourOfWeekSet, so two schedules
/// with the same start time can differ if only one got it through StartHourOfWeek.
/// </summary>
[DataContract(Name = "Schedule")]
public record Schedule
{
    string[]? selectionSets;

    /// <summary>
    /// Gets or sets the selection sets.
    /// </summary>
    /// <value>
    /// The selection sets.
    /// </value>
    [DataMember(Name = "SelectionSets", EmitDefaultValue = false)]
    public string[]? SelectionSets { get => selectionSets; set => selectionSets = value; }

    DayOfWeek startDay;
    /// <summary>
    /// Set once StartHourOfWeek is assigned. From then on the older StartDay and StartHour setters
    /// are ignored, so the combined value wins whatever order the members are read in.
    /// </summary>
    bool startHourOfWeekSet;

    /// <summary>
    /// Gets or sets the start day.
    /// </summary>
    /// <value>
    /// The start day.
    /// </value>
    [DataMember(Name = "StartDay", EmitDefaultValue = false)]
    public DayOfWeek StartDay { get => startDay; set { if (startHourOfWeekSet) return; startDay = value; } }

    /// <summary>
    /// Kept as a TimeSpan, so the older StartHour form of 2.5 is stored as 2:30.
    /// </summary>
    TimeSpan startHour;

    /// <summary>
    /// Gets or sets the start hour.
    /// </summary>
    /// <value>
    /// The start hour.
    /// </value>
    [DataMember(Name = "StartHour", EmitDefaultValue = false)]
    public double StartHour { get => StartHourOfWeek.HourOfDayDouble; set { if (startHourOfWeekSet) return; startHour = TimeSpan.FromHours(value); } }

    /// <summary>
    /// Gets or sets the start day and hour.
    /// </summary>
    /// <value>
    /// The start day.
    /// </value>
    [DataMember(Name = "StartHourOfWeek")]
    public HourOfWeek StartHourOfWeek { get => new(StartDay, startHour); set { startHourOfWeekSet = true; startDay = value.DayOfWeek; startHour = value.HourOfDay; } }
    /// <summary>
    /// Duration has no DataMember, so only this hour count is serialized.
    /// </summary>
    double durationHours;

    /// <summary>
    /// Gets or sets the duration hours.
    /// </summary>
    /// <value>
    /// The duration hours.
    /// </value>
    [DataMember(Name = "DurationHours", EmitDefaultValue = false)]
    public double DurationHours { get => durationHours; set => durationHours = value; }
    /// <summary>
    /// A 90 minute TimeSpan is stored as DurationHours 1.5.
    /// </summary>
    public TimeSpan Duration { get => UnitsUtility.Hours(DurationHours); set => DurationHours = value.TotalHours; }

    int? bandwidth;

    /// <summary>
    /// Gets or sets the target upload bandwidth.
    /// </summary>
    /// <value>
    /// The bandwidth.
    /// </value>
    [DataMember(Name = "Bandwidth", EmitDefaultValue = false)]
    public int? Bandwidth { get => bandwidth; set => bandwidth = value; }

    /// <summary>
    /// Gets or sets the local copy path.
    /// </summary>
    /// <value>
    /// The local copy path.
    /// </value>
    [DataMember(Name = "LocalCopyPath", EmitDefaultValue = false)]
    public string[]? LocalCopyPath
    {
        // This is the older form of LocalReplicationPath, exposed as an array of path parts and
        // backed by that property, so both names read and write the same value.
        get => GetLocalReplicationPath();
        set => LocalReplicationPath = EntryPath.SafeAbsolute(value);
    }
    string[]? GetLocalReplicationPath()
    {
        // Read once so the null check and the conversion use the same instance.
        var localReplicationPath = LocalReplicationPath;
        // With no replication path the older member is null, so EmitDefaultValue leaves it out.
        if (localReplicationPath == null)
            return null;
        return localReplicationPath.Parts.ToArray();
    }

    /// <summary>
    /// Gets or sets the local replication path.
    /// </summary>
    /// <value>
    /// The local replication path.
    /// </value>
    [DataMember(Name = "LocalReplicationPath", EmitDefaultValue = false)]
    public EntryPath? LocalReplicationPath { get; set; }

    /// <summary>
    /// Gets or sets the local replication volume.
    /// </summary>
    /// <value>
    /// The local replication volume.
    /// </value>
    [DataMember(Name = "LocalReplicationVolume", EmitDefaultValue = false)]
    public string? LocalReplicationVolume { get; set; }

    /// <summary>
    /// Gets or sets the targets.
    /// </summary>
    /// <value>
    /// The targets.
    /// </value>
    [DataMember(Name = "Targets", EmitDefaultValue = false)]
    public BackupTargetsLegacy? Targets { get; set; }

    /// <summary>
    /// Gets or sets the targets.
    /// </summary>
    /// <value>
    /// The targets.
    /// </value>
    [DataMember(Name = "TargetsSet", EmitDefaultValue = false)]
    public List<string>? TargetsSet { get; set; }

    bool unmountVolume;

    /// <summary>
    /// Gets or sets a value indicating whether to unmount the volume after done.
    /// </summary>
    /// <value>
    ///   <c>true</c> if [unmount volume]; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "UnmountVolume", EmitDefaultValue = false)]
    public bool UnmountVolume { get => unmountVolume; set => unmountVolume = value; }

    bool relockVolume;

    /// <summary>
    /// Gets or sets a value indicating whether to lock the cryptographic volume after done.
    /// </summary>
    /// <value>
    ///   <c>true</c> if [relock volume]; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "RelockVolume", EmitDefaultValue = false)]
    public bool RelockVolume { get => relockVolume; set => relockVolume = value; }

    /// <summary>
    /// Gets or sets the random delay.
    /// </summary>
    /// <value>
    /// The random delay.
    /// </value>
    [DataMember(Name = "RandomDelay", EmitDefaultValue = false)]
    public TimeSpan? RandomDelay { get; set; }

    /// <summary>
    /// Shuts down agent host after the schedule.
    /// </summary>
    /// <value>
    ///   <c>true</c> if shutdown should be performed; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "Shutdown", EmitDefaultValue = false), Description("Shuts agent host down after schedule")]
    public bool Shutdown { get; set; }

    /// <summary>
    /// Nullable, so an unset value is not written and stays distinct from an explicit false.
    /// </summary>
    bool? ignoreSecurity;

    /// <summary>
    /// Doesn't backup ACLs.
    /// </summary>
    [DataMember(Name = "IgnoreSecurity", EmitDefaultValue = false), Description("Does not backup ACLs")]
    public bool? IgnoreSecurity { get => ignoreSecurity; set => ignoreSecurity = value; }
}
