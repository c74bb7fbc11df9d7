/*
 * Presents one value as a read-only list under the generic and non-generic list and collection
 * interfaces, all implemented explicitly. Count is always 1, and only index 0 is valid. Every
 * mutating member throws NotSupportedException. Enumeration hands out a fresh enumerator that
 * yields the value once.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A list of one value; so syntax equivalent to <c>new[] { value }</c>
/// </summary>
/// <typeparam name="T">The type</typeparam>
/// <seealso cref="IList{T}" />
internal sealed class SingleItemList<T>(T value) : IList<T>, IReadOnlyList<T>, IList
{
    private sealed class SingleItemEnumerator(T value) : IEnumerator<T>, IEnumerator
    {
        private bool _once;

        object IEnumerator.Current => value!;
        T IEnumerator<T>.Current => value;

        /// <summary>
        /// The first call sets _once and returns true; each later call returns false until Reset
        /// clears the flag.
        /// </summary>
        bool IEnumerator.MoveNext() => !_once && (_once = true);

        void IEnumerator.Reset() => _once = false;

        void IDisposable.Dispose() { }
    }

    /// <summary>
    /// Each enumeration gets its own enumerator, so nested or repeated loops don't share the _once
    /// flag.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator() => new SingleItemEnumerator(value);

    int ICollection.Count => 1;

    bool ICollection.IsSynchronized => false;

    object ICollection.SyncRoot => this;

    /// <summary>
    /// Writes the single value at index; Array.SetValue throws if the index is out of range or the
    /// element type doesn't fit.
    /// </summary>
    void ICollection.CopyTo(System.Array array, int index) => array.SetValue(value, index);

    object IList.this[int index]
    {
        get
        {
            // Any index other than 0, including negative ones, throws.
            if (index != 0)
                throw new System.IndexOutOfRangeException();
            return value!;
        }
        set => throw new System.NotSupportedException();
    }

    bool IList.IsFixedSize => true;

    bool IList.IsReadOnly => true;

    int IList.Add(object? item) => throw new System.NotSupportedException();

    void IList.Clear() => throw new System.NotSupportedException();

    /// <summary>
    /// The item is cast to T before the default comparison, so an item of another type makes the
    /// cast throw instead of returning false.
    /// </summary>
    bool IList.Contains(object? item) => EqualityComparer<T>.Default.Equals(value, (T)item!);

    int IList.IndexOf(object? item) => EqualityComparer<T>.Default.Equals(value, (T)item!) ? 0 : -1;

    void IList.Insert(int index, object? item) => throw new System.NotSupportedException();

    void IList.Remove(object? item) => throw new System.NotSupportedException();

    void IList.RemoveAt(int index) => throw new System.NotSupportedException();

    IEnumerator<T> IEnumerable<T>.GetEnumerator() => new SingleItemEnumerator(value);

    int IReadOnlyCollection<T>.Count => 1;

    T IReadOnlyList<T>.this[int index]
    {
        get
        {
            if (index != 0)
                throw new System.IndexOutOfRangeException();
            return value;
        }
    }

    int ICollection<T>.Count => 1;

    bool ICollection<T>.IsReadOnly => true;

    void ICollection<T>.Add(T item) => throw new System.NotSupportedException();

    void ICollection<T>.Clear() => throw new System.NotSupportedException();

    bool ICollection<T>.Contains(T item) => EqualityComparer<T>.Default.Equals(value, item);

    /// <summary>
    /// Only arrayIndex is written; an index outside the array throws.
    /// </summary>
    void ICollection<T>.CopyTo(T[] array, int arrayIndex) => array[arrayIndex] = value;

    bool ICollection<T>.Remove(T item) => throw new System.NotSupportedException();

    T IList<T>.this[int index]
    {
        get
        {
            if (index != 0)
                throw new System.IndexOutOfRangeException();
            return value;
        }
        set => throw new System.NotSupportedException();
    }

    int IList<T>.IndexOf(T item) => EqualityComparer<T>.Default.Equals(value, item) ? 0 : -1;

    void IList<T>.Insert(int index, T item) => throw new System.NotSupportedException();

    void IList<T>.RemoveAt(int index) => throw new System.NotSupportedException();
}
