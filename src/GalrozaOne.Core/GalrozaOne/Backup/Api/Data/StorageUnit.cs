/*
 * Describes a storage unit as a data contract record built on File, carrying its content type,
 * state, lock and unplug abilities, space figures, creation time, replication flag, volume ID and
 * server address. Incoming "Path" data arrives as an array of segments and is turned into the
 * inherited Path. TargetType then classifies the unit by which of VolumeID, ServerUri and Path are
 * set.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.Backup.Api.Data;

/// <summary>Contains informations about some storage unit</summary>
/// <seealso cref="GalrozaOne.Backup.Api.Data.File" />
[DataContract(Name = nameof(StorageUnit))]
[DebuggerDisplay("StorageUnit Path={Path} / Volume={VolumeID}")]
public record StorageUnit : File
{
    #region Fields and properties

    /// <summary>
    /// With EmitDefaultValue false, the enum's zero value is left out of serialized output.
    /// </summary>
    [DataMember(Name = nameof(UnitType), EmitDefaultValue = false)]
    [Description("Content for storage unit")]
    [DefaultValue(StorageUnitType.Unavailable)]
    public StorageUnitType UnitType { get; set; }

    [DataMember(Name = nameof(State), EmitDefaultValue = false)]
    [Description("State for storage unit")]
    [DefaultValue(StorageUnitState.Available)]
    public StorageUnitState State { get; set; }

    [DataMember(Name = nameof(CanLock), EmitDefaultValue = false)]
    [Description("Indicates if the volume can be locked (meaning its encrypted and unlocked)")]
    public bool CanLock { get; set; }

    [DataMember(Name = nameof(CanUnplug), EmitDefaultValue = false)]
    [Description("Indicates if the volume can be unplug (meaning its usb)")]
    public bool CanUnplug { get; set; }

    [DataMember(Name = nameof(Path), EmitDefaultValue = false)]
    [Description("Full path")]
    public string[]? PathArray
    {
        // The getter always returns null, so this member is never written out. It only accepts
        // incoming "Path" data, converting the segments through EntryPath.Absolute, and a null
        // array clears Path.
        get => null;
        set => Path = value == null ? null : EntryPath.Absolute(value);
    }

    [DataMember(Name = nameof(TotalSpace), EmitDefaultValue = false)]
    [Description("Total space available on this device")]
    public long? TotalSpace { get; set; }

    [DataMember(Name = nameof(AvailableSpace), EmitDefaultValue = false)]
    [Description("Available space on the device")]
    public long? AvailableSpace { get; set; }

    [DataMember(Name = nameof(CreationTime), EmitDefaultValue = false)]
    [Description("Backup date (on physical backups)")]
    public DateTime? CreationTime { get; set; }

    /// <summary>
    /// The contract name differs from the property name, so serialized data uses "LocalCopyTarget"
    /// and renaming the property keeps it.
    /// </summary>
    [DataMember(Name = "LocalCopyTarget", EmitDefaultValue = false)]
    [Description("This storage unit was arbitrarily added and thus can be removed")]
    public bool LocalReplicationTarget { get; set; }

    [DataMember(Name = nameof(VolumeID), EmitDefaultValue = false)]
    [Description("VolumeID, to be used with local replication settings")]
    public string? VolumeID { get; set; }

    [DataMember(Name = nameof(ServerUri), IsRequired = false, EmitDefaultValue = false)]
    public Uri? ServerUri { get; init; }

    #endregion

    /// <summary>
    /// Gets the path that identifies the unit (its full path), or null for a unit without one.
    /// </summary>
    public EntryPath? UniquePath => Path;

    /// <summary>
    /// Gets the type of the target.
    /// </summary>
    /// <value>
    /// The type of the target.
    /// </value>
    public BackupTargetType TargetType
    {
        get
        {
            // The checks run in order of precedence. A unit with both VolumeID and ServerUri
            // reports Volume, and Online is returned only when all three are null.
            if (VolumeID != null)
                return BackupTargetType.Volume;
            if (ServerUri != null)
                return BackupTargetType.OnBox;
            if (Path != null)
                return BackupTargetType.Path;
            return BackupTargetType.Online;
        }
    }
}
