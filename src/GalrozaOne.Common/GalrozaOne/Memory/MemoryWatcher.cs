/*
 * Forces garbage collections from a background schedule. Start records the current heap size as a
 * baseline, keeps the parameters in shared static state and registers CollectMemoryWhenPossible
 * with Fiber.StartEvery on a one-minute interval. Each run collects when the heap exceeds an
 * absolute threshold, has grown enough since the baseline, or when enough time has passed since
 * the last automatic collection; any exception is swallowed. After a collection the measured heap
 * becomes the new baseline. Start must run before any check, because parameters begins as null.
 */
using GalrozaOne.Threading;
using GalrozaOne.Utility;

// ReSharper disable once CheckNamespace
namespace GalrozaOne.Memory;

/// <summary>
/// Auto-GC
/// </summary>
public static class MemoryWatcher
{
    private static long oldMemoryValue;
    private static DateTime? lastAutoCollect;

    private static MemoryWatcherParameters parameters = null!;

    public static void Start(MemoryWatcherParameters parameters)
    {
        oldMemoryValue = GC.GetTotalMemory(false);

        MemoryWatcher.parameters = parameters;

        Fiber.StartEvery(CollectMemoryWhenPossible, UnitsUtility.Minutes(1), "MemoryWatcher", false);
    }

    private static void CollectMemoryWhenPossible()
    {
        try
        {
            if (ShouldCollect() || IsTimeToCheck())
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                var newMemoryValue = GC.GetTotalMemory(true);
                lastAutoCollect = Time.Now.DateTimeUtc;
                oldMemoryValue = newMemoryValue;
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Whether memory value justify a collect
    /// </summary>
    /// <returns></returns>
    private static bool ShouldCollect()
    {
        var totalMemory = GC.GetTotalMemory(false);
        return IsMemoryThresholdReached(totalMemory) || IsVariationReached(totalMemory);
    }

    private static bool IsMemoryThresholdReached(long totalMemory)
    {
        if (parameters.MemoryThreshold != null)
            if (totalMemory > parameters.MemoryThreshold)
                return true;

        return false;
    }

    private static bool IsVariationReached(long totalMemory)
    {
        if (parameters.MinimumMemoryVariation is not null
            || parameters.MemoryRatioVariation is not null
            || parameters.MemoryVariation is not null)
        {
            var memoryVariationValue = totalMemory - oldMemoryValue;
            // Example: a baseline of 100 MB and a current heap of 150 MB give a variation of 50 MB
            // and a ratio of 0.5.
            var memoryVariationRatio = (double)memoryVariationValue / oldMemoryValue;
            // A minimum variation is a hard floor: growth not above it vetoes the collection
            // whatever the other settings say.
            if (parameters.MinimumMemoryVariation is not null
                && !(memoryVariationValue > parameters.MinimumMemoryVariation))
            {
                return false;
            }

            // Past the floor, a veto needs both the ratio and absolute limits set and both unmet.
            // With ratio 0.2 and absolute 50 MB, growth of 10% and 30 MB returns false, while
            // growth of 25% returns true.
            if (parameters.MemoryRatioVariation is not null
                && !(memoryVariationRatio > parameters.MemoryRatioVariation)
                && parameters.MemoryVariation is not null
                && !(memoryVariationValue > parameters.MemoryVariation))
            {
                return false;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Whether it's time to check
    /// </summary>
    /// <returns></returns>
    /// <remarks>
    /// To avoid collecting because
    /// of an "it's too early" and then never checking again
    /// </remarks>
    private static bool IsTimeToCheck()
    {
        // Time-based collection only applies when a ratio variation is configured.
        if (parameters.MemoryRatioVariation is null)
            return false;

        var now = Time.Now.DateTimeUtc;
        if (lastAutoCollect is not null)
        {
            // With a null Timeout the lifted comparison is false, so no time-based collection
            // follows the first one.
            if ((now - lastAutoCollect!.Value) > parameters.Timeout)
                return true;
            return false;
        }

        // Before any automatic collection this returns true, so the first run collects whenever a
        // ratio is configured.
        return true;
    }
}
