/*
 * Presents one fixed item as a read-only list of length one through explicit implementations of
 * the non-generic and generic collection and list interfaces. Lookups compare against the item
 * with EqualityComparer<T0>.Default, index reads accept only 0, and every mutator throws
 * NotSupportedException. Enumeration goes through a nested enumerator that yields the item once
 * and can be reset.
 */
using System.Collections;
using System.Collections.Generic;

internal sealed class SingleItemList<T0> : IEnumerable, ICollection, IList, IEnumerable<T0>, IReadOnlyCollection<T0>, IReadOnlyList<T0>, ICollection<T0>, IList<T0>
{
    /// <summary>
    /// The only element; it is readonly, so the list never changes after construction.
    /// </summary>
    private readonly T0 _item;

    public SingleItemList(T0 item)
    {
        _item = item;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return new SingleItemEnumerator(_item);
    }

    #region ICollection

    int ICollection.Count
    {
        get { return 1; }
    }

    bool ICollection.IsSynchronized
    {
        get { return false; }
    }

    /// <summary>
    /// Returns the instance itself as the lock object.
    /// </summary>
    object? ICollection.SyncRoot
    {
        get { return this; }
    }

    /// <summary>
    /// Writes the item at index only; Array.SetValue throws when index is out of bounds or the item
    /// does not fit the array's element type.
    /// </summary>
    void ICollection.CopyTo(Array array, int index)
    {
        array.SetValue(_item, index);
    }

    #endregion ICollection

    #region IList

    object? IList.this[int index]
    {
        get
        {
            // Any index other than 0, negatives included, throws.
            if (index != 0)
                throw new IndexOutOfRangeException();
            return _item;
        }
        set
        {
            throw new NotSupportedException();
        }
    }

    bool IList.IsFixedSize
    {
        get { return true; }
    }

    bool IList.IsReadOnly
    {
        get { return true; }
    }

    int IList.Add(object? value)
    {
        throw new NotSupportedException();
    }

    void IList.Clear()
    {
        throw new NotSupportedException();
    }

    bool IList.Contains(object? value)
    {
        // The cast throws InvalidCastException when value is not a T0; a null value becomes null
        // for reference types but throws for non-nullable value types.
        return EqualityComparer<T0>.Default.Equals(_item, (T0)value!);
    }

    int IList.IndexOf(object? value)
    {
        // Returns 0 on a match and -1 otherwise, since the item can only sit at position 0.
        if (EqualityComparer<T0>.Default.Equals(_item, (T0)value!))
            return 0;

        return -1;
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

    #endregion IList

    #region IEnumerable<T0>

    IEnumerator<T0> IEnumerable<T0>.GetEnumerator()
    {
        return new SingleItemEnumerator(_item);
    }

    #endregion IEnumerable<T0>

    #region IReadOnlyCollection<T0>

    int IReadOnlyCollection<T0>.Count
    {
        get { return 1; }
    }

    #endregion IReadOnlyCollection<T0>

    #region IReadOnlyList<T0>

    T0 IReadOnlyList<T0>.this[int index]
    {
        get
        {
            if (index != 0)
                throw new IndexOutOfRangeException();
            return _item;
        }
    }

    #endregion IReadOnlyList<T0>

    #region ICollection<T0>

    int ICollection<T0>.Count
    {
        get { return 1; }
    }

    bool ICollection<T0>.IsReadOnly
    {
        get { return true; }
    }

    void ICollection<T0>.Add(T0 item)
    {
        throw new NotSupportedException();
    }

    void ICollection<T0>.Clear()
    {
        throw new NotSupportedException();
    }

    bool ICollection<T0>.Contains(T0 item)
    {
        return EqualityComparer<T0>.Default.Equals(_item, item);
    }

    void ICollection<T0>.CopyTo(T0[] array, int arrayIndex)
    {
        // Writes only array[arrayIndex]; an index past the end throws from the array access.
        array[arrayIndex] = _item;
    }

    bool ICollection<T0>.Remove(T0 item)
    {
        throw new NotSupportedException();
    }

    #endregion ICollection<T0>

    #region IList<T0>

    /// <summary>
    /// Reads follow the same index-0 rule; assignment is refused because the item is readonly.
    /// </summary>
    T0 IList<T0>.this[int index]
    {
        get
        {
            if (index != 0)
                throw new IndexOutOfRangeException();
            return _item;
        }
        set
        {
            throw new NotSupportedException();
        }
    }

    int IList<T0>.IndexOf(T0 item)
    {
        if (EqualityComparer<T0>.Default.Equals(_item, item))
            return 0;
        return -1;
    }

    void IList<T0>.Insert(int index, T0 item)
    {
        throw new NotSupportedException();
    }

    void IList<T0>.RemoveAt(int index)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Yields the item exactly once: the first MoveNext sets _returned and returns true, later
    /// calls return false until Reset clears the flag.
    /// </summary>
    private sealed class SingleItemEnumerator(T0 item) : IDisposable, IEnumerator, IEnumerator<T0>
    {
        private readonly T0 _item = item;
        private bool _returned;

        #region IEnumerator

        /// <summary>
        /// Current returns the item whether or not MoveNext has been called.
        /// </summary>
        object? IEnumerator.Current
        {
            get { return _item; }
        }

        bool IEnumerator.MoveNext()
        {
            if (!_returned)
            {
                _returned = true;
                return true;
            }
            return false;
        }

        void IEnumerator.Reset()
        {
            _returned = false;
        }
        #endregion IEnumerator

        #region IEnumerator<T0>

        T0 IEnumerator<T0>.Current
        {
            get { return _item; }
        }

        #endregion IEnumerator<T0>

        #region IDisposable

        /// <summary>
        /// Holds no resources, so Dispose has nothing to release.
        /// </summary>
        void IDisposable.Dispose()
        {
        }

        #endregion IDisposable
    }

    #endregion IList<T0>
}
