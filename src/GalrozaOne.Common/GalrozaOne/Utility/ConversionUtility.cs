namespace GalrozaOne.Utility;

using System;
using System.Globalization;
using System.Reflection;

/// <summary>
/// Conversion utilities
/// </summary>
public static class ConversionUtility
{
    /// <summary>
    /// Converts a string to another type
    /// </summary>
    /// <param name="literalValue">The literal text.</param>
    /// <param name="targetType">Type of the target.</param>
    /// <returns></returns>
    public static object? ConvertTo(string? literalValue, Type targetType)
    {
        object result;
        if (literalValue == null)
        {
            // for string we return null
            if (targetType == typeof(string))
                return null;
            // otherwise, we create a new instance
            return Activator.CreateInstance(targetType)!;
        }
        // Nullable targets are converted as their underlying type; boxing a value of T already
        // yields a valid Nullable<T> object.
        if (targetType.IsGenericType && targetType.GetGenericTypeDefinition() == typeof(Nullable<>))
        {
            var genericType = targetType.GetGenericArguments()[0];
            return ConvertTo(literalValue, genericType);
        }
        if (targetType == typeof(byte[]))
            return BytesUtility.FromHexString(literalValue);
        if (targetType.IsEnum)
        {
            try
            {
                // Enum names are matched ignoring case, so "red" and "Red" give the same member.
                return Enum.Parse(targetType, literalValue, true);
            }
            catch (ArgumentException)
            {
                // A literal that is no member name is read as a number of the underlying type, so
                // "3" becomes the member with value 3.
                return System.Convert.ChangeType(ConvertTo(literalValue, Enum.GetUnderlyingType(targetType)), targetType, CultureInfo.InvariantCulture)!;
            }
        }
        try
        {
            var types = new[] { typeof(string) };
            // A constructor taking one string wins over any Parse method.
            if (targetType.GetConstructor(types) != null)
                result = Activator.CreateInstance(targetType, literalValue)!;
            else
            {
                var parseTypes = new[] { typeof(string), typeof(IFormatProvider) };
                var parseMethodInfo = targetType.GetMethod("Parse", parseTypes);
                if (parseMethodInfo != null)
                {
                    // The culture-aware Parse gets the invariant culture so "1.5" reads the same
                    // on every machine.
                    result = parseMethodInfo.Invoke(null, [literalValue, CultureInfo.InvariantCulture])!;
                }
                else
                {
                    var parseMethodInfo2 = targetType.GetMethod("Parse", types);
                    if (parseMethodInfo2 != null)
                        result = parseMethodInfo2.Invoke(null, [literalValue])!;
                    else
                        result = System.Convert.ChangeType(literalValue, targetType, CultureInfo.InvariantCulture)!;
                }
            }
        }
        catch (Exception)
        {
            // Only an empty literal falls back to the type's default value; any other failure is
            // rethrown.
            if (literalValue != "")
                throw;
            result = Activator.CreateInstance(targetType)!;
        }

        // Parsed dates are always returned in UTC; an unspecified kind is treated as local time
        // first.
        if (targetType == typeof(DateTime))
            result = ((DateTime)result).ToUniversalTime();

        return result;
    }

    /// <summary>
    /// Converts to given type from a literal.
    /// </summary>
    /// <typeparam name="TObject">The type of the object.</typeparam>
    /// <param name="literalValue">The literal value.</param>
    /// <returns></returns>
    public static TObject? ConvertTo<TObject>(string? literalValue)
        => (TObject?)ConvertTo(literalValue, typeof(TObject));

    /// <summary>
    /// Converts to string.
    /// </summary>
    /// <param name="instance">The instance.</param>
    /// <returns></returns>
    public static string? ConvertToString(this object? instance)
    {
        string? stringValue;
        switch (instance)
        {
            // String is matched first so it is returned as is.
            case string s:
                stringValue = s;
                break;
            // Numbers, dates and other formattable values are written with the invariant culture,
            // so they read back through ConvertTo.
            case IFormattable i:
                stringValue = i.ToString(null, CultureInfo.InvariantCulture);
                break;
            // Byte arrays become hex text, the form ConvertTo expects for byte[].
            case byte[] blob:
                stringValue = BytesUtility.ToHexString(blob);
                break;
            default:
                stringValue = instance?.ToString()!;
                break;
        }
        return stringValue;
    }

    /// <summary>
    /// Changes the type. Specialty is about nullable types: value is converted to underlying NulalbeType's argument.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="conversionType">Type of the conversion.</param>
    /// <returns></returns>
    public static object ChangeType(object? value, Type conversionType)
    {
        // For a nullable target the value is converted to the underlying type and then wrapped.
        if (conversionType.IsGenericType)
            if (conversionType.GetGenericTypeDefinition() == typeof(Nullable<>))
                return Activator.CreateInstance(conversionType, ChangeType(value, conversionType.GetGenericArguments()[0]))!;

        return System.Convert.ChangeType(value, conversionType, CultureInfo.InvariantCulture)!;
    }

    /// <summary>
    /// Converts string to boolean. Accepts "1" and "0", of course.
    /// </summary>
    /// <param name="s">The string.</param>
    /// <returns></returns>
    public static bool ToBoolean(String s)
    {
        // Matching ignores case, so "TRUE" and "True" are accepted as well.
        if (s.NoCaseEquals("true") || s.NoCaseEquals("1"))
            return true;
        if (s.NoCaseEquals("false") || s.NoCaseEquals("0"))
            return false;
        // Anything else, including an empty string, is rejected rather than read as false.
        throw new FormatException("Can't convert " + s + " to bool");
    }

    /// <summary>
    /// Empty text, "null" and "(null)" in any case all count as no value.
    /// </summary>
    private static bool IsNullForBoolean(String s)
        => s.IsNullOrEmpty() || s.NoCaseEquals("null") || s.NoCaseEquals("(null)");

    /// <summary>
    /// Converts string to nullable boolean; "null"-ness is handled, plus accepts "1" and "0", of course.
    /// </summary>
    /// <param name="s">The string.</param>
    /// <returns></returns>
    public static bool? ToNullableBoolean(this String s)
    {
        if (IsNullForBoolean(s))
            return null;
        return ToBoolean(s);
    }
}
