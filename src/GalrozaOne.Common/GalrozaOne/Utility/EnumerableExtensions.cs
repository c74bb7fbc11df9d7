using GalrozaOne.Security;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace GalrozaOne.Utility;

/// <summary>
/// Extensions for <see cref="IEnumerable{TItem}"/>
/// </summary>
public static class EnumerableExtensions
{
    /// <summary>
    /// Tells whether two consecutive items belong to the same streak
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="currentItem">The current item.</param>
    /// <param name="previousItem">The previous item.</param>
    public delegate bool CanStreakDelegate<in TItem>(TItem currentItem, TItem previousItem);

    /// <summary>
    /// Executes an action for each item of the numeration
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="enumerable">The enumerable.</param>
    /// <param name="action">The action.</param>
    public static void ForEach<TItem>(this IEnumerable<TItem> enumerable, Action<TItem> action)
    {
        foreach (var item in enumerable)
            action(item);
    }

    /// <summary>
    /// Executes an action for each item of the numeration
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="enumerable">The enumerable.</param>
    /// <param name="action">The action.</param>
    /// <param name="getChildren">The children getter.</param>
    public static void ForEach<TItem>(this IEnumerable<TItem> enumerable, Action<TItem> action, Func<TItem, IEnumerable<TItem>> getChildren)
    {
        // Depth-first, parent before children: the action runs on an item before its children are
        // visited, and each subtree is finished before the next sibling starts. Recursion depth
        // equals tree depth, and getChildren must never lead back to an ancestor, or this never
        // ends.
        foreach (var item in enumerable)
        {
            action(item);
            var childEnumerable = getChildren(item);
            // A null child sequence marks a leaf, just like an empty one.
            if (childEnumerable != null)
                ForEach(childEnumerable, action, getChildren);
        }
    }

    /// <summary>
    /// Selects items using a selector and digging in children
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <param name="enumerable">The enumerable.</param>
    /// <param name="selector">The selector.</param>
    /// <param name="getChildren">The children getter.</param>
    public static IEnumerable<TResult> SelectMany<TItem, TResult>(this IEnumerable<TItem> enumerable, Func<TItem, TResult> selector, Func<TItem, IEnumerable<TItem>> getChildren)
        => enumerable.Select(selector)
            .Concat(enumerable.SelectMany(item => getChildren(item).SelectMany(selector, getChildren)));

    /// <summary>
    /// Finds index of item matching given selector
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="enumerable">The enumerable.</param>
    /// <param name="select">The selector.</param>
    public static int? IndexOf<TItem>(this IEnumerable<TItem> enumerable, Func<TItem, bool> select)
    {
        // Zero-based. Stops at the first match and returns null when nothing matches, which keeps
        // "not found" apart from index 0.
        var index = 0;
        foreach (var item in enumerable)
        {
            if (select(item))
                return index;
            index++;
        }
        return null;
    }

    /// <summary>
    /// Finds index of item that is equal to given, using given comparer
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="enumerable">The enumerable.</param>
    /// <param name="item">The item.</param>
    /// <param name="comparer">The comparer.</param>
    public static int? IndexOf<TItem>(this IEnumerable<TItem> enumerable, TItem item, IEqualityComparer<TItem> comparer)
    {
        // The comparer receives the searched item first and the sequence item second.
        return enumerable.IndexOf(a => comparer.Equals(item, a));
    }

    /// <summary>
    /// Finds last index of item matching given selector
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="enumerable">The enumerable.</param>
    /// <param name="select">The selector.</param>
    public static int? LastIndexOf<TItem>(this IEnumerable<TItem> enumerable, Func<TItem, bool> select)
    {
        // Reads the whole sequence, since a later match replaces an earlier one. Stays null when
        // nothing matches.
        int? lastIndex = null;
        var index = 0;
        foreach (var item in enumerable)
        {
            if (select(item))
                lastIndex = index;
            index++;
        }
        return lastIndex;
    }

    /// <summary>
    /// Repeats the specified IEnumerable.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="enumerable">The enumerable.</param>
    /// <param name="count">The count.</param>
    public static IEnumerable<TItem> Repeat<TItem>(this IEnumerable<TItem> enumerable, int count)
    {
        // The source is enumerated anew on each of the count passes. A count of zero or less
        // yields nothing.
        for (var t = 0; t < count; t++)
            foreach (var i in enumerable)
                yield return i;
    }

