/*
 * Turns a REST method's named parameter values into literal strings. Each lookup runs the value
 * through Formatter, marks the name as used, and picks a conversion from the parameter's declared
 * type. UnusedParameters lists the names never looked up, so it is meaningful only after all
 * TryGetLiteral calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Reflection;
using static GalrozaOne.CommandLine.LiteralParameters;
using GalrozaOne.IO.FS9;
using GalrozaOne.Net.Http;
using GalrozaOne.Net.Http.Rest;
using GalrozaOne.Utility;

sealed class RestParameterBuilder
{
    private readonly RestMethod _method;

    private readonly ImmutableDictionary<string, (ParameterInfo Parameter, object Value)> _parameters;

    private readonly Func<string, object, object> _formatter;

    /// <summary>
    /// Names are added on each successful lookup and never removed, so one builder tracks one pass.
    /// </summary>
    private readonly HashSet<string> _usedParameters = new HashSet<string>();

    public required RestMethod Method
    {
        get
        {
            return _method;
        }
        init
        {
            _method = value;
        }
    }

    public required ImmutableDictionary<string, (ParameterInfo Parameter, object Value)> Parameters
    {
        get
        {
            return _parameters;
        }
        init
        {
            _parameters = value;
        }
    }

    public required Func<string, object, object> Formatter
    {
        get
        {
            return _formatter;
        }
        init
        {
            _formatter = value;
        }
    }

    public IEnumerable<KeyValuePair<string, (ParameterInfo Parameter, object Value)>> UnusedParameters
       {
        get
        {
            // The filter is deferred and reflects the used set at enumeration time.
            return Parameters.Where(IsUnused);
        }
    }

    public bool TryGetLiteral(string name, string? format, out object? literal)
    {
        return TryGetLiteral(name, format, out literal, out bool _);
    }

    public bool TryGetLiteral(string name, string? format, out object? literal, out bool isNonDefaultValue)
    {
        // An unknown name yields false and is not recorded as used.
        if (!Parameters.TryGetValue(name, out (ParameterInfo, object) item))
        {
            literal = null;
            isNonDefaultValue = false;
            return false;
        }
        object value = item.Item2;
        // Formatter runs first, so the default-value comparison and every conversion see the
        // formatted value.
        value = Formatter(name, value);
        isNonDefaultValue = !value.SafeEquals(item.Item1.GetDefaultValue());
        _usedParameters.Add(name);
        Type directOrNullable = item.Item1.ParameterType.GetDirectOrNullable();
        // For path-part parameters of the listed string collection types, each segment is
        // URI-escaped before joining into a path literal. For example, "a b/c" becomes
        // "a%20b%2Fc", so a segment cannot add extra separators.
        if (Method.GetParameterType(name) == RestMethodParameterType.PathPart
            && (directOrNullable == typeof(string[]) || directOrNullable == typeof(EntryPath) || directOrNullable == typeof(IReadOnlyList<string>) || directOrNullable == typeof(System.Collections.Immutable.ImmutableArray<string>)))
        {
            if (value is EntryPath entryPath)
            {
                literal = LiteralParameter.FromPath(EscapeParts(entryPath.Parts));
            }
            else
            {
                // A null value casts to null, and EscapeParts turns it into no segments.
                literal = LiteralParameter.FromPath(EscapeParts((IEnumerable<string>)value));
            }
        }
        else if (value == null)
        {
            literal = "null";
        }
        else if (directOrNullable.IsEnum)
        {
            literal = EnumUtility.ToString(value, directOrNullable, EnumMapping.DataContract);
        }
        else if ((!directOrNullable.IsClass || directOrNullable == typeof(string) || typeof(IFormattable).IsAssignableFrom(directOrNullable))
            && !typeof(ILiteralParameter).IsAssignableFrom(directOrNullable))
        {
            literal = value;
        }
        else
        {
            literal = RestMethod.ToLiteral(value, null);
        }
        // Dates without an explicit format get "o", the round-trip ISO 8601 form.
        if ((literal is DateTime || literal is DateTimeOffset) && format.IsNullOrEmpty())
        {
            format = "o";
        }
        // ToLiteral may return null, which becomes the text "null" here.
        if (literal == null)
        {
            literal = "null";
        }
        if (literal is IFormattable formattable)
        {
            // Invariant culture keeps output independent of locale, e.g. 1.5 renders as "1.5",
            // never "1,5".
            literal = formattable.ToString(format, CultureInfo.InvariantCulture);
        }
        else
        {
            literal = literal?.ToString();
        }
        return true;
    }

    private static IEnumerable<string> EscapeParts(IEnumerable<string> parts)
    {
        if (parts == null)
        {
            IEnumerable<string> result = System.Array.Empty<string>();
            return result;
        }
        return parts.Select(EscapePart);
    }

    private static string EscapePart(string part)
    {
        // A null segment becomes an empty string instead of failing in EscapeDataString.
        if (part != null)
        {
            return Uri.EscapeDataString(part);
        }
        return string.Empty;
    }

    private bool IsUnused(KeyValuePair<string, (ParameterInfo Parameter, object? Value)> parameter)
    {
        return !_usedParameters.Contains(parameter.Key);
    }
}
