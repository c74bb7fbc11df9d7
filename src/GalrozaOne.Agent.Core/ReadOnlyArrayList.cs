using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A pure read-only list (because ReadOnlyCollection just has no interface at all)
/// </summary>
/// <seealso cref="System.Collections.Generic.IReadOnlyList{T}" />
sealed class ReadOnlyArrayList<T> : IList, IReadOnlyList<T>, IList<T>
{
    /// <summary>
    /// The array
    /// </summary>
    private readonly T[] array;

    /// <summary>
    /// Initializes a new instance of the <see cref="ReadOnlyArrayList{T}" /> class.
    /// </summary>
    /// <param name="array">The array.</param>
    public ReadOnlyArrayList(T[] array)
    {
        // The array is kept by reference, not copied, so changes made through the caller's array
        // show up in this list.
        this.array = array;
    }

    /// <summary>
    /// Non-Generic methods
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable)array).GetEnumerator();

    /// <summary>
    /// Gets the count.
    /// </summary>
    /// <value>
    /// The count.
    /// </value>
    int ICollection.Count => array.Length;

    /// <summary>
    /// Gets a value indicating whether this instance is synchronized.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is synchronized; otherwise, <c>false</c>.
    /// </value>
    bool ICollection.IsSynchronized => false;

    /// <summary>
    /// Gets the synchronize root.
    /// </summary>
    /// <value>
    /// The synchronize root.
    /// </value>
    object ICollection.SyncRoot => this;

    /// <summary>
    /// Copies to.
    /// </summary>
    /// <param name="array">The array.</param>
    /// <param name="index">The index.</param>
    void ICollection.CopyTo(Array array, int index) => this.array.CopyTo(array, index);

    /// <summary>
    /// Gets or sets the <see cref="System.Object"/> at the specified index.
    /// </summary>
    /// <param name="index">The index.</param>
    object? IList.this[int index] { get => array[index]; set => throw new NotSupportedException(); }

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
    /// <param name="value">The value.</param>
    int IList.Add(object? value) => throw new NotSupportedException();

    /// <summary>
    /// Clears this instance.
    /// </summary>
    void IList.Clear() => throw new NotSupportedException();

    /// <summary>
    /// Determines whether the specified value contains value.
    /// </summary>
    /// <param name="value">The value.</param>
    bool IList.Contains(object? value) => ((IList)array).Contains(value);

    /// <summary>
    /// Indexes of.
    /// </summary>
    /// <param name="value">The value.</param>
    int IList.IndexOf(object? value) => ((IList)array).IndexOf(value);

    /// <summary>
    /// Inserts the specified index.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <param name="value">The value.</param>
    void IList.Insert(int index, object? value) => throw new NotSupportedException();

    /// <summary>
    /// Removes the specified value.
    /// </summary>
    /// <param name="value">The value.</param>
    void IList.Remove(object? value) => throw new NotSupportedException();

    /// <summary>
    /// Removes at.
    /// </summary>
    /// <param name="index">The index.</param>
    void IList.RemoveAt(int index) => throw new NotSupportedException();

    /// <summary>
    /// Generic methods
    /// </summary>
    IEnumerator<T> IEnumerable<T>.GetEnumerator() => ((IEnumerable<T>)array).GetEnumerator();

    /// <summary>
    /// Gets the number of elements in the collection.
    /// </summary>
    /// <returns>
    /// The number of elements in the collection.
    /// </returns>
    int IReadOnlyCollection<T>.Count => array.Length;

    /// <summary>
    /// Gets the element at the specified index in the read-only list.
    /// </summary>
    /// <param name="index">The zero-based index of the element to get.</param>
    /// <returns>
    /// The element at the specified index in the read-only list.
    /// </returns>
    T IReadOnlyList<T>.this[int index] => array[index];

    /// <summary>
    /// Gets the number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1" />.
    /// </summary>
    /// <returns>
    /// The number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1" />.
    /// </returns>
    int ICollection<T>.Count => array.Length;

    /// <summary>
    /// Gets a value indicating whether the <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only.
    /// </summary>
    /// <returns>true if the <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only; otherwise, false.</returns>
    bool ICollection<T>.IsReadOnly => true;

    /// <summary>
    /// Adds the specified value.
    /// </summary>
    /// <param name="value">The value.</param>
    void ICollection<T>.Add(T value) => throw new NotSupportedException();

    /// <summary>
    /// Clears this instance.
    /// </summary>
    void ICollection<T>.Clear() => throw new NotSupportedException();

    /// <summary>
    /// Determines whether the specified value contains value.
    /// </summary>
    /// <param name="value">The value.</param>
    bool ICollection<T>.Contains(T value) => ((ICollection<T>)array).Contains(value);

    /// <summary>
    /// Copies to.
    /// </summary>
    /// <param name="array">The array.</param>
    /// <param name="index">The index.</param>
    void ICollection<T>.CopyTo(T[] array, int index) => this.array.CopyTo(array, index);

    /// <summary>
    /// Removes the specified value.
    /// </summary>
    /// <param name="value">The value.</param>
    bool ICollection<T>.Remove(T value) => throw new NotSupportedException();

    /// <summary>
    /// Gets or sets up the <typeparamref name="T"/> at the specified index.
    /// </summary>
    /// <param name="index">The index.</param>
    T IList<T>.this[int index] { get => array[index]; set => throw new NotSupportedException(); }

    /// <summary>
    /// Indexes up.
    /// </summary>
    /// <param name="value">The value.</param>
    int IList<T>.IndexOf(T value) => ((IList<T>)array).IndexOf(value);

    /// <summary>
    /// Inserts the specified index.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <param name="value">The value.</param>
    void IList<T>.Insert(int index, T value) => throw new NotSupportedException();

    /// <summary>
    /// Removes the specified index.
    /// </summary>
    /// <param name="index">The index.</param>
    void IList<T>.RemoveAt(int index) => throw new NotSupportedException();
}
