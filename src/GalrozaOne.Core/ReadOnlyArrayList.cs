/*
 * Exposes an existing array through the read-only collection interfaces without copying it, so
 * later changes made directly to that array show through the wrapper. Every interface member is
 * implemented explicitly and is reachable only through an interface reference. Reads go to the
 * array, and each member that would add, remove, insert, clear or set throws
 * NotSupportedException. A null array is stored as given, and members then fail when first used.
 */
using System;
using System.Collections;
using System.Collections.Generic;

#pragma warning disable CA1033

internal sealed class ReadOnlyArrayList<T> : IEnumerable, ICollection, IList, IEnumerable<T>, IReadOnlyCollection<T>, IReadOnlyList<T>, ICollection<T>, IList<T>
{
    private readonly T[] _array;

    public ReadOnlyArrayList(T[] array)
    {
        _array = array;
    }

    /// <summary>
    /// Enumerates through the array's own non-generic enumerator, so value-type elements come back
    /// boxed.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator() => _array.GetEnumerator();

    int ICollection.Count => _array.Length;
    bool ICollection.IsSynchronized => false;
    /// <summary>
    /// Locking uses the wrapper itself, not the wrapped array.
    /// </summary>
    object ICollection.SyncRoot => this;
    void ICollection.CopyTo(Array array, int index) => _array.CopyTo(array, index);

    /// <summary>
    /// Assigning through the indexer throws even for a valid index, which keeps the wrapper
    /// read-only while the array itself stays writable.
    /// </summary>
    object IList.this[int index] { get => _array[index]; set => throw new NotSupportedException(); }
    bool IList.IsFixedSize => true;
    bool IList.IsReadOnly => true;
    int IList.Add(object value) => throw new NotSupportedException();
    void IList.Clear() => throw new NotSupportedException();
    /// <summary>
    /// Equality checks come from the array's IList implementation, and IndexOf returns -1 when
    /// nothing matches.
    /// </summary>
    bool IList.Contains(object value) => ((IList)_array).Contains(value);
    int IList.IndexOf(object value) => ((IList)_array).IndexOf(value);
    void IList.Insert(int index, object value) => throw new NotSupportedException();
    void IList.Remove(object value) => throw new NotSupportedException();
    void IList.RemoveAt(int index) => throw new NotSupportedException();

    IEnumerator<T> IEnumerable<T>.GetEnumerator() => ((IEnumerable<T>)_array).GetEnumerator();

    int IReadOnlyCollection<T>.Count => _array.Length;
    T IReadOnlyList<T>.this[int index] => _array[index];
    int ICollection<T>.Count => _array.Length;
    bool ICollection<T>.IsReadOnly => true;
    void ICollection<T>.Add(T item) => throw new NotSupportedException();
    void ICollection<T>.Clear() => throw new NotSupportedException();
    bool ICollection<T>.Contains(T item) => ((ICollection<T>)_array).Contains(item);
    /// <summary>
    /// Copying follows the array's rules and throws when the destination is too short from
    /// arrayIndex on.
    /// </summary>
    void ICollection<T>.CopyTo(T[] array, int arrayIndex) => ((ICollection<T>)_array).CopyTo(array, arrayIndex);
    bool ICollection<T>.Remove(T item) => throw new NotSupportedException();

    T IList<T>.this[int index] { get => _array[index]; set => throw new NotSupportedException(); }
    int IList<T>.IndexOf(T item) => ((IList<T>)_array).IndexOf(item);
    void IList<T>.Insert(int index, T item) => throw new NotSupportedException();
    void IList<T>.RemoveAt(int index) => throw new NotSupportedException();
}