    /// <summary>
    /// Selects with index.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <typeparam name="TSelectedItem">The type of the selected item.</typeparam>
    /// <param name="enumerable">The enumerable.</param>
    /// <param name="select">The selection function.</param>
    public static IEnumerable<TSelectedItem> SelectIndex<TItem, TSelectedItem>(this IEnumerable<TItem> enumerable, Func<TItem, int, TSelectedItem> select)
    {
        return enumerable.Select((item, i) => select(item, i));
    }

    /// <summary>
    /// Sequence equal, allowing nulls
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="a">The a.</param>
    /// <param name="b">The b.</param>
    /// <param name="comparer">The comparer.</param>
    public static bool SafeSequenceEqual<TItem>(this IEnumerable<TItem>? a, IEnumerable<TItem>? b, IEqualityComparer<TItem?>? comparer = null)
    {
        // Two nulls are equal and exactly one null is unequal. A null comparer makes SequenceEqual
        // use the default comparer.
        if (a == null)
            return b == null;
        return b != null && a.SequenceEqual(b, comparer);
    }

    /// <summary>
    /// Sequence equal, allowing nulls
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="a">The a.</param>
    /// <param name="b">The b.</param>
    /// <param name="comparer">The comparer.</param>
    public static bool SafeSequenceEqual<TItem>(this ImmutableArray<TItem>? a, IEnumerable<TItem>? b, IEqualityComparer<TItem?>? comparer = null)
        => ((IEnumerable<TItem>?)a).SafeSequenceEqual(b, comparer);

    /// <summary>
    /// Shuffles the specified items.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="items">The items.</param>
    /// <returns>Shuffled list</returns>
    public static IEnumerable<TItem> Shuffle<TItem>(this IEnumerable<TItem> items)
        => items.Shuffle(RandomGenerator.GenerateInt);

    /// <summary>
    /// Shuffles the specified items using a custom random generator.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="items">The items.</param>
    /// <param name="randomGenerator">The random generator.</param>
    /// <returns>Shuffled list</returns>
    public static IEnumerable<TItem> Shuffle<TItem>(this IEnumerable<TItem> items, Func<int, int> randomGenerator)
    {
        // Copies the input, so the source is left untouched and the result is fully built before
        // it is returned.
        var list = items.ToArray();
        for (var i = 0; i < list.Length; i++)
        {
            // randomGenerator(n) must return a value from 0 to n - 1. Any other value can pick a
            // wrong position or throw IndexOutOfRangeException on the swap. Each position is
            // swapped once with the position this call picks among the remaining ones.
            var with = i + randomGenerator(list.Length - i);
            if (with == i)
                continue;

            (list[with], list[i]) = (list[i], list[with]);
        }
        return list;
    }

    /// <summary>
    /// Chunks the specified items by <paramref name="size"/>.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="items">The items.</param>
    /// <param name="size">The size.</param>
    public static async IAsyncEnumerable<ImmutableArray<TItem>> Chunk<TItem>(this IAsyncEnumerable<TItem> items, int size)
    {
        // Yields chunks of exactly size items, then one shorter chunk with the rest. It never
        // yields an empty chunk. Example: 7 items with size 3 give 3, 3 and 1. A size of zero or
        // less gives one item per chunk, since a count of 1 is never below it.
        List<TItem> list = new();
        await foreach (var item in items)
        {
            list.Add(item);
            if (list.Count < size)
                continue;
            // ToArray copies, so clearing the list afterwards leaves the yielded chunk unchanged.
            // AsImmutableArray wraps that fresh array without copying again, and nothing else
            // keeps a reference to it.
            yield return ImmutableCollectionsMarshal.AsImmutableArray(list.ToArray());
            list.Clear();
        }

        if (list.Count > 0)
            yield return ImmutableCollectionsMarshal.AsImmutableArray(list.ToArray());
    }

    /// <summary>
    /// Split an enumerable into <paramref name="splits"/> parts
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="items">The items.</param>
    /// <param name="splits">The number of splits.</param>
    public static IEnumerable<IReadOnlyCollection<TItem>> Split<TItem>(this IEnumerable<TItem> items, int splits)
    {
        // Reads the input once, since it is both counted and chunked.
        var collection = items.Read();
        // The chunk size is the count divided by splits, rounded up and at least 1, so the result
        // may have fewer parts than splits. Example: 10 items in 3 splits gives size 4 and parts
        // of 4, 4 and 2. 2 items in 5 splits gives size 1 and only 2 parts. An empty input gives
        // no parts.
        var chunkSize = (int)Math.Max(Math.Ceiling((double)collection.Count / splits), 1);
        return collection.Chunk(chunkSize);
    }

