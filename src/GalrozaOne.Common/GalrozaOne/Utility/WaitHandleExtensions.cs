namespace GalrozaOne.Utility;

/// <summary>
/// Wait handle extensions
/// </summary>
public static class WaitHandleExtensions
{
    /// <summary>
    /// Sets (true) or resets (false) a <see cref="ManualResetEventSlim"/>
    /// </summary>
    public static void Set(this ManualResetEventSlim manualResetEventSlim, bool set)
    {
        // true sets and false resets, letting a boolean state drive the event directly.
        if (set)
            manualResetEventSlim.Set();
        else
            manualResetEventSlim.Reset();
    }

    /// <summary>
    /// Waits the specified manual reset event slim, optionally for some time
    /// </summary>
    /// <param name="manualResetEventSlim">The manual reset event slim.</param>
    /// <param name="timeout">The timeout, if specified.</param>
    public static void Wait(this ManualResetEventSlim manualResetEventSlim, TimeSpan? timeout)
    {
        // A null timeout waits without limit; whether the event was signalled is discarded.
        _ = manualResetEventSlim.Wait(timeout ?? Timeout.InfiniteTimeSpan);
    }
}
