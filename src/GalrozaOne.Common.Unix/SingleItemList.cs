using System.Collections;

/// <summary>
/// Generic one element sequence
/// </summary>
/// <typeparam name="T0">Type of the element</typeparam>
/// <seealso cref="System.Collections.IEnumerable" />
sealed class SingleItemList<T0>(T0 element) : IEnumerable<T0>, IList<T0>, IReadOnlyList<T0>, ICollection, IList
{
    /// <summary>
    /// Gets the count.
    /// </summary>
    /// <value>
    /// The count.
    /// </value>
    int ICollection.Count => 1;

    /// <summary>
    /// Gets a value indicating whether access to the <see cref="T:System.Collections.ICollection"></see> is synchronized (thread safe).
    /// </summary>
    bool ICollection.IsSynchronized => false;

    /// <summary>
    /// Gets an object that can be used to synchronize access to the <see cref="T:System.Collections.ICollection"></see>.
    /// </summary>
    object ICollection.SyncRoot => this;

    /// <summary>
    /// Copies to.
    /// </summary>
    /// <param name="array">The array.</param>
    /// <param name="index">The index.</param>
    void ICollection.CopyTo(Array array, int index)
    {
        // Only one slot is written, so the array needs room at index; otherwise SetValue throws.
        array.SetValue(element, index);
    }

    /// <summary>
    /// Gets or sets the <see cref="object" /> at the specified index.
    /// </summary>
    /// <value>
    /// The <see cref="object" />.
    /// </value>
    /// <param name="index">The index.</param>
    /// <returns />
    /// <exception cref="System.IndexOutOfRangeException"></exception>
    /// <exception cref="System.NotSupportedException"></exception>
    object IList.this[int index] { get => index == 0 ? element : throw new IndexOutOfRangeException(); set => throw new NotSupportedException(); }

    /// <summary>
    /// Gets a value indicating whether this instance is fixed size.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is fixed size; otherwise, <c>false</c>.
    /// </value>
    bool IList.IsFixedSize => true;

    /// <summary>
    /// Gets a value indicating whether this instance is read only.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is read only; otherwise, <c>false</c>.
    /// </value>
    bool IList.IsReadOnly => true;

    /// <summary>
    /// Adds the specified value.
    /// </summary>
    /// <returns />
    /// <exception cref="System.NotSupportedException"></exception>
    int IList.Add(object? value)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Clears this instance.
    /// </summary>
    /// <exception cref="System.NotSupportedException"></exception>
    void IList.Clear()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Determines whether the specified value contains value.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>
    ///   <c>true</c> if the specified value contains value; otherwise, <c>false</c>.
    /// </returns>
    bool IList.Contains(object? value)
    {
        // A value of another type makes the cast throw InvalidCastException instead of returning
        // false; a null value is compared as default(T0).
        return EqualityComparer<T0>.Default.Equals(element, (T0)value!);
    }

    /// <summary>
    /// Indexes of.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns />
    int IList.IndexOf(object? value)
    {
        // Uses the same cast as Contains, so the same rules on type and null apply; the only
        // possible results are 0 and -1.
        return EqualityComparer<T0>.Default.Equals(element, (T0)value!) ? 0 : -1;
    }

    /// <summary>
    /// Inserts the specified index.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <param name="value">The value.</param>
    /// <exception cref="System.NotSupportedException"></exception>
    void IList.Insert(int index, object? value)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Removes the specified value.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <exception cref="System.NotSupportedException"></exception>
    void IList.Remove(object? value)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Removes at.
    /// </summary>
    /// <param name="index">The index.</param>
    void IList.RemoveAt(int index)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Gets the enumerator.
    /// </summary>
    /// <returns>An enumerator over the single element.</returns>
    IEnumerator IEnumerable.GetEnumerator() => new SingleItemEnumerator(element);

    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    /// <returns>
    /// An enumerator that can be used to iterate through the collection.
    /// </returns>
    IEnumerator<T0> IEnumerable<T0>.GetEnumerator() => new SingleItemEnumerator(element);

