using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.Unix.IO.FS9;

/// <summary>
/// The volume members that the IDriveFileSystem9 part calls: a volume is a mounted drive, named by its mount point.
/// </summary>
public abstract partial class PosixFileSystem9
{
    /// <summary>The file, in a volume's root, that holds its encryption key</summary>
    private const string encryptionKeyName = ".encryption.key";

    /// <summary>The file, in a volume's root, whose presence marks the volume locked</summary>
    private const string lockLabel = ".locked";

    /// <summary>The key file of the last temporary unlock</summary>
    private EntryPath? encryptionKeyPath;

    /// <summary>The mount paths given by <see cref="MountVolume"/>, by volume</summary>
    private readonly ConcurrentDictionary<VolumeID, EntryPath> mountPoints = new();

    /// <summary>
    /// Paths of this system are local paths: an FS9 path maps to itself.
    /// </summary>
    private static EntryPath Map(EntryPath entryPath) => entryPath;

    /// <summary>
    /// The root of a volume: its ID is its mount point.
    /// </summary>
    private static EntryPath Map(VolumeID volumeID) => EntryPath.FromUnix(volumeID.ID);

    /// <summary>
    /// The FS9 path of a local path.
    /// </summary>
    private static EntryPath MapFromLocal(string? localPath) => EntryPath.FromUnix(localPath);

    private static EntryPath ToRelative(string localPath) => EntryPath.FromUnix(localPath);

    /// <summary>
    /// The drive that holds <paramref name="anyPath"/>.
    /// </summary>
    private EntryPath GetDrivePath(AnyPath anyPath) => GetOwnerDrive(anyPath) ?? GetEntryPath(anyPath);

    /// <summary>
    /// Locks the volume (writes its lock label) or unlocks it (removes the label).
    /// </summary>
    private void SetVolumeLocked(EntryPath drive, bool locked)
    {
        var label = Dos.Combine(drive, lockLabel);
        if (locked)
            Create(label)?.Dispose();
        else if (this.Exists(label))
            Delete(label);
    }

    /// <summary>
    /// Mounts or unmounts the volume, as the system's file system table describes it.
    /// </summary>
    private static void SetVolumePlugged(EntryPath drive, bool plugged, bool temporary)
    {
        using var process = Process.Start(new ProcessStartInfo(plugged ? "mount" : "umount", ToPath(drive)) { UseShellExecute = false })
                            ?? throw new IOException($"Can’t run {(plugged ? "mount" : "umount")}");
        process.WaitForExit();
        if (process.ExitCode != 0)
            throw new IOException($"{(plugged ? "mount" : "umount")} {ToPath(drive)} failed ({process.ExitCode})");
    }

    /// <summary>
    /// Removes a mount path: the link itself, or the empty directory.
    /// </summary>
    private static void RemoveVirtualDirectory(string localPath)
    {
        if (new FileInfo(localPath).LinkTarget != null)
            File.Delete(localPath);
        else
            Directory.Delete(localPath);
    }

    /// <summary>
    /// Path joining on entry paths.
    /// </summary>
    private static class Dos
    {
        public static EntryPath Combine(EntryPath path, string name) => path / name;
    }
}
