/*
 * Converts enum values to any target type: strings come from the member's ToString, integral
 * targets go through a long, and all other targets go through the member name, with the last two
 * handed back to the passed MultiConverter.
 */
using System;

namespace GalrozaOne.Convert
{
    /// <summary>
    /// From enumeration converter
    /// </summary>
    public class FromEnumConverter : IConverter
    {
        public bool CanConvert(object source, Type sourceType, Type targetType, MultiConverter converter)
        {
            return sourceType.IsEnum;
        }

        public object Convert(object source, Type sourceType, Type targetType, MultiConverter converter)
        {
            if (targetType == typeof(string))
                return source.ToString();
            // Widening to Int64 lets the MultiConverter do the narrowing, so a member valued 3
            // becomes 3L, then a byte.
            if (targetType == typeof(byte) || targetType == typeof(sbyte) || targetType == typeof(short) || targetType == typeof(ushort) || targetType == typeof(int) || targetType == typeof(uint) || targetType == typeof(long) || targetType == typeof(ulong))
                return converter.Convert(System.Convert.ToInt64(source), targetType);
            return converter.Convert(source.ToString(), targetType);
        }
    }
}
