using GalrozaOne.Utility;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GalrozaOne.Collections;

/// <summary>
/// Collection factory
/// </summary>
public static class CollectionFactory
{
    /// <summary>
    /// Each field caches a generic method definition found by reflection on first use. Assignment
    /// through ??= is not locked, so two threads may both resolve it, but both store the same
    /// definition.
    /// </summary>
    private static MethodInfo? immutableArrayCreateRange;
    private static MethodInfo? immutableListCreateRange;
    private static MethodInfo? immutableDictionaryCreateRange;

    private static MethodInfo GetImmutableArrayCreateRange()
    {
        // Single throws if zero or more than one public static CreateRange overload takes exactly
        // one parameter; the lookup relies on there being exactly one.
        immutableArrayCreateRange ??= typeof(System.Collections.Immutable.ImmutableArray).GetMethods(BindingFlags.Static | BindingFlags.Public).Single(m => m.Name == "CreateRange" && m.GetParameters().Length == 1);
        return immutableArrayCreateRange;
    }

    /// <summary>Creates an immutable array from elements of the specified type.</summary>
    /// <param name="source">The sequence to create the sequence from.</param>
    /// <param name="elementType">Type of the element.</param>
    /// <returns>An <see cref="System.Collections.Immutable.ImmutableArray`1"/> with elements copied from the <paramref name="source"/>.</returns>
    public static IList CreateImmutableArray(IEnumerable source, Type elementType)
    {
        var methodInfo = GetImmutableArrayCreateRange();
        // MakeGenericMethod throws if elementType breaks a constraint on the generic parameter.
        // Each call builds the closed method again; only the open definition is cached.
        var genericMethod = methodInfo.MakeGenericMethod(new[] { elementType });
        // The result is boxed, so the IList wraps a copy of the value; its mutating members throw
        // because the array is immutable.
        var list = (IList)genericMethod.Invoke(null, new object?[] { source })!;
        return list;
    }

    private static MethodInfo GetImmutableListCreateRange()
    {
        immutableListCreateRange ??= typeof(System.Collections.Immutable.ImmutableList).GetMethods(BindingFlags.Static | BindingFlags.Public).Single(m => m.Name == "CreateRange" && m.GetParameters().Length == 1);
        return immutableListCreateRange;
    }

    /// <summary>Creates an immutable list from elements of the specified type.</summary>
    /// <param name="source">The sequence to create the sequence from.</param>
    /// <param name="elementType">Type of the element.</param>
    /// <returns>An <see cref="System.Collections.Immutable.ImmutableList`1"/> with elements copied from the <paramref name="source"/>.</returns>
    public static IList CreateImmutableList(IEnumerable source, Type elementType)
    {
        var methodInfo = GetImmutableListCreateRange();
        // Despite its name, listType holds a closed generic method, not a type.
        var listType = methodInfo.MakeGenericMethod(new[] { elementType });
        var list = (IList)listType.Invoke(null, new object?[] { source })!;
        return list;
    }

    /// <summary>Creates a list from elements of the specified type.</summary>
    /// <param name="source">The sequence to create the sequence from.</param>
    /// <param name="elementType">Type of the element.</param>
    /// <returns>An <see cref="IList" /> with elements copied from the <paramref name="source" />.</returns>
    public static IList CreateList(IEnumerable source, Type elementType)
    {
        var listType = typeof(List<>).MakeGenericType(new[] { elementType });
        // This picks the List<T>(IEnumerable<T>) constructor, so source must really implement
        // IEnumerable<elementType>; a plain IEnumerable of matching objects is not enough and
        // makes the constructor lookup fail.
        var list = (IList)Activator.CreateInstance(listType, new object?[] { source })!;
        return list;
    }

    private static MethodInfo GetImmutableDictCreateRange()
    {
        immutableDictionaryCreateRange ??= typeof(System.Collections.Immutable.ImmutableDictionary).GetMethods(BindingFlags.Static | BindingFlags.Public).Single(m => m.Name == "CreateRange" && m.GetParameters().Length == 1);
        return immutableDictionaryCreateRange;
    }

    /// <summary>Creates a immutable dictionary from elements of the specified types.</summary>
    /// <param name="source">The sequence to create the sequence from.</param>
    /// <param name="elementType">Type of the element, which is <c>KeyValuePair&lt;keyType, valueType&gt;</c>.</param>
    /// <returns>An <see cref="System.Collections.Immutable.ImmutableDictionary`2"/> with elements copied from the <paramref name="source" />.</returns>
    public static IDictionary CreateImmutableDictionary(IEnumerable source, Type elementType)
    {
        // elementType must be a closed two-argument generic such as KeyValuePair<K,V>; for
        // KeyValuePair<string,int> this passes string and int. A non-generic type makes the
        // indexing throw.
        return CreateImmutableDictionary(source, elementType.GenericTypeArguments[0], elementType.GenericTypeArguments[1]);
    }

