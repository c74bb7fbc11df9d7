using System;
using System.Collections.Immutable;
using System.Linq;

namespace GalrozaOne.Utility;

/// <summary>
/// Extensions regarding <see cref="Span{T}"/> and <see cref="ReadOnlySpan{T}"/>
/// </summary>
public static class SpanExtensions
{
#if !NET8_0_OR_GREATER
    /// <summary>
    /// Converts span to an immutable array.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="span">The span.</param>
    /// <returns></returns>
    public static ImmutableArray<T> ToImmutableArray<T>(this ReadOnlySpan<T> span)
    {
        // The capacity is set to the exact span length because MoveToImmutable throws unless the
        // count matches the capacity.
        var builder = ImmutableArray.CreateBuilder<T>(span.Length);
        foreach (var item in span)
            builder.Add(item);
        // Hands over the builder's storage without a further copy; an empty span gives an empty,
        // non-default array.
        return builder.MoveToImmutable();
    }
#endif

    /// <summary>
    /// Determines whether the specified span is a span of zeroes.
    /// </summary>
    /// <param name="span">The span.</param>
    /// <returns>
    ///   <c>true</c> if the specified span is zero span; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsZeroSpan(this Span<byte> span)
    {
        // An empty span returns true, since All holds vacuously; the bytes are copied to a new
        // array first.
        return span.ToArray().All(b => b == 0);
    }

    /// <summary>
    /// Determines whether two sequences are equal by comparing the elements.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="a">a.</param>
    /// <param name="b">The b.</param>
    /// <returns>
    /// true if the two source sequences are of equal length and their corresponding elements are equal according to the default equality comparer for their type; otherwise, false.
    /// </returns>
    public static bool SequenceEqual<TItem>(this ReadOnlyMemory<TItem> a, ReadOnlySpan<TItem> b)
    {
        return a.Span.SequenceEqual(b);
    }

    /// <summary>
    /// Determines whether two sequences are equal by comparing the elements.
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <param name="a">a.</param>
    /// <param name="b">The b.</param>
    /// <returns>
    /// true if the two source sequences are of equal length and their corresponding elements are equal according to the default equality comparer for their type; otherwise, false.
    /// </returns>
    public static bool SequenceEqual<TItem>(this ReadOnlySpan<TItem> a, ReadOnlySpan<TItem> b)
    {
        // Differing lengths are unequal without examining any elements; two empty spans compare
        // equal.
        if (a.Length != b.Length)
            return false;
        // Uses object.Equals per element, so value types are boxed and nulls compare equal to each
        // other.
        for (var i = 0; i < a.Length; i++)
            if (!Equals(a[i], b[i]))
                return false;
        return true;
    }
}
