using System.Globalization;

namespace GalrozaOne.Utility;

/// <summary>
/// Quantities
/// </summary>
public static class UnitsUtility
{
    /// <summary>
    /// Tebi bytes (DOS)
    /// </summary>
    public static long TiB(this int tiB) => (long)tiB << 40;

    /// <summary>
    /// Gibi bytes (DOS)
    /// </summary>
    public static long GiB(this int giB) => (long)giB << 30;

    /// <summary>
    /// Mebi bytes (DOS)
    /// </summary>
    public static int MiB(this int miB) => miB << 20;

    /// <summary>
    /// Kibi bytes (DOS)
    /// </summary>
    public static int KiB(this int kiB) => kiB << 10;

    /// <summary>
    /// Kibi bytes (DOS)
    /// </summary>
    public static long KiB(this long kiB) => kiB << 10;

    /// <summary>
    /// Unit prefix paired with its multiplier, in bytes.
    /// </summary>
    private record UnitMultiplier(string Prefix, long Factor)
    {
    }

    /// <summary>
    /// Known units
    /// </summary>
    private static readonly UnitMultiplier[] Units = {
        new("ki", 1024L),
        new("k", 1000L),
        new("mi", 1048576L),
        new("m", 1000000L),
        new("gi", 1073741824L),
        new("g", 1000000000L),
        new("ti", 1099511627776L),
        new("t", 1000000000000L),
        new("pi", 1125899906842624L),
        new("p", 1000000000000000L),
        new("ei", 1152921504606846976L),
        new("e", 1000000000000000000L),
    };

    /// <summary>
    /// Parses the unit out of a literal value
    /// </summary>
    public static (string LiteralValue, string LiteralUnit) ParseUnit(string literalValue)
    {
        // Scans from the end, so everything after the last non-letter is the unit; "1.5 GiB" gives
        // ("1.5", "GiB") and "10" gives ("10", "").
        for (var u = literalValue.Length - 1; u >= 0; u--)
        {
            if (!char.IsLetter(literalValue, u))
                return (literalValue.Substring(0, u + 1).Trim(), literalValue.Substring(u + 1).Trim());
        }

        // All letters, or empty input: no number part, the whole text is the unit.
        return ("", literalValue.Trim());
    }

    /// <summary>
    /// Gets the unit from a literal unit.
    /// </summary>
    /// <param name="literalUnit">The literal unit.</param>
    /// <returns>Corresponding value, if any</returns>
    public static long? GetUnit(string literalUnit)
    {
        long unit = 1;
        // Order matters: each binary "xi" prefix comes before its decimal "x", so "KiB" matches
        // 1024 and not 1000 with "iB" left over.
        foreach (var u in Units)
        {
            if (!literalUnit.StartsWith(u.Prefix, StringComparison.OrdinalIgnoreCase))
                continue;
            unit = u.Factor;
            literalUnit = literalUnit.Substring(u.Prefix.Length);
            break;
        }

        // An empty unit, or a bare prefix such as "k", counts as bytes.
        if (literalUnit.Length == 0)
            return unit;
        if (literalUnit.Length != 1)
            return null;
        var c = char.ToLower(literalUnit[0]);
        // 'b' for bytes and 'o' for octets are both accepted; "kB" gives 1000, "Kio" gives 1024.
        if (c == 'b' || c == 'o')
            return unit;
        return null;
    }

    /// <summary>
    /// Parses the bytes.
    /// </summary>
    /// <param name="literalBytes">The literal bytes.</param>
    /// <returns>Bytes value</returns>
    /// <exception cref="FormatException">Unknown unit or number format</exception>
    public static long? ParseBytes(string literalBytes)
    {
        var (literalValue, literalUnit) = ParseUnit(literalBytes);
        // The unit is validated before the empty check, so "xyz" throws even though it has no
        // number.
        var unit = GetUnit(literalUnit) ?? throw new FormatException("Unknown unit: " + literalUnit);
        // A unit with no number, or empty input, yields null and not zero.
        if (literalValue.IsNullOrEmpty())
            return null;
        if (!decimal.TryParse(literalValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var value))
            throw new FormatException("Unknown number format: " + literalValue);
        // Multiplies in decimal, then truncates toward zero: "1.5k" gives 1500 and "0.0015k" gives
        // 1.
        return (long)(value * unit);
    }

    /// <summary>
    /// Converts ms to TimeSpan
    /// </summary>
    /// <param name="ms">The ms.</param>
    /// <returns></returns>
    public static TimeSpan Milliseconds(this int ms)
    {
        return TimeSpan.FromMilliseconds(ms);
    }

    /// <summary>
    /// Converts ms to TimeSpan
    /// </summary>
    /// <param name="ms">The ms.</param>
    /// <returns></returns>
    public static TimeSpan Milliseconds(this double ms)
    {
        return TimeSpan.FromMilliseconds(ms);
    }

    /// <summary>
    /// Converts seconds to TimeSpan
    /// </summary>
    /// <param name="s">The seconds</param>
    /// <returns></returns>
    public static TimeSpan Seconds(this int s)
    {
        return TimeSpan.FromSeconds((double)s);
    }

    /// <summary>
    /// Converts seconds to TimeSpan
    /// </summary>
    /// <param name="s">The seconds</param>
    /// <returns></returns>
    public static TimeSpan Seconds(this double s)
    {
        // Rounds to whole milliseconds: 1.2345 s gives 1235 ms.
        return Math.Round(s * 1000).Milliseconds();
    }

    /// <summary>
    /// Converts mn to TimeSpan
    /// </summary>
    /// <param name="mn">The mn.</param>
    /// <returns></returns>
    public static TimeSpan Minutes(this int mn)
    {
        return TimeSpan.FromMinutes(mn);
    }

    /// <summary>
    /// Creates a TimeSpan from hours
    /// </summary>
    public static TimeSpan Hours(this int h)
    {
        return TimeSpan.FromHours(h);
    }

    /// <summary>
    /// Creates a TimeSpan from hours
    /// </summary>
    public static TimeSpan Hours(this double h)
    {
        // Rounds to whole milliseconds: 0.5 h gives 1800000 ms.
        return Math.Round(h * 60 * 60 * 1000).Milliseconds();
    }

    /// <summary>
    /// Creates a TimeSpan from days
    /// </summary>
    public static TimeSpan days(this int d)
    {
        return TimeSpan.FromDays(d);
    }

    /// <summary>
    /// Creates a TimeSpan from weeks
    /// </summary>
    public static TimeSpan weeks(this int w)
    {
        // w*7 is int arithmetic, so very large week counts wrap before conversion.
        return TimeSpan.FromDays(w*7);
    }

    /// <summary>
    /// Creates a TimeSpan from years
    /// </summary>
    public static TimeSpan years(this int y) => TimeSpan.FromDays(y * 365.2425);

    /// <summary>Short form of <see cref="Milliseconds(int)"/>.</summary>
    public static TimeSpan ms(this int ms) => Milliseconds(ms);

    /// <summary>Short form of <see cref="Seconds(int)"/>.</summary>
    public static TimeSpan s(this int s) => Seconds(s);

    /// <summary>Short form of <see cref="Seconds(double)"/>.</summary>
    public static TimeSpan s(this double s) => Seconds(s);

    /// <summary>Short form of <see cref="Minutes(int)"/>.</summary>
    public static TimeSpan mn(this int mn) => Minutes(mn);

    /// <summary>Short form of <see cref="Hours(int)"/>.</summary>
    public static TimeSpan h(this int h) => Hours(h);
}
