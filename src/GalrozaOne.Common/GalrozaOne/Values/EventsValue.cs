/*
 * Wraps a dictionary that counts events per (event ID, level) pair and writes it as one
 * comma-separated literal of "id:level=count" entries, which DeserializeLiteral reads back. A null
 * or empty dictionary becomes null, both in the implicit conversion and in StringValue.
 */
using System.Collections.Immutable;
using System.Runtime.Serialization;
using GalrozaOne.Dimensional;
using GalrozaOne.Log;
using GalrozaOne.Utility;

namespace GalrozaOne.Values;

/// <summary>
/// A collection of events
/// </summary>
[DataContract(Name = "EventsValue")]
[DimensionProperties("events")]
public partial class EventsValue : AnyValue<ImmutableDictionary<(Log9EventID Id, Log9Level Level), int>>
{
    public override string StringValue
    {
        get
        {
            return SerializeLiteral(Value);
        }
    }

    /// <summary>
    /// Defines an implicit conversion of a <see cref="ImmutableDictionary{TKey, TValue}"/> to a <see cref="EventsValue"/>
    /// </summary>
    public static implicit operator EventsValue(ImmutableDictionary<(Log9EventID Id, Log9Level Level), int>? s)
    {
        // Empty input gives no value at all rather than an empty wrapper, so callers get null for
        // both cases.
        if (s == null || s.Count == 0)
            return null;

        return new EventsValue(s);
    }

    private static ImmutableDictionary<(Log9EventID Id, Log9Level Level), int> DeserializeLiteral(string? m)
    {
        if (m == null)
            return ImmutableDictionary<(Log9EventID Id, Log9Level Level), int>.Empty;
        // Each entry is split on '=' into key and count, then the key on ':' into ID and level;
        // "a:b=3" gives an ID from "a", a level parsed from "b" and count 3.
        return m.Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(m => new { literal = m, splat = m.Split('=') })
            .Select(m => new { m.splat, parts = m.splat[0].Split(':') })
            .Select(m => new { m.splat, id = new Log9EventID(m.parts[0]), level = EnumUtility.Parse<Log9Level>(m.parts[1]) })
            .Select(m => new { m.id, m.level, count = int.Parse(m.splat[1]) })
            .ToImmutableDictionary(m => (m.id, m.level), m => m.count);
    }

    private static string SerializeLiteral(IReadOnlyDictionary<(Log9EventID Id, Log9Level Level), int>? a)
    {
        if (a == null || a.Count == 0)
            return null;
        return string.Join(",", a.Select(m => $"{m.Key.Id.ToLiteralParameter()}:{m.Key.Level}={m.Value}"));
    }
}
