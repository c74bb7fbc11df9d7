namespace GalrozaOne.Cache;

/// <summary>
/// Adapts processors that ignore the byte array argument.
/// </summary>
public static class AsyncJobProviderExtensions
{
    /// <summary>
    /// Registers a processor.
    /// </summary>
    /// <typeparam name="TJob">The type of the job.</typeparam>
    /// <param name="asyncJobProvider">The provider where the processor is registered.</param>
    /// <param name="processor">The processor.</param>
    public static void RegisterProcessor<TJob>(this IAsyncJobProvider asyncJobProvider, Func<TJob, bool> processor) =>
        asyncJobProvider.RegisterProcessor<TJob>((j, b) => processor(j));
}