    /// <summary>
    /// Do a cast, but returns an empty enumerable if enumerable is null
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="enumerable">The enumerable.</param>
    public static IEnumerable<TItem> SafeCast<TItem>(this IEnumerable? enumerable)
        => enumerable == null
            ? Array.Empty<TItem>()
            : enumerable.Cast<TItem>();

    /// <summary>
    /// Computes the difference between two enumerables using default equality comparer.
    /// It is made of two sides: items of this enumerable not in given one, union items of given one not in this enumerable.
    /// If set theory has to be applied (single sided difference), then use symmetric difference: Enumerable.Except/Enumerable.Intersect
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="enumerable">The enumerable.</param>
    /// <param name="other">The other.</param>
    public static IEnumerable<TItem> Difference<TItem>(this IEnumerable<TItem> enumerable, IEnumerable<TItem> other)
    {
        // The source is read once because it is searched for every item of other. Other itself is
        // enumerated again for every item on this side.
        var thisOrdered = enumerable.Read();
        // Items only on this side come first, then items only in other, and Union also removes
        // duplicates. Example: {1, 2, 2, 3} and {3, 4} give 1, 2, 4. The result is lazy, so other
        // is read only when the result is enumerated.
        return thisOrdered.Where(a => !other.Contains(a)).Union(other.Where(a => !thisOrdered.Contains(a)));
    }

    /// <summary>
    /// Enumerate a list.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="enumerable">The enumerable.</param>
    public static IReadOnlyList<TItem> List<TItem>(this IEnumerable<TItem> enumerable) =>
        enumerable as IReadOnlyList<TItem>
        ?? enumerable.ToImmutableArray();

    /// <summary>
    /// Enumerate a list.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="items">The items.</param>
    public static async Task<IReadOnlyList<TItem>> List<TItem>(this IAsyncEnumerable<TItem> items)
        // read as immutable
        => (await items.ToListAsync().ConfigureAwait(false)).ToImmutableArray();

    /// <summary>
    /// Helper for the async List and Read. Both copy its result again into an immutable array.
    /// </summary>
    private static async Task<List<TItem>> ToListAsync<TItem>(this IAsyncEnumerable<TItem> items)
    {
        List<TItem> list = new();
        await foreach (var item in items)
            list.Add(item);
        return list;
    }

    /// <summary>
    /// Oldest algorithm Max
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="enumerable">The enumerable.</param>
    /// <param name="defaultValue">The value returned when the enumerable is empty.</param>
    /// <param name="isGreater">Tells whether the first value is greater than the second.</param>
    private static TItem Max<TItem>(this IEnumerable<TItem> enumerable, TItem defaultValue, Func<TItem, TItem, bool> isGreater)
    {
        var result = defaultValue;
        var first = true;
        foreach (var v in enumerable)
        {
            // defaultValue is returned only for an empty sequence, because the first item replaces
            // it without any comparison. Later items replace the result only when isGreater(item,
            // result) is true, so with a strict comparison the earliest of equal maxima is kept.
            if (first || isGreater(v, result))
                result = v;
            first = false;
        }
        return result;
    }

    /// <summary>
    /// Reads an enumerable, either an existing <see cref="IReadOnlyCollection{TItem}"/>, or creates a new List
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="enumerable">The enumerable.</param>
    public static IReadOnlyCollection<TItem> Read<TItem>(this IEnumerable<TItem> enumerable)
        => enumerable as IReadOnlyCollection<TItem>
           ?? enumerable.List();

    /// <summary>
    /// Reads an enumerable, either an existing <see cref="IReadOnlyCollection{TItem}"/>, or creates a new List
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="items">The items.</param>
    public static async Task<IReadOnlyCollection<TItem>> Read<TItem>(this IAsyncEnumerable<TItem> items)
        // read as immutable
        => (await items.ToListAsync().ConfigureAwait(false)).ToImmutableArray();

    /// <summary>
    /// Enumerates enumerables for multiple enumeration.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="enumerable">The enumerable.</param>
    public static IEnumerable<TItem> EnumerateAtRandom<TItem>(this IEnumerable<TItem> enumerable)
        => enumerable.EnumerateAt(RandomGenerator.GenerateInt(int.MaxValue));

