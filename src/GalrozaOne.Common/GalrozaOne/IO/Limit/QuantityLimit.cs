using GalrozaOne.Log;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.Limit;
/// <summary>
/// Quantity limiter.
/// </summary>
public class QuantityLimit : ILimit
{
    private readonly long maximumQuantity;
    private readonly TimeSpan delay;
    private readonly string mailbox;
    private readonly string description;

    /// <summary>
    /// Entries sorted by time, each holding the time a quantity was recorded and that quantity;
    /// entries older than the window are dropped in GetDelay.
    /// </summary>
    private readonly List<(DateTime startTime, long quantity)> quantities = new();
    /// <summary>
    /// Initializes a new instance of the <see cref="QuantityLimit"/> class.
    /// </summary>
    /// <param name="maximumQuantity">The maximum quantity.</param>
    /// <param name="delay">The maximum delay when <paramref name="maximumQuantity"/> is reached.</param>
    /// <param name="mailbox">The mailbox.</param>
    /// <param name="description">The description.</param>
    public QuantityLimit(long maximumQuantity, TimeSpan delay, string mailbox, string description)
    {
        this.maximumQuantity = maximumQuantity;
        this.delay = delay;
        this.mailbox = mailbox;
        this.description = description;
    }

    /// <summary>
    /// Processes the with specified function.
    /// </summary>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="func">The function.</param>
    /// <param name="quantity">quantity associated to action</param>
    /// <returns>
    /// Result of function
    /// </returns>
    public TResult Process<TResult>(Func<TResult> func, long quantity)
    {
        // The delay is computed before func runs, but the quantity is recorded only after it
        // returns, so calls running at the same time can all pass the check.
        var throttleDelay = GetDelay(quantity);
        if (throttleDelay > TimeSpan.Zero)
        {
            Log9.WriteDebug($"{mailbox} {description} quantity throttle: {throttleDelay}");
            FiberUtility.Sleep(throttleDelay);
        }

        var returnValue = func();

        // If func throws, the quantity is never recorded.
        AddQuantity(quantity);
        return returnValue;
    }

    private void AddQuantity(long quantity, DateTime when)
    {
        // Zero quantities are not stored, so they count neither toward the sum nor toward the
        // entries-needed-before-throttling check.
        if (quantity == 0)
            return;
        lock (quantities)
            quantities.Add((when, quantity));
    }

    private void AddQuantity(long quantity)
    {
        AddQuantity(quantity, Time.Now.DateTimeUtc);
    }

    private TimeSpan GetDelay(long quantity)
    {
        lock (quantities)
        {
            var startTime = Time.Now.DateTimeUtc - delay;
            // Pruning entries older than the window keeps the sum limited to the last `delay`.
            while (quantities.Count > 0 && quantities[0].startTime < startTime)
                quantities.RemoveAt(0);
            // With fewer than two recent entries there is never a delay, even when a single
            // quantity exceeds the maximum.
            if (quantities.Count < 2)
                return TimeSpan.Zero;
            var actualQuantity = quantities.Sum(q => q.quantity) + quantity;
            if (maximumQuantity - actualQuantity >= 0)
                return TimeSpan.Zero;
            // The wait lasts until the oldest entry leaves the window. For example, with delay 10
            // s, an oldest entry 7 s old sits 3 s inside the window, so this returns 3 s. Only one
            // entry expires, so the total may still be over the limit afterwards.
            return quantities[0].startTime - startTime;
        }
    }
}
