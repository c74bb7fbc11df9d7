using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GalrozaOne.Core.Supervision;
using GalrozaOne.Core.Utility;
using GalrozaOne.Information;
using GalrozaOne.Log;
using GalrozaOne.Values;

namespace GalrozaOne.Core.Objects.Supervision
{
    /// <summary>
    /// An object transmitted by the client to the server to report a <see cref="Log9Entry"/>
    /// that comes from its own log system (Event Log, in Windows, for instance).
    /// </summary>
    [DataContract(Name = "SupervisionEvent")]
    public record SupervisionEvent
    {
        // immutable members
        /// <summary>
        /// Event ID to which this message belongs
        /// </summary>
        [DataMember(Name = "EventID")]
        public readonly Log9EventID EventID;

        /// <summary>
        /// Event severity. Inherited from client.
        /// </summary>
        [DataMember(Name = "Severity")]
        public readonly Log9Level Severity;

        /// <summary>
        /// Type of event (desktop or server)
        /// </summary>
        [DataMember(Name = "Type")]
        public readonly SupervisionEventType Type;

        /// <summary>
        /// Priority to be presented to the user (0, high priority - 100, low priority)
        /// </summary>
        [DataMember(Name = "Priority")]
        public PriorityLevel Priority;

        /// <summary>
        /// Values sit in readonly backing fields behind init-only properties, so an event cannot
        /// change once it is built; only Priority and ErrorsSummary stay writable.
        /// </summary>
        private readonly bool _sessionEvent;
        private readonly int? _entries;
        private readonly Log9Entry _entry;
        private readonly System.Version _version;
        private readonly DateTimeOffset? _previousBackupStartDate;
        private readonly bool? _previousBackupManual;
        private readonly DateTimeOffset? _previousBackupEndDate;
        private readonly DateTimeOffset? _lastActivityDate;
        private readonly DateTimeOffset? _lastSessionEndDate;
        private readonly SystemInformation _clientOS;
        private readonly SizeValue _allowedSpace;
        private readonly SizeValue _usedSpace;
        private readonly IReadOnlyList<string> _multipleHosts;

        /// <summary>
        /// Event summary.
        /// In order to be able to save messages gain up to Long-term, we keep entries from original event.
        /// It's up to the server to configure archiving (and drop the extraneous messages)
        /// </summary>
        [DataMember(Name = "ErrorsSummary")]
        public Log9Entry[] ErrorsSummary;

        public SupervisionEvent(SupervisionEventType type, Log9Level? severity = null, Log9EventID eventID = null)
        {
            // The ID is cloned and not kept by reference, so later changes to the caller's
            // instance do not reach this event. A null ID stays null.
            EventID = eventID?.ShallowClone();
            // An explicit severity wins, then the type's default, then Info, so Severity is never
            // left unset.
            Severity = severity ?? type.GetDefaultSeverity() ?? Log9Level.Info;
            Type = type;
        }

        /// <summary>
        /// Based on Severity, with an initial leveling
        /// </summary>
        /// <value>
        /// The default priority.
        /// </value>
        public PriorityLevel DefaultPriority
        {
            // A Fatal event under Event9.Root gets Major whatever Severity alone would map to;
            // every other event uses the plain mapping of Severity.
            get
            {
                // fatal systemic errors are major
                if (EventID is not null && EventID.IsSameOrDescendantOf(Event9.Root) && Severity == Log9Level.Fatal)
                    return PriorityLevel.Major;

                // This is computed on each read and does not depend on Priority, which can be set
                // apart from it.
                return Severity.ToPriorityLevel();
            }
        }

        /// <summary>
        /// ID of event, if event is about recurring errors that should be processed
        /// by client before sending.
        /// This should separate severity by separating recurring errors.
        /// ID should remain constant for client configuration
        /// </summary>
        public string ID
        {
            get
            {
                // The ID is the type name alone, or the type name, a dot and the literal ID when
                // EventID is set. Two events of the same type with no EventID share one ID.
                var id = Type.ToString();
                if (EventID is not null)
                    id += "." + EventID.LiteralID;
                return id;
            }
        }

