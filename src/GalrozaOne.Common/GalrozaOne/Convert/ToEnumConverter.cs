/*
 * Converts any source into an enum type: strings are parsed by member name ignoring case, and
 * other sources are treated as the underlying numeric value.
 */
using System;

namespace GalrozaOne.Convert
{
    /// <summary>
    /// conversion to enumeration
    /// </summary>
    public class ToEnumConverter : IConverter
    {
        public bool CanConvert(object source, Type sourceType, Type targetType, MultiConverter converter)
        {
            return targetType.IsEnum;
        }

        public object Convert(object source, Type sourceType, Type targetType, MultiConverter converter)
        {
            // unconditionally convert from string
            if (sourceType == typeof(string))
                return Enum.Parse(targetType, (string)source, true);
            // A non-integral source, such as a double, makes Enum.ToObject throw.
            return Enum.ToObject(targetType, source);
        }
    }
}
