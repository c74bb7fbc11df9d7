using System.Collections.Concurrent;

namespace GalrozaOne.Threading;

/// <summary>
///     Defines a task context, typically using CallContext
/// </summary>
public interface IContextBag
{
    /// <summary>
    ///     Gets or sets the value.
    /// </summary>
    /// <value>The value.</value>
    object? this[string key] { get; set; }

    /// <summary>
    ///     Returns if the given key has a value
    /// </summary>
    /// <param name="key">Key literal</param>
    /// <returns></returns>
    bool HasValue(string key);
}
