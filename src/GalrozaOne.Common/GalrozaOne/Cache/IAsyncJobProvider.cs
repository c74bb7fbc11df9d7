namespace GalrozaOne.Cache;

/// <summary>
/// This should update cache entries
/// </summary>
public interface IAsyncJobProvider
{
    /// <summary>
    /// Gets a value indicating whether this instance is busy.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is busy; otherwise, <c>false</c>.
    /// </value>
    bool IsBusy { get; }

    /// <summary>
    /// Registers the processor.
    /// </summary>
    /// <typeparam name="TJob">The type of the job.</typeparam>
    /// <param name="processor">The processor.</param>
    void RegisterProcessor<TJob>(Func<TJob, byte[], bool> processor);
    /// <summary>
    /// Queues the specified job.
    /// </summary>
    /// <param name="job">The job.</param>
    /// <param name="processNow">if set to <c>true</c> [process now].</param>
    void Queue<TJob>(TJob job, bool processNow = true);
}
