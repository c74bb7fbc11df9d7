using System;
using System.Collections;
using System.Collections.Generic;

#pragma warning disable CA1033

/// <summary>
/// Fixed-size read-only view over an array; all mutators throw NotSupportedException, and reads go
/// straight to the wrapped array, so later changes to the array show through.
/// </summary>
internal sealed class ReadOnlyArrayList<T0> : IEnumerable, ICollection, IList, IEnumerable<T0>, IReadOnlyCollection<T0>, IReadOnlyList<T0>, ICollection<T0>, IList<T0>
{
    private readonly T0[] _array;

    public ReadOnlyArrayList(T0[] array)
    {
        _array = array;
    }

    IEnumerator IEnumerable.GetEnumerator() => _array.GetEnumerator();

    int ICollection.Count => _array.Length;
    bool ICollection.IsSynchronized => false;
    /// <summary>
    /// Locking on the view itself, not on the array, so it does not coordinate with code that locks
    /// the array.
    /// </summary>
    object ICollection.SyncRoot => this;
    void ICollection.CopyTo(Array array, int index) => _array.CopyTo(array, index);

    /// <summary>
    /// Reads give the element; writes are refused even though an array would allow them.
    /// </summary>
    object IList.this[int index] { get => _array[index]; set => throw new NotSupportedException(); }
    bool IList.IsFixedSize => true;
    bool IList.IsReadOnly => true;
    int IList.Add(object value) => throw new NotSupportedException();
    void IList.Clear() => throw new NotSupportedException();
    bool IList.Contains(object value) => ((IList)_array).Contains(value);
    int IList.IndexOf(object value) => ((IList)_array).IndexOf(value);
    void IList.Insert(int index, object value) => throw new NotSupportedException();
    void IList.Remove(object value) => throw new NotSupportedException();
    void IList.RemoveAt(int index) => throw new NotSupportedException();

    IEnumerator<T0> IEnumerable<T0>.GetEnumerator() => ((IEnumerable<T0>)_array).GetEnumerator();

    int IReadOnlyCollection<T0>.Count => _array.Length;
    T0 IReadOnlyList<T0>.this[int index] => _array[index];
    int ICollection<T0>.Count => _array.Length;
    bool ICollection<T0>.IsReadOnly => true;
    void ICollection<T0>.Add(T0 item) => throw new NotSupportedException();
    void ICollection<T0>.Clear() => throw new NotSupportedException();
    /// <summary>
    /// Equality lookups delegate to the array, using the element type's default comparer.
    /// </summary>
    bool ICollection<T0>.Contains(T0 item) => ((ICollection<T0>)_array).Contains(item);
    void ICollection<T0>.CopyTo(T0[] array, int arrayIndex) => ((ICollection<T0>)_array).CopyTo(array, arrayIndex);
    bool ICollection<T0>.Remove(T0 item) => throw new NotSupportedException();

    T0 IList<T0>.this[int index] { get => _array[index]; set => throw new NotSupportedException(); }
    int IList<T0>.IndexOf(T0 item) => ((IList<T0>)_array).IndexOf(item);
    void IList<T0>.Insert(int index, T0 item) => throw new NotSupportedException();
    void IList<T0>.RemoveAt(int index) => throw new NotSupportedException();
}