    /// <summary>
    /// The start item of the enumeration is specified.
    /// This is useful when picking users in a given list, we should not always start at the same item.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="enumerable">The enumerable.</param>
    /// <param name="startIndex">The start index.</param>
    public static IEnumerable<TItem> EnumerateAt<TItem>(this IEnumerable<TItem> enumerable, int startIndex)
        => enumerable.ToList().EnumerateAt(startIndex);

    /// <summary>
    /// Enumerates all items of the list once, from the item at <paramref name="startIndex"/> (modulo the count) on,
    /// going on from the first item after the last.
    /// </summary>
    public static IEnumerable<TItem> EnumerateAt<TItem>(this IList<TItem> list, int startIndex)
    {
        var count = list.Count;
        if (count == 0)
            yield break;
        var start = (int)((uint)startIndex % (uint)count);
        for (var index = 0; index < count; index++)
            yield return list[(start + index) % count];
    }

    /// <summary>
    /// Concats with single item enumeration.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="enumerable">The enumerable.</param>
    /// <param name="item">The item.</param>
    public static IEnumerable<TItem> ConcatSingle<TItem>(this IEnumerable<TItem> enumerable, TItem item)
        => enumerable.Concat(item.ToReadOnlySingleton());

    /// <summary>
    /// Concats with single item enumeration.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="item">The item.</param>
    /// <param name="otherItems">The other items.</param>
    public static IEnumerable<TItem> ConcatSingle<TItem>(this TItem item, IEnumerable<TItem> otherItems)
        => item.ToReadOnlySingleton().Concat(otherItems);

    /// <summary>
    /// List streaks of <paramref name="enumerable"/>, according to an equality criteria
    /// given by <paramref name="canStreak"/>.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="enumerable">The enumerable.</param>
    /// <param name="canStreak">The can streak delegate.</param>
    /// <returns>An enumerable of streaks, i.e. sequences where <paramref name="canStreak"/> was <c>true</c></returns>
    public static IEnumerable<IEnumerable<TItem>> GetEnumerableStreaks<TItem>
        (this IEnumerable<TItem> enumerable, CanStreakDelegate<TItem> canStreak)
    {
        var enumerator = enumerable.GetEnumerator();
        // An empty source yields no streaks at all, not one empty streak.
        if (!enumerator.MoveNext())
            yield break;
        for (; ; )
        {
            // Every streak wraps this same enumerator, which already stands on the new streak's
            // first item.
            var streakEnumerator = new StreakEnumerator<TItem>(enumerator, canStreak);
            yield return streakEnumerator;

            // This runs only when the caller asks for the next streak. A foreach over the streak
            // disposes it. A streak that was kept unread, or read without disposing, throws here.
            // A streak left partly read but disposed does not throw: the next streak then starts
            // at the item where reading stopped.
            if (!streakEnumerator.IsDisposed)
                throw new InvalidOperationException("Either process inner collections immediately or use GetCollectionStreaks");
            // When the source ended, stop here. Otherwise the breaking item already waits as the
            // next streak's first item.
            if (streakEnumerator.IsInnerExhausted)
                yield break;
        }
    }

    /// <summary>
    /// List streaks of <paramref name="enumerable"/>, according to an equality criteria
    /// given by <paramref name="canStreak"/>, as immutable arrays.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="enumerable">The enumerable.</param>
    /// <param name="canStreak">The can streak delegate.</param>
    /// <returns>An enumerable of streaks, i.e. sequences where <paramref name="canStreak"/> was <c>true</c></returns>
    public static IEnumerable<ImmutableArray<TItem>> GetImmutableArrayStreaks<TItem>
        (this IEnumerable<TItem> enumerable, CanStreakDelegate<TItem> canStreak)
        => enumerable
            .GetEnumerableStreaks(canStreak)
            .Select(t => t.ToImmutableArray());

    /// <summary>
    /// Wheres non null items only.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="enumerable">The enumerable.</param>
    public static IEnumerable<TItem> WhereNonNull<TItem>(this IEnumerable<TItem?> enumerable) where TItem : class
        => enumerable
            .Where(i => i != null)!;

    /// <summary>
    /// A version of Concat where second part is optional
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="a">The a.</param>
    /// <param name="b">The b.</param>
    public static IEnumerable<TItem> SafeConcat<TItem>(this IEnumerable<TItem> a, IEnumerable<TItem>? b)
    {
        // Returns a unchanged when b is missing, and b when a is null, so the result is null when
        // both are null.
        if (b == null)
            return a;
        if (a == null)
            return b;
        return a.Concat(b);
    }

