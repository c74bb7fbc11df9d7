using System;

namespace GalrozaOne.Convert
{
    /// <summary>
    /// Converts values to and from their string form through a <see cref="MultiConverter"/>.
    /// </summary>
    public static class StringConversionExtensions
    {
        /// <summary>
        /// The string form of <paramref name="value"/> by <paramref name="converter"/>, or by its own formatting when no converter applies.
        /// </summary>
        public static string? ToString(this object? value, IFormatProvider? formatProvider, MultiConverter converter)
        {
            if (value is null)
                return null;
            if (converter.TryConvertToString(value, value.GetType(), out var text))
                return text;
            return System.Convert.ToString(value, formatProvider);
        }

        /// <summary>
        /// The value of <paramref name="targetType"/> that <paramref name="text"/> stands for.
        /// </summary>
        /// <exception cref="FormatException">No converter reads this type from a string.</exception>
        public static object FromString(this string? text, Type targetType, MultiConverter converter)
        {
            if (converter.TryConvertFromString(text!, targetType, out var value))
                return value;
            throw new FormatException($"Can’t read a {targetType.Name} from “{text}”");
        }
    }
}
