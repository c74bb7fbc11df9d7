using System;
using System.Collections.Generic;

namespace GalrozaOne.Http;

/// <summary>
/// Bag of named objects - a way to link to an HTTP exchange data without knowing the implementation
/// </summary>
public class HttpEnvironmentBag
{
    private readonly Dictionary<string, object> _bag = new Dictionary<string, object>();

    /// <summary>
    /// The key joins the type's full name and the name, so the same name under two types gives two
    /// entries; a null name gives a key ending in "::", shared by every unnamed item of that type.
    /// </summary>
    private static string GetBagItemName<TData>(string name)
        => $"{typeof(TData).FullName}::{name}";

    /// <summary>
    /// Gets an item from the bag, or creates a new one.
    /// If the <paramref name="updater"/> creates a new instance, latter version replaces stored in the bag
    /// </summary>
    /// <typeparam name="TData">The type of the data.</typeparam>
    /// <param name="ctor">The constructor.</param>
    /// <param name="name">The name.</param>
    /// <param name="updater">The updater - to mutate the data, or replace it.</param>
    /// <returns></returns>
    public TData Get<TData>(Func<TData> ctor, string name = null, Func<TData, TData> updater = null)
    {
        // The lock covers read, create and store as one step, so two threads never both create the
        // item.
        lock (_bag)
        {
            var itemName = GetBagItemName<TData>(name);
            var exists = _bag.ContainsKey(itemName);
            // ctor runs inside the lock and only when the key is absent; a stored value of another
            // type sharing the full name throws on the cast.
            var data = exists ? (TData)_bag[itemName] : ctor();
            if (updater != null)
            {
                data = updater(data);
                // A null from the updater leaves any stored value in place, yet null is still
                // returned.
                if (data != null)
                    _bag[itemName] = data;
            }
            else if (!exists && data != null)
                _bag[itemName] = data;
            return data;
        }
    }

    /// <summary>
    /// Gets the specified item.
    /// </summary>
    /// <typeparam name="TData">The type of the data.</typeparam>
    /// <param name="name">The name.</param>
    /// <param name="updater">The updater - to mutate the data, or replace it.</param>
    /// <returns></returns>
    public TData Get<TData>(string name = null, Func<TData, TData> updater = null) where TData : new()
        => Get<TData>(() => new TData(), name, updater);

    /// <summary>
    /// Sets the specified <paramref name="value"/>.
    /// </summary>
    /// <typeparam name="TData">The type of the data.</typeparam>
    /// <param name="name">The name.</param>
    /// <param name="value">The value.</param>
    public void Set<TData>(string name, TData value)
    {
        lock (_bag)
        {
            var itemName = GetBagItemName<TData>(name);
            // Storing null removes the entry, so a later Get creates a new item.
            if (value == null)
                _bag.Remove(itemName);
            else
                _bag[itemName] = value;
        }
    }
}
