/*
 * Converts between byte arrays and two big-integer types, Mono.Math BigInteger and NeinMath
 * Integer, using flags that choose byte order and signedness. The BigInteger paths work big-endian
 * and reject Signed. The Integer paths reverse big-endian data around IntegerConverter, which is
 * handed least-significant-first bytes.
 */
using Mono.Math;
using NeinMath;
using System;
using System.Linq;

namespace GalrozaOne.Utility
{
    public static class BigIntegerUtility
    {
        public static BigInteger ToMonoMathBigInteger(this byte[] bytes, BigIntegerFormat format = BigIntegerFormat.None)
        {
            var list = (bytes.ToList());
            if (format.HasAny(BigIntegerFormat.LittleEndian))
                list.Reverse();
            if (format.HasAny(BigIntegerFormat.Signed))
                throw new InvalidOperationException("Negative numbers are not supported with this implementation");
            return new BigInteger(list.ToArray());
        }

        public static Integer ToInteger(this byte[] bytes, BigIntegerFormat format = BigIntegerFormat.None)
        {
            var list = bytes.ToList();
            if (!format.HasAny(BigIntegerFormat.LittleEndian))
                list.Reverse();
            // A top byte of 0x80 or more gets a zero byte appended so the value stays positive,
            // e.g. {0xFF} becomes {0xFF,0x00} and reads as 255, not -1.
            if (!format.HasAny(BigIntegerFormat.Signed) && list.Count > 0 && list[list.Count - 1] >= 128)
                list.Add(0);
            return IntegerConverter.FromByteArray(list.ToArray());
        }
        public static byte[] ToBytes(this BigInteger bigInteger, BigIntegerFormat format = BigIntegerFormat.None, int? minimumLength = null)
        {
            var list = bigInteger.GetBytes().ToList();
            if (format.HasAny(BigIntegerFormat.Signed))
                throw new InvalidOperationException("Negative numbers are not supported with this implementation");
            // Leading zeros are inserted before any reversal. {0x05} with minimumLength 3 becomes
            // {0,0,5}, or {5,0,0} little-endian. Longer values are never truncated.
            if (minimumLength != null)
                while (list.Count < minimumLength.Value)
                    list.Insert(0, 0);
            if (format.HasAny(BigIntegerFormat.LittleEndian))
                list.Reverse();
            return list.ToArray();
        }
        public static byte[] ToBytes(this Integer bigInteger, BigIntegerFormat format = BigIntegerFormat.None, int? length = null)
        {
            var list = (IntegerConverter.ToByteArray(bigInteger).ToList());
            // For unsigned output, one trailing zero in the least-significant-first array, such as
            // the sign byte on 255, is removed.
            if (!format.HasAny(BigIntegerFormat.Signed))
                if (list.Count > 0 && list[list.Count - 1] == 0)
                    list.RemoveAt(list.Count - 1);
            // Zeros go on the high end before reversing, so padding never truncates.
            if (length != null)
                while (list.Count < length.Value)
                    list.Add(0);
            if (!format.HasAny(BigIntegerFormat.LittleEndian))
                list.Reverse();
            return list.ToArray();
        }
    }
    /// <summary>
    /// Flags combine, and Default equals None, meaning unsigned big-endian.
    /// </summary>
    [Flags]
    public enum BigIntegerFormat
    {
        None = 0,
        Default = None,
        /// <summary>
        /// Accepts negative numbers
        /// </summary>
        Signed = 1,
        /// <summary>
        /// Does not follow a big-endian rule
        /// </summary>
        LittleEndian = 2,
    }
}
