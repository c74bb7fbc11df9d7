/*
 * Reads the older literal forms of an entry: Parse1 splits a quoted literal into positional
 * fields, while GetValues and GetValue turn flat name, value, dimensions sequences into keyed
 * values. A value token's first character picks its type, and names pass through GetFromString so
 * repeated keys share one cached string.
 */
using System.Collections.Immutable;
using System.Globalization;
using GalrozaOne.Dimensional;
using GalrozaOne.Utility;

namespace GalrozaOne.Log;

public partial class Log9Entry
{
    /// <summary>
    /// Parses <c>[something]#5</c>
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private static IEnumerable<KeyValuePair<string, AnyValue>> GetValues(IEnumerable<string> value)
    {
        // Items are taken three at a time as name, value and dimensions; a last chunk of two has
        // no dimensions, so ["n","#5"] yields key "n" with a numeric 5 and null dimensions.
        foreach (var item in value.Chunk(3))
        {
            var chunk = item.ToArray();
            var numericValue = GetValue(chunk[1], chunk.Length <= 2 ? null : chunk[2]);
            // use de-duplication
            yield return new KeyValuePair<string, AnyValue>(GetFromString(chunk[0]), numericValue);
        }
    }

    /// <summary>
    /// Froms the parts.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="dimensions">The dimensions.</param>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException"></exception>
    private static AnyValue GetValue(string value, string? dimensions)
    {
        // A leading '#' marks a decimal, so "#5" parses "5"; a leading '`' marks a string; any
        // other prefix throws.
        if (value.StartsWith("#"))
        {
            var decimalStringValue = value[1..];
            return NumericValue<decimal>.TryParse(decimalStringValue, dimensions);
        }
        if (value.StartsWith("`"))
            return AnyValue<string>.TryParse(GetFromString(value[1..]), dimensions);
        throw new InvalidOperationException();
    }


    /// <summary>
    /// Gets the literal parts.
    /// </summary>
    /// <param name="literal">The literal string.</param>
    /// <returns>The parts.</returns>
    /// <exception cref="FormatException">Unknown literal</exception>
    private static (DateTimeOffset time, Log9Event @event, Log9Level level, Log9Kind kind, Log9Group? group, ImmutableDictionary<string, AnyValue> values) Parse1(string literal)
    {
        var split = Quote.Split(literal).ToArray();
        if (split.Length < 4)
            throw new FormatException("Unknown literal");
        // Fields are positional: a round-trip ("O") time, then the event, then level and kind by
        // enum name, then an optional group.
        var date = DateTimeOffset.ParseExact(split[0], "O", CultureInfo.InvariantCulture);
        var @event = Log9Event.FromString(split[1]);
        var level = EnumUtility.Parse<Log9Level>(split[2]);
        var kind = EnumUtility.Parse<Log9Kind>(split[3]);
        Log9Group? group = null;
        if (split.Length >= 5)
            group = Log9Group.FromString(split[4]);
        // Everything from index 5 becomes a value keyed with LiteralComparer, so "Foo Bar" and
        // "foo-bar" are the same key.
        var values = split.Skip(5).Select(GalrozaOne.Dimensional.Values.FromLiteralValue).ToImmutableDictionary(a => a.Key, a => a.Value, LiteralComparer.Instance);
        return (date, @event, level, kind, group, values);
    }
}