    /// <summary>Creates a immutable dictionary from elements of the specified types.</summary>
    /// <param name="source">The sequence to create the sequence from.</param>
    /// <param name="keyType">Type of the key.</param>
    /// <param name="valueType">Type of the value key.</param>
    /// <returns>An <see cref="System.Collections.Immutable.ImmutableDictionary`2"/> with elements copied from the <paramref name="source" />.</returns>
    public static IDictionary CreateImmutableDictionary(IEnumerable source, Type keyType, Type valueType)
    {
        var methodInfo = GetImmutableDictCreateRange();
        var dictType = methodInfo.MakeGenericMethod(new[] { keyType, valueType });
        // CreateRange throws on duplicate keys, so source must hold each key only once.
        var dict = (IDictionary)dictType.Invoke(null, new object?[] { source })!;
        return dict;
    }

    /// <summary>Creates a dictionary from elements of the specified types.</summary>
    /// <param name="source">The sequence to create the sequence from.</param>
    /// <param name="keyType">Type of the key.</param>
    /// <param name="valueType">Type of the value key.</param>
    /// <returns>A <see cref="System.Collections.Generic.Dictionary`2"/> with elements copied from the <paramref name="source" />.</returns>
    public static IDictionary CreateDictionary(IEnumerable source, Type keyType, Type valueType)
    {
        var dictType = typeof(Dictionary<,>).MakeGenericType(new[] { keyType, valueType });
        // The Dictionary<K,V>(IEnumerable<KeyValuePair<K,V>>) constructor is chosen, so source
        // must be that exact sequence type, and a duplicate key throws.
        var dict = (IDictionary)Activator.CreateInstance(dictType, new object[] { source })!;
        return dict;
    }

    /// <summary>
    /// Creates the key value pair.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    /// <param name="keyType">Type of the key.</param>
    /// <param name="valueType">Type of the value.</param>
    /// <returns></returns>
    public static object CreateKeyValuePair(object key, object value, Type? keyType = null, Type? valueType = null)
    {
        // Without explicit types the runtime types are used, so a null key or value throws here,
        // and a string passed for a declared object key yields KeyValuePair<string, ...>.
        keyType ??= key.GetType();
        valueType ??= value.GetType();
        var pairType = typeof(KeyValuePair<,>).MakeGenericType(new[] { keyType, valueType });
        var pair = Activator.CreateInstance(pairType, key, value)!;
        return pair;
    }

    /// <summary>Casts the specified enumerable.</summary>
    /// <param name="e">The enumerable.</param>
    /// <param name="targetElementType">Type of the target element.</param>
    /// <returns>Enumerable that performs conversion.</returns>
    public static IEnumerable Cast(this IEnumerable e, Type targetElementType)
    {
        // The wrapper is lazy: no element is converted until enumeration, so a bad cast surfaces
        // only as an InvalidCastException when Current is read.
        var enumerableType = typeof(CastEnumerable<>).MakeGenericType(new[] { targetElementType });
        var enumerable = (IEnumerable)Activator.CreateInstance(enumerableType, e)!;
        return enumerable;
    }

    /// <summary>
    /// Each GetEnumerator call asks the wrapped sequence for a fresh enumerator, so the wrapper can
    /// be enumerated more than once if the source allows it.
    /// </summary>
    private sealed class CastEnumerable<T>(IEnumerable e) : IEnumerable<T>
    {
        public IEnumerator<T> GetEnumerator() => new CastEnumerator<T>(e);

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    private sealed class CastEnumerator<T> : IEnumerator<T>
    {
        private readonly IEnumerator enumerator;

        public CastEnumerator(IEnumerable enumerable) => enumerator = enumerable.GetEnumerator();

        public bool MoveNext() => enumerator.MoveNext();

        public void Reset() => enumerator.Reset();

        /// <summary>
        /// This is a plain cast, not a conversion: an int boxed in the source cannot come out as
        /// long. A null element cast to a value type T throws.
        /// </summary>
        public T Current => (T)enumerator.Current;

        object IEnumerator.Current => Current!;

        /// <summary>
        /// TryDispose comes from GalrozaOne.Utility and is called because a non-generic IEnumerator
        /// need not be IDisposable.
        /// </summary>
        public void Dispose() => enumerator.TryDispose();
    }
}
