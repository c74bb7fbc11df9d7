/*
 * Wraps a ReaderWriterLockSlim in an IDisposable: the constructor enters the lock in the mode
 * given by the purpose, and disposing exits that same mode, so it fits a using block. An
 * upgradable read can also be raised to write through WriteLock. The disposable that WriteLock
 * returns exits only the write part and must be disposed before the outer lock. If entering fails,
 * the exception chain and a stack trace are written to the console and the exception is rethrown.
 */
using System;
using System.Text;
using System.Threading;

namespace GalrozaOne.MetaAssembly.Threading;

/// <summary>
/// RW lock wrapped in an IDisposable
/// </summary>
public sealed class ReadWriteLock : IDisposable
{
    /// <summary>
    /// Assigned only after the enter call returns, so it stays null when entering failed, and
    /// DisposeInternal then skips exiting a lock that was never held.
    /// </summary>
    private readonly ReaderWriterLockSlim? _lock;
    private readonly ReadWriteLockPurpose _purpose;

    /// <summary>
    /// Initializes a new instance of the <see cref="ReadWriteLock"/> class.
    /// </summary>
    /// <param name="lock">The lock.</param>
    /// <param name="purpose">The purpose.</param>
    /// <exception cref="System.ArgumentOutOfRangeException"></exception>
    public ReadWriteLock(ReaderWriterLockSlim @lock, ReadWriteLockPurpose purpose)
    {
        try
        {
            _purpose = purpose;
            switch (_purpose)
            {
                case ReadWriteLockPurpose.ReadOnly:
                    @lock.EnterReadLock();
                    break;
                case ReadWriteLockPurpose.UpgradableRead:
                    @lock.EnterUpgradeableReadLock();
                    break;
                case ReadWriteLockPurpose.ReadWrite:
                    @lock.EnterWriteLock();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(purpose), purpose, null);
            }
            _lock = @lock;
        }
        catch (Exception x)
        {
            Console.WriteLine($"Exception while creating ReadWriteLock: {GetExceptionString(x)}");
            throw;
        }
    }

    /// <summary>
    /// Builds the text for the console message: the exception and all its inner exceptions, a
    /// separator, then the current stack trace with two frames skipped.
    /// </summary>
    private string GetExceptionString(Exception x)
    {
        var stringBuilder = new StringBuilder();
        GetExceptionString(x, stringBuilder);
        stringBuilder.AppendLine("–––––––––––––––––––––––––––––––––––––––––––––");
        stringBuilder.AppendLine(new System.Diagnostics.StackTrace(2).ToString());
        return stringBuilder.ToString();
    }
    
    /// <summary>
    /// Appends one exception, preceded by a separator when text is already present, then recurses:
    /// into each of the InnerExceptions of an AggregateException, or into the single InnerException
    /// of any other exception.
    /// </summary>
    private void GetExceptionString(Exception x, StringBuilder sb)
    {
        if (sb.Length > 0)
            sb.AppendLine("–––––––––––––––––––––––––––––––––––––––––––––");
        sb.AppendLine(x.ToString());

        // recurse...
        switch (x)
        {
            case AggregateException ae:
                foreach (var ax in ae.InnerExceptions)
                    GetExceptionString(ax, sb);
                break;
            default:
                if (x.InnerException is {} ix)
                    GetExceptionString(ix, sb);
                break;
        }
    }
    
    /// <summary>
    /// Upgrades the lock to write
    /// </summary>
    /// <returns>a lock to be disposed</returns>
    public IDisposable WriteLock() =>
        _purpose switch
        {
            ReadWriteLockPurpose.ReadOnly => throw new InvalidOperationException("RW lock was not entered as upgradable to write"),
            ReadWriteLockPurpose.UpgradableRead => UpgradeToWriteLockInternal(_lock!),
            ReadWriteLockPurpose.ReadWrite => null,
            _ => throw new ArgumentOutOfRangeException("Unsupported state", innerException: null),
        };

    /// <summary>
    /// Enters the write lock.
    /// </summary>
    /// <param name="lock">The lock.</param>
    /// <returns></returns>
    private static IDisposable UpgradeToWriteLockInternal(ReaderWriterLockSlim @lock)
    {
        // Entering write while the upgradable read is held performs the upgrade; the returned
        // disposable exits only the write lock, so the upgradable read stays held until this
        // wrapper is disposed.
        @lock.EnterWriteLock();
        return Disposable.Create(x => x.ExitWriteLock(), @lock);
    }

    #region IDisposable Members

    private void DisposeInternal(bool disposing)
    {
        if (_lock == null)
            return;
        try
        {
            // Exits the mode that matches the purpose given at construction, because
            // ReaderWriterLockSlim requires each exit to match the kind of lock that was entered.
            switch (_purpose)
            {
                case ReadWriteLockPurpose.ReadOnly:
                    _lock.ExitReadLock();
                    break;
                case ReadWriteLockPurpose.UpgradableRead:
                    _lock.ExitUpgradeableReadLock();
                    break;
                case ReadWriteLockPurpose.ReadWrite:
                    _lock.ExitWriteLock();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unsupported state", innerException: null);
            }
        }
        catch (SynchronizationLockException)
        {
            // if an exception is thrown during the creation of ReadWriteLock,
            // it is unlikely the lock is actually held, it results in
            // a SynchronizationLockException in this method
        }
    }

    /// <summary>
    /// Dispose is implemented explicitly, so callers reach it through IDisposable, for example in a
    /// using statement.
    /// </summary>
    void IDisposable.Dispose()
    {
        DisposeInternal(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}
