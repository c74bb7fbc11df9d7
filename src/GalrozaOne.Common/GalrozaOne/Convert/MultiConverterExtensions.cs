using System;

namespace GalrozaOne.Convert
{
    /// <summary>
    /// Typed and string helpers over MultiConverter.TryConvert. The Try methods return false only
    /// when no converter matches; an exception thrown by a converter still propagates.
    /// </summary>
    public static class MultiConverterExtensions
    {
        /// <summary>
        /// Tries to convert.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <param name="converter">The converter.</param>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        public static bool TryConvert<TSource>(this MultiConverter converter, TSource source, Type targetType, out object target)
        {
            // The static TSource is used, not the runtime type, so a derived instance passed as
            // its base type matches only converters for the base type.
            return converter.TryConvert(source, typeof(TSource), targetType, out target);
        }

        /// <summary>
        /// Tries to convert.
        /// </summary>
        /// <typeparam name="TTarget">The type of the target.</typeparam>
        /// <param name="converter">The converter.</param>
        /// <param name="source">The source.</param>
        /// <param name="sourceType">Type of the source.</param>
        /// <param name="target">The target.</param>
        /// <returns><code>true</code> if the conversion could done</returns>
        public static bool TryConvert<TTarget>(this MultiConverter converter, object source, Type sourceType, out TTarget target)
        {
            if (converter.TryConvert(source, sourceType, typeof(TTarget), out var t))
            {
                // This cast can throw if a converter returns some other type than TTarget, even
                // though TryConvert reported success.
                target = (TTarget)t;
                return true;
            }
            target = default;
            return false;
        }

        /// <summary>
        /// Tries to convert to 
        /// </summary>
        /// <typeparam name="TTarget">The type of the target.</typeparam>
        /// <param name="converter">The converter.</param>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        public static bool TryConvert<TTarget>(this MultiConverter converter, object source, out TTarget target)
        {
            // 0.7.14: null support
            if (source == null)
            {
                // Returns success with default(TTarget) without consulting the converter, so a
                // null source gives 0 for int, not an error.
                target = default;
                return true;
            }
            // The runtime type selects the converter, unlike the overload that takes TSource.
            return converter.TryConvert(source, source.GetType(), out target);
        }

        /// <summary>
        /// Tries to convert.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <typeparam name="TTarget">The type of the target.</typeparam>
        /// <param name="converter">The converter.</param>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        public static bool TryConvert<TSource,TTarget>(this MultiConverter converter, TSource source, out TTarget target)
        {
            // Goes through the overload with an explicit type, so a null source takes
            // MultiConverter's null path. Boxing a Nullable value that has a value yields the
            // underlying value, which the nullable unwrapping then handles.
            return TryConvert(converter, source, typeof(TSource), out target);
        }

        /// <summary>
        /// Converts the specified source to specified target type
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <returns></returns>
        /// <exception cref="System.FormatException"></exception>
        public static object Convert(this MultiConverter converter, object source, Type sourceType, Type targetType)
        {
            if (converter.TryConvert(source, sourceType, targetType, out var target))
                return target;

            // FormatException is thrown only when no converter matched; failures inside a
            // converter surface as their own exception types.
            throw new FormatException();
        }

        /// <summary>
        /// Converts the specified source to specified target type
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="source">The source.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <returns></returns>
        /// <exception cref="System.FormatException"></exception>
        public static object Convert<TSource>(this MultiConverter converter, TSource source, Type targetType)
        {
            return converter.Convert(source, typeof(TSource), targetType);
        }

        /// <summary>
        /// Converts the specified source to specified target type
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TTarget"></typeparam>
        /// <param name="converter"></param>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        /// <exception cref="System.FormatException"></exception>
        public static TTarget Convert<TSource, TTarget>(this MultiConverter converter, TSource source)
        {
            // A null result cast to a value-type TTarget cannot happen for a null source, because
            // the registry returns a default instance for value types.
            return (TTarget)converter.Convert(source, typeof(TSource), typeof(TTarget));
        }

        /// <summary>
        /// Tries to convert to string.
        /// </summary>
        /// <param name="converter">The converter.</param>
        /// <param name="source">The source.</param>
        /// <param name="sourceType">Type of the source.</param>
        /// <param name="target">The target.</param>
        public static bool TryConvertToString(this MultiConverter converter, object source, Type sourceType, out string target)
        {
            if (converter.TryConvert(source, sourceType, typeof(string), out var t))
            {
                // A converter mapping to string must return a string or null; anything else fails
                // this cast.
                target = (string)t;
                return true;
            }
            target = null;
            return false;
        }

        /// <summary>
        /// Tries to convert to string
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="converter">The converter.</param>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        public static bool TryConvertToString<TSource>(this MultiConverter converter, TSource source, out string target)
        {
            // A null source yields a null string and true.
            return converter.TryConvertToString(source, typeof(TSource), out target);
        }

        /// <summary>
        /// Tries to convert from string.
        /// </summary>
        /// <param name="converter">The converter.</param>
        /// <param name="source">The source.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="target">The target.</param>
        public static bool TryConvertFromString(this MultiConverter converter, string source, Type targetType, out object target)
        {
            // A null string succeeds, giving null for reference targets or a default instance for
            // value types.
            return converter.TryConvert(source, typeof(string), targetType, out target);
        }

        /// <summary>
        /// Tries to convert from string
        /// </summary>
        /// <typeparam name="TTarget"></typeparam>
        /// <param name="converter">The converter.</param>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        public static bool TryConvertFromString<TTarget>(this MultiConverter converter, string source, out TTarget target)
        {
            if (converter.TryConvert(source, typeof(string), typeof(TTarget), out var t))
            {
                target = (TTarget)t;
                return true;
            }
            target = default;
            return false;
        }
    }
}
