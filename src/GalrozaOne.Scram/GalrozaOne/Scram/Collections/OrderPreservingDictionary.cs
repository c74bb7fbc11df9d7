using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace GalrozaOne.Scram.Collections;

/// <summary>
/// An implementation of <see cref="IDictionary{TKey, TValue}" /> which preserves insertion order.
/// </summary>
/// <typeparam name="TKey">The type of key.</typeparam>
/// <typeparam name="TValue">The type of value.</typeparam>
/// <seealso cref="IDictionary{TKey, TValue}" />
/// <remarks>
/// .NET actually provides <see cref="System.Collections.Generic.Dictionary{TKey, TValue}" /> that preserves insertion order,
/// unless an element is removed at some point.
/// </remarks>
public class OrderPreservingDictionary<TKey, TValue> : IDictionary<TKey, TValue> where TKey : notnull
{
    /// <summary>
    /// The values
    /// </summary>
    private readonly Dictionary<TKey, TValue> _values = new();

    /// <summary>
    /// The keys
    /// </summary>
    private readonly List<TKey> _keys = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="OrderPreservingDictionary{TKey, TValue}" /> class.
    /// </summary>
    public OrderPreservingDictionary()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OrderPreservingDictionary{TKey, TValue}" /> class.
    /// </summary>
    /// <param name="dictionary">The dictionary.</param>
    public OrderPreservingDictionary(IReadOnlyDictionary<TKey, TValue> dictionary)
    {
        CopyFrom(dictionary);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OrderPreservingDictionary{TKey, TValue}" /> class.
    /// </summary>
    /// <param name="dictionary">The dictionary.</param>
    public OrderPreservingDictionary(IDictionary<TKey, TValue> dictionary)
    {
        CopyFrom(dictionary);
    }

    /// <summary>
    /// Copies from the specified collection.
    /// </summary>
    /// <param name="collection">The collection.</param>
    private void CopyFrom(IEnumerable<KeyValuePair<TKey, TValue>> collection)
    {
        // Adding through Add keeps the source's enumeration order and throws on any duplicate key,
        // as two sources could differ in comparer.
        foreach (var item in collection)
            Add(item);
    }

    /// <inheritdoc />
    public int Count => _values.Count;

    /// <inheritdoc />
    public bool IsReadOnly => false;

    /// <inheritdoc />
    public ICollection<TKey> Keys => _keys;

    /// <inheritdoc />
    public ICollection<TValue> Values => _values.Values;

    /// <inheritdoc />
    public TValue this[TKey key]
    {
        get => _values[key];
        set
        {
            // Overwriting an existing key keeps its original position; only a new key is appended
            // at the end.
            if (_values.ContainsKey(key))
                _values[key] = value;
            else
                Add(key, value);
        }
    }


    /// <inheritdoc />
    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => new Enumerator(this);

    /// <inheritdoc />
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <inheritdoc />
    public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

    /// <inheritdoc />
    public void Clear()
    {
        // Both collections are cleared together so the key list never names a key missing from the
        // dictionary.
        _keys.Clear();
        _values.Clear();
    }

    /// <inheritdoc />
    public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)_values).Contains(item);

    /// <inheritdoc />
    public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
    {
        // Copies in insertion order, unlike the dictionary's own CopyTo; the caller must provide
        // room for Count entries from arrayIndex.
        foreach (var key in _keys)
            array[arrayIndex++] = new(key, _values[key]);
    }

    /// <summary>
    /// Removes the specified element.
    /// </summary>
    /// <param name="item">The item.</param>
    public bool Remove(KeyValuePair<TKey, TValue> item)
    {
        // The pair is removed only when both key and value match, so the key list is updated only
        // after the dictionary confirms removal.
        if (!((ICollection<KeyValuePair<TKey, TValue>>)_values).Remove(item))
            return false;
        // Removal from the key list is a linear search, so removing from large dictionaries costs
        // O(n) per call to keep insertion order.
        _keys.Remove(item.Key);
        return true;
    }

    /// <summary>
    /// Adds the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    public void Add(TKey key, TValue value)
    {
        // Adding to the dictionary first means a duplicate or null key throws before the key list
        // is touched, so both collections stay in step.
        _values.Add(key, value);
        _keys.Add(key);
    }

    /// <summary>
    /// Determines whether the specified key contains key.
    /// </summary>
    /// <param name="key">The key.</param>
    public bool ContainsKey(TKey key) => _values.ContainsKey(key);

    /// <summary>
    /// Removes the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    public bool Remove(TKey key)
    {
        if (!_values.Remove(key))
            return false;
        _keys.Remove(key);
        return true;
    }

    /// <summary>
    /// Tries the get value.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    public bool TryGetValue(TKey key, [MaybeNullWhen(false)] out TValue value) => _values.TryGetValue(key, out value);

    /// <summary>
    /// Enumerator for <see cref="OrderPreservingDictionary{TKey,TValue}" />
    /// </summary>
    private sealed class Enumerator : IEnumerator<KeyValuePair<TKey, TValue>>
    {
        /// <summary>
        /// The source in use
        /// </summary>
        private readonly OrderPreservingDictionary<TKey, TValue> _source;

        /// <summary>
        /// The index
        /// </summary>
        private int _index;

        /// <summary>
        /// Initializes a new instance of the <see cref="Enumerator" /> class.
        /// </summary>
        /// <param name="source">The source.</param>
        public Enumerator(OrderPreservingDictionary<TKey, TValue> source)
        {
            _source = source;
            Reset();
        }

        /// <inheritdoc />
        public KeyValuePair<TKey, TValue> Current
        {
            get
            {
                // Enumeration reads the key list live with no version check, so adding or removing
                // entries during a loop shifts or skips items instead of throwing.
                var key = _source._keys[_index];
                return new(key, _source[key]);
            }
        }

        /// <inheritdoc />
        object IEnumerator.Current => Current;

        /// <inheritdoc />
        public bool MoveNext()
        {
            int index;
            // For an empty dictionary the first call returns false, since index 0 is not below a
            // count of zero.
            return (index = ++_index) < _source.Count;
        }

        /// <inheritdoc />
        public void Reset()
        {
            // Starting at -1 makes the first MoveNext land on index 0; reading Current before that
            // call throws.
            _index = -1;
        }

        /// <inheritdoc />
        void IDisposable.Dispose()
        {
        }
    }
}
