using System;

namespace GalrozaOne.IO.Limit;

/// <summary>
///     A limit applied to processed quantities
/// </summary>
public interface ILimit
{
    /// <summary>
    ///     Processes the specified function, accounting for the given quantity.
    /// </summary>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="func">The function.</param>
    /// <param name="quantity">The quantity.</param>
    /// <returns>The function result</returns>
    TResult Process<TResult>(Func<TResult> func, long quantity);
}
