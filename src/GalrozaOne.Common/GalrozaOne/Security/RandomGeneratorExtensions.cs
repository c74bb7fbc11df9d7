namespace GalrozaOne.Security;

/// <summary>
/// More random generations
/// </summary>
public static class RandomGeneratorExtensions
{
    /// <summary>
    /// Generates a random timespan, rounded to minutes.
    /// </summary>
    /// <param name="randomGenerator">The RNG.</param>
    /// <param name="min">The minimum value.</param>
    /// <param name="max">The maximum value.</param>
    /// <returns></returns>
    public static TimeSpan GenerateTimeSpanMinutes(this IRandomGenerator randomGenerator, TimeSpan min, TimeSpan max)
    {
        // Only whole minutes count, because TotalMinutes is truncated by the cast. For example, a
        // span of 90.8 minutes gives a delta of 90 and results from min up to min + 89 minutes.
        var range = max - min;
        var delta = (int)range.TotalMinutes;
        // The upper bound is exclusive, so max itself is never returned; a span under one minute
        // always yields min.
        var rand = randomGenerator.GenerateInt(0, delta);
        return min + TimeSpan.FromMinutes(rand);
    }
}