    /// <summary>
    /// Make a unique array. If <paramref name="comparer"/> is not specified, <see cref="EqualityComparer{T}.Default"/> is used.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="enumerable">The enumerable.</param>
    /// <param name="comparer">The comparer.</param>
    public static ISet<TItem> ToSet<TItem>(this IEnumerable<TItem> enumerable, IEqualityComparer<TItem>? comparer = null)
        => new HashSet<TItem>(enumerable, comparer ?? EqualityComparer<TItem>.Default);

    /// <summary>
    /// Returns an ordered collection of unique items.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="items">The items.</param>
    /// <param name="comparer">The comparer.</param>
    public static IEnumerable<TItem> OrderedDistinct<TItem>(this IEnumerable<TItem> items, IEqualityComparer<TItem>? comparer = null)
    {
        // The set is created inside the iterator, so each enumeration starts with it empty. Only
        // the first occurrence of each item is yielded, in source order. A null comparer means the
        // default one. Example: 3, 1, 3, 2, 1 gives 3, 1, 2.
        HashSet<TItem> set = new(comparer);
        foreach (var item in items)
        {
            if (!set.Add(item))
                continue;
            yield return item;
        }
    }

    /// <summary>
    /// Safe and enumerable version of <see cref="Enumerable.GroupBy{TSource, TKey}(System.Collections.Generic.IEnumerable{TSource}, System.Func{TSource, TKey})"/>
    /// </summary>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="streaks">The streaks.</param>
    /// <param name="getKey">The get key.</param>
    public static IEnumerable<IGrouping<TKey, TItem>> GroupStreaksBy<TKey, TItem>(this IEnumerable<IEnumerable<TItem>> streaks, Func<TItem, TKey> getKey)
        => streaks.Select(streak => new Grouping<TKey, TItem>(streak, getKey));

    /// <summary>
    /// Appends an <see cref="Action"/> after an enumeration
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="enumerable">The enumerable.</param>
    /// <param name="action">The action.</param>
    public static IEnumerable<TItem> EndWith<TItem>(this IEnumerable<TItem> enumerable, Action action)
        => new ActionEnumerable<TItem>(enumerable, new[] { action });

    /// <summary>
    /// Safe enumerable Union
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="a">The a.</param>
    /// <param name="b">The b.</param>
    public static IEnumerable<TItem> SafeUnion<TItem>(this IEnumerable<TItem> a, IEnumerable<TItem>? b)
    {
        // When one side is missing, the other is returned as it is, without the duplicate removal
        // Union would apply. When both are null the result is null.
        if (a == null)
            return b!;
        if (b == null)
            return a;
        return a.Union(b);
    }

    /// <summary>
    /// Pulls item from collection, and returns it (single item version).
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="item">The item.</param>
    /// <param name="collection">The collection.</param>
    public static TItem PullFrom<TItem>(this TItem? item, ICollection<TItem> collection)
    {
        // A null item removes nothing and is returned as null. Otherwise the collection's Remove
        // decides what goes, and an item missing from collection is not an error.
        if (item != null)
            collection.Remove(item);
        return item!;
    }

    /// <summary>
    /// Pulls item from collection, and returns it.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="items">The items.</param>
    /// <param name="collection">The collection.</param>
    public static IEnumerable<TItem> PullFrom<TItem>(this IEnumerable<TItem> items, ICollection<TItem> collection)
    {
        // Materializes items before removing anything, so items may be a lazy query over
        // collection itself. Otherwise that query would enumerate the collection while it is being
        // modified. The returned array is this snapshot.
        var array = items.ToArray();
        foreach (var item in array)
            collection.Remove(item);
        return array!;
    }

    /// <summary>
    /// Converts to a safe dictionary (as in duplication is not a problem)
    /// </summary>
    /// <typeparam name="TSource">The type of the t source.</typeparam>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <typeparam name="TElement">The type of the element.</typeparam>
    /// <param name="source">The source.</param>
    /// <param name="keySelector">The key selector.</param>
    /// <param name="elementSelector">The element selector.</param>
    /// <param name="comparer">The comparer.</param>
    public static Dictionary<TKey, TElement> ToSafeDictionary<TSource, TKey, TElement>(
        this IEnumerable<TSource> source,
        Func<TSource, TKey> keySelector,
        Func<TSource, TElement> elementSelector,
        IEqualityComparer<TKey>? comparer = null)
        where TKey : notnull
    {
        Dictionary<TKey, TElement> dictionary = new(comparer);
        foreach (var i in source)
        {
            var key = keySelector(i);
            // The first item for a key wins. Later duplicates are skipped before elementSelector
            // runs, so it is called once per distinct key. Example: keys a, b, a keep the elements
            // of the first and second items. A null comparer means the default one. keySelector
            // must not return null, because TryGetValue throws on a null key.
            if (dictionary.TryGetValue(key, out _))
                continue;
            dictionary[key] = elementSelector(i);
        }
        return dictionary;
    }

