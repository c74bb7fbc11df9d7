using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using static GalrozaOne.Serialization.SerializationInfoExtensions;

namespace GalrozaOne.Dimensional
{
    /// <summary>
    /// A literal value
    /// </summary>
    [Serializable]
    public class LiteralValue
        : Value
    {
        /// <summary>
        /// Value typed as literal
        /// </summary>
        private readonly string? literalValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="LiteralValue"/> class.
        /// </summary>
        /// <param name="dimension">The dimension.</param>
        /// <param name="value">The value.</param>
        public LiteralValue(Dimension dimension, string value) : base(dimension)
        {
            this.literalValue = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LiteralValue"/> class.
        /// </summary>
        /// <param name="dimensions">The dimensions.</param>
        /// <param name="value">The value.</param>
        public LiteralValue(IEnumerable<KeyValuePair<Dimension, int>> dimensions, string? value = default) : base(dimensions)
        {
            this.literalValue = value;
        }

        /// <summary>
        /// Raw value (do not try to parse)
        /// </summary>
        /// <value>The value.</value>
        public override object? RawValue => Value;

        /// <summary>
        /// Gets the string representation.
        /// </summary>
        /// <value>The string value.</value>
        public override string? StringValue => Value;

        /// <summary>
        /// Value
        /// </summary>
        /// <value>The value.</value>
        public string? Value => literalValue;

        /// <summary>
        /// A null value prints as an empty string followed by the unit suffix; number-related
        /// formatting does not apply to literals.
        /// </summary>
        public override string ToString(string? format, IFormatProvider? formatProvider, Func<string, string>? unitLocalizer)
            => (Value ?? "") + GetLiteralUnitSuffix(formatProvider, default, default, unitLocalizer);

        /// <summary>
        /// Tries to parse a value with full dimensions ("1.2m/sec2").
        /// </summary>
        /// <param name="s">The string value.</param>
        /// <returns></returns>
        public static LiteralValue? TryParse(string? s)
        {
            var (literalValue, literalDimensions) = GetLiteralValueAndDimensions(s);
            // Uses the same split into text and dimensions as decimal parsing, but keeps the text
            // as it is without checking that it is numeric.
            return TryParse(literalValue, literalDimensions);
        }

        /// <summary>
        /// Tries to parse a value with dimensions explicitly separated.
        /// </summary>
        /// <param name="value">The string value.</param>
        /// <param name="dimensions">string value</param>
        /// <returns></returns>
        public static LiteralValue? TryParse(object? value, string dimensions) => TryParse(ConversionUtility.ConvertToString(value), dimensions);

        /// <summary>
        /// Tries to parse a value with dimensions explicitly separated.
        /// </summary>
        /// <param name="value">The string value.</param>
        /// <param name="dimensions">string value</param>
        public static LiteralValue? TryParse(string? value, string dimensions)
        {
            LiteralValue? literalValue = null;
            try
            {
                // Only a FormatException from reading the dimensions yields null; any other
                // exception propagates.
                literalValue = new LiteralValue(FromLiteralDimensions(dimensions), value);
            }
            catch (FormatException)
            {
            }
            return literalValue;
        }

        /// <summary>
        /// Called after deserialization and reads back from info.
        /// </summary>
        /// <param name="info">The info.</param>
        protected static string? ReadValue(SerializationInfo info) => info.GetValue<string>(ValueKey);

        /// <summary>
        /// Writes value to info.
        /// </summary>
        /// <param name="info">The info.</param>
        protected virtual void WriteValue(SerializationInfo info) => info.AddValue2(ValueKey, Value);
    }
}
