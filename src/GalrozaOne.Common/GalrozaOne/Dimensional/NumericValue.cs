using GalrozaOne.Globalization;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using System.Collections.Immutable;
using System.Numerics;
using System.Runtime.Serialization;

namespace GalrozaOne.Dimensional
{
    /// <summary>
    /// A numeric value with units (in fact, dimensions).
    /// </summary>
    [DataContract(Name = "NumericValue")]
    public class NumericValue<TValue> : AnyValue<TValue>, IComparable<AnyValue>, IEquatable<AnyValue>, IComparable, INumericValue
        where TValue : INumber<TValue>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NumericValue"/> class with the specified dimension and value.
        /// </summary>
        /// <param name="dimension">The dimension.</param>
        /// <param name="value">The value.</param>
        public NumericValue(Dimension dimension, TValue value = default)
            : base(dimension, default(TValue))
        {
            // Base receives default(TValue) and Value is assigned afterwards, so the stored value
            // is the one set through the Value setter rather than through the base constructor.
            Value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NumericValue"/> class with the specified dimensions and value.
        /// </summary>
        /// <param name="dimensions">The dimensions.</param>
        /// <param name="value">The value.</param>
        public NumericValue(IEnumerable<KeyValuePair<Dimension, int>> dimensions, TValue value = default)
            : base(dimensions, default(TValue))
        {
            Value = value;
        }

        /// <summary>
        /// Gets the value of present amount.
        /// </summary>
        /// <value>The value.</value>
        public virtual decimal DecimalValue => System.Convert.ToDecimal(Value);

        /// <summary>
        /// Performs an implicit conversion from <see cref="value"/> to <see cref="NumericValue"/>.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator NumericValue<TValue>(TValue value) => new NumericValue<TValue>((Dimension?)null, value);

        /// <summary>
        /// Converts to string, with a hint on the result format.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="formatProvider">The format provider.</param>
        /// <param name="unitLocalizer">The localizer.</param>
        public override string ToString(string? format, IFormatProvider? formatProvider, Func<string, string>? unitLocalizer = null)
        {
            // A null provider falls back to the current fiber's UI culture, so both number
            // formatting and the binary prefix choice follow that culture.
            formatProvider ??= Fiber.CurrentUICulture;

            // An empty or null format behaves as "hu": exponential, prefixed, binary-capable, with
            // unit shown.
            var (showUnit, exponential, showPrefix, binary) = ParseFormat(format);
            var firstDimension = SortedDimensions.FirstOrDefault();
            // Only the first sorted dimension decides whether binary prefixes are permitted; a
            // null or absent first dimension passes a null name to GetProperties.
            var allowBinaryPrefix = Dimension.GetProperties(firstDimension.Key?.Name).HasAny(DimensionProperties.AllowBinaryPrefix);
            // Binary prefixes need all three: the 'b', 'S' or 'h' flag, a dimension that allows
            // them, and a provider that does not turn them off.
            var binaryPrefixes = binary & allowBinaryPrefix && ShouldUseBinaryPrefixes(formatProvider);
            var value = DecimalValue;
            var (prefix, divider) = FindPrefix();
            // The coefficient is the value in prefix units, e.g. 3 145 728 with binary prefixes
            // gives divider 1048576 and coefficient 3 (shown as "3 Mi...").
            var coefficient = value / divider;
            var strValue = FormatCoefficient(coefficient, formatProvider, showUnit);

            // Plural naming is chosen when the coefficient's magnitude is at least 2, so 1.5 stays
            // singular and 2 becomes plural.
            var dimension = GetDimension(formatProvider, coefficient <= -2m || coefficient >= 2m, exponential, unitLocalizer) ?? "";
            var prefixName = unitLocalizer is not null ? unitLocalizer(prefix.Name) : prefix.Name;
            var unit = prefixName + dimension;
            // A non-breaking space keeps the number and its unit on one line; with no unit, only
            // the number is returned.
            return string.IsNullOrEmpty(unit) ? strValue : strValue + "\u00A0" + unit;

            // find the unit
            (SIPrefix prefix, decimal divider) FindPrefix()
            {
                // Without a prefix flag the value is printed in plain units.
                if (!showPrefix)
                    return (SIPrefix.Unit, 1m);
                // An exponent of zero has no dimension to scale, so no prefix applies.
                if (firstDimension.Value == 0)
                    return (SIPrefix.Unit, 1m);
                // The exponent is passed so that squared or cubed units get the prefix raised to
                // that power, e.g. k² divides by 1 000 000.
                return SIPrefix.FindPrefix(value, firstDimension.Value, binaryPrefixes ? SIPrefixType.Binary : SIPrefixType.Decimal);
            }
        }

        private static bool ShouldUseBinaryPrefixes(IFormatProvider formatProvider)
        {
            // A provider with no SIPrefixFormatInfo defaults to binary prefixes; only an explicit
            // setting can turn them off.
            var binarySiFormat = formatProvider.GetFormatWithDefault<SIPrefixFormatInfo>();
            if (binarySiFormat == null)
                return true;
            return binarySiFormat.UseBinaryPrefixes;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object? obj) => Equals(obj as AnyValue);

        /// <summary>
        /// Parses the format.
        /// </summary>
        /// <param name="format">The format.</param>
        private static (bool showUnit, bool exponential, bool showPrefix, bool binaryPrefix) ParseFormat(string? format)
        {
            // Every flag starts off, and each character in the format can only switch flags on;
            // the order of characters does not matter.
            var showUnit = false;
            var exponential = false;
            var showPrefix = false;
            var binaryPrefix = false;
            if (format.IsNullOrEmpty())
                format = "hu";
            if (format != null)
            {
                foreach (var c in format)
                {
                    switch (c)
                    {
                        // '-' and 'p' are accepted and ignored; any other unknown character is
                        // ignored as well.
                        case '-':
                        case 'p':
                            continue;
                        case 'u':
                            showUnit = true;
                            continue;
                        case 'e':
                            exponential = true;
                            continue;
                        case 's':
                            showPrefix = true;
                            continue;
                        case 'b':
                            binaryPrefix = true;
                            continue;
                        case 'S':
                            showPrefix = true;
                            binaryPrefix = true;
                            continue;
                        // 'h' is shorthand for 'e' plus 'S'; it does not switch on the unit, which
                        // is why the default is "hu".
                        case 'h':
                            exponential = true;
                            showPrefix = true;
                            binaryPrefix = true;
                            continue;
                    }
                }
            }
            return (showUnit, exponential, showPrefix, binaryPrefix);
        }

        /// <summary>
        /// Formats a coefficient to be displayed.
        /// </summary>
        /// <param name="coefficient">The coefficient.</param>
        /// <param name="formatProvider">The format provider.</param>
        /// <param name="grouped">if set to <c>true</c> uses a grouped format.</param>
        /// <returns>The coefficient as a string.</returns>
        private static string FormatCoefficient(decimal coefficient, IFormatProvider formatProvider, bool grouped)
        {
            // decimal.MaxValue is used as an infinity marker and printed as a symbol instead of as
            // digits.
            if (coefficient == decimal.MaxValue)
                return "∞";

            // keep 3 useful digits (ceiling(log10(value)) is the order of magnitude)
            var fixedPoint = 3 - (int)Math.Ceiling(Math.Log10((double)Math.Abs(coefficient)));
            // Large values are never rounded to tens or hundreds; the integer part is always kept
            // whole.
            fixedPoint = Math.Max(fixedPoint, 0);
            coefficient = Math.Round(coefficient, fixedPoint);
            // The grouped pattern also drops trailing zeros beyond the rounding and shows at most
            // three decimals.
            return coefficient.ToString(grouped ? "#,#0.###" : "", formatProvider);
        }

        /// <summary>
        /// Tries to parse the specified string.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns>Numeric value or null.</returns>
        public new static NumericValue<TValue>? TryParse(string s)
        {
            // The string is split into its literal number and its dimensions first, and both parts
            // go to the overload that builds the value.
            var (literalValue, dimensionsValue) = GetLiteralValueAndDimensions(s);
            return TryParse(literalValue, dimensionsValue);
        }

        /// <summary>
        /// Tries to parse a numeric value from its literal value and dimensions; null when the value is not a number.
        /// </summary>
        public new static NumericValue<TValue>? TryParse(object? value, string? dimensions)
        {
            try
            {
                var parsedValue = ConversionUtility.ConvertToString(value).FromString<TValue>();
                return new NumericValue<TValue>(AnyValue.FromLiteralDimensions(dimensions), parsedValue);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Adds two values; the sum has the dimensions of the first one.
        /// </summary>
        public static NumericValue<TValue> operator +(NumericValue<TValue> a, NumericValue<TValue> b)
            => new(a.Dimensions, (TValue)System.Convert.ChangeType(a.DecimalValue + b.DecimalValue, typeof(TValue), System.Globalization.CultureInfo.InvariantCulture));

        /// <summary>
        /// Gets a value indicating whether dimensions are equal.
        /// </summary>
        /// <param name="b">The b.</param>
        public bool DimensionsEquals(ImmutableDictionary<Dimension, int> b) => DimensionsEquals(this, b);

        /// <summary>
        /// Gets a value indicating whether dimensions are equal.
        /// </summary>
        /// <param name="b">The b.</param>
        public bool DimensionsEquals(NumericValue<TValue> b) => DimensionsEquals(this, b);

        /// <summary>
        /// Adds the specified values.
        /// </summary>
        /// <param name="a">The a.</param>
        /// <param name="b">The b.</param>
        /// <returns>Sum.</returns>
        public static IReadOnlyDictionary<TKey, TNumericValue> Add<TKey, TNumericValue>(IReadOnlyDictionary<TKey, TNumericValue> a, IReadOnlyDictionary<TKey, TNumericValue> b)
            where TNumericValue : NumericValue<TValue>
        {
            // The result starts as a copy of a, so keys present only in a are kept unchanged and
            // neither input is modified.
            var sum = new Dictionary<TKey, TNumericValue>(a);
            foreach (var keyValue in b)
            {
                // A key missing from a starts from zero, so the sum for that key is just b's
                // value.
                if (!a.TryGetValue(keyValue.Key, out var v))
                    v = Create<TNumericValue>(default!);
                // The cast to TNumericValue is forced; the shown code handles no case where the
                // addition result is not of that type.
                sum[keyValue.Key] = ((v + keyValue.Value)!).TryCast<TNumericValue>()!;
            }
            return sum;
        }

        /// <summary>
        /// Adds a value to a dimension exponent.
        /// </summary>
        /// <param name="dimensions">The dimensions.</param>
        /// <param name="dimension">The dimension.</param>
        /// <param name="toAdd">To add.</param>
        private static void AddToDimensionExponent(IDictionary<Dimension, int> dimensions, Dimension dimension, int toAdd)
        {
            // Adding zero leaves the map untouched, so no entry with exponent zero appears.
            if (toAdd == 0)
                return;
            // An entry whose exponent returns to zero is removed, so a dimension that cancels out
            // (m·m⁻¹) disappears instead of staying with power 0.
            dimensions.TryAdd(dimension, 0);
            var newValue = dimensions[dimension] + toAdd;
            if (newValue == 0)
                dimensions.Remove(dimension);
            else
                dimensions[dimension] = newValue;
        }

        /// <summary>
        /// Creates a value from decimal.
        /// </summary>
        /// <param name="v">The v.</param>
        public static TDecimalValue Create<TDecimalValue>(TValue v)
            where TDecimalValue : NumericValue<TValue> => new NumericValue<TValue>((Dimension?)null, v).TryCast<TDecimalValue>()!;

        #region IComparable aggregate implementation

        /// <inheritdoc />
        /// <summary>
        /// Compares by (actual value / dimensions).
        /// </summary>
        /// <param name="other">The other instance.</param>
        /// <returns>
        /// a negative value, 0, or a positive value if this instance is smaller,  the same, or greater than the specified instance.
        /// </returns>
        /// <exception cref="ArgumentException">Dimensions differ</exception>
        public int CompareTo(AnyValue other)
        {
            // Any non-numeric value counts as smaller than this one, so numeric values sort after
            // non-numeric ones.
            if (other is not INumericValue numericValue)
                return 1;
            // Values with different dimensions cannot be ordered; comparing metres with seconds
            // throws instead of returning a result.
            if (!DimensionsEquals(other.Dimensions))
                throw new ArgumentException("Dimensions differ");
            // Comparison goes through decimal, so TValue types that differ can still be compared
            // through DecimalValue.
            return DecimalValue.CompareTo(numericValue.DecimalValue);
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets a value indicating whether this instance is equal to other specified instance.
        /// </summary>
        /// <param name="other">The other.</param>
        public override bool Equals(AnyValue? other) => other is INumericValue && DimensionsEquals(other.Dimensions) && CompareTo(other) == 0;

        /// <inheritdoc />
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode() => Value.GetHashCode();

        /// <inheritdoc />
        int IComparable.CompareTo(object? a) => CompareTo(a as NumericValue<TValue>);

        /// <summary>
        /// Gives the first argument is greater than the second.
        /// </summary>
        /// <param name="a">The first argument.</param>
        /// <param name="b">The second argument.</param>
        /// <returns>True if a is greater than b.</returns>
        public static bool operator >(NumericValue<TValue> a, NumericValue<TValue> b) => a.CompareTo(b) > 0;

        /// <summary>
        /// Gives the first argument is less than the second.
        /// </summary>
        /// <param name="a">The first argument.</param>
        /// <param name="b">The second argument.</param>
        /// <returns>True if a is less than b.</returns>
        public static bool operator <(NumericValue<TValue> a, NumericValue<TValue> b) => a.CompareTo(b) < 0;

        /// <summary>
        /// Gives the first argument is greater than or equal the second.
        /// </summary>
        /// <param name="a">The first argument.</param>
        /// <param name="b">The second argument.</param>
        /// <returns>True if a is greater than b, or a equal b.</returns>
        public static bool operator >=(NumericValue<TValue> a, NumericValue<TValue> b) => a.CompareTo(b) >= 0;

        /// <summary>
        /// Gives the first argument is less than or equal the second.
        /// </summary>
        /// <param name="a">The first argument.</param>
        /// <param name="b">The second argument.</param>
        /// <returns>True if a is less than b, or a equal b.</returns>
        public static bool operator <=(NumericValue<TValue> a, NumericValue<TValue> b) => a.CompareTo(b) <= 0;

        #endregion
    }
}
