using System.Collections.Generic;

namespace GalrozaOne.Utility;

/// <summary>
/// Queue operations on lists and queues.
/// </summary>
public static class QueueExtensions
{
    /// <summary>
    /// Removes and returns the first item of the list.
    /// </summary>
    public static TItem Dequeue<TItem>(this IList<TItem> list)
    {
        var item = list[0];
        list.RemoveAt(0);
        return item;
    }

    /// <summary>
    /// Removes and returns the first item of the queue, or the default value when it is empty.
    /// </summary>
    public static TItem? TryDequeueOrDefault<TItem>(this Queue<TItem> queue)
        => queue.TryDequeue(out var item) ? item : default;

    /// <summary>
    /// Removes each of the items from the list.
    /// </summary>
    /// <returns>How many were removed.</returns>
    public static int RemoveAll<TItem>(this IList<TItem> list, IEnumerable<TItem> items)
    {
        var count = 0;
        foreach (var item in items)
            if (list.Remove(item))
                count++;
        return count;
    }
}
