using System;

namespace GalrozaOne.Convert
{
    /// <summary>
    /// Generalisation of simple converter based on a convert delegate
    /// </summary>
    public class InlinePairConverter<TTarget> : IPairConverter
    {
        // the actual function
        private readonly Func<object, TTarget> convertFunc;
        /// <summary>
        /// Given by the caller and not checked against the delegate; the registry files this
        /// converter under this type.
        /// </summary>
        private readonly Type sourceType;

        /// <summary>
        /// Initializes a new instance of the <see cref="InlinePairConverter{TTarget}" /> class.
        /// </summary>
        /// <param name="convert">The convert.</param>
        public InlinePairConverter(Func<object, TTarget> convert, Type sourceType)
        {
            // The registry keys the converter by SourceType and TargetType, so these values decide
            // which pair it answers.
            this.sourceType = sourceType;
            convertFunc = convert;
        }

        /// <summary>
        /// Gets the source type.
        /// </summary>
        /// <value>
        /// The source type.
        /// </value>
        public Type SourceType => sourceType;

        /// <summary>
        /// Fixed by the generic argument; the delegate must return exactly this type for callers
        /// that cast the result.
        /// </summary>
        public Type TargetType => typeof(TTarget);

        /// <summary>
        /// Converts the specified source.
        /// Must only be called on compatible types
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        public object Convert(object source)
        {
            // The raw object is passed on uncast; the delegate has to cope with whatever type the
            // registry was told it accepts.
            return convertFunc(source);
        }
    }

    /// <summary>
    /// Generalisation of simple converter based on a convert delegate
    /// </summary>
    public class InlinePairConverter<TSource, TTarget> : IPairConverter
    {
        // the actual function
        private readonly Func<TSource, TTarget> convertFunc;

        /// <summary>
        /// Initializes a new instance of the <see cref="InlinePairConverter{TSource,TTarget}" /> class.
        /// </summary>
        /// <param name="convert">The convert.</param>
        public InlinePairConverter(Func<TSource, TTarget> convert)
        {
            // The delegate receives the source already cast to TSource, so a mismatched source
            // throws InvalidCastException in Convert.
            convertFunc = convert;
        }

        /// <summary>
        /// Gets the source type.
        /// </summary>
        /// <value>
        /// The source type.
        /// </value>
        public Type SourceType => typeof(TSource);

        /// <summary>
        /// Gets the type of the target.
        /// </summary>
        /// <value>
        /// The type of the target.
        /// </value>
        public Type TargetType => typeof(TTarget);

        /// <summary>
        /// Converts the specified source.
        /// Must only be called on compatible types
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        public object Convert(object source)
        {
            // An unboxing cast: a boxed int given where TSource is long fails here rather than
            // being widened.
            return convertFunc((TSource)source);
        }
    }
}
