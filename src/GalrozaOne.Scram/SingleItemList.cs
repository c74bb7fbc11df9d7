/*
 * Presents one value as a read-only list of length one. It implements the generic, read-only and
 * non-generic list interfaces explicitly, so its members are reachable only through those
 * interfaces. Index 0 returns the value, other indexes throw IndexOutOfRangeException, and every
 * mutator throws NotSupportedException. Enumeration goes through a private enumerator that yields
 * the value once.
 */
using System.Collections;

internal sealed class SingleItemList<T>(T value) :  IList<T>, IReadOnlyList<T>, IList
{
    IEnumerator IEnumerable.GetEnumerator()
    {
        return new SingleItemEnumerator(value);
    }

    int ICollection.Count => 1;

    bool ICollection.IsSynchronized => false;

    object ICollection.SyncRoot => this;

    void ICollection.CopyTo(Array array, int index)
    {
        // Writes only the single element at index; Array.SetValue itself checks the array bounds
        // and element type.
        array.SetValue(value, index);
    }

    object? IList.this[int index]
    {
        get { return index == 0 ? value : throw new IndexOutOfRangeException(); }
        set => throw new NotSupportedException();
    }

    bool IList.IsFixedSize => true;

    bool IList.IsReadOnly => true;

    int IList.Add(object? value) => throw new NotSupportedException();

    void IList.Clear() => throw new NotSupportedException();

    /// <summary>
    /// Casts item to T first, so an object of another type throws InvalidCastException rather than
    /// returning false.
    /// </summary>
    bool IList.Contains(object? item) => EqualityComparer<T>.Default.Equals(value, (T)item!);

    int IList.IndexOf(object? item) => EqualityComparer<T>.Default.Equals(value, (T)item!) ? 0 : -1;

    void IList.Insert(int index, object? value) => throw new NotSupportedException();

    void IList.Remove(object? value) => throw new NotSupportedException();

    void IList.RemoveAt(int index) => throw new NotSupportedException();

    IEnumerator<T> IEnumerable<T>.GetEnumerator()
    {
        return new SingleItemEnumerator(value);
    }

    int IReadOnlyCollection<T>.Count => 1;

    T IReadOnlyList<T>.this[int index] => index == 0 ? value : throw new IndexOutOfRangeException();

    int ICollection<T>.Count => 1;

    bool ICollection<T>.IsReadOnly => true;

    void ICollection<T>.Add(T item) => throw new NotSupportedException();

    void ICollection<T>.Clear() => throw new NotSupportedException();

    bool ICollection<T>.Contains(T item) => EqualityComparer<T>.Default.Equals(value, item);

    /// <summary>
    /// Writes the value at index; an index outside the array throws from the array access itself.
    /// </summary>
    void ICollection<T>.CopyTo(T[] array, int index) => array[index] = value;

    bool ICollection<T>.Remove(T item) => throw new NotSupportedException();

    T IList<T>.this[int index]
    {
        get => index == 0 ? value : throw new IndexOutOfRangeException();
        set => throw new NotSupportedException();
    }

    int IList<T>.IndexOf(T item) => EqualityComparer<T>.Default.Equals(value, item) ? 0 : -1;

    void IList<T>.Insert(int index, T item) => throw new NotSupportedException();

    void IList<T>.RemoveAt(int index) => throw new NotSupportedException();

    private sealed class SingleItemEnumerator(T value) : IEnumerator<T>
    {
        /// <summary>
        /// False until the first MoveNext, which sets it and returns true; later calls return false
        /// until Reset.
        /// </summary>
        private bool _enumerated;

        /// <summary>
        /// Current doesn't check the position, so it returns the value even before MoveNext or
        /// after the end.
        /// </summary>
        object IEnumerator.Current => value!;

        T IEnumerator<T>.Current => value;

        bool IEnumerator.MoveNext()
        {
            if (!_enumerated)
                return _enumerated = true;
            return false;
        }

        void IEnumerator.Reset()
        {
            _enumerated = false;
        }

        void IDisposable.Dispose()
        {
        }
    }
}
