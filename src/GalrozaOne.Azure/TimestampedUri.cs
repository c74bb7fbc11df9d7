/*
 * Pairs a Uri with a DateTime, both set once in the constructor.
 */
using System;

sealed class TimestampedUri
{
    public readonly Uri Address;
    public readonly DateTime Timestamp;

    public TimestampedUri(Uri address, DateTime timestamp)
    {
        Address = address;
        Timestamp = timestamp;
    }
}
