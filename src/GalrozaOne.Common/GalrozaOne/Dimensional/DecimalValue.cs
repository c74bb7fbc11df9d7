using GalrozaOne.Globalization;
using GalrozaOne.Serialization;
using GalrozaOne.Threading;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using static GalrozaOne.Utility.EnumUtility;

namespace GalrozaOne.Dimensional
{
    /// <summary>
    /// A single SI-normalized value
    /// </summary>
    public class DecimalValue
        : Value, IComparable<DecimalValue?>, IEquatable<DecimalValue?>, IComparable
    {
        private readonly decimal value;

        /// <summary>
        /// Initializes a new instance of the <see cref="Value"/> class.
        /// </summary>
        /// <param name="dimension">The dimension.</param>
        /// <param name="value">The value.</param>
        public DecimalValue(Dimension dimension, decimal value) : base(dimension)
        {
            this.value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Value"/> class.
        /// </summary>
        /// <param name="dimensions">The dimensions.</param>
        /// <param name="value">The value.</param>
        public DecimalValue(IEnumerable<KeyValuePair<Dimension, int>> dimensions, decimal value = decimal.Zero) : base(dimensions)
        {
            this.value = value;
        }

        /// <summary>
        /// Raw value (do not try to parse)
        /// </summary>
        /// <value>The value.</value>
        public override object RawValue => Value;

        /// <summary>
        /// Gets the string representation.
        /// </summary>
        /// <value>The string value.</value>
        public override string StringValue => Value.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Decimal value
        /// </summary>
        /// <value>The decimal value.</value>
        public decimal Value => value;

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="formatProvider">The format provider.</param>
        /// <param name="unitLocalizer">unit localizer</param>
        /// <returns></returns>
        public override string ToString(string? format, IFormatProvider? formatProvider, Func<string, string>? unitLocalizer)
        {
            // With no provider, the fiber's UI culture is used, so output can differ between
            // fibers unless a provider is passed.
            formatProvider ??= Fiber.CurrentUICulture;
            // An empty or null format behaves as "hu": brief, binary prefixes allowed, prefix
            // shown and non-SI grouping.
            var (nonSI, brief, showPrefix, binaryPrefixes) = ParseFormat(format);
            // Only the first entry of the sorted dimensions drives prefix choice; for a value with
            // no dimension the key is null and the exponent is zero, so no prefix is applied.
            var fullDimension = SortedDimensions.FirstOrDefault();
            var allowBinaryPrefix = Dimension.GetProperties(fullDimension.Key?.Name).HasAny(DimensionProperties.AllowBinaryPrefix);
            // Binary prefixes need all three: the format asks for them, the leading dimension
            // allows them, and the provider does not turn them off.
            var prefixType = binaryPrefixes && allowBinaryPrefix && UseBinaryPrefixes(formatProvider) ? SIPrefixType.Binary : SIPrefixType.Decimal;
            (SIPrefix prefix, decimal prefixPower) = fullDimension.Value != 0 && showPrefix
                ? SIPrefix.FindPrefix(value, fullDimension.Value, prefixType)
                : (SIPrefix.Unit, decimal.One);
            // Example: with a decimal prefix chosen for 1500 and a power of 1000, the printed
            // number is 1.5.
            var normalized = value / prefixPower;
            var valueString = ValueToString(normalized, formatProvider, nonSI);
            // Anything at or beyond two in magnitude takes the plural unit name; values between -2
            // and 2, including 1.5, stay singular.
            var unitSuffix = GetDimension(formatProvider, normalized <= -2 || normalized >= 2, brief, unitLocalizer) ?? "";
            // The prefix name is localized separately from the unit suffix, then the two are
            // joined, e.g. a prefix plus a unit name.
            var unitPrefix = (unitLocalizer?.Invoke(prefix.Name) ?? prefix.Name) + unitSuffix;
            // A dimensionless value with the plain unit prefix prints as the bare number with no
            // trailing space.
            if (string.IsNullOrEmpty(unitPrefix))
                return valueString;
            // A non-breaking space keeps the number and its unit on one line.
            return valueString + "\u00A0" + unitPrefix;
        }

        /// <summary>
        /// Tells whether binary prefixes are to be used with the given format provider.
        /// </summary>
        /// <param name="formatProvider">The format provider.</param>
        /// <returns><c>true</c> when binary prefixes are allowed</returns>
        private static bool UseBinaryPrefixes(IFormatProvider formatProvider)
        {
            var siFormatInfo = formatProvider.GetFormatWithDefault<SIPrefixFormatInfo>();
            // A provider that supplies no SI prefix format info allows binary prefixes by default.
            return siFormatInfo?.UseBinaryPrefixes ?? true;
        }

        /// <summary>
        /// Parses the format flags.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns>The format flags</returns>
        private static (bool NonSI, bool Brief, bool ShowPrefix, bool BinaryPrefixes) ParseFormat(string? format)
        {
            bool nonSI = false, brief = false, showPrefix = false, binaryPrefixes = false;
            if (string.IsNullOrEmpty(format))
                format = "hu";
            // Letters are flags, not a pattern: order does not matter, repeats are harmless and
            // unknown characters are ignored. 'S' and 'h' each set several flags at once.
            foreach (var c in format)
            {
                switch (c)
                {
                    case 'e':
                        brief = true;
                        break;
                    case 'u':
                        nonSI = true;
                        break;
                    case 'b':
                        binaryPrefixes = true;
                        break;
                    case 's':
                        showPrefix = true;
                        break;
                    case 'S':
                        binaryPrefixes = true;
                        showPrefix = true;
                        break;
                    case 'h':
                        brief = true;
                        binaryPrefixes = true;
                        showPrefix = true;
                        break;
                }
            }
            return (nonSI, brief, showPrefix, binaryPrefixes);
        }

        /// <summary>
        /// Converts the value into string
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="formatProvider">The format provider.</param>
        /// <param name="nonSI">if set to <c>true</c> [non si].</param>
        /// <returns>String value</returns>
        private static string ValueToString(decimal value, IFormatProvider formatProvider, bool nonSI)
        {
            // decimal.MaxValue is the marker for an unbounded value and is printed as infinity
            // rather than rounded.
            if (value == decimal.MaxValue)
                return "∞";
            // Keeps about three significant digits: 12.345 gives precision 1 and prints 12.3,
            // while 0.012345 gives precision 5 and prints 0.01235. A zero value makes Log10
            // negative infinity, and that cast result decides the precision.
            int precision = 3 - (int)Math.Ceiling(Math.Log10((double)Math.Abs(value)));
            // Large values are never rounded to tens or hundreds; the precision floor is zero
            // decimals.
            precision = Math.Max(precision, 0);
            value = Math.Round(value, precision);
            // With non-SI set, thousands are grouped and at most three decimals are shown;
            // otherwise the provider's default decimal format is used.
            return value.ToString(nonSI ? "#,#0.###" : "", formatProvider);
        }

        /// <summary>
        /// Tries to parse a value with full dimensions ("1.2m/sec2").
        /// </summary>
        /// <param name="s">String value.</param>
        /// <returns>null if value can not be parsed</returns>
        public static DecimalValue? TryParse(string? s)
        {
            var (literalValue, literalDimensions) = GetLiteralValueAndDimensions(s);
            return TryParse(literalValue, literalDimensions);
        }

        /// <summary>
        /// Tries to parse a value with dimensions explicitly separated.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="dimensions">string value</param>
        public static DecimalValue? TryParse(object? value, string dimensions)
        {
            // Parsing always uses the invariant culture, so "1,5" is not read as one and a half.
            var formatProvider = CultureInfo.InvariantCulture;
            try
            {
                // Non-string inputs go through System.Convert.ToDecimal; an unconvertible type or text
                // ends in the catch blocks and yields null.
                if (!(value is string stringValue))
                    return new DecimalValue(FromLiteralDimensions(dimensions), System.Convert.ToDecimal(value, formatProvider));
                // A leading sign, a decimal point, thousands separators and an exponent are
                // accepted; surrounding whitespace is not.
                if (!decimal.TryParse(stringValue, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, formatProvider, out var decimalValue))
                    return default;
                return new DecimalValue(FromLiteralDimensions(dimensions), decimalValue);
            }
            catch (InvalidCastException)
            {
            }
            catch (FormatException)
            {
            }
            return null;
        }

        /// <summary>
        /// Dimensionses the equals.
        /// </summary>
        /// <param name="b">The b.</param>
        /// <returns></returns>
        public bool DimensionsEquals(DecimalValue b) => DimensionsEquals(this, b);

        /// <summary>
        /// Implements the operator +.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static DecimalValue operator +(DecimalValue a, DecimalValue b)
        {
            // Adding values whose dimensions differ throws rather than producing a mixed unit.
            if (!a.DimensionsEquals(b))
                throw new InvalidOperationException("op+: dimensions do not match");
            return new DecimalValue(a.Dimensions, a.Value + b.Value);
        }

        /// <summary>
        /// Adds two dictionaries.
        /// </summary>
        /// <typeparam name="TKey">Type of the key</typeparam>
        /// <typeparam name="TValue">Type of the value</typeparam>
        /// <param name="a">first dictionary.</param>
        /// <param name="b">The b dictionary.</param>
        /// <returns>added dictionary</returns>
        public static IReadOnlyDictionary<TKey, TValue> Add<TKey, TValue>(IReadOnlyDictionary<TKey, TValue> a, IReadOnlyDictionary<TKey, TValue> b) where TValue : DecimalValue
        {
            // Starts from a copy of the first dictionary, so keys only in the first keep their
            // value unchanged and the inputs are not modified.
            var result = new Dictionary<TKey, TValue>(a);
            foreach (var bKeyValue in b)
            {
                // A key present only in the second dictionary is added to a dimensionless zero, so
                // the dimension check in + requires that value to be dimensionless too.
                if (!a.TryGetValue(bKeyValue.Key, out var aValue))
                    aValue = Create<TValue>(decimal.Zero);
                result[bKeyValue.Key] = (aValue + bKeyValue.Value).TryCast<TValue>();
            }
            return result;
        }

        /// <summary>
        /// Adds values that may be null.
        /// </summary>
        /// <param name="a">first value.</param>
        /// <param name="b">The second value.</param>
        /// <returns>added values</returns>
        public static DecimalValue? SafeAdd(DecimalValue? a, DecimalValue? b)
        {
            // A null on either side returns the other argument itself, not a copy; both null gives
            // null.
            if (a == null)
                return b;
            if (b == null)
                return a;
            return a + b;
        }

        /// <summary>
        /// Adds dictionaries that may be null.
        /// </summary>
        /// <typeparam name="TKey">Type of the key</typeparam>
        /// <typeparam name="TValue">Type of the value</typeparam>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>added dictionaries</returns>
        public static IReadOnlyDictionary<TKey, TValue>? SafeAdd<TKey, TValue>(IReadOnlyDictionary<TKey, TValue>? a, IReadOnlyDictionary<TKey, TValue>? b) where TValue : DecimalValue
        {
            if (a == null)
                return b;
            if (b == null)
                return a;
            return Add(a, b);
        }

        /// <summary>
        /// Implements the operator -.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static DecimalValue operator -(DecimalValue a, DecimalValue b)
        {
            if (!a.DimensionsEquals(b))
                throw new InvalidOperationException("op-: dimensions do not match");
            return new DecimalValue(a.Dimensions, a.Value - b.Value);
        }

        /// <summary>
        /// Implements the operator /.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static DecimalValue operator /(DecimalValue a, DecimalValue b)
        {
            // Division subtracts the divisor's exponents from the dividend's: metres divided by
            // seconds give metres^1 seconds^-1.
            var dimensions = a.Dimensions.ToDictionary(p => p.Key, p => p.Value);
            foreach (var bDimension in b.Dimensions)
            {
                DimensionAdd(dimensions, bDimension.Key, -bDimension.Value);
            }
            // A zero divisor throws DivideByZeroException from decimal division.
            return new DecimalValue(dimensions, a.Value / b.Value);
        }

        /// <summary>
        /// Dimensions the add.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        private static void DimensionAdd(IDictionary<Dimension, int> dictionary, Dimension key, int value)
        {
            // Exponents that reach zero are removed so that values compare equal by dimension
            // regardless of how they were produced.
            if (value == 0)
                return;
            dictionary.TryAdd(key, 0);
            var newValue = dictionary[key] + value;
            if (newValue == 0)
                dictionary.Remove(key);
            else
                dictionary[key] = newValue;
        }

        /// <summary>
        /// Implements the operator /.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static DecimalValue operator /(DecimalValue a, double b)
        {
            // The double is cast to decimal; NaN, infinity or magnitudes outside the decimal range
            // throw OverflowException.
            return new DecimalValue(a.Dimensions, a.Value / (decimal)b);
        }

        /// <summary>
        /// Implements the operator *.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static DecimalValue operator *(DecimalValue a, DecimalValue b)
        {
            // Multiplication adds exponents, e.g. metres times metres gives metres^2.
            var dimensions = a.Dimensions.ToDictionary(p => p.Key, p => p.Value);
            foreach (var bDimension in b.Dimensions)
            {
                DimensionAdd(dimensions, bDimension.Key, bDimension.Value);
            }
            return new DecimalValue(dimensions, a.Value * b.Value);
        }

        /// <summary>
        /// Implements the operator *.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static DecimalValue operator *(DecimalValue a, double b)
        {
            // The same double-to-decimal cast rules as in division apply here.
            return new DecimalValue(a.Dimensions, a.Value * (decimal)b);
        }

        /// <summary>
        /// Creates a pure dimensionless value.
        /// </summary>
        /// <typeparam name="TDecimalValue">The type of the physical value.</typeparam>
        /// <param name="v">The v.</param>
        /// <returns></returns>
        public static TDecimalValue Create<TDecimalValue>(decimal v) where TDecimalValue : DecimalValue => new DecimalValue((Dimension)(string?)null, v).TryCast<TDecimalValue>();

        /// <summary>
        /// Compares to another value.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        public int CompareTo(DecimalValue? other)
        {
            // Any value sorts after null.
            if (other == null)
                return 1;
            // Comparing values with different dimensions throws; Equals checks the dimensions first.
            if (!DimensionsEquals(other))
                throw new ArgumentException("Dimensions differ");
            return Value.CompareTo(other.Value);
        }

        /// <summary>
        /// Equals.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        public bool Equals(DecimalValue? other)
        {
            return other != null && DimensionsEquals(other) && CompareTo(other) == 0;
        }

        /// <summary>
        /// Compares to another value.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns></returns>
        public override bool Equals(object? obj)
        {
            // A non-DecimalValue object becomes null, and CompareTo then returns 1, so the result
            // is false.
            return Equals(obj as DecimalValue);
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash uses only the number, which is consistent with Equals because equal values
            // have the same dimensions and number.
            return Value.GetHashCode();
        }

        /// <summary>
        /// Compares to another value.
        /// </summary>
        /// <param name="a">The a.</param>
        /// <returns></returns>
        int IComparable.CompareTo(object? a)
        {
            return CompareTo(a as DecimalValue);
        }

        /// <summary>
        /// Implements the &gt; operator.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator >(DecimalValue a, DecimalValue b) => a.CompareTo(b) > 0;

        /// <summary>
        /// Implements the &lt; operator.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator <(DecimalValue a, DecimalValue b) => a.CompareTo(b) < 0;

        /// <summary>
        /// Implements the &gt;= operator.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator >=(DecimalValue a, DecimalValue b) => a.CompareTo(b) >= 0;

        /// <summary>
        /// Implements the &lt;= operator.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator <=(DecimalValue a, DecimalValue b) => a.CompareTo(b) <= 0;
    }

    /// <summary>
    /// A typed decimal value
    /// </summary>
    /// <typeparam name="TValue">Type of the value</typeparam>
    public abstract class DecimalValue<TValue>
        : DecimalValue
    {
        /// <summary>
        /// The value
        /// </summary>
        private readonly TValue finalValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="DecimalValue{TValue}"/> class.
        /// </summary>
        /// <param name="dimension">The dimension.</param>
        /// <param name="value">The value.</param>
        /// <param name="finalValue">The final value.</param>
        protected DecimalValue(Dimension dimension, decimal value, TValue finalValue)
            : base(dimension, value)
        {
            this.finalValue = finalValue;
        }

        /// <summary>
        /// Value
        /// </summary>
        /// <value>The value.</value>
        public new TValue Value => finalValue;

        /// <summary>
        /// Reads the value from info.
        /// </summary>
        /// <param name="info">The info.</param>
        protected static TValue ReadValue(SerializationInfo info) => info.GetValue<TValue>(ValueKey);

        /// <summary>
        /// Writes value to info.
        /// </summary>
        /// <param name="info">The info.</param>
        protected void WriteValue(SerializationInfo info) => info.AddValue2(ValueKey, Value);
    }

    /// <summary>
    /// Decimal values extensions
    /// </summary>
    public static class DecimalValuesExtensions
    {
        /// <summary>
        /// The sum.
        /// </summary>
        /// <typeparam name="TDecimalValue">Type of the decimal</typeparam>
        /// <param name="values">The values.</param>
        /// <returns>
        /// The sum.
        /// </returns>
        public static TDecimalValue Sum<TDecimalValue>(this IEnumerable<TDecimalValue> values) where TDecimalValue : DecimalValue =>
            values.Aggregate<TDecimalValue, DecimalValue>(DecimalValue.Create<TDecimalValue>(decimal.Zero), (a, b) => a + b).TryCast<TDecimalValue>();
    }
}
