/*
 * Holds a volume identifier, optionally qualified by a disk identifier, and joins them as
 * "disk\volume". FromFullVolumeID parses that form back into the two parts. Matching compares only
 * the volume part and ignores the disk.
 */
using System;
using System.Diagnostics;
using JetBrains.Annotations;

namespace GalrozaOne.IO.FS9;

[DebuggerDisplay("{" + nameof(FullVolumeID) + "}")]
public class VolumeID
{
    private readonly string _id;
    private readonly string _diskId;

    public VolumeID(string id, string diskId)
    {
        _id = id;
        _diskId = diskId;
    }

    public string ID => _id;

    [CanBeNull]
    public string DiskID => _diskId;

    public string FullVolumeID
    {
        get
        {
            // Example: disk "D1" and id "V2" give "D1\V2"; with a null disk the result is just
            // "V2".
            if (DiskID != null) return DiskID + "\\" + ID;
            return ID;
        }
    }

    public static VolumeID FromFullVolumeID(string fullVolumeID)
    {
        if (fullVolumeID == null)
            return null;
        var split = fullVolumeID.Split('\\');
        // One segment means there is no disk, and two mean disk then volume. A string with two or
        // more backslashes, such as "a\b\c", throws.
        switch (split.Length)
        {
            case 1: return new VolumeID(fullVolumeID, null);
            case 2: return new VolumeID(split[1], split[0]);
            default: throw new FormatException($"Unknown volume format \u201c{fullVolumeID}\u201d");
        }
    }

    public bool Matches(VolumeID volumeID)
    {
        // Only ID is compared, so two volumes on different disks with the same ID still match.
        return ID == volumeID?.ID;
    }

    public bool Matches(string fullVolumeID)
    {
        // A null string parses to null, and a string with too many backslashes throws instead of
        // returning false.
        return Matches(FromFullVolumeID(fullVolumeID));
    }
}
