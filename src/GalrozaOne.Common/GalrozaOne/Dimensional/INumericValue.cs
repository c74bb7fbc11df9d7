using System.Collections.Immutable;
using System.Numerics;

namespace GalrozaOne.Dimensional
{
    /// <summary>
    /// Interface for numeric values.
    /// Value is then number plus dimension
    /// </summary>
    public interface INumericValue
    {
        /// <summary>
        /// Gets the value of the dimension.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        ImmutableDictionary<Dimension, int> Dimensions { get; }

        /// <summary>
        /// Gets the decimal value.
        /// </summary>
        /// <value>
        /// The decimal value.
        /// </value>
        decimal DecimalValue { get; }

        /// <summary>
        /// Gets the value, with specified kind
        /// </summary>
        /// <typeparam name="TOtherValue">The type of the other value.</typeparam>
        /// <returns></returns>
        public TOtherValue GetValue<TOtherValue>() where TOtherValue : INumber<TOtherValue>
            => (TOtherValue)System.Convert.ChangeType(DecimalValue, typeof(TOtherValue));
    }
}
