using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Events;
using ConfigurationKey = GalrozaOne.Core.Configuration.Stack.IConfigurationKey;

/// <summary>
/// Dictionary raising a change event each time its content is modified.
/// </summary>
/// <typeparam name="TKey">The type of the keys.</typeparam>
/// <typeparam name="TValue">The type of the values.</typeparam>
internal sealed class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IObservableValues
{
    /// <summary>
    /// The delegate contained within this type.
    /// </summary>
    private readonly IDictionary<TKey, TValue> @delegate;

    /// <summary>
    /// Initializes a new instance of the ObservableDictionary class.
    /// </summary>
    /// <param name="comparer">An IEqualityComparer to use when comparing keys.</param>
    public ObservableDictionary(IEqualityComparer<TKey> comparer)
    {
        // Key equality, including duplicate detection and lookups, is defined by the supplied
        // comparer rather than by TKey's own equality.
        @delegate = new Dictionary<TKey, TValue>(comparer);
    }

    /// <summary>
    /// Items carry their own key, so two items with the same key leave only the last one; an empty
    /// sequence yields an empty dictionary.
    /// </summary>
    public ObservableDictionary(IEnumerable<TValue> values, IEqualityComparer<TKey> comparer) : this(comparer)
    {
        foreach (var value in values)
        {
            // Each value must implement IConfigurationKey and its ObjectConfigurationKey must be a
            // TKey, or the casts throw InvalidCastException and the constructor fails part way
            // through.
            var key = (TKey)((ConfigurationKey)(object)value).ObjectConfigurationKey;
            // The indexer is used instead of Add, so a later item with a key equal under the
            // comparer replaces an earlier one rather than throwing; no Changed event is raised
            // while constructing.
            @delegate[key] = value;
        }
    }

    /// <summary>
    /// Gets the type of the element.
    /// </summary>
    /// <value>
    /// The type of the element.
    /// </value>
    public Type ElementType
    {
        // Lets non-generic consumers of IObservableValues know the value type without reflection
        // on the generic arguments.
        get { return typeof(TValue); }
    }

    #region Implementation of IObservableValues

    /// <summary>
    /// Gets the values.
    /// </summary>
    /// <value>
    /// The values.
    /// </value>
    System.Collections.IEnumerable IObservableValues.Values
    {
        // Exposes the same value collection as the typed Values property, so non-generic observers
        // read the live content.
        get { return Values; }
    }

    /// <summary>
    /// Gets the count.
    /// </summary>
    /// <value>
    /// The count.
    /// </value>
    int IObservableValues.Count
    {
        get { return Count; }
    }

    /// <summary>
    /// Occurs when any change happens in the contained dictionary.
    /// </summary>
    public event EventHandler Changed;

    #endregion

    #region Implementation of IDictionary<TKey,TValue>

    /// <summary>
    /// Gets the count.
    /// </summary>
    /// <value>
    /// The count.
    /// </value>
    public int Count
    {
        get { return @delegate.Count; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is read only.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is read only; otherwise, <c>false</c>.
    /// </value>
    public bool IsReadOnly
    {
        get { return @delegate.IsReadOnly; }
    }

    /// <summary>
    /// Gets the keys.
    /// </summary>
    /// <value>
    /// The keys.
    /// </value>
    public ICollection<TKey> Keys
    {
        // Returns the inner collection directly; it is not wrapped, so any change to the
        // dictionary is visible through it.
        get { return @delegate.Keys; }
    }

    /// <summary>
    /// Gets the values.
    /// </summary>
    /// <value>
    /// The values.
    /// </value>
    public ICollection<TValue> Values
    {
        get { return @delegate.Values; }
    }

    /// <summary>
    /// Gets or sets the value with the specified key.
    /// </summary>
    /// <value>
    /// The value.
    /// </value>
    public TValue this[TKey key]
    {
        get { return @delegate[key]; }
        set
        {
            @delegate[key] = value;
            // The event is raised after every set, even when the new value equals the old one, so
            // listeners may see changes that altered nothing.
            Changed.Raise(this);
        }
    }

    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    /// <returns>
    /// A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.
    /// </returns>
    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
    {
        // Enumerating while the dictionary is modified follows the inner Dictionary rules and
        // throws on the next step.
        return @delegate.GetEnumerator();
    }

    /// <summary>
    /// Returns an enumerator that iterates through a collection.
    /// </summary>
    /// <returns>
    /// An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.
    /// </returns>
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Adds the specified item.
    /// </summary>
    /// <param name="item">The item.</param>
    public void Add(KeyValuePair<TKey, TValue> item)
    {
        @delegate.Add(item);
        // Raised only after the inner Add succeeds; a duplicate key throws before any notification
        // is sent.
        Changed.Raise(this);
    }

    /// <summary>
    /// Clears this instance.
    /// </summary>
    public void Clear()
    {
        // Clearing an already empty dictionary raises no event, so listeners are only told about a
        // real change.
        if (@delegate.Count > 0)
        {
            @delegate.Clear();
            Changed.Raise(this);
        }
    }

    /// <summary>
    /// Determines whether [contains] [the specified item].
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>
    ///   <c>true</c> if [contains] [the specified item]; otherwise, <c>false</c>.
    /// </returns>
    public bool Contains(KeyValuePair<TKey, TValue> item)
    {
        return @delegate.Contains(item);
    }

    /// <summary>
    /// Copies to.
    /// </summary>
    /// <param name="array">The array.</param>
    /// <param name="arrayIndex">Index of the array.</param>
    public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
    {
        @delegate.CopyTo(array, arrayIndex);
    }

    /// <summary>
    /// Removes the specified item.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns></returns>
    public bool Remove(KeyValuePair<TKey, TValue> item)
    {
        var result = @delegate.Remove(item);
        // Listeners are notified only when an entry was actually removed; a missing entry leaves
        // the event silent.
        if (result)
            Changed.Raise(this);
        return result;
    }

    /// <summary>
    /// Determines whether the specified key contains key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>
    ///   <c>true</c> if the specified key contains key; otherwise, <c>false</c>.
    /// </returns>
    public bool ContainsKey(TKey key)
    {
        return @delegate.ContainsKey(key);
    }

    /// <summary>
    /// Adds the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    public void Add(TKey key, TValue value)
    {
        @delegate.Add(key, value);
        Changed.Raise(this);
    }

    /// <summary>
    /// Removes the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns></returns>
    public bool Remove(TKey key)
    {
        var result = @delegate.Remove(key);
        // As with the pair overload, a key that was not present causes no notification.
        if (result)
            Changed.Raise(this);
        return result;
    }

    /// <summary>
    /// Tries the get value.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    public bool TryGetValue(TKey key, out TValue value)
    {
        return @delegate.TryGetValue(key, out value);
    }

    #endregion
}
