using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace GalrozaOne.Utility;

/// <summary>
///     Range collection interface
/// </summary>
public interface IRangeCollection<in TItem>
{
    /// <summary>
    ///     Adds the range.
    /// </summary>
    /// <param name="items">The items.</param>
    void AddRange(IEnumerable<TItem> items);
}
