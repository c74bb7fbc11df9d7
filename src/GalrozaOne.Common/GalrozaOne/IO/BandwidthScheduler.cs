using System;
using System.Collections.Generic;

namespace GalrozaOne.IO;

/// <summary>
/// Keeps a transfer rate under a maximum: the bytes pushed over a sliding window of seconds tell how long the next
/// write has to wait.
/// </summary>
public class BandwidthScheduler : IBandwidthScheduler
{
    private readonly TimeSpan _window;
    private readonly Queue<(DateTime Time, long Bytes)> _pushes = new();
    private long _bytesInWindow;

    /// <param name="maximumBytesPerSecond">The rate not to exceed.</param>
    /// <param name="windowSeconds">How many seconds of past transfers the rate is measured over.</param>
    public BandwidthScheduler(int maximumBytesPerSecond, int windowSeconds)
    {
        if (maximumBytesPerSecond <= 0)
            throw new ArgumentOutOfRangeException(nameof(maximumBytesPerSecond));
        MaximumBytesPerSecond = maximumBytesPerSecond;
        _window = TimeSpan.FromSeconds(Math.Max(1, windowSeconds));
    }

    /// <inheritdoc />
    public int MaximumBytesPerSecond { get; }

    /// <inheritdoc />
    public void Push(long bytesWritten) => Push(bytesWritten, DateTime.UtcNow);

    /// <inheritdoc />
    public void Push(long bytesWritten, DateTime now)
    {
        lock (_pushes)
        {
            Trim(now);
            _pushes.Enqueue((now, bytesWritten));
            _bytesInWindow += bytesWritten;
        }
    }

    /// <inheritdoc />
    public TimeSpan GetDelay(long bytesToWrite)
    {
        var now = DateTime.UtcNow;
        lock (_pushes)
        {
            Trim(now);
            // the bytes of the window and these must take at least this long at the maximum rate
            var neededSeconds = (_bytesInWindow + bytesToWrite) / (double)MaximumBytesPerSecond;
            var elapsedSeconds = _pushes.Count > 0 ? (now - _pushes.Peek().Time).TotalSeconds : 0;
            if (neededSeconds <= elapsedSeconds)
                return TimeSpan.Zero;
            return TimeSpan.FromSeconds(Math.Min(neededSeconds - elapsedSeconds, _window.TotalSeconds));
        }
    }

    private void Trim(DateTime now)
    {
        while (_pushes.Count > 0 && now - _pushes.Peek().Time > _window)
            _bytesInWindow -= _pushes.Dequeue().Bytes;
    }
}
