namespace GalrozaOne.Async;

/// <summary>
/// Runs synchronous work as tasks.
/// </summary>
public static class AsyncUtility
{
    /// <summary>
    /// Runs the function on the thread pool, giving a task to await its result.
    /// </summary>
    public static Task<TResult> Await<TResult>(Func<TResult> function) => Task.Run(function);
}