    /// <summary>
    /// Converts to a safe dictionary (as in duplication is not a problem)
    /// </summary>
    /// <typeparam name="TSource">The type of the t source.</typeparam>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <param name="source">The source.</param>
    /// <param name="keySelector">The key selector.</param>
    public static Dictionary<TKey, TSource> ToSafeDictionary<TSource, TKey>(
        this IEnumerable<TSource> source,
        Func<TSource, TKey> keySelector) where TKey : notnull
        => source.ToSafeDictionary(keySelector, a => a);

    /// <summary>
    /// Converts to a safe concurrent dictionary (as in duplication is not a problem)
    /// </summary>
    /// <typeparam name="TSource">The type of the t source.</typeparam>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <typeparam name="TElement">The type of the element.</typeparam>
    /// <param name="source">The source.</param>
    /// <param name="keySelector">The key selector.</param>
    /// <param name="elementSelector">The element selector.</param>
    /// <param name="comparer">The comparer.</param>
    public static ConcurrentDictionary<TKey, TElement> ToSafeConcurrentDictionary<TSource, TKey, TElement>(
        this IEnumerable<TSource> source,
        Func<TSource, TKey> keySelector,
        Func<TSource, TElement> elementSelector,
        IEqualityComparer<TKey>? comparer = null)
        where TKey : notnull
    {
        ConcurrentDictionary<TKey, TElement> dictionary = new(comparer);
        foreach (var i in source)
        {
            var key = keySelector(i);
            // Same first-wins rule as ToSafeDictionary. The dictionary is filled on the calling
            // thread before it is returned.
            if (dictionary.TryGetValue(key, out _))
                continue;
            dictionary[key] = elementSelector(i);
        }
        return dictionary;
    }

    /// <summary>
    /// Converts to a safe concurrent dictionary (as in duplication is not a problem)
    /// </summary>
    /// <typeparam name="TSource">The type of the t source.</typeparam>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <param name="source">The source.</param>
    /// <param name="keySelector">The key selector.</param>
    public static ConcurrentDictionary<TKey, TSource> ToSafeConcurrentDictionary<TSource, TKey>(
        this IEnumerable<TSource> source,
        Func<TSource, TKey> keySelector) where TKey : notnull
        => source.ToSafeConcurrentDictionary(keySelector, a => a);

    /// <summary>
    /// Converts to a safe dictionary (as in duplication is not a problem)
    /// </summary>
    /// <typeparam name="TSource">The type of the t source.</typeparam>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <param name="source">The source.</param>
    /// <param name="keySelector">The key selector.</param>
    public static ImmutableDictionary<TKey, TSource> ToSafeImmutableDictionary<TSource, TKey>(
        this IEnumerable<TSource> source,
        Func<TSource, TKey> keySelector) where TKey : notnull
        => source.ToSafeImmutableDictionary(keySelector, a => a);

    /// <summary>
    /// Converts to a safe immutable dictionary (as in duplication is not a problem)
    /// </summary>
    /// <typeparam name="TSource">The type of the t source.</typeparam>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <typeparam name="TValue">The type of the t value.</typeparam>
    /// <param name="source">The source.</param>
    /// <param name="keySelector">The key selector.</param>
    /// <param name="valueSelector">The value selector.</param>
    public static ImmutableDictionary<TKey, TValue> ToSafeImmutableDictionary<TSource, TKey, TValue>(
        this IEnumerable<TSource> source,
        Func<TSource, TKey> keySelector,
        Func<TSource, TValue> valueSelector)
        where TKey : notnull
        => source.ToSafeDictionary(keySelector, valueSelector).ToImmutableDictionary();

