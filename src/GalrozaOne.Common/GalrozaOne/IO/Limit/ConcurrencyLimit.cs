using GalrozaOne.Log;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.Limit;
/// <summary>
/// Request throttling for concurrency
/// </summary>
public class ConcurrencyLimit : ILimit
{
    private readonly int maximumThreads;
    private readonly string mailbox;
    private int runningThreads;
    /// <summary>
    /// The event starts signaled, so the first thread that finds the pool full falls through its
    /// first wait and then checks the count again.
    /// </summary>
    private readonly AutoResetEvent autoResetEvent = new(true);
    private readonly object objectLock = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="ConcurrencyLimit" /> class.
    /// </summary>
    /// <param name="maximumThreads">Maximum actives FTP requests</param>
    /// <param name="mailbox">The mailbox</param>
    public ConcurrencyLimit(int maximumThreads, string mailbox)
    {
        this.maximumThreads = maximumThreads;
        this.mailbox = mailbox;
    }

    /// <summary>
    /// Tries to reserve...
    /// </summary>
    /// <summary>
    /// Runs the function once a thread slot is free; the quantity is not counted by this limit.
    /// </summary>
    public TResult Process<TResult>(Func<TResult> func, long quantity)
    {
        Enter();
        try
        {
            return func();
        }
        finally
        {
            Exit();
        }
    }

    private void Enter()
    {
        // The loop re-checks the count after each wake-up, since an auto-reset event wakes only
        // one waiter per Set and a signal may already be stale.
        while (true)
        {
            lock (objectLock)
                if (this.runningThreads < maximumThreads)
                {
                    this.runningThreads++;
                    break;
                }
            Log9.WriteDebug($"{mailbox} concurrency throttle: waiting for thread");
            autoResetEvent.WaitOne();
        }
    }

    private void Exit()
    {
        lock (objectLock)
        {
            this.runningThreads--;
            // Each release wakes at most one waiter. A Set with nobody waiting stays pending, so a
            // later waiter returns at once and checks the count again.
            autoResetEvent.Set();
        }
    }
}
