/*
 * A read-only view over a List<T>, exposed through both the generic and the non-generic list
 * interfaces. Reads, lookups, enumeration and copying pass straight to the wrapped list, and every
 * mutating member throws NotSupportedException. The list is held, not copied, so changes made
 * through the original List<T> reference show up in this view.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Every member is an explicit interface implementation, so callers must use it through one of
/// these interfaces.
/// </summary>
internal sealed class ReadOnlyListWrapper<T> : IEnumerable, ICollection, IList, IEnumerable<T>, IReadOnlyCollection<T>, IReadOnlyList<T>, ICollection<T>, IList<T>
{
    private readonly List<T> list;

    public ReadOnlyListWrapper(List<T> list)
    {
        this.list = list;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return ((IEnumerable)list).GetEnumerator();
    }

    int ICollection.Count => list.Count;

    /// <summary>
    /// Not synchronized: callers that lock on SyncRoot lock the wrapper itself, not the wrapped
    /// list.
    /// </summary>
    bool ICollection.IsSynchronized => false;

    object ICollection.SyncRoot => this;

    void ICollection.CopyTo(Array array, int index)
    {
        ((ICollection)list).CopyTo(array, index);
    }

    object IList.this[int index]
    {
        get
        {
            return list[index];
        }
        set
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// It reports a fixed size as well as read-only, since no path through this view changes the
    /// count.
    /// </summary>
    bool IList.IsFixedSize => true;

    bool IList.IsReadOnly => true;

    int IList.Add(object value)
    {
        throw new NotSupportedException();
    }

    void IList.Clear()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Contains and IndexOf go through the list's non-generic IList implementation, so a value of
    /// the wrong type is simply not found.
    /// </summary>
    bool IList.Contains(object value)
    {
        return ((IList)list).Contains(value);
    }

    int IList.IndexOf(object value)
    {
        return ((IList)list).IndexOf(value);
    }

    void IList.Insert(int index, object value)
    {
        throw new NotSupportedException();
    }

    void IList.Remove(object value)
    {
        throw new NotSupportedException();
    }

    void IList.RemoveAt(int index)
    {
        throw new NotSupportedException();
    }

    IEnumerator<T> IEnumerable<T>.GetEnumerator()
    {
        return ((IEnumerable<T>)list).GetEnumerator();
    }

    int IReadOnlyCollection<T>.Count => list.Count;

    T IReadOnlyList<T>.this[int index] => list[index];

    int ICollection<T>.Count => list.Count;

    bool ICollection<T>.IsReadOnly => true;

    void ICollection<T>.Add(T item)
    {
        throw new NotSupportedException();
    }

    void ICollection<T>.Clear()
    {
        throw new NotSupportedException();
    }

    bool ICollection<T>.Contains(T item)
    {
        return list.Contains(item);
    }

    void ICollection<T>.CopyTo(T[] array, int arrayIndex)
    {
        list.CopyTo(array, arrayIndex);
    }

    bool ICollection<T>.Remove(T item)
    {
        throw new NotSupportedException();
    }

    T IList<T>.this[int index]
    {
        get
        {
            return list[index];
        }
        set
        {
            throw new NotSupportedException();
        }
    }

    int IList<T>.IndexOf(T item)
    {
        return list.IndexOf(item);
    }

    void IList<T>.Insert(int index, T item)
    {
        throw new NotSupportedException();
    }

    void IList<T>.RemoveAt(int index)
    {
        throw new NotSupportedException();
    }
}