    /// <summary>
    /// Gets the count.
    /// </summary>
    int IReadOnlyCollection<T0>.Count => 1;

    /// <summary>
    /// Gets the element at the specified index.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <exception cref="System.IndexOutOfRangeException"></exception>
    T0 IReadOnlyList<T0>.this[int index] => index == 0 ? element : throw new IndexOutOfRangeException();

    /// <summary>
    /// Gets the count.
    /// </summary>
    int ICollection<T0>.Count => 1;

    /// <summary>
    /// Gets a value indicating whether this instance is read only.
    /// </summary>
    bool ICollection<T0>.IsReadOnly => true;

    /// <summary>
    /// Adds the specified item.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <exception cref="System.NotSupportedException"></exception>
    void ICollection<T0>.Add(T0 item)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Clears this instance.
    /// </summary>
    /// <exception cref="System.NotSupportedException"></exception>
    void ICollection<T0>.Clear()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Determines whether the sequence contains the specified item.
    /// </summary>
    /// <param name="item">The item.</param>
    bool ICollection<T0>.Contains(T0 item)
    {
        // Uses the default comparer, so T0's own Equals decides, and reference equality applies
        // for classes that do not override it.
        return EqualityComparer<T0>.Default.Equals(element, item);
    }

    /// <summary>
    /// Copies to.
    /// </summary>
    /// <param name="array">The array.</param>
    /// <param name="arrayIndex">The index.</param>
    void ICollection<T0>.CopyTo(T0[] array, int arrayIndex)
    {
        // Writes one slot, so arrayIndex has to be inside the array or the indexer throws.
        array[arrayIndex] = element;
    }

    /// <summary>
    /// Removes the specified item.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <exception cref="System.NotSupportedException"></exception>
    bool ICollection<T0>.Remove(T0 item)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Gets or sets the element at the specified index.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <exception cref="System.IndexOutOfRangeException"></exception>
    /// <exception cref="System.NotSupportedException"></exception>
    T0 IList<T0>.this[int index] { get => index == 0 ? element : throw new IndexOutOfRangeException(); set => throw new NotSupportedException(); }

    /// <summary>
    /// Indexes of.
    /// </summary>
    /// <param name="item">The item.</param>
    int IList<T0>.IndexOf(T0 item)
    {
        return EqualityComparer<T0>.Default.Equals(element, item) ? 0 : -1;
    }

    /// <summary>
    /// Inserts the specified item.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <param name="item">The item.</param>
    /// <exception cref="System.NotSupportedException"></exception>
    void IList<T0>.Insert(int index, T0 item)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Removes at.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <exception cref="System.NotSupportedException"></exception>
    void IList<T0>.RemoveAt(int index)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Enumerator for one element
    /// </summary>
    private sealed class SingleItemEnumerator(T0 element) : IEnumerator<T0>
    {
        /// <summary>
        /// Has enumerated?
        /// </summary>
        private bool _enumerated;


        /// <summary>
        /// Gets the current element in the collection.
        /// </summary>
        /// <returns>The current element in the collection.</returns>
        object IEnumerator.Current => element!;

        /// <summary>
        /// Gets the element in the collection at the current position of the enumerator.
        /// </summary>
        /// <returns>
        /// The element in the collection at the current position of the enumerator.
        /// </returns>
        T0 IEnumerator<T0>.Current => element;

        /// <summary>
        /// Advances the enumerator to the next element of the collection.
        /// </summary>
        /// <returns>
        /// true if the enumerator was successfully advanced to the next element; false if the enumerator has passed the end of the collection.
        /// </returns>
        bool IEnumerator.MoveNext() => !_enumerated && (_enumerated = true);

        /// <summary>
        /// Sets the enumerator to its initial position, which is before the first element in the collection.
        /// </summary>
        void IEnumerator.Reset() => _enumerated = false;

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        void IDisposable.Dispose()
        {
        }
    }
}
