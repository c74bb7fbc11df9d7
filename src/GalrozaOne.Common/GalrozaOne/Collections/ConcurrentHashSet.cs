using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace GalrozaOne.Collections;

/// <summary>
/// Concurrent Hash set
/// </summary>
/// <seealso cref="System.Collections.Generic.ISet{T}" />
public class ConcurrentHashSet<T> : ISet<T>
{
    // just use a dummy value for hash
    private readonly ConcurrentDictionary<T, byte> data = new();

    /// <summary>
    /// Gets the number of elements vcontained in the <see cref="T:System.Collections.Generic.ICollection`1" />.
    /// </summary>
    /// <returns>
    /// The number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1" />.
    /// </returns>
    public int Count => data.Count;

    /// <summary>
    /// Gets a value indicating whether the <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only.
    /// </summary>
    /// <returns>
    /// true if the <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only; otherwise, false.
    /// </returns>
    public bool IsReadOnly => false;

    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    /// <returns>
    /// An enumerator that can be used to iterate through the collection.
    /// </returns>
    public IEnumerator<T> GetEnumerator() => data.Keys.GetEnumerator();

    /// <summary>
    /// The keys view is a point-in-time snapshot of the dictionary, so enumeration never throws on
    /// concurrent changes but misses additions and removals made after it starts.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// The explicit ICollection Add uses the indexer, so a duplicate is silently overwritten
    /// instead of reported; the public Add returns false instead. The byte value is never read;
    /// only the keys form the set.
    /// </summary>
    void ICollection<T>.Add(T item) => data[item] = 0;

    /// <summary>Removes all elements in the specified collection from the current set.</summary>
    /// <param name="other">The collection to compare to the current set.</param>
    public void ExceptWith(IEnumerable<T> other) => throw new NotSupportedException();

    /// <summary>Modifies the current set so that it contains only elements that are also in a specified collection.</summary>
    /// <param name="other">The collection to compare to the current set.</param>
    public void IntersectWith(IEnumerable<T> other) => throw new NotSupportedException();

    /// <summary>Determines whether the current set is a proper (strict) subset of a specified collection.</summary>
    /// <param name="other">The collection to compare to the current set.</param>
    public bool IsProperSubsetOf(IEnumerable<T> other) => throw new NotSupportedException();

    /// <summary>Determines whether the current set is a proper (strict) superset of a specified collection.</summary>
    /// <param name="other">The collection to compare to the current set.</param>
    public bool IsProperSupersetOf(IEnumerable<T> other) => throw new NotSupportedException();

    /// <summary>Determines whether a set is a subset of a specified collection.</summary>
    /// <param name="other">The collection to compare to the current set.</param>
    public bool IsSubsetOf(IEnumerable<T> other) => throw new NotSupportedException();

    /// <summary>Determines whether the current set is a superset of a specified collection.</summary>
    /// <param name="other">The collection to compare to the current set.</param>
    public bool IsSupersetOf(IEnumerable<T> other) => throw new NotSupportedException();

    /// <summary>Determines whether the current set overlaps with the specified collection.</summary>
    /// <param name="other">The collection to compare to the current set.</param>
    public bool Overlaps(IEnumerable<T> other) => throw new NotSupportedException();
    /// <summary>Determines whether the current set and the specified collection contain the same elements.</summary>
    /// <param name="other">The collection to compare to the current set.</param>
    public bool SetEquals(IEnumerable<T> other) => throw new NotSupportedException();

    /// <summary>Modifies the current set so that it contains only elements that are present either in the current set or in the specified collection, but not both.</summary>
    /// <param name="other">The collection to compare to the current set.</param>
    public void SymmetricExceptWith(IEnumerable<T> other) => throw new NotSupportedException();

    /// <summary>Modifies the current set so that it contains all elements that are present in the current set, in the specified collection, or in both.</summary>
    /// <param name="other">The collection to compare to the current set.</param>
    public void UnionWith(IEnumerable<T> other) => throw new NotSupportedException();

    /// <summary>
    /// Adds an item to the <see cref="T:System.Collections.Generic.ICollection`1" />.
    /// </summary>
    /// <param name="item">The object to add to the <see cref="T:System.Collections.Generic.ICollection`1" />.</param>
    /// <returns><c>true</c> if the element is added to the <see cref="ConcurrentHashSet{T}" /> object; <c>false</c> if the element is already present.</returns>
    public bool Add(T item) => data.TryAdd(item, 0);

    /// <summary>
    /// Removes all items from the <see cref="T:System.Collections.Generic.ICollection`1" />.
    /// </summary>
    public void Clear() => data.Clear();

    /// <summary>
    /// Determines whether the <see cref="T:System.Collections.Generic.ICollection`1" /> contains a specific value.
    /// </summary>
    /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.ICollection`1" />.</param>
    /// <returns>
    /// true if <paramref name="item" /> is found in the <see cref="T:System.Collections.Generic.ICollection`1" />; otherwise, false.
    /// </returns>
    public bool Contains(T item) => data.ContainsKey(item);

    /// <summary>
    /// Copies to.
    /// </summary>
    /// <param name="array">The array.</param>
    /// <param name="arrayIndex">Index of the array.</param>
    public void CopyTo(T[] array, int arrayIndex) => data.Keys.CopyTo(array, arrayIndex);

    /// <summary>
    /// Removes the first occurrence of a specific object from the <see cref="T:System.Collections.Generic.ICollection`1" />.
    /// </summary>
    /// <param name="item">The object to remove from the <see cref="T:System.Collections.Generic.ICollection`1" />.</param>
    /// <returns>
    /// true if <paramref name="item" /> was successfully removed from the <see cref="T:System.Collections.Generic.ICollection`1" />; otherwise, false. This method also returns false if <paramref name="item" /> is not found in the original <see cref="T:System.Collections.Generic.ICollection`1" />.
    /// </returns>
    public bool Remove(T item) => data.TryRemove(item, out _);
}
