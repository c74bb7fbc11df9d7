/*
 * Exposes collections kept in the configuration stack as live, writable collections. The
 * dictionary and the set each hold a private copy of what was read, and write the whole collection
 * back to the stack under the same keys when it changes. Reads use only that copy, so changes made
 * to the stack by others after construction aren't seen. The dictionary saves after every mutating
 * call that goes through, while the set saves only when a call actually changed its contents.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace GalrozaOne.Core.Configuration.Stack
{
    /// <summary>
    /// A dictionary read from a <see cref="ConfigurationStack"/> (empty when the stack holds none): what is set in it or
    /// removed from it is written back to the stack under the keys it was read from.
    /// </summary>
    internal sealed class ConfigurationDictionary<TKey, TValue> : IDictionary<TKey, TValue> where TKey : notnull
    {
        private readonly ConfigurationStack _stack;
        private readonly IReadOnlyList<string> _keys;
        /// <summary>
        /// The working copy; every read and write goes here first.
        /// </summary>
        private readonly Dictionary<TKey, TValue> _values;

        public ConfigurationDictionary(ConfigurationStack stack, IReadOnlyList<string> keys, IDictionary<TKey, TValue>? values)
        {
            _stack = stack;
            _keys = keys;
            // Copying keeps the caller's dictionary unchanged and unaffected by later edits; null
            // gives an empty dictionary.
            _values = values == null ? new() : new(values);
        }

        /// <summary>
        /// The whole dictionary is written every time, not just the entry that changed.
        /// </summary>
        private void Save() => _stack.Set(_keys, _values);

        public TValue this[TKey key]
        {
            get => _values[key];
            set
            {
                // Assigning through the indexer saves even when the value is unchanged.
                _values[key] = value;
                Save();
            }
        }

        public void Add(TKey key, TValue value)
        {
            // A duplicate key throws here, before Save, so nothing is written.
            _values.Add(key, value);
            Save();
        }

        public bool Remove(TKey key)
        {
            // A missing key returns false without writing.
            if (!_values.Remove(key))
                return false;
            Save();
            return true;
        }

        public void Clear()
        {
            // Clearing an already empty dictionary still writes an empty dictionary to the stack.
            _values.Clear();
            Save();
        }

        public ICollection<TKey> Keys => _values.Keys;
        public ICollection<TValue> Values => _values.Values;
        public int Count => _values.Count;
        public bool IsReadOnly => false;
        public bool ContainsKey(TKey key) => _values.ContainsKey(key);
        public bool TryGetValue(TKey key, [MaybeNullWhen(false)] out TValue value) => _values.TryGetValue(key, out value);
        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);
        /// <summary>
        /// Uses the default equality of both key and value, so the pair must match exactly.
        /// </summary>
        public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)_values).Contains(item);
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)_values).CopyTo(array, arrayIndex);
        /// <summary>
        /// Removes only when both key and value match; for example, key "a" with a different value
        /// returns false and writes nothing.
        /// </summary>
        public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A set read from a <see cref="ConfigurationStack"/> (empty when the stack holds none): what is added to it or
    /// removed from it is written back to the stack under the keys it was read from.
    /// </summary>
    internal sealed class ConfigurationSet<T> : ISet<T>
    {
        private readonly ConfigurationStack _stack;
        private readonly IReadOnlyList<string> _keys;
        private readonly HashSet<T> _values;

        public ConfigurationSet(ConfigurationStack stack, IReadOnlyList<string> keys, ISet<T>? values)
        {
            _stack = stack;
            _keys = keys;
            // Copied for the same reason as the dictionary's values; null gives an empty set.
            _values = values == null ? new() : new(values);
        }

        /// <summary>
        /// Returns the flag it was given, so Add and Remove report whether the set changed.
        /// </summary>
        private bool Save(bool changed)
        {
            if (changed)
                _stack.Set(_keys, _values);
            return changed;
        }

        public bool Add(T item) => Save(_values.Add(item));
        void ICollection<T>.Add(T item) => Add(item);
        public bool Remove(T item) => Save(_values.Remove(item));
        /// <summary>
        /// The short-circuit skips both the removal and the write when the set is already empty.
        /// </summary>
        public void Clear() => Save(_values.Count > 0 && _values.RemoveWhere(_ => true) > 0);
        public void UnionWith(IEnumerable<T> other) => Save(Change(() => _values.UnionWith(other)));
        public void ExceptWith(IEnumerable<T> other) => Save(Change(() => _values.ExceptWith(other)));
        public void IntersectWith(IEnumerable<T> other) => Save(Change(() => _values.IntersectWith(other)));
        public void SymmetricExceptWith(IEnumerable<T> other) => Save(Change(() => _values.SymmetricExceptWith(other)));

        /// <summary>
        /// Snapshots the set, applies the change, then compares. A UnionWith whose items are all
        /// present returns false, so nothing is written. Each call costs a full copy of the set.
        /// </summary>
        private bool Change(System.Action change)
        {
            var before = new HashSet<T>(_values);
            change();
            return !_values.SetEquals(before);
        }

        public int Count => _values.Count;
        public bool IsReadOnly => false;
        public bool Contains(T item) => _values.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => _values.CopyTo(array, arrayIndex);
        public bool IsSubsetOf(IEnumerable<T> other) => _values.IsSubsetOf(other);
        public bool IsSupersetOf(IEnumerable<T> other) => _values.IsSupersetOf(other);
        public bool IsProperSupersetOf(IEnumerable<T> other) => _values.IsProperSupersetOf(other);
        public bool IsProperSubsetOf(IEnumerable<T> other) => _values.IsProperSubsetOf(other);
        public bool Overlaps(IEnumerable<T> other) => _values.Overlaps(other);
        public bool SetEquals(IEnumerable<T> other) => _values.SetEquals(other);
        public IEnumerator<T> GetEnumerator() => _values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