    /// <summary>
    /// Converts to a safe immutable dictionary (as in duplication is not a problem)
    /// </summary>
    /// <typeparam name="TSource">The type of the t source.</typeparam>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <typeparam name="TValue">The type of the t value.</typeparam>
    /// <param name="source">The source.</param>
    /// <param name="keySelector">The key selector.</param>
    /// <param name="valueSelector">The value selector.</param>
    /// <param name="equalityComparer">The equality comparer.</param>
    public static ImmutableDictionary<TKey, TValue> ToSafeImmutableDictionary<TSource, TKey, TValue>(
        this IEnumerable<TSource> source,
        Func<TSource, TKey> keySelector,
        Func<TSource, TValue> valueSelector,
        IEqualityComparer<TKey> equalityComparer)
        where TKey : notnull
        => source.ToSafeDictionary(keySelector, valueSelector, equalityComparer).ToImmutableDictionary(equalityComparer);

    /// <summary>
    /// Returns the item matching the specified select, only when there is one such an item.
    /// In other words, no exception is thrown if more than one item match selection.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="items">The items.</param>
    /// <param name="select">The select.</param>
    public static TItem? OneOrDefault<TItem>(this IEnumerable<TItem> items, Func<TItem, bool> select)
    {
        var atLeastOne = false;
        TItem? item = default;
        foreach (var i in items)
        {
            if (!select(i))
                continue;
            // A second match returns default at once, without reading further. So default means
            // either no match or more than one, and a single match whose value is default looks
            // the same. Example: with x > 2, the items 1, 3, 4 give default and the items 1, 3
            // give 3.
            if (atLeastOne)
                return default;
            atLeastOne = true;
            item = i;
        }
        return item;
    }

    /// <summary>
    /// Converts to typed enumeration.
    /// </summary>
    /// <param name="items">The items.</param>
    /// <param name="itemType">Type of the item.</param>
    public static IEnumerable ToTypedEnumeration(this IEnumerable items, Type itemType)
    {
        // Builds TypedEnumerable for itemType at run time. Items are cast only when read, so an
        // item of another type throws during enumeration, not here.
        var readerType = typeof(TypedEnumerable<>).MakeGenericType(new[] { itemType });
        var reader = (IEnumerable)Activator.CreateInstance(readerType, new object[] { items })!;
        return reader;
    }

    private sealed class TypedEnumerable<TItem> : IEnumerable<TItem>
    {
        private readonly IEnumerable _enumerable;

        public TypedEnumerable(IEnumerable enumerable)
        {
            _enumerable = enumerable;
        }

        public IEnumerator<TItem> GetEnumerator()
            => new TypedEnumerator(_enumerable.GetEnumerator());

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal sealed class TypedEnumerator : IEnumerator<TItem>
        {
            private readonly IEnumerator _enumerator;

            public TypedEnumerator(IEnumerator enumerator)
            {
                _enumerator = enumerator;
            }

            /// <summary>
            /// Each item is cast to TItem at the moment it is read.
            /// </summary>
            public TItem Current => (TItem)_enumerator.Current!;

            object IEnumerator.Current => Current!;

            public bool MoveNext() => _enumerator.MoveNext();

            public void Reset() => _enumerator.Reset();

            public void Dispose() => _enumerator.TryDispose();
        }
    }

    /// <summary>
    /// Streak view over an enumerator that GetEnumerableStreaks shares with every other streak. It
    /// is its own enumerable, so each streak can be read only once, and streaks must be read in
    /// order.
    /// </summary>
    private sealed class StreakEnumerator<TItem> : IEnumerable<TItem>, IEnumerator<TItem>
    {
        private readonly IEnumerator<TItem> _enumerator;
        private readonly CanStreakDelegate<TItem> _canStreak;
        private bool _started;
        private bool _reset;

        public StreakEnumerator(IEnumerator<TItem> enumerator, CanStreakDelegate<TItem> canStreak)
        {
            _enumerator = enumerator;
            _canStreak = canStreak;
        }

        public TItem Current => _enumerator.Current;

        public bool IsInnerExhausted { get; private set; }

        public bool IsDisposed { get; private set; }

        object? IEnumerator.Current => Current;

