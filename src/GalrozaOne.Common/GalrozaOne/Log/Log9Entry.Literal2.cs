/*
 * Reads the second literal form and maps the one-symbol level and kind codes back to their enums,
 * mirroring the GetLiteral overloads that write them; unknown codes fall back to parsing the enum
 * name.
 */
using System.Collections.Immutable;
using System.Globalization;
using GalrozaOne.Dimensional;
using GalrozaOne.Utility;

namespace GalrozaOne.Log;

public partial class Log9Entry
{
    /// <summary>
    /// Parses the level.
    /// </summary>
    /// <param name="s">The s.</param>
    /// <returns></returns>
    private static Log9Level ParseLevel(string s)
    {
        // For example, "*" gives Warning, while the text "Warning" itself reaches the EnumUtility
        // fallback.
        return s switch
        {
            "…" => Log9Level.LowDebug,
            "." => Log9Level.Debug,
            "-" => Log9Level.Default,
            "*" => Log9Level.Warning,
            "!" => Log9Level.Error,
            "¡" => Log9Level.Failure,
            _ => EnumUtility.Parse<Log9Level>(s)
        };
    }

    /// <summary>
    /// Parses the kind.
    /// </summary>
    /// <param name="s">The s.</param>
    /// <returns></returns>
    private static Log9Kind ParseKind(string s)
    {
        return s switch
        {
            "+" => Log9Kind.Details,
            "-" => Log9Kind.Default,
            _ => EnumUtility.Parse<Log9Kind>(s)
        };
    }

    /// <summary>
    /// Parse, second version.
    /// </summary>
    /// <param name="s">The string.</param>
    /// <returns></returns>
    /// <exception cref="FormatException">Unknown literal</exception>
    private static (DateTimeOffset time, Log9Event @event, Log9Level level, Log9Kind kind, Log9Group? group, ImmutableDictionary<string, AnyValue> values) Parse2(string s)
    {
        // s[1..] drops the '§' marker that GetLiteralParts dispatched on; LiteralEscaping then
        // splits the rest on ' '.
        var parts = LiteralEscaping.SplitUnescape(' ', s[1..]).ToArray();
        // Fewer than four parts means the time, event, level or kind is missing.
        if (parts.Length < 4)
            throw new FormatException("Unknown literal");
        var date = DateTimeOffset.ParseExact(parts[0], "O", CultureInfo.InvariantCulture);
        var @event = Log9Event.FromString(parts[1]);
        var level = EnumUtility.Parse<Log9Level>(parts[2]);
        var kind = EnumUtility.Parse<Log9Kind>(parts[3]);
        Log9Group? group = null;
        if (parts.Length >= 5)
            group = Log9Group.FromString(parts[4]);
        // From here the layout matches Parse1: an optional group at index 4, then values from
        // index 5 keyed with LiteralComparer.
        var values = parts.Skip(5).Select(GalrozaOne.Dimensional.Values.FromLiteralValue).ToImmutableDictionary(a => a.Key, a => a.Value, LiteralComparer.Instance);
        return (date, @event, level, kind, group, values);
    }
}
