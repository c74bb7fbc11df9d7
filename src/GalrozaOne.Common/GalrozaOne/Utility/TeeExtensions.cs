using System;

namespace GalrozaOne.Utility;

/// <summary>
/// Acting on a value inside an expression.
/// </summary>
public static class TeeExtensions
{
    /// <summary>
    /// Runs the action on the value and returns the value.
    /// </summary>
    public static T Tee<T>(this T value, Action<T> action)
    {
        action(value);
        return value;
    }
}
