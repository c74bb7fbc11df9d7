/*
 * Describes one weekly backup window as a data contract: its selection sets, start time, duration,
 * bandwidth, local replication target and volume actions. The start time lives in two private
 * fields that are exposed both as separate StartDay and StartHour members and as a combined
 * StartHourOfWeek. LocalCopyPath is an array view of LocalReplicationPath, so the same path is
 * serialized under both names.
 */
using System;
using System.Linq;
using GalrozaOne.IO.FS9;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Collections.Generic;

namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// Provides a way to schedule backup
    /// </summary>
    [DataContract]
    public class Schedule
    {
        /// <summary>
        /// Set once StartHourOfWeek is assigned; from then on the StartDay and StartHour setters do
        /// nothing, so the combined value wins whatever order the members are assigned in.
        /// </summary>
        private bool _startHourOfWeekExplicitlyDefined;
        private DayOfWeek _startDay;
        private TimeSpan _startHourOfDay;

        [DataMember(Name = "SelectionSets", EmitDefaultValue = false)]
        public string[] SelectionSets { get; set; }

        /// <summary>
        /// Sunday is the enum default, so a Sunday start is left out of output here;
        /// StartHourOfWeek still carries it.
        /// </summary>
        [DataMember(Name = "StartDay", EmitDefaultValue = false)]
        public DayOfWeek StartDay
        {
            get { return _startDay; }
            set { if (!_startHourOfWeekExplicitlyDefined) _startDay = value; }
        }

        [DataMember(Name = "StartHour", EmitDefaultValue = false)]
        public double StartHour
        {
            get { return StartHourOfWeek.HourOfDayDouble; }
            // Fractional hours become a time of day, e.g. 13.5 gives 13:30.
            set { if (!_startHourOfWeekExplicitlyDefined) _startHourOfDay = TimeSpan.FromHours(value); }
        }

        /// <summary>
        /// This member has no EmitDefaultValue setting, so the combined start is always written,
        /// even for Sunday at midnight.
        /// </summary>
        [DataMember(Name="StartHourOfWeek")]
        public HourOfWeek StartHourOfWeek
        {
            get { return new HourOfWeek(_startDay, _startHourOfDay); }
            set { _startHourOfWeekExplicitlyDefined = true; _startDay = value.DayOfWeek; _startHourOfDay = value.HourOfDay; }
        }

        [DataMember(Name = "DurationHours", EmitDefaultValue = false)]
        public double DurationHours { get; set; }

        /// <summary>
        /// Gets or sets the bandwidth, in kbps.
        /// </summary>
        /// <value>
        /// The bandwidth.
        /// </value>
        [DataMember(Name = "Bandwidth", EmitDefaultValue = false)]
        public int? Bandwidth { get; set; }

        [DataMember(Name = "LocalCopyPath", EmitDefaultValue = false)]
        public string[] LocalCopyPath
        {
            get { return LocalReplicationPath == null ? null : LocalReplicationPath.Parts.ToArray(); }
            // The cast selects the EntryPath overload that takes a sequence of path parts.
            set { LocalReplicationPath = EntryPath.SafeAbsolute((IEnumerable<string>)value); }
        }

        [DataMember(Name = "LocalReplicationPath", EmitDefaultValue = false)]
        public EntryPath LocalReplicationPath { get; set; }

        [DataMember(Name = "LocalReplicationVolume", EmitDefaultValue = false)]
        public string LocalReplicationVolume { get; set; }

        [DataMember(Name = "Targets", EmitDefaultValue = false)]
        public BackupTargets? Targets { get; set; }

        [DataMember(Name = "UnmountVolume", EmitDefaultValue = false)]
        public bool UnmountVolume { get; set; }

        [DataMember(Name = "RelockVolume", EmitDefaultValue = false)]
        public bool RelockVolume { get; set; }

        [DataMember(Name = "RandomDelay", EmitDefaultValue = false)]
        public TimeSpan? RandomDelay { get; set; }

        [DataMember(Name = "Shutdown", EmitDefaultValue = false)]
        [Description("Shuts agent host down after schedule")]
        public bool Shutdown { get; set; }

        [DataMember(Name = "IgnoreSecurity", EmitDefaultValue = false)]
        [Description("Does not backup ACLs")]
        public bool? IgnoreSecurity { get; set; }
    }
}
