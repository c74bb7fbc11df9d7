using System;
using System.Diagnostics;

namespace GalrozaOne.Utility;

/// <summary>
/// Lap timing with a <see cref="Stopwatch"/>.
/// </summary>
public static class StopwatchExtensions
{
    /// <summary>
    /// Returns the time elapsed since the start or the previous lap, and starts a new lap.
    /// </summary>
    public static TimeSpan NewLap(this Stopwatch stopwatch)
    {
        var lap = stopwatch.Elapsed;
        stopwatch.Restart();
        return lap;
    }
}
