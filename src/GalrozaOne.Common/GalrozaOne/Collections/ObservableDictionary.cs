using System.Collections;
using GalrozaOne.Events;
using GalrozaOne.Utility;

namespace GalrozaOne.Collections;

/// <summary>
/// A dictionary that raises <see cref="KeyAdded"/> and <see cref="KeyRemoved"/> events
/// </summary>
public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>
{
    private readonly IDictionary<TKey, TValue> _inner = new Dictionary<TKey, TValue>();

    /// <summary>
    /// Occurs when a key is added.
    /// </summary>
    public event EventHandler<KeyEventArgs<TKey>>? KeyAdded;

    /// <summary>
    /// Occurs when a key is removed.
    /// </summary>
    public event EventHandler<KeyEventArgs<TKey>>? KeyRemoved;

    /// <summary>
    /// Initializes a new instance of the <see cref="ObservableDictionary{TKey, TValue}"/> class.
    /// </summary>
    public ObservableDictionary()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ObservableDictionary{TKey, TValue}"/> class.
    /// </summary>
    public ObservableDictionary(IDictionary<TKey, TValue> dictionary)
    {
        // Filled directly on the inner dictionary, so no KeyAdded events fire for the initial
        // content.
        _inner.SetRange(dictionary);
    }

    /// <summary>
    /// Raised after the inner dictionary has changed, so handlers see the new state.
    /// </summary>
    private void RaiseKeyAdded(TKey key)
    {
        EventUtility.Raise(KeyAdded, this, new KeyEventArgs<TKey>(key));
    }

    private void RaiseKeyRemoved(TKey key)
    {
        EventUtility.Raise(KeyRemoved, this, new KeyEventArgs<TKey>(key));
    }

    /// <summary>
    /// Gets <see cref="TValue"/> with the specified key.
    /// </summary>
    public TValue this[TKey key]
    {
        get => _inner[key];
        // Replacing an existing key is reported as a removal followed by an addition; a new key
        // raises only KeyAdded.
        set
        {
            var exists = _inner.ContainsKey(key);
            // Stored before the events fire so handlers reading the dictionary see the new value.
            _inner[key] = value;
            if (exists)
                RaiseKeyRemoved(key);
            RaiseKeyAdded(key);
        }
    }

    /// <summary>
    /// Gets an <see cref="T:System.Collections.Generic.ICollection`1" /> containing the keys of the <see cref="T:System.Collections.Generic.IDictionary`2" />.
    /// </summary>
    public ICollection<TKey> Keys => _inner.Keys;

    /// <summary>
    /// Gets an <see cref="T:System.Collections.Generic.ICollection`1" /> containing the values in the <see cref="T:System.Collections.Generic.IDictionary`2" />.
    /// </summary>
    public ICollection<TValue> Values => _inner.Values;

    /// <summary>
    /// Gets the number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1" />.
    /// </summary>
    public int Count => _inner.Count;

    /// <summary>
    /// Gets a value indicating whether the <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only.
    /// </summary>
    public bool IsReadOnly => _inner.IsReadOnly;

    /// <summary>
    /// Adds an element with the provided key and value to the <see cref="T:System.Collections.Generic.IDictionary`2" />.
    /// </summary>
    public void Add(TKey key, TValue value)
    {
        // If the key already exists Add throws before any event, so no event is raised on failure.
        _inner.Add(key, value);
        RaiseKeyAdded(key);
    }

    /// <summary>
    /// Adds an item to the <see cref="T:System.Collections.Generic.ICollection`1" />.
    /// </summary>
    public void Add(KeyValuePair<TKey, TValue> item)
    {
        _inner.Add(item);
        RaiseKeyAdded(item.Key);
    }

    /// <summary>
    /// Removes all items from the <see cref="T:System.Collections.Generic.ICollection`1" />.
    /// </summary>
    public void Clear()
    {
        // Keys are copied first because the live key collection is empty once the inner dictionary
        // is cleared.
        var keys = Keys.ToArray();
        _inner.Clear();
        // One KeyRemoved per former key, fired after clearing; an empty dictionary raises nothing.
        keys.ForEach(RaiseKeyRemoved);
    }

    /// <summary>
    /// Determines whether the <see cref="T:System.Collections.Generic.ICollection`1" /> contains a specific value.
    /// </summary>
    public bool Contains(KeyValuePair<TKey, TValue> item) => _inner.Contains(item);

    /// <summary>
    /// Determines whether the <see cref="T:System.Collections.Generic.IDictionary`2" /> contains an element with the specified key.
    /// </summary>
    public bool ContainsKey(TKey key) => _inner.ContainsKey(key);

    /// <summary>
    /// Copies to.
    /// </summary>
    public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => _inner.CopyTo(array, arrayIndex);

    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _inner.GetEnumerator();

    /// <summary>
    /// Removes the element with the specified key from the <see cref="T:System.Collections.Generic.IDictionary`2" />.
    /// </summary>
    public bool Remove(TKey key)
    {
        var removed = _inner.Remove(key);
        // Only an actual removal raises the event; a missing key returns false silently.
        if (removed)
            RaiseKeyRemoved(key);
        return removed;
    }

    /// <summary>
    /// Removes the first occurrence of a specific object from the <see cref="T:System.Collections.Generic.ICollection`1" />.
    /// </summary>
    public bool Remove(KeyValuePair<TKey, TValue> item)
    {
        // Removes only when both key and value match, so a key with a different value stays and no
        // event fires.
        var removed = _inner.Remove(item);
        if (removed)
            RaiseKeyRemoved(item.Key);
        return removed;
    }

    /// <summary>
    /// Gets the value associated with the specified key.
    /// </summary>
    public bool TryGetValue(TKey key, out TValue value) => _inner.TryGetValue(key, out value);

    /// <inheritdoc />
    IEnumerator IEnumerable.GetEnumerator() => _inner.GetEnumerator();
}
