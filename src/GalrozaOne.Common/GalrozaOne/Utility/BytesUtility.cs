using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text;
using GalrozaOne.Security;

namespace GalrozaOne.Utility
{
    /// <summary>
    /// Unsorted byte class.
    /// </summary>
    public static class BytesUtility
    {
        /// <summary>
        /// Copies byte arrays.
        /// </summary>
        /// <param name="src">The source.</param>
        /// <param name="srcOffset">The source offset.</param>
        /// <param name="dst">The DST.</param>
        /// <param name="dstOffset">The DST offset.</param>
        /// <param name="count">The count.</param>
        public static void Copy(this byte[] src, int srcOffset, byte[] dst, int dstOffset, int count)
        {
            // Argument checks and overlap handling follow Buffer.BlockCopy; count is in bytes and
            // a range past either array throws ArgumentException.
            System.Buffer.BlockCopy(src, srcOffset, dst, dstOffset, count);
        }

        /// <summary>
        /// Shared zero-filled block, created on first use and then reused by every Clear call.
        /// </summary>
        private static byte[] zeroes;

        /// <summary>
        /// Indexed by bit position; ClearBit ANDs with the entry, so it must hold every bit but the
        /// indexed one.
        /// </summary>
        private static readonly byte[] orMasks = { 0xFE, 0xFD, 0xFB, 0xF7, 0xEF, 0xDF, 0xBF, 0x7F };

        /// <summary>
        /// Two threads may each allocate a block on first use; both are all zeroes, so whichever
        /// one is kept gives the same result.
        /// </summary>
        private static byte[] EnsureZeroes()
        {
            var current = zeroes;
            if (current == null)
            {
                current = new byte[UnitsUtility.MiB(1)];
                zeroes = current;
            }
            return current;
        }

        /// <summary>
        /// Clears count bytes from srcOffset by copying from the shared zero block in chunks of at
        /// most its length; zero or negative count does nothing.
        /// </summary>
        public static void Clear(this byte[] block, int srcOffset, int count)
        {
            while (count > 0)
            {
                var commitLength = EnsureZeroes().Length;
                // The last chunk is cut to what remains, e.g. 2.5 MiB clears as 1 MiB, 1 MiB, then
                // 0.5 MiB.
                if (commitLength > count)
                    commitLength = count;
                Copy(EnsureZeroes(), 0, block, srcOffset, commitLength);
                count -= commitLength;
                srcOffset += commitLength;
            }
        }
        /// <summary>
        /// Throws on a null block, since Length is read first.
        /// </summary>
        public static void Clear(this byte[] block)
        {
            block.Clear(0, block.Length);
        }

        /// <summary>
        /// Contentses the equals.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns></returns>
        public static bool ContentsEquals(this byte[] a, byte[] b)
        {
            // Two nulls compare equal, and one null against a non-null compares unequal.
            if (a == null && b == null)
                return true;
            if (a == null || b == null)
                return false;
            // Checking lengths first keeps the indexed comparison below inside both arrays.
            if (a.Length != b.Length)
                return false;
            var byteCount = a.Length;
            return a.ContentsEquals(b, byteCount);
        }

