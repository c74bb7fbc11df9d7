using System;
using System.Collections.Generic;
using GalrozaOne.Reflection;

namespace GalrozaOne.Utility;

/// <summary>
/// Null-safe helpers on any object.
/// </summary>
public static class ObjectExtensions
{
    /// <summary>
    /// Compares two objects, either of which may be null (two nulls are equal).
    /// </summary>
    public static bool SafeEquals(this object? a, object? b)
        => a is null ? b is null : a.Equals(b);

    /// <summary>
    /// Gets the hash code of an object, 0 for null.
    /// </summary>
    public static int GetSafeHashCode(this object? o)
        => o?.GetHashCode() ?? 0;

    /// <summary>
    /// Disposes the object if it is disposable (and not null).
    /// </summary>
    public static void TryDispose(this object? o)
    {
        if (o is IDisposable disposable)
            disposable.Dispose();
    }

    /// <summary>
    /// Disposes the object if it is not null.
    /// </summary>
    public static void SafeDispose(this IDisposable? disposable)
        => disposable?.Dispose();

    /// <summary>
    /// Disposes each object of the list that is not null (the list may be null).
    /// </summary>
    public static void SafeDispose<TDisposable>(this IEnumerable<TDisposable>? disposables)
        where TDisposable : IDisposable
    {
        if (disposables is null)
            return;
        foreach (var disposable in disposables)
            disposable?.Dispose();
    }

    /// <summary>
    /// Makes an array of one item.
    /// </summary>
    public static T[] ToSingleton<T>(this T item) => [item];

    /// <summary>
    /// Makes a read-only list of one item.
    /// </summary>
    public static IReadOnlyList<T> ToReadOnlySingleton<T>(this T item) => Array.AsReadOnly(new[] { item });

    /// <summary>
    /// Runs the action on the object if it is of the given type.
    /// </summary>
    public static void IfType<T>(this object? o, Action<T> action)
    {
        if (o is T t)
            action(t);
    }

    /// <summary>
    /// Calls the function on the service of the object, if it has one.
    /// </summary>
    /// <returns>The function's result, or the default of <typeparamref name="TResult"/> without the service</returns>
    public static TResult? IfService<TService, TResult>(this object o, Func<TService, TResult> function) where TService : class
    {
        var service = o.AsService<TService>();
        return service != null ? function(service) : default;
    }

    /// <summary>
    /// Compares two doubles, with a tolerance relative to their size.
    /// </summary>
    public static bool IsEqualTo(this double a, double b)
        => Math.Abs(a - b) <= Math.Max(Math.Abs(a), Math.Abs(b)) * 1e-12 || a.Equals(b);
}
