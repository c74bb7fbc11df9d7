using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GalrozaOne.Convert;
using GalrozaOne.Utility;
using Newtonsoft.Json;

namespace GalrozaOne.Net.Http;

/// <summary>
///     Literal form of REST parameters and plain-text bodies: a path is its escaped parts joined by
///     '/', a type with a literal form (ILiteralParameter, or one that the converter turns into a
///     string) is that string, anything else is JSON.
/// </summary>
public static class LiteralParameter
{
    /// <summary>
    ///     Joins path parts, already escaped, with '/'.
    /// </summary>
    public static string FromPath(IEnumerable<string> escapedParts) => string.Join("/", escapedParts);

    /// <summary>
    ///     Splits a path literal on '/' and unescapes each part; null gives null, "" gives no part.
    /// </summary>
    public static string[]? ToPath(string? literal)
    {
        if (literal == null)
            return null;
        if (literal.Length == 0)
            return [];
        return literal.Split('/').Select(Uri.UnescapeDataString).ToArray();
    }

    /// <summary>
    ///     Determines whether values of the type are written as a literal rather than serialized.
    /// </summary>
    public static bool IsLiteralizable(this Type? type)
    {
        if (type == null)
            return false;
        type = Nullable.GetUnderlyingType(type) ?? type;
        return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
               || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid)
               || type == typeof(Uri) || type == typeof(Version) || typeof(ILiteralParameter).IsAssignableFrom(type)
               || GetLiteralItemType(type) != null;
    }

    /// <summary>
    ///     The item type of a collection of literal items (ILiteralParameter), written one literal a line; null for
    ///     any other type.
    /// </summary>
    private static Type? GetLiteralItemType(Type type)
    {
        var itemType = type.IsArray ? type.GetElementType()
            : type.IsGenericType && type.GetGenericArguments() is [var argument] && typeof(IEnumerable<>).MakeGenericType(argument).IsAssignableFrom(type) ? argument
            : null;
        return itemType != null && typeof(ILiteralParameter).IsAssignableFrom(itemType) ? itemType : null;
    }

    /// <summary>
    ///     Converts a value to its literal; null is "null", as RestParameterBuilder writes it.
    /// </summary>
    public static string ToString(object? value, Type? type, MultiConverter? converter)
    {
        if (value == null)
            return "null";
        if (value is ILiteralParameter literalParameter)
            return literalParameter.ToLiteralParameter();
        if (value is string s)
            return s;
        // a version is written as its dotted numbers (1.2.3.4)
        if (value is Version version)
            return version.ToString();
        type ??= value.GetType();
        if (GetLiteralItemType(type) != null)
            return string.Join("\n", ((System.Collections.IEnumerable)value).Cast<ILiteralParameter>().Select(i => i.ToLiteralParameter()));
        if (converter != null && converter.TryConvertToString(value, type, out var literal) && literal != null)
            return literal;
        return JsonConvert.SerializeObject(value, type, null)!;
    }

    /// <summary>
    ///     Reads a value of the given type from its literal.
    /// </summary>
    public static object? FromString(string? literal, Type type, MultiConverter? converter)
    {
        var directType = Nullable.GetUnderlyingType(type) ?? type;
        if (literal == null || literal == "null" && (!type.IsValueType || directType != type))
            return null;
        if (directType == typeof(string) || directType == typeof(object))
            return literal;
        if (directType == typeof(Version))
            return Version.Parse(literal);
        if (GetLiteralItemType(directType) is { } itemType)
        {
            // one item a line; an empty body is an empty collection
            var items = literal.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(l => FromString(l, itemType, converter)).ToArray();
            var array = Array.CreateInstance(itemType, items.Length);
            Array.Copy(items, array, items.Length);
            if (directType.IsAssignableFrom(array.GetType()))
                return array;
            if (directType.GetGenericTypeDefinition() == typeof(System.Collections.Immutable.ImmutableArray<>))
                return typeof(System.Collections.Immutable.ImmutableArray).GetMethods().Single(m => m.Name == "Create" && m.GetParameters() is [{ ParameterType.IsArray: true }])
                    .MakeGenericMethod(itemType).Invoke(null, [array]);
            return Activator.CreateInstance(directType, array);
        }
        if (GetFromLiteral(directType) is { } fromLiteral)
            return fromLiteral.Invoke(null, [literal]);
        if (converter != null && converter.TryConvertFromString(literal, type, out var value))
            return value;
        return JsonConvert.DeserializeObject(literal, type);
    }

    /// <summary>
    ///     Reads a value from its literal, without converter.
    /// </summary>
    public static TValue? FromString<TValue>(string? literal) => (TValue?)FromString(literal, typeof(TValue), null);

    /// <summary>
    ///     The static FromLiteral(string) of an ILiteralParameterFactory type, public or implemented explicitly.
    /// </summary>
    private static MethodInfo? GetFromLiteral(Type type)
    {
        if (!typeof(ILiteralParameterFactory).IsAssignableFrom(type))
            return null;
        var methods = type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(m => (m.Name == "FromLiteral" || m.Name.EndsWith(".FromLiteral", StringComparison.Ordinal))
                        && m.GetParameters() is [{ ParameterType: var p }] && p == typeof(string))
            .ToArray();
        return methods.FirstOrDefault(m => type.IsAssignableFrom(m.ReturnType)) ?? methods.FirstOrDefault();
    }
}