        /// <summary>
        /// Determines whether [has contents equal to] [the specified b].
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <param name="length">The length.</param>
        /// <returns></returns>
        public static bool ContentsEquals(this byte[] a, byte[] b, int length)
        {
            // Compares only the first length bytes and returns at the first difference; both
            // arrays must hold at least length bytes or indexing throws.
            for (var i = 0; i < length; i++)
            {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// To the hexadecimal string.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public static string ToHexString(this byte[] bytes)
        {
            // Two lowercase digits per byte, e.g. { 0x0A, 0xFF } gives "0aff"; an empty array
            // gives an empty string.
            var stringBuilder = new StringBuilder();
            foreach (var b in bytes)
                stringBuilder.AppendFormat("{0:x02}", b);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Hexadecimal string to bytes
        /// </summary>
        /// <param name="hexString">The hexadecimal string.</param>
        /// <returns></returns>
        public static byte[] FromHexString(this string hexString)
        {
            // An odd length gets a leading zero so the pairs line up, e.g. "abc" reads as "0abc"
            // giving { 0x0A, 0xBC }.
            if (hexString.Length % 2 != 0)
                hexString = "0" + hexString;
            var bytes = new List<byte>();
            for (var i = 0; i < hexString.Length; i += 2)
            {
                // Each pair is parsed base 16, so a non-hex character throws FormatException.
                var b = System.Convert.ToByte(hexString.Substring(i, 2), 16);
                bytes.Add(b);
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// From a base32 string to a byte array.
        /// </summary>
        /// <param name="base32String">The base32 string.</param>
        /// <returns></returns>
        public static byte[] FromBase32(this string base32String)
        {
            return Base32.Decode(base32String);
        }

        /// <summary>
        /// Reads an unsigned integer stored on <paramref name="size"/> bytes at <paramref name="offset"/>, most significant byte first,
        /// each byte giving <paramref name="bitsPerByte"/> bits.
        /// </summary>
        public static ulong GetLong(this byte[] bytes, int size, int bitsPerByte, int offset)
        {
            ulong value = 0;
            for (var index = 0; index < size; index++)
                value = (value << bitsPerByte) | bytes[offset + index];
            return value;
        }

        /// <summary>
        /// Little endian conversion from bytes to int64
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public static long LittleEndianToInt64(this byte[] bytes)
        {
            // Each byte, from the last, shifts the result left by 8 bits, so the first byte ends up
            // least significant, e.g. { 0x01, 0x02 } gives 513; more than 8 bytes overflow without
            // checking.
            long result = 0;
            for (var index = bytes.Length - 1; index >= 0; index--)
                result = (result * 256) + bytes[index];
            return result;
        }

        /// <summary>
        /// Writes to the specified stream writer, and returns an array.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <returns></returns>
        public static byte[] Write(Action<Stream> writer)
        {
            // The stream is read back after the writer returns, so the writer must not dispose it
            // first.
            byte[] bytes;
            using (var memoryStream = new MemoryStream())
            {
                writer(memoryStream);
                bytes = memoryStream.ToArray();
            }
            return bytes;
        }

        /// <summary>
        /// Reads bytes to new object.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <param name="bytes">The bytes.</param>
        /// <param name="func">The function.</param>
        /// <returns></returns>
        public static TInstance ReadNew<TInstance>(this byte[] bytes, Func<Stream, TInstance> func)
        {
            // A null array gives default(TInstance) and func is never called.
            if (bytes == null)
                return default(TInstance);
            using (var memoryStream = new MemoryStream(bytes))
                return func(memoryStream);
        }


        /// <summary>
        /// Gets the state of a bit
        /// </summary>
        /// <param name="b">The b.</param>
        /// <param name="bitIndex">Index of the bit.</param>
        /// <returns></returns>
        public static bool GetBit(this byte b, int bitIndex)
        {
            // bitIndex 0 is the least significant bit of the byte.
            return ((b >> bitIndex) & 1) != 0;
        }

        /// <summary>
        /// Gets the bit.
        /// </summary>
        /// <param name="b">The b.</param>
        /// <param name="bitIndex">Index of the bit.</param>
        /// <returns></returns>
        public static bool GetBit(this byte[] b, int bitIndex)
        {
            // Bit 0 is the low bit of b[0], and bit 8 the low bit of b[1], e.g. bitIndex 13 reads
            // bit 5 of b[1].
            var byteBits = b[bitIndex / 8];
            return GetBit(byteBits, bitIndex % 8);
        }

        /// <summary>
        /// Sets the state of a bit
        /// </summary>
        /// <param name="b">The b.</param>
        /// <param name="bitIndex">Index of the bit.</param>
        /// <returns></returns>
        public static byte SetBit(this byte b, int bitIndex)
        {
            // Shifts past 7 set nothing inside the byte, since the cast drops the higher bits.
            return (byte)(b | (1 << bitIndex));
        }

        /// <summary>
        /// Clears the bit.
        /// </summary>
        /// <param name="b">The b.</param>
        /// <param name="bitIndex">Index of the bit.</param>
        /// <returns></returns>
        public static byte ClearBit(this byte b, int bitIndex)
        {
            // bitIndex must fall inside orMasks, otherwise indexing throws.
            return (byte)(b & orMasks[bitIndex]);
        }

        /// <summary>
        /// Changes a bit state.
        /// </summary>
        /// <param name="b">a.</param>
        /// <param name="bitIndex">Index of the bit.</param>
        /// <param name="set">if set to <c>true</c> set, otherwise clear.</param>
        /// <returns></returns>
        public static byte ChangeBit(this byte b, int bitIndex, bool set)
        {
            if (set == true)
                return b.SetBit(bitIndex);
            return b.ClearBit(bitIndex);
        }

        /// <summary>
        /// Changes a bit state.
        /// </summary>
        /// <param name="b">a.</param>
        /// <param name="bitIndex">Index of the bit.</param>
        /// <param name="set">if set to <c>true</c> set, otherwise clear.</param>
        /// <returns></returns>
        public static void ChangeBit(this byte[] b, int bitIndex, bool set)
        {
            // Same byte and bit layout as GetBit on an array; the array is changed in place.
            var byteIndex = bitIndex / 8;
            b[byteIndex] = b[byteIndex].ChangeBit(bitIndex % 8, set);
        }

        /// <summary>
        /// Safely clones
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public static byte[] SafeClone(this byte[] bytes)
        {
            // Returns null for null input instead of throwing; otherwise a new array with its own
            // copy of the bytes.
            if (bytes == null)
                return null;
            var clone = new byte[bytes.Length];
            Copy(bytes, 0, clone, 0, bytes.Length);
            return clone;
        }

        /// <summary>
        /// Converts to base32.
        /// Adds necessary padding chars for it to be proper base32
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <param name="pad">if set to <c>true</c> [pad].</param>
        /// <returns></returns>
        public static string ToBase32String(this byte[] bytes, bool pad = false)
        {
            return Base32.Encode(bytes, pad);
        }

        public static string ToBase32String(this IEnumerable<byte> bytes, bool pad = false)
        {
            // The sequence is gathered into an array first so the encoder gets a contiguous span.
            return Base32.Encode(ImmutableArray.ToImmutableArray(bytes).AsSpan(), pad);
        }

        /// <summary>
        /// Converts to base64.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public static string ToBase64String(this byte[] bytes)
        {
            return System.Convert.ToBase64String(bytes);
        }


        public static string ToBase64String(this ReadOnlySpan<byte> bytes)
        {
            return System.Convert.ToBase64String(bytes);
        }


        /// <summary>
        /// Converts to base64.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public static string ToBase64String(this IEnumerable<byte> bytes)
        {
            return System.Convert.ToBase64String(bytes.ToArray());
        }

        public static IEnumerable<byte> Xor(this IEnumerable<byte> source, ReadOnlySpan<byte> xorKey)
        {
            // The span cannot be held by the lazy iterator below, so its bytes are copied to an
            // array first.
            return source.Xor((IReadOnlyList<byte>)xorKey.ToArray());
        }

        /// <summary>
        /// Applies a XOR to the array, with the key as many times as necessary.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="xorKey"></param>
        /// <returns></returns>
        public static IEnumerable<byte> Xor(this IEnumerable<byte> source, IReadOnlyList<byte> xorKey)
        {
            // The key repeats, e.g. a 2-byte key XORs bytes 0, 2, 4 with key[0] and bytes 1, 3, 5
            // with key[1].
            var k = 0;
            foreach (var b in source)
            {
                // Runs lazily as the result is enumerated; an empty key throws on the first byte.
                yield return (byte)(b ^ xorKey[k]);
                k = (k + 1) % xorKey.Count;
            }
        }
    }
}
