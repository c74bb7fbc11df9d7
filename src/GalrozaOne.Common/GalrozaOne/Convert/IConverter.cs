using System;

namespace GalrozaOne.Convert
{
    /// <summary>
    /// Converts something with conventional algorithm
    /// </summary>
    public interface IConverter
    {
        /// <summary>
        /// Determines whether this instance can convert the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="sourceType">Type of the source.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="converter">The converter used to actually convert.</param>
        /// <returns>
        ///   <c>true</c> if this instance can convert the specified source; otherwise, <c>false</c>.
        /// </returns>
        bool CanConvert(object source, Type sourceType, Type targetType, MultiConverter converter);

        /// <summary>
        /// Converts the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="sourceType">Type of the source.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="converter">The converter used to actually convert.</param>
        /// <returns>converted object</returns>
        object Convert(object source, Type sourceType, Type targetType, MultiConverter converter);
    }
}
