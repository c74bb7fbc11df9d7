using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GalrozaOne.Utility;

/// <summary>
/// Type helpers.
/// </summary>
public static class TypeUtility
{
    /// <summary>
    /// Types registered under a short name (see <see cref="RegisterWellKnownType{T}"/>).
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, Type> WellKnownTypes = new();

    /// <summary>
    /// Registers a type under a short name, by which <see cref="FromLiteral"/> finds it.
    /// </summary>
    public static void RegisterWellKnownType<T>(string literal) => WellKnownTypes[literal] = typeof(T);

    /// <summary>
    /// Gets the type that a literal names: a registered short name, else a type name that <see cref="Type.GetType(string, bool)"/>
    /// resolves; null when there is no literal or no such type.
    /// </summary>
    public static Type? FromLiteral(string? literal)
    {
        if (string.IsNullOrEmpty(literal))
            return null;
        return WellKnownTypes.TryGetValue(literal, out var type) ? type : Type.GetType(literal, false);
    }

    /// <summary>
    /// Gets the type and the types it is nested in, innermost first.
    /// </summary>
    public static IEnumerable<Type> GetSelfAndDeclaringTypes(Type? type)
    {
        for (var t = type; t != null; t = t.DeclaringType)
            yield return t;
    }

    /// <summary>
    /// Gets the base types of a type, nearest first.
    /// </summary>
    public static IEnumerable<Type> GetAncestors(Type type)
    {
        for (var t = type.BaseType; t != null; t = t.BaseType)
            yield return t;
    }

    /// <summary>
    /// Gets the type and its base types, nearest first.
    /// </summary>
    public static IEnumerable<Type> GetSelfAndAncestors(this Type type)
    {
        for (var t = type; t != null; t = t.BaseType)
            yield return t;
    }

    /// <summary>
    /// Gets the type and all the types nested in it, at any depth.
    /// </summary>
    public static IEnumerable<Type> GetSelfAndNested(this Type type)
    {
        yield return type;
        foreach (var nested in type.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic).SelectMany(GetSelfAndNested))
            yield return nested;
    }

    /// <summary>
    /// Gets the interfaces of a type, the type itself included when it is an interface.
    /// </summary>
    public static IEnumerable<Type> GetAllInterfaces(Type type)
        => type.IsInterface ? new[] { type }.Concat(type.GetInterfaces()) : type.GetInterfaces();

    /// <summary>
    /// Gets the destructor (finalizer) of a type or of its nearest base type that has one; null when none has.
    /// </summary>
    public static MethodInfo? GetDestructor(Type? type)
    {
        for (var t = type; t != null && t != typeof(object); t = t.BaseType)
        {
            var finalizer = t.GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
            if (finalizer != null)
                return finalizer;
        }
        return null;
    }

    /// <summary>
    /// Gets the default value of a type (null for reference types).
    /// </summary>
    public static object? Default(this Type type)
        => type.IsValueType ? Activator.CreateInstance(type) : null;

    /// <summary>
    /// Gets the type, its base types (nearest first) and its interfaces, as <paramref name="baseType"/> selects.
    /// </summary>
    public static IEnumerable<Type> GetBaseTypes(this Type type, BaseType baseType)
    {
        if (baseType.HasFlag(BaseType.Type))
            yield return type;
        if (baseType.HasFlag(BaseType.BaseTypes))
            foreach (var ancestor in GetAncestors(type))
                yield return ancestor;
        if (baseType.HasFlag(BaseType.Interfaces))
            foreach (var @interface in type.GetInterfaces())
                yield return @interface;
    }

    /// <summary>
    /// Tells whether the type is a dictionary, and gives its key and value types.
    /// </summary>
    public static bool IsDictionary(this Type type, out Type? keyType, out Type? valueType)
    {
        foreach (var i in GetAllInterfaces(type))
        {
            if (i.IsGenericType && (i.GetGenericTypeDefinition() == typeof(IDictionary<,>) || i.GetGenericTypeDefinition() == typeof(IReadOnlyDictionary<,>)))
            {
                var arguments = i.GetGenericArguments();
                keyType = arguments[0];
                valueType = arguments[1];
                return true;
            }
        }
        keyType = valueType = null;
        if (!typeof(IDictionary).IsAssignableFrom(type))
            return false;
        keyType = valueType = typeof(object);
        return true;
    }

    /// <summary>
    /// Tells whether the type is a collection (an enumerable other than a string), and gives its item type.
    /// </summary>
    public static bool IsCollection(this Type type, out Type? itemType)
    {
        itemType = null;
        if (type == typeof(string) || !typeof(IEnumerable).IsAssignableFrom(type))
            return false;
        if (type.IsArray)
        {
            itemType = type.GetElementType();
            return true;
        }
        var enumerable = GetAllInterfaces(type).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
        itemType = enumerable?.GetGenericArguments()[0] ?? typeof(object);
        return true;
    }

    /// <summary>
    /// Gets the type behind a reference (ref or out parameter type), or the type itself.
    /// </summary>
    public static Type Unreference(this Type type)
        => type.IsByRef ? type.GetElementType()! : type;

    /// <summary>
    /// Gets the type behind a <see cref="Nullable{T}"/>, or the type itself.
    /// </summary>
    public static Type GetDirectOrNullable(this Type type)
        => Nullable.GetUnderlyingType(type) ?? type;

    /// <summary>
    /// Tells whether the type is a <see cref="Nullable{T}"/>, and gives the type behind it.
    /// </summary>
    public static bool IsNullable(this Type type, out Type? baseType)
    {
        baseType = Nullable.GetUnderlyingType(type);
        return baseType != null;
    }
}
