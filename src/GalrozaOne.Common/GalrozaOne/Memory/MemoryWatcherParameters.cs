// ReSharper disable once CheckNamespace

namespace GalrozaOne.Memory;

/// <summary>
/// Settings read by MemoryWatcher; every value is optional and is fixed at construction.
/// </summary>
public class MemoryWatcherParameters
{
    /// <summary>
    /// Size in bytes, compared against GC.GetTotalMemory.
    /// </summary>
    private readonly long? memoryThreshold;
    /// <summary>
    /// Growth in bytes since the last baseline that must be exceeded before any variation-based
    /// collection.
    /// </summary>
    private readonly double? minimumMemoryVariation;
    /// <summary>
    /// Growth as a fraction of the baseline, for example 0.2 for 20%; it also enables the
    /// time-based check.
    /// </summary>
    private readonly double? memoryRatioVariation;
    private readonly long? memoryVariation;
    /// <summary>
    /// Delay after an automatic collection before the time-based check fires again.
    /// </summary>
    private readonly TimeSpan? timeout;

    public MemoryWatcherParameters(
        long? memoryThreshold = null,
        double? minimumMemoryVariation = null,
        double? memoryRatioVariation = null,
        long? memoryVariation = null,
        TimeSpan? timeout = null)
    {
        this.memoryThreshold = memoryThreshold;
        this.minimumMemoryVariation = minimumMemoryVariation;
        this.memoryRatioVariation = memoryRatioVariation;
        this.memoryVariation = memoryVariation;
        this.timeout = timeout;
    }

    public long? MemoryThreshold
        => memoryThreshold;

    public double? MinimumMemoryVariation
        => minimumMemoryVariation;

    public double? MemoryRatioVariation
        => memoryRatioVariation;

    public long? MemoryVariation
        => memoryVariation;

    public TimeSpan? Timeout
        => timeout;
}
