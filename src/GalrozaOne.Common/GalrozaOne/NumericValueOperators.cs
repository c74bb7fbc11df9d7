using System.Collections.Immutable;
using System.Numerics;
using GalrozaOne.Dimensional;

// In the root namespace: like operators declared in the class, they apply wherever numeric values are used.
namespace GalrozaOne;

/// <summary>
/// Subtraction, multiplication and division of numeric values (computed in decimal, as the sum of <see cref="NumericValue{TValue}"/> is);
/// a missing operand gives no result.
/// </summary>
public static class NumericValueOperators
{
    extension<TValue>(NumericValue<TValue>) where TValue : INumber<TValue>
    {
        /// <summary>
        /// Subtracts two values; the difference has the dimensions of the first one.
        /// </summary>
        public static NumericValue<TValue>? operator -(NumericValue<TValue>? a, NumericValue<TValue>? b)
            => a is null || b is null ? null : new(a.Dimensions, FromDecimal<TValue>(a.DecimalValue - b.DecimalValue));

        /// <summary>
        /// Multiplies two values; the exponents of their dimensions add up.
        /// </summary>
        public static NumericValue<TValue>? operator *(NumericValue<TValue>? a, NumericValue<TValue>? b)
            => a is null || b is null ? null : new(CombineDimensions(a.Dimensions, b.Dimensions, 1), FromDecimal<TValue>(a.DecimalValue * b.DecimalValue));

        /// <summary>
        /// Divides two values; the exponents of the divisor's dimensions are taken from the dividend's.
        /// </summary>
        public static NumericValue<TValue>? operator /(NumericValue<TValue>? a, NumericValue<TValue>? b)
            => a is null || b is null ? null : new(CombineDimensions(a.Dimensions, b.Dimensions, -1), FromDecimal<TValue>(a.DecimalValue / b.DecimalValue));
    }

    private static TValue FromDecimal<TValue>(decimal value) where TValue : INumber<TValue>
        => (TValue)System.Convert.ChangeType(value, typeof(TValue), System.Globalization.CultureInfo.InvariantCulture);

    private static ImmutableDictionary<Dimension, int> CombineDimensions(ImmutableDictionary<Dimension, int> a, ImmutableDictionary<Dimension, int> b, int sign)
    {
        var dimensions = (a ?? ImmutableDictionary<Dimension, int>.Empty).ToBuilder();
        foreach (var (dimension, exponent) in b ?? ImmutableDictionary<Dimension, int>.Empty)
        {
            var sum = dimensions.GetValueOrDefault(dimension) + sign * exponent;
            if (sum == 0)
                dimensions.Remove(dimension);
            else
                dimensions[dimension] = sum;
        }
        return dimensions.ToImmutable();
    }
}
