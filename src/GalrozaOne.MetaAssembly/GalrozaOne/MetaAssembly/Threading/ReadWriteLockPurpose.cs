namespace GalrozaOne.MetaAssembly.Threading;

/// <summary>
/// RW lock purpose
/// </summary>
public enum ReadWriteLockPurpose
{
    /// <summary>
    /// Chooses the ReaderWriterLockSlim mode that ReadWriteLock enters. Only UpgradableRead allows
    /// WriteLock to upgrade to write.
    /// </summary>
    ReadOnly,
    UpgradableRead,
    ReadWrite,
}
