/*
 * Copies the given strings once into an array, wraps it as an immutable array without a second
 * copy, and serves count and indexed reads from it.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;

/// <summary>
/// Read-only list of strings
/// </summary>
internal sealed class ImmutableStringList : ILookupTable
{
    private readonly ImmutableArray<string> _items;

    public ImmutableStringList(IEnumerable<string> items)
    {
        _items = ImmutableCollectionsMarshal.AsImmutableArray(items.ToArray());
    }

    public int GetCount() => _items.Length;

    public string this[int index] => _items[index];
}
