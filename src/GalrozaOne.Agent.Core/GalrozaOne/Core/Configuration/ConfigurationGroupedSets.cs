using System.Collections;
using GalrozaOne.Core.Configuration.Stack;

namespace GalrozaOne.Core.Configuration;

/// <summary>
/// Configuration items grouped by their configuration key (for instance the retention rules of each path): a
/// collection of items, read and written as a list of literals, and a set of items for each key.
/// </summary>
public class ConfigurationGroupedSets<TKey, TItem> : ICollection<TItem> where TItem : IConfigurationKey<TKey>
{
    private readonly Dictionary<TKey, Group> _groups = new();

    /// <summary>
    /// The items of a key (empty when the key has none); clearing it removes them from the grouped sets.
    /// </summary>
    public ICollection<TItem> this[TKey key] => new Group(this, key);

    /// <summary>
    /// All items, of all keys.
    /// </summary>
    public IEnumerable<TItem> Values => _groups.Values.SelectMany(g => g.Items);

    public IEnumerable<TKey> Keys => _groups.Keys;

    /// <summary>
    /// Removes the items of a key.
    /// </summary>
    public bool RemoveKey(TKey key) => _groups.Remove(key);

    public void Add(TItem item)
    {
        var key = item.TypedConfigurationKey;
        if (!_groups.TryGetValue(key, out var group))
            _groups[key] = group = new Group(this, key);
        group.Items.Add(item);
    }

    public bool Remove(TItem item)
    {
        var key = item.TypedConfigurationKey;
        if (!_groups.TryGetValue(key, out var group) || !group.Items.Remove(item))
            return false;
        if (group.Items.Count == 0)
            _groups.Remove(key);
        return true;
    }

    public void Clear() => _groups.Clear();

    public bool Contains(TItem item) => _groups.TryGetValue(item.TypedConfigurationKey, out var group) && group.Items.Contains(item);

    public void CopyTo(TItem[] array, int arrayIndex) => Values.ToList().CopyTo(array, arrayIndex);

    public int Count => _groups.Values.Sum(g => g.Items.Count);

    public bool IsReadOnly => false;

    public IEnumerator<TItem> GetEnumerator() => Values.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// The items of one key, as a view on the grouped sets.
    /// </summary>
    private sealed class Group(ConfigurationGroupedSets<TKey, TItem> owner, TKey key) : ICollection<TItem>
    {
        public readonly List<TItem> Items = new();

        private List<TItem> Current => owner._groups.TryGetValue(key, out var group) ? group.Items : new List<TItem>();

        public void Add(TItem item) => owner.Add(item);

        public bool Remove(TItem item) => owner.Remove(item);

        public void Clear() => owner.RemoveKey(key);

        public bool Contains(TItem item) => Current.Contains(item);

        public void CopyTo(TItem[] array, int arrayIndex) => Current.CopyTo(array, arrayIndex);

        public int Count => Current.Count;

        public bool IsReadOnly => false;

        public IEnumerator<TItem> GetEnumerator() => Current.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
