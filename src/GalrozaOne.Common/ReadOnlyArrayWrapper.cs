/*
 * Exposes an array through the collection and list interfaces. Element reads, searches and copies
 * are forwarded to the array, and every mutating member throws NotSupportedException. All members
 * are explicit interface implementations, so they can only be reached through an interface-typed
 * reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Wraps an <see cref="Array"/> into an <see cref="IEnumerable{T}"/>.
/// This is necessary because <see cref="Array"/> is both <see cref="ICollection"/> and <see cref="ICollection{T}"/>,
/// <see cref="IList"/> and <see cref="IList{T}"/>, and that causes major issues (CLR confusion)
/// </summary>
/// <typeparam name="T">Item type.</typeparam>
internal sealed class ReadOnlyArrayWrapper<T> : IEnumerable, ICollection, IList, IEnumerable<T>, IReadOnlyCollection<T>, IReadOnlyList<T>, ICollection<T>, IList<T>
{
    /// <summary>
    /// Holds the caller's array reference rather than a copy, so later writes to that array show
    /// through the wrapper.
    /// </summary>
    private readonly T[] items;

    public ReadOnlyArrayWrapper(T[] array)
    {
        items = array;
    }

    #region IEnumerable implementation

    IEnumerator IEnumerable.GetEnumerator()
    {
        return items.GetEnumerator();
    }

    #endregion IEnumerable implementation

    #region ICollection implementation

    int ICollection.Count
    {
        get { return items.Length; }
    }

    bool ICollection.IsSynchronized
    {
        get { return false; }
    }

    object ICollection.SyncRoot
    {
        // SyncRoot is the wrapper itself, so locking on it does not lock the wrapped array.
        get { return this; }
    }

    void ICollection.CopyTo(Array array, int index)
    {
        items.CopyTo(array, index);
    }

    #endregion ICollection implementation

    #region IList implementation

    object IList.this[int index]
    {
        get { return items[index]; }
        set { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Reports a fixed size and read-only, which matches the Add, Insert and Remove members that
    /// throw.
    /// </summary>
    bool IList.IsFixedSize
    {
        get { return true; }
    }

    bool IList.IsReadOnly
    {
        get { return true; }
    }

    int IList.Add(object value)
    {
        throw new NotSupportedException();
    }

    void IList.Clear()
    {
        throw new NotSupportedException();
    }

    bool IList.Contains(object value)
    {
        // Delegates to the array's non-generic IList search, which compares elements with Equals.
        return ((IList)items).Contains(value);
    }

    int IList.IndexOf(object value)
    {
        return ((IList)items).IndexOf(value);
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

    #endregion IList implementation

    #region IEnumerable implementation

    IEnumerator<T> IEnumerable<T>.GetEnumerator()
    {
        // Unlike the non-generic enumerator above, which yields boxed objects, this one yields
        // typed T values.
        return ((IEnumerable<T>)items).GetEnumerator();
    }

    #endregion IEnumerable implementation

    #region IReadOnlyCollection implementation

    int IReadOnlyCollection<T>.Count
    {
        get { return items.Length; }
    }

    #endregion IReadOnlyCollection implementation

    #region IReadOnlyList implementation

    T IReadOnlyList<T>.this[int index]
    {
        get { return items[index]; }
    }

    #endregion IReadOnlyList implementation

    #region ICollection implementation

    int ICollection<T>.Count
    {
        get { return items.Length; }
    }

    bool ICollection<T>.IsReadOnly
    {
        get { return true; }
    }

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
        // Goes through the array's generic interfaces, so elements are compared with
        // EqualityComparer<T>.Default.
        return ((ICollection<T>)items).Contains(item);
    }

    void ICollection<T>.CopyTo(T[] array, int arrayIndex)
    {
        ((ICollection<T>)items).CopyTo(array, arrayIndex);
    }

    bool ICollection<T>.Remove(T item)
    {
        throw new NotSupportedException();
    }

    #endregion ICollection implementation

    #region IList implementation

    T IList<T>.this[int index]
    {
        get { return items[index]; }
        // Throws even though the array itself would accept element writes, which keeps the wrapper
        // read-only.
        set { throw new NotSupportedException(); }
    }

    int IList<T>.IndexOf(T item)
    {
        return ((IList<T>)items).IndexOf(item);
    }

    void IList<T>.Insert(int index, T item)
    {
        throw new NotSupportedException();
    }

    void IList<T>.RemoveAt(int index)
    {
        throw new NotSupportedException();
    }

    #endregion IList implementation
}
