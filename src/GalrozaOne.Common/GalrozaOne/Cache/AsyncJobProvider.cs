using GalrozaOne.Aspect;
using GalrozaOne.Exceptions;
using GalrozaOne.Utility;
using System.Reflection;

namespace GalrozaOne.Cache;

/// <summary>
/// A job provider (background process).
/// </summary>
[LightDispose]
public class AsyncJobProvider : IAutoDisposable, IDisposable, IAsyncJobProvider
{
    /// <summary>
    /// Holds at most two queues, keyed by priority: 1 for normal jobs, 0 for jobs marked low
    /// priority. Every access goes through a lock on this dictionary.
    /// </summary>
    private readonly IDictionary<int, AsyncJobQueue> _queues = new Dictionary<int, AsyncJobQueue>();

    /// <summary>
    /// Disposes every queue and empties the map, so a later Queue call would create fresh queues.
    /// </summary>
    public void LightDispose(bool disposing)
    {
        lock (_queues)
        {
            foreach (var queue in _queues.Values)
                queue.SafeDispose();
            _queues.Clear();
        }
    }

    /// <summary>
    /// Gets a value indicating whether any thread is busy.
    /// </summary>
    /// <value>
    ///   <c>true</c> if any thread is busy; otherwise, <c>false</c>.
    /// </value>
    public bool IsBusy
    {
        get
        {
            lock (_queues)
                return _queues.Values.Any(q => q.IsProcessing());
        }
    }

    /// <summary>
    /// Caller must hold the lock on _queues, since this may add to the dictionary. Job types
    /// without JobIDAttribute are rejected.
    /// </summary>
    private AsyncJobQueue GetQueue<TJob>()
    {
        var jobIDAttribute = typeof(TJob).GetCustomAttribute<JobIDAttribute>();
        if (jobIDAttribute == null)
            throw new MisconceptionException("E0092");
        // Normal jobs map to 1 and low-priority jobs to 0, so all job types share one of two
        // queues.
        var priority = !jobIDAttribute.LowPriority ? 1 : 0;
        if (!_queues.TryGetValue(priority, out var queue))
            return _queues[priority] = new AsyncJobQueue(priority);
        return queue;
    }

    /// <summary>
    /// Registers a processor.
    /// </summary>
    /// <typeparam name="TJob">The type of the job.</typeparam>
    /// <param name="processor">The processor.</param>
    public void RegisterProcessor<TJob>(Func<TJob, byte[]?, bool> processor)
    {
        lock (_queues)
            GetQueue<TJob>().RegisterHandler(processor);
    }

    /// <summary>
    /// Queues the specified job.
    /// </summary>
    /// <typeparam name="TJob">The type of the job.</typeparam>
    /// <param name="job">The job.</param>
    public void Queue<TJob>(TJob job, bool processNow = true)
    {
        lock (_queues)
            GetQueue<TJob>().Enqueue(job, processNow);
    }

    /// <summary>
    /// Drains each queue in turn while the lock is held, so no queue can be added during the flush.
    /// </summary>
    public void DebugFlush(bool flushMemory = false)
    {
        lock (_queues)
            _queues.Values.ForEach(q => q.DrainQueue(flushMemory));
    }

    public void Dispose() => this.DisposeSurrogate();
}
