using GalrozaOne.IO.FS9;
using GalrozaOne.Reflection;

/// <summary>
/// Agent core API: the encrypted volumes (their keys and locks) and the static invokers of the execution points
/// </summary>
internal sealed partial class AgentCoreApi
{
    /// <summary>
    /// The encryption key of a volume, as the drives of the file system give it (null when none holds it)
    /// </summary>
    private static string? GetDiskEncryptionKey(VolumeID volumeID, IFileSystem9 fileSystem)
        => fileSystem.AsService<IDriveFileSystem9>()?.LoadEncryptionKey(volumeID);

    /// <summary>
    /// Whether a volume is locked, as the drives of the file system tell
    /// </summary>
    private static bool IsDiskLocked(VolumeID volumeID, IFileSystem9 fileSystem)
        => fileSystem.AsService<IDriveFileSystem9>()?.IsVolumeLocked(volumeID) ?? false;

    /// <summary>
    /// The volume a schedule replicates to locally (null when it replicates nowhere)
    /// </summary>
    private static string? GetLocalReplicationVolume(GalrozaOne.Backup.Api.Data.Schedule schedule) => schedule.LocalReplicationVolume;

    private static bool IsNotNull(string? volume) => volume != null;

    private static object? InvokeGetDiskEncryptionKey(object target, object[] arguments)
        => ((AgentCoreApi)target).GetVolumeEncryptionKey((string)arguments[0]);

    private static object InvokeIsDiskLocked(object target, object[] arguments)
        => ((AgentCoreApi)target).IsVolumeLocked((string)arguments[0]);

    private static object InvokeQueueBackupTargets(object target, object[] arguments)
        => ((AgentCoreApi)target).QueueBackupTargets((string[])arguments[0], (string[])arguments[1], (bool)arguments[2], (bool)arguments[3],
            (int?)arguments[4]);
}
