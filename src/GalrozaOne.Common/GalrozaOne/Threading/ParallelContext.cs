using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using GalrozaOne.Information;
using GalrozaOne.MetaAssembly.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.Threading;

/// <summary>
/// Parallel execution context
/// </summary>
/// <typeparam name="TItem">The type of the item.</typeparam>
public abstract class ParallelContext<TItem>
{
    /// <summary>
    /// Gets the work action for each item
    /// </summary>
    /// <value>
    /// The action.
    /// </value>
    public Action<TItem> Action { get; }

    private readonly object _fibersManagerLock = new object();
    private readonly List<Fiber> _fibers = new List<Fiber>();

    /// <summary>
    /// Gets the fibers.
    /// </summary>
    /// <value>
    /// The fibers.
    /// </value>
    protected ImmutableArray<Fiber> Fibers
    {
        // Returns a snapshot copy, so callers may enumerate it while workers are added or removed.
        get { lock (_fibersManagerLock) return ImmutableCollectionsMarshal.AsImmutableArray(_fibers.ToArray()); }
    }

    private readonly object _exceptionsLock = new object();
    private readonly IList<Exception> _exceptions = new List<Exception>();

    public ImmutableArray<Exception> Exceptions
    {
        get { return GetExceptions(); }
    }

    private ImmutableArray<Exception> GetExceptions()
    {
        lock (_exceptionsLock)
            return ImmutableCollectionsMarshal.AsImmutableArray(_exceptions.ToArray());
    }

    /// <summary>
    /// Adds the exception, so it will be raised if anything went wrong
    /// </summary>
    /// <param name="e">The e.</param>
    public void AddException(Exception e)
    {
        lock (_exceptionsLock)
            _exceptions.Add(e);
    }

    private readonly object _threadCountsLock = new object();
    private int _threadsCount;

    /// <summary>
    /// Starts the thread.
    /// </summary>
    public void StartThread()
    {
        // The first started worker clears Idle and the last one to end sets it; the lock keeps the
        // count change and the event change together.
        lock (_threadCountsLock)
            if (Interlocked.Increment(ref _threadsCount) == 1)
                Idle.Reset();
    }

    /// <summary>
    /// Ends the thread.
    /// </summary>
    public void EndThread()
    {
        lock (_threadCountsLock)
            if (Interlocked.Decrement(ref _threadsCount) == 0)
                Idle.Set();
    }

    /// <summary>
    /// Running threads
    /// </summary>
    private int _runningThreads;

    protected int RunningFibers => _runningThreads;

    /// <summary>
    /// Idle manager
    /// </summary>
    protected readonly ManualResetEventSlim Idle = new ManualResetEventSlim(true);

    protected ParallelContext(Action<TItem> action)
    {
        Action = action;
    }

    /// <summary>
    /// Runs the action in another thread on all items
    /// </summary>
    /// <param name="useCurrentThread">if set to <c>true</c> the calling thread is used for parallel processing</param>
    /// <param name="maximumThreadsCount">Maximum numbers of threads used. Could be null (number of processors).</param>
    /// <returns>a way to dispose items</returns>
    public IDisposable Run(bool useCurrentThread, int? maximumThreadsCount)
    {
        if (useCurrentThread)
            StartThread();
        // With useCurrentThread the caller counts as one of threadsCount, so only threadsCount - 1
        // new fibers start; e.g. 4 gives three new fibers plus the caller.
        int threadsCount = maximumThreadsCount ?? OSInformation.NumberOfProcessors;
        for (int index = useCurrentThread ? 1 : 0; index < threadsCount; index++)
        {
            // Counted before the fiber starts, so Idle cannot be set before every worker has been
            // accounted for.
            StartThread();
            var fiber = Fiber.Start($"{Fiber.Current.Name} // #{index}", RunFibers, null, ThreadPriority.Normal);
            lock (_fibersManagerLock)
                _fibers.Add(fiber);
        }

        if (useCurrentThread)
            RunFibers();
        return Utility.Disposable.Create(Dispose);
    }

    protected void WaitFibersEnded()
    {
        Idle.Wait();
    }

    private void RunFibers()
    {
        lock (_fibersManagerLock)
            _fibers.Add(Fiber.Current);
        try
        {
            // An exception from Action or GetNextItem ends this worker's loop; it is stored and
            // rethrown when the result of Run is disposed.
            while (GetNextItem(out var item))
                try
                {
                    Interlocked.Increment(ref _runningThreads);
                    Action(item);
                }
                finally
                {
                    Interlocked.Decrement(ref _runningThreads);
                }
        }
        catch (Exception ex)
        {
            AddException(ex);
        }
        finally
        {
            EndThread();
            lock (_fibersManagerLock)
                _fibers.Remove(Fiber.Current);
        }
    }

    protected abstract bool GetNextItem(out TItem item);

    private void Dispose()
    {
        // Workers are told to stop, then waited for, and only after that are the exceptions
        // collected, so none raised during shutdown is missed.
        EndFibers();
        WaitFibersEnded();
        var exceptions = Exceptions;
        if (!exceptions.Any())
            return;
        // Only the first recorded exception is thrown; the rest stay readable through Exceptions.
        throw exceptions.First().PreserveStackTrace();
    }

    protected abstract void EndFibers();
}
