namespace GalrozaOne.IO.FS9;

using Transactions;
using Security;

/// <summary>
/// Elementary filesystem, which can have mount points, encryption
/// </summary>
public interface IDriveFileSystem9
{
    /// <summary>
    /// Gets the drive roots.
    /// </summary>
    /// <param name="referencePath">The reference path.</param>
    /// <returns></returns>
    /// <remarks>It lists only what is below referencePath.</remarks>
    IEnumerable<EntryPath> GetDrivesBelow(AnyPath referencePath,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null);

    /// <summary>
    /// Gets the volumes.
    /// </summary>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    IEnumerable<DriveInformation> GetVolumes(TransactionSource? transactionSource = null, IdentitySource? identitySource = null);

    /// <summary>
    /// Gets the owner drive.
    /// </summary>
    /// <param name="referencePath">The reference path.</param>
    /// <returns></returns>
    EntryPath? GetOwnerDrive(AnyPath referencePath,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null);

    /// <summary>
    /// Gets the drive information.
    /// </summary>
    /// <param name="anyPath">Any entry in the filesystem, that allows identifying the volume.</param>
    /// <returns></returns>
    DriveInformation GetDriveInformation(AnyPath anyPath,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null);

    #region Volume management

    /// <summary>
    /// Mounts the volume.
    /// </summary>
    /// <param name="volumeID">The volume identifier.</param>
    /// <param name="mountPath">The mount path.</param>
    /// <param name="access">Access to the volume</param>
    /// <param name="temporary">if set to <c>true</c> [temporary].</param>
    /// <returns></returns>
    EntryPath MountVolume(VolumeID volumeID, EntryPath mountPath = null, EntryAccess access = EntryAccess.ReadWrite, bool temporary = true);
    /// <summary>
    /// Unmounts the volume.
    /// </summary>
    /// <param name="mountPath">The mount path.</param>
    void UnmountVolume(EntryPath mountPath);

    /// <summary>
    /// Loads the encryption key, asking silently from ??? if needed
    /// </summary>
    /// <param name="volumeID">The volume identifier.</param>
    /// <returns></returns>
    string LoadEncryptionKey(VolumeID volumeID);

    /// <summary>
    /// Determines whether [is volume locked] [the specified volume identifier]. Locked = does not know encryption key
    /// </summary>
    /// <param name="volumeID">The volume identifier.</param>
    /// <returns></returns>
    bool IsVolumeLocked(VolumeID volumeID);
    /// <summary>
    /// Locks the volume.
    /// </summary>
    /// <param name="volumeID">The volume identifier.</param>
    void LockVolume(VolumeID volumeID);
    /// <summary>
    /// Unlocks the volume.
    /// </summary>
    /// <param name="volumeID">The volume identifier.</param>
    /// <param name="encryptionKey">The encryption key.</param>
    /// <param name="temporary"></param>
    void UnlockVolume(VolumeID volumeID, string encryptionKey, bool temporary = true);

    /// <summary>
    /// Determines whether this instance is plugged the specified volume identifier.
    /// </summary>
    /// <param name="volumeID">The volume identifier.</param>
    /// <returns>
    ///   <c>true</c> if the specified volume identifier is plugged; otherwise, <c>false</c>.
    /// </returns>
    bool IsVolumePlugged(VolumeID volumeID);
    /// <summary>
    /// Plugs the volume.
    /// </summary>
    /// <param name="volumeID">The volume identifier.</param>
    /// <param name="temporary">if set to <c>true</c> [temporary].</param>
    void PlugVolume(VolumeID volumeID, bool temporary = true);
    /// <summary>
    /// Unplugs the volume.
    /// </summary>
    /// <param name="volumeID">The volume identifier.</param>
    void UnplugVolume(VolumeID volumeID);

    #endregion
}