        /// <summary>
        /// True if this event is a client event about session
        /// (begin or end)
        /// </summary>
        [DataMember(Name = "SessionEvent", EmitDefaultValue = false)]
        public bool SessionEvent
        {
            // EmitDefaultValue = false leaves out false here and null on the other optional
            // members, so a missing member reads back as its default.
            get => _sessionEvent;
            init => _sessionEvent = value;
        }

        /// <summary>
        /// If event contains summary data, number of similar events
        /// that were not copied into the entry.
        /// </summary>
        [DataMember(Name = "Entries", EmitDefaultValue = false)]
        public int? Entries
        {
            // Null means the event holds no summary; it is not the same as zero skipped events.
            get => _entries;
            init => _entries = value;
        }

        /// <summary>
        /// Sample entry
        /// </summary>
        [DataMember(Name = "Entry", EmitDefaultValue = false)]
        public Log9Entry Entry
        {
            get => _entry;
            init => _entry = value;
        }

        /// <summary>
        /// The client's (or user's) version
        /// </summary>
        [DataMember(Name = "Version", EmitDefaultValue = false)]
        public System.Version Version
        {
            get => _version;
            init => _version = value;
        }

        /// <summary>
        /// Previous backup start date (found in file system)
        /// </summary>
        [DataMember(Name = "PreviousBackupStartDate", EmitDefaultValue = false)]
        public DateTimeOffset? PreviousBackupStartDate
        {
            get => _previousBackupStartDate;
            init => _previousBackupStartDate = value;
        }

        /// <summary>
        /// Null means it is not known whether the previous backup was started by hand, which is not
        /// the same as false.
        /// </summary>
        [DataMember(Name = "PreviousBackupManual", EmitDefaultValue = false)]
        public bool? PreviousBackupManual
        {
            get => _previousBackupManual;
            init => _previousBackupManual = value;
        }

        /// <summary>
        /// Previous backup end date (found in file system)
        /// </summary>
        [DataMember(Name = "PreviousBackupEndDate", EmitDefaultValue = false)]
        public DateTimeOffset? PreviousBackupEndDate
        {
            get => _previousBackupEndDate;
            init => _previousBackupEndDate = value;
        }

        /// <summary>
        /// Last backup activity date (found in file system)
        /// </summary>
        [DataMember(Name = "LastActivityDate", EmitDefaultValue = false)]
        public DateTimeOffset? LastActivityDate
        {
            get => _lastActivityDate;
            init => _lastActivityDate = value;
        }

        /// <summary>
        /// When last session that ended is dated
        /// </summary>
        [DataMember(Name = "LastSessionEnd", EmitDefaultValue = false)]
        public DateTimeOffset? LastSessionEndDate
        {
            get => _lastSessionEndDate;
            init => _lastSessionEndDate = value;
        }

        /// <summary>
        /// Operating system
        /// Not written when NULL, in order not to consume network or database space
        /// </summary>
        [DataMember(Name = "ClientOS", EmitDefaultValue = false)]
        public SystemInformation ClientOS
        {
            get => _clientOS;
            init => _clientOS = value;
        }

        /// <summary>
        /// Total size allocated for BackupSpace directory
        /// </summary>
        [DataMember(Name = "AllowedSpace", EmitDefaultValue = false)]
        public SizeValue AllowedSpace
        {
            get => _allowedSpace;
            init => _allowedSpace = value;
        }

        /// <summary>
        /// Total size physically used for BackupSpace directory
        /// </summary>
        [DataMember(Name = "UsedSpace", EmitDefaultValue = false)]
        public SizeValue UsedSpace
        {
            get => _usedSpace;
            init => _usedSpace = value;
        }

        /// <summary>
        /// Set if multiple hosts are found
        /// </summary>
        [DataMember(Name = "MultipleHosts", EmitDefaultValue = false)]
        public IReadOnlyList<string> MultipleHosts
        {
            // The list is stored as given, so it should not be changed after the event is built.
            get => _multipleHosts;
            init => _multipleHosts = value;
        }

        /// <summary>
        /// Summary of the operation the event reports, as the server sends it; null when it has none.
        /// </summary>
        [DataMember(Name = "OperationSummary", EmitDefaultValue = false)]
        public OperationSummary OperationSummary { get; init; }
    }
}
