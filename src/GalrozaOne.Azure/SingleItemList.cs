/*
 * Read-only list view of exactly one item, implementing IList, IList<T> and IReadOnlyList<T>
 * explicitly, so its members are reached only through those interfaces. Count is always 1 and
 * index 0 is the only valid index. Every mutating member throws NotSupportedException, and
 * equality checks use EqualityComparer<T>.Default. Enumeration yields the item once.
 */
using System;
using System.Collections;
using System.Collections.Generic;

sealed class SingleItemList<T> : IList, IReadOnlyList<T>, IList<T>
{
    private readonly T _item;

    public SingleItemList(T item)
    {
        _item = item;
    }

    IEnumerator IEnumerable.GetEnumerator() => new SingleItemEnumerator(_item);

    int ICollection.Count => 1;

    bool ICollection.IsSynchronized => false;

    object ICollection.SyncRoot => this;

    /// <summary>
    /// Writes the item at index with no bounds or type check of its own.
    /// </summary>
    void ICollection.CopyTo(Array array, int index) => array.SetValue(_item, index);

    /// <summary>
    /// Any index other than 0 throws IndexOutOfRangeException.
    /// </summary>
    object IList.this[int index] { get => index == 0 ? _item : throw new IndexOutOfRangeException(); set => throw new NotSupportedException(); }

    bool IList.IsFixedSize => true;

    bool IList.IsReadOnly => true;

    int IList.Add(object value) => throw new NotSupportedException();

    void IList.Clear() => throw new NotSupportedException();

    /// <summary>
    /// The argument is cast to T, so a value of another type throws InvalidCastException.
    /// </summary>
    bool IList.Contains(object value) => EqualityComparer<T>.Default.Equals(_item, (T)value);

    int IList.IndexOf(object value) => EqualityComparer<T>.Default.Equals(_item, (T)value) ? 0 : -1;

    void IList.Insert(int index, object value) => throw new NotSupportedException();

    void IList.Remove(object value) => throw new NotSupportedException();

    void IList.RemoveAt(int index) => throw new NotSupportedException();

    IEnumerator<T> IEnumerable<T>.GetEnumerator() => new SingleItemEnumerator(_item);

    int IReadOnlyCollection<T>.Count => 1;

    T IReadOnlyList<T>.this[int index] => index == 0 ? _item : throw new IndexOutOfRangeException();

    int ICollection<T>.Count => 1;

    bool ICollection<T>.IsReadOnly => true;

    void ICollection<T>.Add(T item) => throw new NotSupportedException();

    void ICollection<T>.Clear() => throw new NotSupportedException();

    bool ICollection<T>.Contains(T item) => EqualityComparer<T>.Default.Equals(_item, item);

    void ICollection<T>.CopyTo(T[] array, int arrayIndex) => array[arrayIndex] = _item;

    bool ICollection<T>.Remove(T item) => throw new NotSupportedException();

    T IList<T>.this[int index] { get => index == 0 ? _item : throw new IndexOutOfRangeException(); set => throw new NotSupportedException(); }

    int IList<T>.IndexOf(T item) => EqualityComparer<T>.Default.Equals(_item, item) ? 0 : -1;

    void IList<T>.Insert(int index, T item) => throw new NotSupportedException();

    void IList<T>.RemoveAt(int index) => throw new NotSupportedException();

    private sealed class SingleItemEnumerator : IEnumerator<T>
    {
        private readonly T _item;
        /// <summary>
        /// False until the first MoveNext; Reset clears it so the item can be enumerated again.
        /// </summary>
        private bool _moved;

        public SingleItemEnumerator(T item)
        {
            _item = item;
        }

        object IEnumerator.Current => _item;

        T IEnumerator<T>.Current => _item;

        bool IEnumerator.MoveNext()
        {
            // Sets the flag and returns true in one step, so only the first call succeeds.
            if (!_moved)
                return _moved = true;
            return false;
        }

        void IEnumerator.Reset() => _moved = false;

        void IDisposable.Dispose() { }
    }
}
