namespace GalrozaOne.Convert
{
    /// <summary>
    /// Multi converter
    /// </summary>
    public interface IConverter
    {
        /// <summary>
        /// Gets a value indicating whether this instance can convert the specified value.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="sourceType">Type of the source.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="converter">The converter.</param>
        /// <returns><c>true</c> if this instance can convert the specified value; otherwise, <c>false</c>.</returns>
        bool CanConvert(object source, Type sourceType, Type targetType, MultiConverter converter);
        /// <summary>
        /// Converts the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="sourceType">Type of the source.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="converter">The converter.</param>
        /// <returns></returns>
        object Convert(object source, Type sourceType, Type targetType, MultiConverter converter);
    }
}
