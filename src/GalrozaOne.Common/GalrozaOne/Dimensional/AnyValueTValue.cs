using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Runtime.Serialization;
using GalrozaOne.Cache;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.Dimensional
{
    /// <summary>
    /// Base class for any kind of value with dimension
    /// </summary>
    [DataContract(Name = "AnyValue")]
    public class AnyValue<TValue> : AnyValue, IEquatable<AnyValue>
    {
        /// <summary>
        /// The literal value
        /// </summary>
        protected const string ValueKey = "Value";

        /// <summary>
        /// Initializes a new instance of the <see cref="AnyValue{TValue}"/> class.
        /// </summary>
        /// <param name="dimensions">The dimensions.</param>
        /// <param name="value">The literal value.</param>
        protected AnyValue(IEnumerable<KeyValuePair<Dimension, int>>? dimensions, TValue value = default)
        {
            // Zero powers are dropped before interning, so a dimension raised to the power 0
            // counts the same as no dimension, both for equality and for the unit suffix.
            Dimensions = dimensions != null
                ? InternDimensions(dimensions.Where(a => a.Value != 0).ToImmutableDictionary(a => a.Key, a => a.Value))
                : ImmutableDictionary<Dimension, int>.Empty;
            // The value is stored as given; only the dimensions are normalized.
            Value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AnyValue{TValue}" /> class.
        /// </summary>
        /// <param name="dimension">The dimension.</param>
        /// <param name="value">The literal value.</param>
        public AnyValue(Dimension? dimension, TValue value = default)
        {
            // A null dimension, or one whose name is null or empty, gives a dimensionless value
            // rather than a dimension with a blank unit.
            Dimensions = dimension != null && dimension.Name is { Length: > 0 }
                ? InternDimensions(ImmutableDictionary.CreateRange(new []{new KeyValuePair<Dimension, int>(dimension, 1)}))
                : ImmutableDictionary<Dimension, int>.Empty;
            // The value is stored as given, whether or not a dimension was kept.
            Value = value;
        }

        /// <summary>
        /// Gets the sorted dimensions (by decreasing power)
        /// </summary>
        protected IEnumerable<KeyValuePair<Dimension, int>> SortedDimensions
            => Dimensions.OrderByDescending(a => a.Value);

        /// <summary>
        /// Gets the literal value
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        [DataMember(Name = ValueKey)]
        public TValue Value { get; init; }

        /// <summary>
        /// Gets the raw value, as <see cref="object"/>
        /// </summary>
        /// <value>
        /// The raw value.
        /// </value>
        public override object? RawValue => Value;

        /// <summary>
        /// Gets the string value.
        /// It is different from ToString(), as ToString() includes dimension
        /// </summary>
        /// <value>
        /// The string value.
        /// </value>
        public override string? StringValue
            => Value is IConvertible convertible ? convertible.ToString(CultureInfo.InvariantCulture) : Value?.ToString();

        /// <summary>
        /// Gets a cached dimension object.
        /// </summary>
        /// <param name="dimensions">The dimensions.</param>
        /// <returns></returns>
        private static ImmutableDictionary<Dimension, int> InternDimensions(ImmutableDictionary<Dimension, int> dimensions)
            => DimensionsPool.Get(dimensions, a => a);

        /// <summary>
        /// Converts this value into the specified value type.
        /// </summary>
        /// <typeparam name="TOtherValue">The type of the other value.</typeparam>
        /// <returns></returns>
        /// <exception cref="System.InvalidCastException">Can not cast to {typeof(TOtherValue)}</exception>
        public TOtherValue Cast<TOtherValue>() where TOtherValue : AnyValue<TValue>
        {
            // TryCast returns null when the conversion is not possible, and that null becomes the
            // exception below.
            var otherValue = TryCast<TOtherValue>();
            if (otherValue == null)
                throw new InvalidCastException($"Can not cast to {typeof(TOtherValue)}");
            return otherValue;
        }

        /// <summary>
        /// Converts to dimensional value, with "nice" values and possibly abbreviations, for display, with the specified format
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="formatProvider">The format provider.</param>
        /// <param name="unitLocalizer">The unit localizer.</param>
        /// <returns></returns>
        public override string ToString(string? format, IFormatProvider? formatProvider, Func<string, string>? unitLocalizer = null)
            => StringValue + GetLiteralUnitSuffix(formatProvider, null, null, unitLocalizer);

        /// <summary>
        /// Converts to dimensional value, with "nice" values and possibly abbreviations, for display
        /// </summary>
        /// <returns></returns>
        public override string ToString()
            => ToString(null, Fiber.CurrentUICulture);

        /// <summary>
        /// Gets the literal unit suffix. Use this in <see cref="ToString(string, IFormatProvider)"/> override, if relevant
        /// </summary>
        /// <param name="formatProvider">The provider.</param>
        /// <param name="quantity">The quantity.</param>
        /// <param name="shortLabel">if set to <c>true</c> [short label].</param>
        /// <param name="unitLocalizer">The unit localizer.</param>
        /// <returns></returns>
        protected string GetLiteralUnitSuffix(IFormatProvider? formatProvider, bool? quantity = null, bool? shortLabel = null, Func<string, string?>? unitLocalizer = null)
        {
            // An empty dimension string gives no suffix, so a dimensionless value prints as its
            // bare literal.
            var dimension = GetDimension(formatProvider, quantity, shortLabel, unitLocalizer);
            if (dimension.IsNullOrEmpty())
                return "";
            // A no-break space separates the value from its unit, and GetLiteralValueAndDimensions
            // splits on that same character, so display output can be parsed back.
            return "\u00A0" + dimension;
        }

        /// <summary>
        /// Gets the dimensions from string.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns></returns>
        protected static (string? Value, string? Dimensions) GetLiteralValueAndDimensions(string s)
        {
            // The last no-break space is used, so a literal value that itself holds one stays
            // whole, while the unit text must hold none.
            var separatorIndex = s.LastIndexOf("\u00A0", StringComparison.Ordinal);
            if (separatorIndex < 0)
                return (s, null);
            return (s.Substring(0, separatorIndex),
                s.Substring(separatorIndex + 1));
        }

        /// <summary>
        /// Tries to parse the value, raising <see cref="System.FormatException" /> if required
        /// </summary>
        /// <param name="s">The string.</param>
        /// <returns></returns>
        public static AnyValue<TValue>? TryParse(string s)
        {
            // Text without the separator is parsed as a dimensionless value.
            var (literalValue, dimensions) = GetLiteralValueAndDimensions(s);
            return TryParse(literalValue, dimensions);
        }

        /// <summary>
        /// Tries to parse the value, raising <see cref="System.FormatException" /> if required
        /// </summary>
        /// <param name="value">The literal value, as string or whatever, if it can be converted to a string.</param>
        /// <param name="dimensions">The literal dimensions</param>
        /// <returns></returns>
        public static AnyValue<TValue>? TryParse(object? value, string? dimensions)
        {
            // Only FormatException is turned into a null result; any other exception from the
            // conversion still propagates.
            try
            {
                // The input goes through its string form first, so any value whose text converts
                // to TValue is accepted.
                var parsedValue = ConversionUtility.ConvertToString(value).FromString<TValue>();
                return new AnyValue<TValue>(AnyValue.FromLiteralDimensions(dimensions), parsedValue);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
        /// </returns>
        public virtual bool Equals(AnyValue? other)
        {
            // Equality compares the invariant-culture string forms, not the typed values, so
            // values of different TValue with the same text and dimensions are equal.
            if (other == null)
                return false;
            // The string values are compared first, before the dimensions.
            if (!StringValue.SafeEquals(other.StringValue))
                return false;
            return DimensionsEquals(this, other);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object? obj)
            => Equals(obj as AnyValue);

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. </returns>
        public override int GetHashCode()
            => StringValue.GetSafeHashCode()
               ^ SortedDimensions.Aggregate(0, (a, b) => a.RotateLeft(1) ^ b.Key.GetHashCode());
    }
}
