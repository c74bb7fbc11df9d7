// Stand-in for the GuerrillaNtp library's NtpClock (NTP client, not served by a package registry):
// the result of one NTP query, written from its callers and RFC 5905.
namespace GuerrillaNtp;

/// <summary>
/// Clock read from one NTP exchange: the offset between the server's clock and the local one,
/// applied to the local clock on every read.
/// </summary>
public sealed class NtpClock
{
    /// <summary>Clock used when no server could be reached: the local clock, unchanged.</summary>
    public static readonly NtpClock LocalFallback = new(TimeSpan.Zero, TimeSpan.Zero, false);

    public NtpClock(TimeSpan correctionOffset, TimeSpan roundTripTime, bool synchronized = true)
    {
        CorrectionOffset = correctionOffset;
        RoundTripTime = roundTripTime;
        Synchronized = synchronized;
    }

    /// <summary>Offset to add to the local clock to get the server's time.</summary>
    public TimeSpan CorrectionOffset { get; }

    /// <summary>Time the request and answer spent on the network.</summary>
    public TimeSpan RoundTripTime { get; }

    /// <summary>Whether this clock comes from a server's answer.</summary>
    public bool Synchronized { get; }

    /// <summary>Current time, corrected.</summary>
    public DateTimeOffset UtcNow => DateTimeOffset.UtcNow + CorrectionOffset;

    /// <summary>Current time, corrected, in the local time zone.</summary>
    public DateTimeOffset Now => UtcNow.ToLocalTime();
}
