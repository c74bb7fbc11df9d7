/*
 * Builds ILookupTable instances of path parts, returning an input unchanged when an operation
 * would not alter it and using a shared empty instance or a single-value table for small inputs.
 * Sequence inputs are copied into an owned array or list, so later changes to the caller's
 * collection do not show through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne.Utility;

static class PathPartsFactory
{
   public static readonly ILookupTable Empty = new EmptyIndexedCollection();

    public static ILookupTable Wrap(ILookupTable source, int start, int? count)
    {
        // Only a slice starting at 0 with an explicit count equal to the source size reuses the
        // source; a null count never equals an int, so it always produces a PathPartsSlice.
        if (start == 0)
        {
            if (count == source.GetCount())
            {
                return source;
            }
        }
        return new PathPartsSlice(source, start, count);
    }

    public static ILookupTable Narrow(ILookupTable source, string value)
    {
        // An empty source gives just the single value, with no wrapper around it.
        if (source.GetCount() == 0)
        {
            return FromString(value);
        }
        return new DefaultTailList(source, value);
    }

    public static ILookupTable Combine(ILookupTable first, ILookupTable second)
    {
        // An empty operand returns the other one; if both are empty the second is returned.
        if (first.GetCount() == 0)
        {
            return second;
        }
        if (second.GetCount() == 0)
        {
            return first;
        }
        return new ChainedStore(first, second);
    }

    public static ILookupTable FromStrings(ReadOnlySpan<string> values)
    {
        // ToArray copies the span, so the table does not depend on the span's memory.
        return Create(new ReadOnlyArrayWrapper<string>(values.ToArray()));
    }

    public static ILookupTable FromSequence(IEnumerable<string> values)
    {
        return Create(new ReadOnlyListWrapper<string>(new List<string>(values)));
    }

    private static ILookupTable Create(IReadOnlyCollection<string> values)
    {
        // Sizes are mapped as follows: 0 gives the shared Empty, 1 gives an IndexedText holding
        // that string, and anything larger gives an ImmutableStringList.
        return values.Count switch
        {
            0 => Empty, 
            1 => new IndexedText(values.ElementAt(0)), 
            _ => new ImmutableStringList(values), 
        };
    }

    public static ILookupTable FromPrefixAndParts(string prefix, string[] parts)
    {
        // The sequence built by ConcatSingle is copied by FromSequence and sized through Create.
        return FromSequence(prefix.ConcatSingle(parts));
    }

    public static ILookupTable FromString(string value)
    {
        return new IndexedText(value);
    }
}
