using System;

namespace GalrozaOne.Utility;

/// <summary>
/// Function helpers.
/// </summary>
public static class FunctionalExtensions
{
    /// <summary>
    /// Applies the function to the value (to chain a call at the end of an expression).
    /// </summary>
    public static TResult Apply<TValue, TResult>(this TValue value, Func<TValue, TResult> function) => function(value);
}
