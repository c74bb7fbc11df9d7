using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace GalrozaOne.Utility;

/// <summary>
/// Enum helpers: flags tests, parsing and formatting (optionally by the names given in data contract attributes).
/// </summary>
public static class EnumUtility
{
    private static readonly ConcurrentDictionary<(Type, object), string> DataContractNames = new();

    /// <summary>
    /// Tells whether the value has any of the given flags.
    /// </summary>
    public static bool HasAny<TEnum>(this TEnum value, TEnum flags)
        where TEnum : struct, Enum
        => (System.Convert.ToUInt64(value) & System.Convert.ToUInt64(flags)) != 0;

    /// <summary>
    /// Tells whether the value has all of the given flags.
    /// </summary>
    public static bool HasAll<TEnum>(this TEnum value, TEnum flags)
        where TEnum : struct, Enum
    {
        var flagsValue = System.Convert.ToUInt64(flags);
        return (System.Convert.ToUInt64(value) & flagsValue) == flagsValue;
    }

    /// <summary>
    /// Enumerates the values of an enum.
    /// </summary>
    public static IEnumerable<TEnum> EnumerateValues<TEnum>()
        where TEnum : struct
        => Enum.GetValues(typeof(TEnum)).Cast<TEnum>();

    /// <summary>
    /// Parses the specified literal (names are matched with their case).
    /// </summary>
    public static TEnum Parse<TEnum>(string literal)
        where TEnum : struct, Enum
        => (TEnum)Parse(typeof(TEnum), literal);

    /// <summary>
    /// Tries to parse the specified literal.
    /// </summary>
    public static bool TryParse<TEnum>(string literal, bool ignoreCase, out TEnum value)
        where TEnum : struct, Enum
        => Enum.TryParse(literal, ignoreCase, out value);

    /// <summary>
    /// Parses the specified literal as a value of <paramref name="enumType"/>; with <see cref="EnumMapping.DataContract"/>,
    /// the names given by <see cref="EnumMemberAttribute"/> or <see cref="XmlEnumAttribute"/> are accepted too.
    /// </summary>
    /// <exception cref="ArgumentException">The literal matches no value</exception>
    public static object Parse(Type enumType, string literal, EnumMapping mapping = EnumMapping.None)
    {
        var ignoreCase = (mapping & EnumMapping.IgnoreCase) != 0;
        if ((mapping & EnumMapping.DataContract) != 0)
        {
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            foreach (var field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (GetDataContractName(field) is { } name && string.Equals(name, literal, comparison))
                    return field.GetValue(null)!;
            }
        }
        return Enum.Parse(enumType, literal, ignoreCase);
    }

    /// <summary>
    /// Formats the specified enum value; with <see cref="EnumMapping.DataContract"/>, the name given by
    /// <see cref="EnumMemberAttribute"/> or <see cref="XmlEnumAttribute"/> is used when there is one.
    /// </summary>
    public static string ToString(object value, Type enumType, EnumMapping mapping = EnumMapping.None)
    {
        if ((mapping & EnumMapping.DataContract) == 0)
            return Enum.Format(enumType, value, "G");
        return DataContractNames.GetOrAdd((enumType, value), k =>
        {
            var name = Enum.GetName(k.Item1, k.Item2);
            if (name != null && k.Item1.GetField(name) is { } field && GetDataContractName(field) is { } dataContractName)
                return dataContractName;
            return Enum.Format(k.Item1, k.Item2, "G");
        });
    }

    private static string? GetDataContractName(FieldInfo field)
        => field.GetCustomAttribute<EnumMemberAttribute>()?.Value ?? field.GetCustomAttribute<XmlEnumAttribute>()?.Name;
}