        /// <summary>
        /// The first call returns true without moving, because the shared enumerator already stands
        /// on this streak's first item: either the outer MoveNext or the item that ended the
        /// previous streak put it there.
        /// </summary>
        public bool MoveNext()
        {
            // the first item is already current
            if (!_started)
            {
                _started = true;
                return true;
            }

            var previous = Current;
            if (!_enumerator.MoveNext())
            {
                // Only reaching the end of the source sets this, and it is what stops the outer
                // loop in GetEnumerableStreaks.
                IsInnerExhausted = true;
                return false;
            }
            // canStreak gets the earlier item first and the newly read item second. When it
            // returns false, the shared enumerator already stands on the breaking item, which
            // becomes the first item of the next streak. Example: 1, 2, 5, 6 with "the new item is
            // the earlier one plus 1" gives [1, 2] then [5, 6].
            return _canStreak(previous, _enumerator.Current);
        }

        /// <summary>
        /// Reset does not rewind anything. It only records the call, and a second call throws.
        /// </summary>
        public void Reset()
        {
            if (_reset)
                throw new InvalidOperationException("Can reset only once");
            _reset = true;
        }

        /// <summary>
        /// Only records disposal. The shared enumerator stays open for the next streak.
        /// </summary>
        public void Dispose()
        {
            IsDisposed = true;
        }

        public IEnumerator<TItem> GetEnumerator() => this;

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Grouping over one streak, keyed by its first item. It is its own enumerator and takes the
    /// streak's enumerator at construction, so it can be enumerated only once.
    /// </summary>
    private sealed class Grouping<TKey, TItem> : IGrouping<TKey, TItem>, IEnumerator<TItem>
    {
        private readonly Func<TItem, TKey> _getKey;
        private readonly IEnumerator<TItem> _enumerator;
        private bool _hasKey;
        private TKey _key = default!;
        private bool _hasPendingItem;
        private TItem _pendingItem = default!;

        public Grouping(IEnumerable<TItem> items, Func<TItem, TKey> getKey)
        {
            _getKey = getKey;
            _enumerator = items.GetEnumerator();
        }

        public TKey Key => GetKey();

        public TItem Current => _hasPendingItem ? _pendingItem : _enumerator.Current;

        object? IEnumerator.Current => Current;

        public void Dispose() => _enumerator.Dispose();

        /// <summary>
        /// Reading Key before enumerating moves the source one step. The item read is kept as
        /// pending so that enumeration still returns it first. An empty streak has no key and
        /// throws.
        /// </summary>
        private TKey GetKey()
        {
            if (_hasKey)
                return _key;
            if (!_enumerator.MoveNext())
                throw new ArgumentException("Collection is empty, key can not be extracted");
            _pendingItem = _enumerator.Current;
            _hasPendingItem = true;
            _key = _getKey(_pendingItem);
            _hasKey = true;
            return _key;
        }

        public IEnumerator<TItem> GetEnumerator() => this;

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public bool MoveNext()
        {
            // Replays the item that GetKey already consumed.
            if (_hasPendingItem)
            {
                _hasPendingItem = false;
                return true;
            }

            var moved = _enumerator.MoveNext();
            // When enumeration starts before Key is read, the key is taken here from the first
            // item, so a later Key read does not advance the source.
            if (!_hasKey)
            {
                _hasKey = true;
                _key = _getKey(_enumerator.Current);
            }
            return moved;
        }

        public void Reset() => _enumerator.Reset();
    }

    /// <summary>
    /// Returns an empty enumerable in case of null.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="items">The items.</param>
    public static IEnumerable<TItem> NullAsEmpty<TItem>(this IEnumerable<TItem>? items)
        => items ?? Array.Empty<TItem>();

    /// <summary>
    /// Returns null in case of empty enumerable.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="items">The items.</param>
    public static IReadOnlyCollection<TItem>? EmptyAsNull<TItem>(this IReadOnlyCollection<TItem> items)
        => items.Count == 0 ? null : items;

    /// <summary>
    /// Returns null in case of empty array.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="items">The items.</param>
    public static TItem[]? EmptyAsNull<TItem>(this TItem[] items)
        => items.Length == 0 ? null : items;

    /// <summary>
    /// Gets the enumerator.
    /// </summary>
    /// <param name="enumerable">The enumerable.</param>
    public static IEnumerable<object?> Enumerate(this IEnumerable enumerable)
    {
        var enumerator = enumerable.GetEnumerator();
        while (enumerator.MoveNext())
            yield return enumerator.Current;
    }

    /// <summary>
    /// Gets the largest item, or <paramref name="defaultValue"/> when there is none.
    /// </summary>
    public static TItem MaxOrDefault<TItem>(this IEnumerable<TItem> enumerable, TItem defaultValue = default!)
        => enumerable.DefaultIfEmpty(defaultValue).Max()!;
}
