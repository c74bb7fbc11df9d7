/*
 * Presents a List<T> through the generic and non-generic list and collection interfaces without
 * copying it, so later changes to the list show through. Every member is explicit, so it is
 * reached only through an interface reference. Reads, searches, counts, enumeration and copying
 * forward to the list, and every member that would add, remove, clear, insert or assign throws
 * NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// read-only list wrapper
/// </summary>
/// <typeparam name="T"></typeparam>
/// <remarks>Initializes a new instance of the <see cref="ReadOnlyListWrapper{T}"/> class.</remarks>
/// <param name="list">The list.</param>
internal sealed class ReadOnlyListWrapper<T>(List<T> list) : IEnumerable, ICollection, IList, IEnumerable<T>,
    IReadOnlyCollection<T>, IReadOnlyList<T>, ICollection<T>, IList<T>
{
    IEnumerator IEnumerable.GetEnumerator()
    {
        return ((IEnumerable) list).GetEnumerator();
    }

    int ICollection.Count { get { return list.Count; } }

    bool ICollection.IsSynchronized { get { return false; } }

    /// <summary>
    /// The wrapper itself serves as SyncRoot and IsSynchronized is false, so any locking is up to
    /// the caller.
    /// </summary>
    object ICollection.SyncRoot { get { return this; } }

    void ICollection.CopyTo(Array array, int index)
    {
        ((ICollection) list).CopyTo(array, index);
    }

    /// <summary>
    /// The getter keeps List&lt;T&gt; bounds checks and throws ArgumentOutOfRangeException outside
    /// 0..Count-1; the setter always throws.
    /// </summary>
    object? IList.this[int index]
    {
        get { return list[index]; }
        set { throw new NotSupportedException(); }
    }

    /// <summary>
    /// IsFixedSize and IsReadOnly both report true, which tells IList consumers that adding and
    /// assigning are not allowed.
    /// </summary>
    bool IList.IsFixedSize { get { return true; } }

    bool IList.IsReadOnly { get { return true; } }

    int IList.Add(object? value)
    {
        throw new NotSupportedException();
    }

    void IList.Clear()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Goes through List&lt;T&gt;'s IList implementation, where a value not of type T is reported
    /// as absent; IndexOf then returns -1.
    /// </summary>
    bool IList.Contains(object? value)
    {
        return ((IList) list).Contains(value);
    }

    int IList.IndexOf(object? value)
    {
        return ((IList) list).IndexOf(value);
    }

    void IList.Insert(int index, object? value)
    {
        throw new NotSupportedException();
    }

    void IList.Remove(object? value)
    {
        throw new NotSupportedException();
    }

    void IList.RemoveAt(int index)
    {
        throw new NotSupportedException();
    }

    IEnumerator<T> IEnumerable<T>.GetEnumerator()
    {
        return ((IEnumerable<T>) list).GetEnumerator();
    }

    int IReadOnlyCollection<T>.Count { get { return list.Count; } }

    T IReadOnlyList<T>.this[int index] { get { return list[index]; } }

    int ICollection<T>.Count { get { return list.Count; } }

    bool ICollection<T>.IsReadOnly { get { return true; } }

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

    /// <summary>
    /// Throws as List&lt;T&gt;.CopyTo does when the array is null or too short from arrayIndex.
    /// </summary>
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
        get { return list[index]; }
        set { throw new NotSupportedException(); }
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
