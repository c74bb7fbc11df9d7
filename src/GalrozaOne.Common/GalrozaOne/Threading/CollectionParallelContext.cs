namespace GalrozaOne.Threading;

/// <summary>
/// Context Parallelizer using a parallel context (typically getting job from a queue) and a list of fibers.
/// /!\ Despite fibers provide their own context, it is exceptionnally shared (and originated from calling fiber)
/// when items are pushed.
/// </summary>
public class CollectionParallelContext<TItem> : ParallelContext<TItem>, IDisposable
{
    private IEnumerator<TItem> _items;
    private readonly object _syncRoot = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="CollectionParallelContext<TItem>"/> class.
    /// </summary>
    /// <param name="items">The items.</param>
    /// <param name="action">The callback processing each item; callback will be call from different fibers.</param>
    public CollectionParallelContext(IEnumerable<TItem> items, Action<TItem> action) : base(action)
        => _items = items.GetEnumerator();

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
        lock (_syncRoot)
        {
            // A null enumerator means it is already disposed, so repeated Dispose calls do
            // nothing.
            if (_items == null)
                return;
            _items.Dispose();
            _items = null;
        }
    }

    /// <summary>
    /// Gets the next item.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>
    /// true if there is an item
    /// </returns>
    protected override bool GetNextItem(out TItem item)
    {
        // Fibers call this at the same time, so MoveNext and Current are read under one lock to
        // keep each item with a single fiber.
        lock (_syncRoot)
        {
            // After exhaustion or Dispose, every fiber gets false instead of touching a disposed
            // enumerator.
            if (_items == null)
            {
                item = default;
                return false;
            }

            if (!_items.MoveNext())
            {
                // Disposes as soon as the sequence runs out; the lock is reentrant, so calling
                // Dispose while holding it is allowed.
                Dispose();
                item = default;
                return false;
            }

            item = _items.Current;
            return true;
        }
    }

    /// <summary>
    /// Ends all fibers (not needed here)
    /// </summary>
    protected override void EndFibers()
    {
    }
}
