/*
 * Shares one disposable among several handles by reference counting. Reference makes another
 * handle on the same SharedEntity and raises its count while holding a lock on it. Each handle's
 * Dispose lowers the count once, and the item is disposed only when the count reaches zero.
 */
namespace GalrozaOne;

/// <summary>
/// Keeps track of disposables
/// </summary>
public class DisposableHandle<TEntity> : IDisposable
    where TEntity : IDisposable
{
    private readonly SharedEntity _entity;
    private bool _disposed;

    public DisposableHandle(TEntity entity)
    {
        _entity = new SharedEntity(entity);
    }

    private DisposableHandle(DisposableHandle<TEntity> source)
    {
        var entity = source._entity;
        lock (entity)
        {
            // Taking a reference after the last handle has released the entity throws rather than
            // reviving it.
            if (entity.ReferenceCount <= 0)
                throw new ObjectDisposedException("Entity has already been disposed");
            _entity = entity;
            _entity.ReferenceCount++;
        }
    }


    public TEntity Entity => _entity.Item;

    public void Dispose()
    {
        var entity = _entity;
        var lockTaken = false;
        try
        {
            Monitor.Enter(entity, ref lockTaken);

            // A repeated Dispose on the same handle is ignored, so it cannot release another
            // handle's share; with two references taken from one handle, the item is disposed on
            // the third distinct Dispose.
            if (_disposed)
                return;
            _disposed = true;
            if (--_entity.ReferenceCount != 0)
                return;
            if (_entity.Item != null)
                _entity.Item.Dispose();
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(entity);
        }
    }

    public DisposableHandle<TEntity> Reference()
    {
        return new DisposableHandle<TEntity>(this);
    }

    public static implicit operator TEntity(DisposableHandle<TEntity> handle)
    {
        return handle.Entity;
    }

    public static implicit operator DisposableHandle<TEntity>(TEntity entity)
    {
        // Each conversion starts its own count of one, separate from any other handle on the same
        // entity.
        return new DisposableHandle<TEntity>(entity);
    }

    private sealed class SharedEntity(TEntity item)
    {
        public readonly TEntity Item = item;
        public int ReferenceCount = 1;
    }
}
