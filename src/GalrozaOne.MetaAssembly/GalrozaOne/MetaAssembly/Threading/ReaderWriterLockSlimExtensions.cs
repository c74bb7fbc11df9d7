using System;
using System.Threading;

namespace GalrozaOne.MetaAssembly.Threading;

/// <summary>
/// Scoped locks on <see cref="ReaderWriterLockSlim"/>: each enters the lock and leaves it when disposed.
/// </summary>
public static class ReaderWriterLockSlimExtensions
{
    /// <summary>
    /// Enters the read lock.
    /// </summary>
    public static ReadWriteLock ReadOnlyLockScope(this ReaderWriterLockSlim @lock) => new(@lock, ReadWriteLockPurpose.ReadOnly);

    /// <summary>
    /// Enters the upgradeable read lock (see <see cref="ReadWriteLock.WriteLock"/> to write).
    /// </summary>
    public static ReadWriteLock UpgradableReadLockScope(this ReaderWriterLockSlim @lock) => new(@lock, ReadWriteLockPurpose.UpgradableRead);

    /// <summary>
    /// Enters the write lock.
    /// </summary>
    public static ReadWriteLock ReadWriteLockScope(this ReaderWriterLockSlim @lock) => new(@lock, ReadWriteLockPurpose.ReadWrite);
}
