using System;
using GalrozaOne.IO.FS9;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Collections.Generic;

namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// Represents a storage unit
    /// </summary>
    [DataContract]
    public class StorageUnit : File
    {
        /// <summary>
        /// Content for storage unit
        /// </summary>
        [DataMember(Name = "UnitType", EmitDefaultValue = false)]
        [DefaultValue(StorageUnitType.Unavailable)]
        [Description("Content for storage unit")]
        public StorageUnitType UnitType { get; set; }

        /// <summary>
        /// State for storage unit
        /// </summary>
        [DataMember(Name = "State", EmitDefaultValue = false)]
        [DefaultValue(StorageUnitState.Available)]
        [Description("State for storage unit")]
        public StorageUnitState State { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this volume can be locked (meaning it's encrypted and unlocked).
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can lock; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "CanLock", EmitDefaultValue = false)]
        [Description("Indicates if the volume can be locked (meaning its encrypted and unlocked)")]
        public bool CanLock { get; set; }

        /// <summary>
        /// Gets or sets full path as an array of strings
        /// </summary>
        /// <value>
        /// Full path
        /// </value>
        [DataMember(Name = "Path", EmitDefaultValue = false)]
        [Description("Full path")]
        public string[] PathArray
        {
            // Always reads as null, so this member is never written out; it only accepts the path
            // on input.
            get { return null;  }
            // A null array clears Path instead of building an empty absolute path.
            set { Path = value == null ? null : EntryPath.Absolute((IEnumerable<string>)value); }
        }

        /// <summary>
        /// Gets or sets the total space available on this device
        /// </summary>
        /// <value>
        /// The total space.
        /// </value>
        [DataMember(Name="TotalSpace", EmitDefaultValue = false)]
        [Description("Total space available on this device")]
        public long? TotalSpace { get; set; }

        /// <summary>
        /// Gets or sets the space available on this device
        /// </summary>
        /// <value>
        /// Available space.
        /// </value>
        [DataMember(Name="AvailableSpace", EmitDefaultValue = false)]
        [Description("Available space on the device")]
        public long? AvailableSpace { get; set; }

        /// <summary>
        /// Gets or sets the creation time.
        /// </summary>
        /// <value>
        /// The creation time.
        /// </value>
        [DataMember(Name = "CreationTime", EmitDefaultValue = false)]
        [Description("Backup date (on physical backups)")]
        public DateTime? CreationTime { get; set; }

        /// <summary>
        /// Gets or sets the value that indicates if this storage unit was arbitrarily added and thus removable.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this storage unit is a local replication target; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "LocalCopyTarget", EmitDefaultValue = false)]
        [Description("This storage unit was arbitrarily added and thus can be removed")]
        public bool LocalReplicationTarget { get; set; }

        /// <summary>
        /// Gets or sets the volume ID.
        /// </summary>
        /// <value>
        /// The volume ID, to be used with local replication settings.
        /// </value>
        [DataMember(Name = "VolumeID", EmitDefaultValue = false)]
        [Description("VolumeID, to be used with local replication settings")]
        public string VolumeID { get; set; }
    }
}
