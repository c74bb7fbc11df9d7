using GalrozaOne.Log;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.Limit;

/// <summary>
/// Quantity limiter.
/// </summary>
public class SimpleQuantityLimit : ILimit
{
    private readonly long maximumQuantity;
    private readonly TimeSpan delay;
    private readonly string mailbox;
    private readonly string description;

    private long actualQuantity;
    private DateTime actualStart;

    private readonly object objectLock = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="SimpleQuantityLimit"/> class.
    /// </summary>
    /// <param name="maximumQuantity">The maximum quantity.</param>
    /// <param name="delay">The maximum delay when <paramref name="maximumQuantity"/> is reached.</param>
    /// <param name="mailbox">The mailbox.</param>
    /// <param name="description">The description.</param>
    public SimpleQuantityLimit(long maximumQuantity, TimeSpan delay, string mailbox, string description)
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
    TResult ILimit.Process<TResult>(Func<TResult> func, long quantity)
    {
        // Throttling happens before func runs; func itself runs outside the lock.
        AddQuantity(quantity);
        return func();
    }

    private void AddQuantity(long quantity)
    {
        if (quantity == 0)
            return;

        lock (objectLock)
        {
            var now = Time.Now.DateTimeUtc;
            var elapsed = now - actualStart;
            // The default actualStart gives a huge elapsed time, so the first nonzero call always
            // starts a new period.
            if (elapsed > this.delay)
            {
                // this amount started a new period
                this.actualQuantity = quantity;
                this.actualStart = now;
            }
            else
            {
                // period not reached
                if (this.actualQuantity + quantity > maximumQuantity)
                {
                    // too much, we have to wait!
                    var remainingDelay = this.delay - elapsed;
                    // The sleep happens while the lock is held, so every other caller blocks until
                    // this wait ends. For example, with delay 10 s and 4 s elapsed, the sleep
                    // lasts 6 s.
                    Log9.WriteDebug($"{mailbox} {description} quantity throttle: {remainingDelay}");
                    FiberUtility.Sleep(remainingDelay);
                    // new period
                    this.actualQuantity = quantity;
                    this.actualStart = Time.Now.DateTimeUtc;
                }
                else
                    this.actualQuantity += quantity;
            }
        }
    }
}
