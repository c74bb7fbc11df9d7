using System.Collections.Generic;
using System.Linq;

namespace GalrozaOne.Utility;

/// <summary>
/// Arrays of the agent core API's answers, where an empty list and no list are told apart
/// </summary>
internal static class AgentArrayExtensions
{
    /// <summary>
    /// The items as an array, null when there is none
    /// </summary>
    public static T[]? ToNullableArray<T>(this IReadOnlyCollection<T>? items)
        => items == null || items.Count == 0 ? null : items.ToArray();

    /// <summary>
    /// The items as an array, empty when there is no list
    /// </summary>
    public static T[] ToArrayOrEmpty<T>(this IReadOnlyCollection<T>? items)
        => items?.ToArray() ?? [];
}
