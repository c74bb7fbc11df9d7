using GalrozaOne.Log;
using GalrozaOne.Time;
using GalrozaOne.Utility;

namespace GalrozaOne.Threading;

/// <summary>
/// <see cref="AbortDelegate"/> method helpers
/// </summary>
public static class AbortUtility
{
    /// <summary>
    /// Must abort delegate.
    /// Returns true if not null, and actually <b>requests</b> stopping.
    /// Maybe it will stop now, maybe ASAP.
    /// </summary>
    /// <param name="abortDelegate"></param>
    /// <returns></returns>
    public static bool MustStop(this AbortDelegate abortDelegate) => abortDelegate != null && abortDelegate() >= AbortType.AsSoonAsPossible;

    /// <summary>
    /// Must stop now.
    /// returns true if not null, and actually <b>requests</b> stopping now
    /// </summary>
    /// <param name="abortDelegate"></param>
    /// <returns></returns>
    public static bool MustStopNow(this AbortDelegate abortDelegate) => abortDelegate != null && abortDelegate() == AbortType.Now;

    /// <summary>
    /// Stops at specified time.
    /// </summary>
    /// <param name="duration">The duration.</param>
    /// <param name="stopNow">If stopping must be non-blocking, this must be true (default: false)</param>
    /// <returns></returns>
    public static AbortDelegate StopIn(TimeSpan? duration, bool stopNow = false)
    {
        // A null duration means no time limit, so callers get a null delegate, which MustStop
        // treats as never stopping.
        if (duration == null)
            return null;
        // The end time is fixed once, when the delegate is created, not when it is first called.
        var endTime = duration == null ? null : GalrozaOne.Time.Now.DateTimeUtc + duration;
        return () =>
        {
            // The clock is read on every call, so the same delegate starts returning a stop
            // request once the end time passes.
            var now = GalrozaOne.Time.Now.DateTimeUtc; // may have shifted
            if (!endTime.IsExpired(now))
                return AbortType.Continue;
            // Once expired, the result is the same every time: either always Now or always
            // AsSoonAsPossible.
            if (stopNow)
            {
                Log9.WriteDebug($"Requesting stop now");
                return AbortType.Now;
            }
            else
            {
                Log9.WriteDebug($"Requesting stop ASAP (time out: now is {now}, end is {endTime})");
                return AbortType.AsSoonAsPossible;
            }
        };
    }

    /// <summary>
    /// Makes a abort delegate from two.
    /// </summary>
    /// <param name="a">The a.</param>
    /// <param name="b">The b.</param>
    /// <returns></returns>
    public static AbortDelegate Or(this AbortDelegate a, AbortDelegate b)
    {
        // A null side adds nothing, so the other delegate is returned as is and no wrapper is
        // allocated.
        if (a == null)
            return b;
        if (b == null)
            return a;
        // Both delegates are called every time, and the stronger request wins, so Now beats
        // AsSoonAsPossible.
        return () => a() .Or(b());
    }
}
