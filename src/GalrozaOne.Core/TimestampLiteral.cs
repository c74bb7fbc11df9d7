/*
 * Holds a counter paired with a UTC timestamp. It round-trips them through a text literal made of
 * the ISO time and the counter, separated by one space.
 */
using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using GalrozaOne.Utility;

/// <summary>
/// Timestamped counter, written as a literal parameter
/// </summary>
internal sealed class TimestampLiteral : ILiteralParameter
{
    public readonly DateTime Timestamp;
    public readonly long Counter;

    public TimestampLiteral(long counter, DateTime? time = null)
    {
        Counter = counter;
        // When no time is given, the current UTC time is used.
        Timestamp = time ?? GalrozaOne.Time.Now.DateTimeUtc;
    }

    /// <summary>
    /// Rebuilds an instance from literal text; any text that Parse rejects throws FormatException.
    /// </summary>
    [UsedImplicitly]
    private TimestampLiteral(string value, StreamingContext ctx)
    {
        var literalParameter = Parse(value) ?? throw new FormatException();
        Timestamp = literalParameter.Timestamp;
        Counter = literalParameter.Counter;
    }

    public override string ToString() => $"{DateTimeUtility.ToIsoString(Timestamp, 9)} {Counter}";

    public string ToLiteralParameter() => ToString();

    public static TimestampLiteral? Parse(string value)
    {
        // Text that doesn't split into exactly two space-separated parts, or whose time or counter
        // fails to parse, yields null.
        var parts = value.Split(' ');
        if (parts.Length != 2)
            return null;
        var time = DateTimeUtility.TryParseIso(parts[0]);
        if (time == null)
            return null;
        if (!long.TryParse(parts[1], out var counter))
            return null;
        return new TimestampLiteral(counter, time);
    }
}
