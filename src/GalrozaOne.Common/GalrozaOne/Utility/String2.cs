using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using GalrozaOne.Reflection;
using GalrozaOne.Text;
using GalrozaOne.Threading;

namespace GalrozaOne.Utility;

/// <summary>
/// Specific string manipulation
/// </summary>
public static class String2
{
    /// <summary>
    /// Delegate for getting a raw value
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="value">The object.</param>
    /// <returns>true if success, false otherwise</returns>
    public delegate bool TryGetValueDelegate(string name, out object? value);

    /// <summary>
    /// Delegate for getting a formatted value
    /// </summary>
    /// <param name="name">The value name.</param>
    /// <param name="valueFormat">Format for the value, as specified by the literal ("&lt;value:format&gt;")</param>
    /// <param name="value">The object.</param>
    /// <returns>true if success, false otherwise</returns>
    public delegate bool TryGetFormattedValueDelegate(string name, string? valueFormat, out object? value);

    /// <summary>
    /// The format finder "regex" ({ asdf [ :qdcs ]})
    /// </summary>
    private static readonly Regex s_formatFinderRx = RegexFactory.Create(@"\{(?<name>[\w\-.]*)(:(?<format>([^{}]|\{[^{}]+})*))?\}", RegexOptions.None);

    /// <summary>
    /// Formats the specified format.
    /// </summary>
    /// <param name="formatProvider">The format provider.</param>
    /// <param name="format">The format.</param>
    /// <param name="parameters">The parameters.</param>
    /// <returns></returns>
    public static string Format(IFormatProvider? formatProvider, string format, IDictionary<string, object?> parameters)
    {
        // Names are resolved as member paths through the dictionary, so a dotted name can reach
        // into the members of a stored value.
        return Format(formatProvider, format, (string name, out object? value) => MemberWalker.TryGetMemberPathValue(parameters, name, out value, true));
    }

    /// <summary>
    /// Formats the specified format.
    /// </summary>
    /// <param name="formatProvider">The format provider.</param>
    /// <param name="format">The format.</param>
    /// <param name="tryGetValueDelegate">The delegate called when binding.</param>
    /// <returns></returns>
    public static string Format(IFormatProvider? formatProvider, string format, TryGetValueDelegate tryGetValueDelegate)
    {
        // The per-placeholder format is dropped here; it is still applied later by FormatValue.
        return Format(formatProvider, format, (string name, string? valueFormat, out object? value) => tryGetValueDelegate(name, out value));
    }

    /// <summary>
    /// Formats the specified format.
    /// </summary>
    /// <param name="formatProvider">The format provider.</param>
    /// <param name="format">The format.</param>
    /// <param name="tryGetValueDelegate">The delegate called when binding.</param>
    /// <returns></returns>
    public static string Format(IFormatProvider? formatProvider, string format, TryGetFormattedValueDelegate tryGetValueDelegate)
    {
        // Each "{name}" or "{name:format}" placeholder is replaced on its own. The format part may
        // itself contain one level of braces, so "{date:{x}}" is matched as a whole.
        return s_formatFinderRx.Replace(format, m =>
        {
            var name = m.Groups["name"].Value;
            // When there is no format part, the group value is an empty string, not null, so the
            // delegates and FormatValue receive "".
            var valueFormat = m.Groups["format"].Value;
            // Any lookup that fails, including an unknown name, becomes the marker "(?)" and never
            // throws, so a bad name shows up in the output.
            if (!tryGetValueDelegate(name, valueFormat, out var value))
            {
                return "(?)";
            }

            // A found but null value is rendered as "(null)", which keeps it apart from a failed
            // lookup.
            if (value == null) return @"(null)";
            return FormatValue(valueFormat, value, formatProvider);
        });
    }

    /// <summary>
    /// Formats the string with given parameters.
    /// </summary>
    /// <param name="format">Format.</param>
    /// <param name="parameters">Parameters</param>
    /// <returns>
    /// Built string
    /// </returns>
    /// <exception cref="System.FormatException"></exception>
    public static string Format(this string format, Dictionary<string, object?> parameters)
    {
        return format.Format(parameters, null);
    }

    /// <summary>
    /// Formats the string with given parameters.
    /// </summary>
    /// <param name="format">Format.</param>
    /// <param name="parameters">Parameters</param>
    /// <param name="formatProvider">Specific format provider (default: <see cref="Fiber.CurrentUICulture" />)</param>
    /// <returns>Built string</returns>
    /// <exception cref="System.FormatException"></exception>
    public static string Format(this string format, IDictionary<string, object?> parameters, IFormatProvider? formatProvider = null)
    {
        // A null provider falls back to the current fiber's UI culture, so the output follows that
        // culture and not the invariant one.
        if (formatProvider == null) formatProvider = Fiber.CurrentUICulture;

        return Format(formatProvider, format, parameters);
    }

    /// <summary>
    /// Formats the value given a format and a format provider.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="value">The value.</param>
    /// <param name="formatProvider">The format provider.</param>
    /// <returns>
    /// Value formatted as a string
    /// </returns>
    public static string? FormatValue(this string? format, object? value, IFormatProvider? formatProvider)
    {
        // A custom formatter exposed by the provider is tried first. If it returns null, the code
        // falls back to IFormattable and then to ToString.
        if (formatProvider != null && formatProvider.AsService<ICustomFormatter>() is { } customFormatter)
        {
            var formattedString = customFormatter.Format(format, value, formatProvider);
            if (formattedString != null)
                return formattedString;
        }

        if (value is IFormattable formattable)
            return formattable.ToString(format, formatProvider);
        // This returns null only when the value itself is null.
        return value?.ToString();
    }

    /// <summary>
    /// Unites a collection of strings to a single string of parameters.
    /// </summary>
    /// <param name="parts">The parts.</param>
    /// <param name="quote">The quote.</param>
    /// <returns></returns>
    public static string JoinParameters(IEnumerable<string> parts, char quote)
    {
        var result = new StringBuilder();
        foreach (var part in parts)
        {
            // A single space goes between parts. An empty input gives an empty string.
            if (result.Length > 0)
                result.Append(' ');

            // Only parts that contain a Unicode separator, such as a space, are wrapped in quotes.
            // Quote characters already inside a part are not escaped. For example, ["a", "b c"]
            // becomes: a "b c".
            if (part.Any(char.IsSeparator))
                result.AppendFormat("{1}{0}{1}", part, quote);
            else
                result.Append(part);
        }

        return result.ToString();
    }

    /// <summary>
    /// Unites a collection of strings to a single string of parameters.
    /// </summary>
    /// <param name="parts">The parts.</param>
    /// <returns></returns>
    public static string JoinParameters(IEnumerable<string> parts)
    {
        return JoinParameters(parts, '\"');
    }
}
