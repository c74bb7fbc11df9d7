/*
 * Static clock entry points backed by one shared NtpReader. DateTime and DateTimeUtc derive from
 * the NTP-backed offset, while LocalDateTime reads the system clock directly.
 * SynchronizedDateTimeOffset requires NTP and can throw.
 */
using System;

namespace GalrozaOne.Time;

public static class Now
{
    private static readonly NtpReader ntpReader = new();

    public static DateTime LocalDateTime => DateTime.Now;

    public static DateTime DateTime => DateTimeOffset.LocalDateTime;

    public static DateTime DateTimeUtc => DateTimeOffset.UtcDateTime;

    public static DateTimeOffset DateTimeOffset => GetDateTimeOffset(false);

    public static DateTimeOffset SynchronizedDateTimeOffset => GetDateTimeOffset(true);

    private static DateTimeOffset GetDateTimeOffset(bool requireNtp)
    {
        return ntpReader.GetDateTimeOffset(requireNtp);
    }
}
