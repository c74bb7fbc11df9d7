/*
 * Supplies the current time from an NTP client, falling back to the system clock. The constructor
 * starts a query, plus a fiber that repeats it at the 24.Hours() interval. GetDateTimeOffset
 * checks whether the pending query has finished, waiting briefly or, when NTP is required, up to a
 * minute. It makes up to 12 attempts, starting a fresh query after each failure, then throws. Once
 * any wait succeeds, synchronized stays set and later calls skip waiting.
 */
using System;
using System.Threading.Tasks;
using GalrozaOne.Aspect;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using GuerrillaNtp;

namespace GalrozaOne.Time;

[LightDispose]
public class NtpReader : IAutoDisposable, IDisposable
{
    private readonly NtpClient ntpClient;
    private Task<NtpClock> queryTask;
    private bool synchronized;
    private readonly IDisposable refreshFiber;

    public NtpReader()
    {
        ntpClient = NtpClient.Default;
        Refresh();
        refreshFiber = Fiber.StartEvery(Refresh, 24.Hours(), "NtpReader refresh", true);
    }

    void IAutoDisposable.LightDispose(bool disposing)
    {
        refreshFiber.Dispose();
    }

    private void Refresh()
    {
        try
        {
            queryTask = ntpClient.QueryAsync();
        }
        catch
        {
            queryTask = null;
        }
    }

    public DateTimeOffset GetDateTimeOffset(bool requireNtp)
    {
        for (var tryCount = 0; tryCount < 12; tryCount++)
        {
            if (IsClockAvailable(requireNtp))
            {
                // Uses the client's last result when there is one; otherwise the local system
                // clock.
                return ntpClient.Last?.Now ?? DateTimeOffset.Now;
            }

            Console.WriteLine($"Error connecting to NTP (try #{tryCount})");
            Refresh();
        }

        throw new InvalidOperationException("Can’t connect to NTP");
    }

    private bool IsClockAvailable(bool requireNtp)
    {
        if (synchronized)
            return true;
        // A null task means QueryAsync threw; this counts as available, so the caller falls back
        // to the system clock.
        var pendingQuery = queryTask;
        if (pendingQuery == null)
            return true;
        // Without requireNtp this method always returns true, and the 10 ms wait only lets a
        // finished query set synchronized. With requireNtp, a timeout or a faulted query returns
        // false and triggers a new query.
        if (requireNtp)
        {
            if (!TryWait(pendingQuery, 1.Minutes()))
                return false;
        }
        else
            TryWait(pendingQuery, 10.Milliseconds());

        return true;
    }
    private bool TryWait(Task task, TimeSpan waitTime)
    {
        try
        {
            // A faulted task makes Wait throw, which is caught and reported as not finished.
            var finished = task.Wait(waitTime);

            if (finished)
                synchronized = true;

            return finished;
        }
        catch
        {
            return false;
        }
    }

    public void Dispose()
    {
        this.DisposeSurrogate();
    }
}
