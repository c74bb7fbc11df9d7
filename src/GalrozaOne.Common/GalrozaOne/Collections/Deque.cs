/*
 * Intrusive doubly linked list: items carry their own previous and next links, and the deque keeps
 * only the head and tail.
 */
using System.Collections;

namespace GalrozaOne.Collections;

/// <summary>
/// A grant little double ende queue class
/// </summary>
/// <typeparam name="TItem"></typeparam>
/// <seealso cref="System.Collections.Generic.IEnumerable{T}" />
public class Deque<TItem> : IEnumerable<TItem> where TItem : DequeItem
{
    public TItem First { get; private set; }

    public TItem Last { get; private set; }

    /// <summary>
    /// The item must belong to this deque; its neighbours are relinked and First or Last moves when
    /// the item was an end, but the item's own links are left as they were.
    /// </summary>
    public void Remove(TItem item)
    {
        var previous = (TItem)item.previous;
        var next = (TItem)item.next;
        if (previous == null)
            First = next;
        else
            previous.next = next;

        if (next == null)
            Last = previous;
        else
            next.previous = previous;
    }

    public void AddFirst(TItem item)
    {
        item.next = First;
        if (First != null)
            First.previous = item;

        item.previous = null;
        item.next = First;

        First = item;

        // Only the first item added to an empty deque becomes Last.
        Last ??= item;
    }

    public IEnumerator<TItem> GetEnumerator()
    {
        for (var currentItem = First; currentItem != null; currentItem = (TItem)currentItem.next)
            yield return currentItem;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public void Clear()
    {
        TItem ret = null;
        Last = null;
        First = ret;
    }
}
