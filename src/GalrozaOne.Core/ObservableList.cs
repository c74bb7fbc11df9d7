using GalrozaOne.Events;
using GalrozaOne.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// List that can emit an event when changed
/// </summary>
internal sealed class ObservableList<T> : IList<T>, IRangeCollection<T>, IObservableValues
{
    /// <summary>
    /// When null, equality falls back to object equality for Contains, Remove and IndexOf.
    /// </summary>
    private readonly IEqualityComparer<T>? _comparer;
    private readonly List<T> _list = new List<T>();

    /// <summary>
    /// Initializes a new instance of the <see cref="ObservableList{T}"/> class.
    /// </summary>
    /// <param name="comparer">The comparer.</param>
    public ObservableList(IEqualityComparer<T>? comparer)
    {
        _comparer = comparer;
    }

    /// <summary>
    /// Gets the count.
    /// </summary>
    /// <value>
    /// The count.
    /// </value>
    public int Count => _list.Count;
    /// <summary>
    /// Gets a value indicating whether this instance is read only.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is read only; otherwise, <c>false</c>.
    /// </value>
    public bool IsReadOnly => ((IList<T>)_list).IsReadOnly;

    /// <summary>
    /// Gets the type of the element.
    /// </summary>
    /// <value>
    /// The type of the element.
    /// </value>
    public Type ElementType => typeof(T);

    /// <summary>
    /// Gets the values.
    /// </summary>
    /// <value>
    /// The values.
    /// </value>
    public IEnumerable Values => this;

    /// <summary>
    /// Called when the list changed
    /// </summary>
    public event EventHandler? Changed;

    /// <summary>
    /// Gets or sets the <see cref="T"/> at the specified index.
    /// </summary>
    /// <value>
    /// The <see cref="T"/>.
    /// </value>
    /// <param name="index">The index.</param>
    /// <returns>Item at this index</returns>
    public T this[int index]
    {
        get => _list[index];
        // Setting always raises Changed, even when the new value equals the old one.
        set
        {
            _list[index] = value;
            Changed.Raise(this);
        }
    }

    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    /// <returns>
    /// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
    /// </returns>
    public IEnumerator<T> GetEnumerator() => _list.GetEnumerator();

    /// <summary>
    /// Returns an enumerator that iterates through a collection.
    /// </summary>
    /// <returns>
    /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
    /// </returns>
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Adds an item to the <see cref="T:System.Collections.Generic.ICollection`1"/>.
    /// </summary>
    /// <param name="item">The object to add to the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
    public void Add(T item)
    {
        _list.Add(item);
        Changed.Raise(this);
    }

    /// <summary>
    /// Adds item in the <see cref="ObservableList{T}"/>.
    /// </summary>
    /// <param name="collection">Collection to add.</param>
    public void AddRange(IEnumerable<T> collection)
    {
        // Changed is raised once for the whole range, and also when the collection is empty.
        _list.AddRange(collection);
        Changed.Raise(this);
    }

    /// <summary>
    /// Removes all items from the <see cref="T:System.Collections.Generic.ICollection`1"/>.
    /// </summary>
    public void Clear()
    {
        // An empty list raises no event, unlike AddRange, which raises one even when nothing was
        // added.
        if (_list.Count > 0)
        {
            _list.Clear();
            Changed.Raise(this);
        }
    }

    private bool AreEqual(T left, T right)
    {
        if (_comparer != null)
            return _comparer.Equals(left, right);
        // Both values are boxed so null on either side is compared without a null reference error.
        return left.SafeEquals(right);
    }

    /// <summary>
    /// Determines whether the <see cref="T:System.Collections.Generic.ICollection`1"/> contains a specific value.
    /// </summary>
    /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
    /// <returns>
    /// true if <paramref name="item"/> is found in the <see cref="T:System.Collections.Generic.ICollection`1"/>; otherwise, false.
    /// </returns>
    public bool Contains(T item) => _list.Any(e => AreEqual(e, item));

    /// <summary>
    /// Copies to.
    /// </summary>
    /// <param name="array">The array.</param>
    /// <param name="arrayIndex">Index of the array.</param>
    public void CopyTo(T[] array, int arrayIndex)
    {
        _list.CopyTo(array, arrayIndex);
    }

    /// <summary>
    /// Removes the first occurrence of a specific object from the <see cref="T:System.Collections.Generic.ICollection`1"/>.
    /// </summary>
    /// <param name="item">The object to remove from the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
    /// <returns>
    /// true if <paramref name="item"/> was successfully removed from the <see cref="T:System.Collections.Generic.ICollection`1"/>; otherwise, false. This method also returns false if <paramref name="item"/> is not found in the original <see cref="T:System.Collections.Generic.ICollection`1"/>.
    /// </returns>
    public bool Remove(T item)
    {
        // Every element matching the item counts, and Changed is raised only when at least one was
        // removed.
        var removed = _list.Remove(e => AreEqual(e, item)) > 0;
        if (removed)
            Changed.Raise(this);
        return removed;
    }

    /// <summary>
    /// Determines the index of a specific item in the <see cref="T:System.Collections.Generic.IList`1"/>.
    /// </summary>
    /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.IList`1"/>.</param>
    /// <returns>
    /// The index of <paramref name="item"/> if found in the list; otherwise, -1.
    /// </returns>
    public int IndexOf(T item)
        => _list.IndexOf(item, _comparer).GetValueOrDefault(-1);

    /// <summary>
    /// Inserts the item.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <param name="item">The item.</param>
    public void Insert(int index, T item)
    {
        // An index outside 0..Count throws before Changed can be raised.
        _list.Insert(index, item);
        Changed.Raise(this);
    }

    /// <summary>
    /// Removes the <see cref="T:System.Collections.Generic.IList`1"/> item at the specified index.
    /// </summary>
    /// <param name="index">The zero-based index of the item to remove.</param>
    public void RemoveAt(int index)
    {
        // An out-of-range index throws before the event, so listeners only see real changes.
        _list.RemoveAt(index);
        Changed.Raise(this);
    }
}
