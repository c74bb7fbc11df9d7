namespace GalrozaOne.IO.FS9;

/// <summary>
/// State and sizes of a drive (volume); sizes are in bytes and null when unknown.
/// </summary>
public class DriveInformation
{
    public DriveInformation(DriveAttributes attributes, long? totalSpace, long? usedSpace, long? availableSpace, string? label,
        VolumeID? volumeID = null, object? tag = null, EntryPath? mountPoint = null)
    {
        MountPoint = mountPoint;
        Attributes = attributes;
        TotalSpace = totalSpace;
        UsedSpace = usedSpace;
        AvailableSpace = availableSpace;
        Label = label;
        VolumeID = volumeID;
        Tag = tag;
    }

    public DriveAttributes Attributes { get; }

    public long? TotalSpace { get; }

    public long? UsedSpace { get; }

    public long? AvailableSpace { get; }

    public string? Label { get; }

    public VolumeID? VolumeID { get; }

    /// <summary>The file system's own object for this drive</summary>
    public object? Tag { get; }

    /// <summary>Where the drive is mounted, when the file system knows it</summary>
    public EntryPath? MountPoint { get; set; }
}
