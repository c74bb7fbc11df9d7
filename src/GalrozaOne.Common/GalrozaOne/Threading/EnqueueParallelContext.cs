using GalrozaOne.Aspect;
using GalrozaOne.Utility;

namespace GalrozaOne.Threading;

/// <summary>
/// Context Parallelizer using a parallel context (typically getting job from a queue) and a list of fibers.
/// /!\ Despite fibers provide their own context, it is exceptionnally shared (and originated from calling fiber)
/// when items are pushed.
/// </summary>
[LightDispose]
public class EnqueueParallelContext<TItem> : ParallelContext<TItem>, IAutoDisposable, IDisposable
{
    private readonly int _queueLength;
    private readonly AutoResetEvent _locker = new(false);
    private readonly AutoResetEvent _emptyQueue = new(true);
    private readonly Queue<(TItem Item, Fiber Fiber)> _items = new();
    private readonly ManualResetEvent _terminateFiber = new(false);
    private readonly WaitHandle[] _waitHandles;
    private readonly object _syncRoot = new();
    private bool _finish;

    /// <summary>
    /// Initializes a new instance of the <see cref="EnqueueParallelContext<TItem>"/> class.
    /// </summary>
    /// <param name="action">The callback processing each item; callback will be call from different fibers.</param>
    /// <param name="queueLength">Maximum length of the queue of awaiting items</param>
    public EnqueueParallelContext(Action<TItem> action, int queueLength = 10) : base(action)
    {
        _queueLength = queueLength;
        _waitHandles = [_locker, _terminateFiber];
    }

    /// <summary>
    /// Disposes (alternative method that does not call GC.SuppressFinalize)
    /// </summary>
    /// <param name="disposing"></param>
    public void LightDispose(bool disposing)
    {
        End();
        _locker.Dispose();
        _emptyQueue.Dispose();
        _terminateFiber.Dispose();
    }

    /// <summary>
    /// Pushes the specified item.
    /// /!\ This method may not return if fibers are not able to process items.
    /// If oyu really need to do that, order your items.
    /// </summary>
    /// <param name="item">The item.</param>
    public void Push(TItem item)
    {
        // Once End or Abort sets _finish, an item pushed later is dropped silently.
        while (!_finish)
        {
            lock (_syncRoot)
                if (_items.Count < _queueLength)
                {
                    // The pushing fiber is kept with the item so a worker can take on its context
                    // before running the action.
                    _items.Enqueue((item, Fiber.Current));
                    // Wakes one waiting worker; AutoResetEvent releases a single waiter per Set.
                    _locker.Set();
                    return;
                }

            // Blocks until a worker removes an item or the context ends, then checks for space
            // again.
            WaitHandle.WaitAny([_emptyQueue, _terminateFiber]);
        }
    }

    /// <summary>
    /// Ends calls to callback.
    /// Lets fibers finish their job, but no Push is allowed.
    /// </summary>
    public void End() => End(false);

    /// <summary>
    /// Aborts the calls to callback.
    /// Remaining napping items are abandoned.
    /// </summary>
    public void Abort() => End(true);

    private void End(bool abort)
    {
        if (_finish)
            return;
        // Abort drops the pending items under the lock; End leaves them for the workers to finish.
        if (abort)
            lock (_syncRoot)
                _items.Clear();
        _finish = true;
        // Wakes every worker waiting on the manual-reset event, so each one sees _finish and an
        // empty queue and returns false.
        _terminateFiber.Set();
        // Waits one minute at a time and stops once Idle is signalled or no fiber is still
        // running.
        do
        {
        } while (!Idle.Wait(UnitsUtility.Minutes(1)) && (Fibers.Any() && RunningFibers != 0));
    }

    /// <summary>
    /// Waits for the last job to be completed.
    /// </summary>
    public void Flush() => Fiber.SleepUntil(IsQueueEmpty, UnitsUtility.Seconds(1), TimeSpan.MaxValue);

    private bool IsQueueEmpty()
    {
        lock (_syncRoot)
            return _items.Count == 0;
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
        while (true)
        {
            // The one-minute timeout makes a worker check the queue again even if a signal was
            // missed.
            if (IsQueueEmpty())
                WaitHandle.WaitAny(_waitHandles, UnitsUtility.Minutes(1));
            lock (_syncRoot)
            {
                // An empty queue ends the worker only after _finish is set; otherwise it loops and
                // waits again.
                if (_items.Count == 0)
                {
                    if (_finish)
                    {
                        item = default;
                        return false;
                    }

                    continue;
                }

                // is there an item ? yes ==> pop it
                (TItem item, Fiber fiber) tuple = _items.Dequeue();
                item = tuple.item;
                var fiber = tuple.fiber;

                // did we call from a different fiber ? so back context to it
                if (fiber.ID != Fiber.Current.ID)
                    fiber.CloneContext(Fiber.Current);

                // tell pushers that there is room
                _emptyQueue.Set();
                return true;
            }
        }
    }

    /// <summary>
    /// Ends all fibers (not needed here)
    /// </summary>
    protected override void EndFibers() => End();

    /// <summary>
    /// Calls the <see cref="LightDispose" /> method.
    /// </summary>
    public void Dispose() => GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);
}
