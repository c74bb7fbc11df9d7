using System.Text;

namespace GalrozaOne.Text;

/// <summary>
/// UTF8 encoding class that does not fail on invalid encoding
/// </summary>
public class NonStrictUTF8Encoding : Encoding
{
    /// <summary>
    /// Gets the non strict UTF8
    /// </summary>
    /// <value>
    /// The non strict UTF8
    /// </value>
    public static readonly Encoding NonStrictUTF8 = new NonStrictUTF8Encoding();

    #region overrides

    /// <summary>
    /// Gets the name registered with the Internet Assigned Numbers Authority (IANA) for the current encoding.
    /// </summary>
    public override string WebName => "utf-8";

    private static int GetUtf8ByteLength(UnicodeChar c, byte[]? bytes, int index)
    {
        // Code points 0xF5 to 0xFF are written as a single raw byte, so bytes that the decoder
        // reads as one-byte fallbacks encode back to the same byte.
        var l = (c.Code <= 0x7F)
            ? GetUtf8ByteLength(c, bytes, index, [0])
            : (c.Code <= 0xff) && (c.Code > 0xF4)
                ? GetUtf8ByteLength(c, bytes, index, [0])
                : c.Code <= 0x7FF
                    ? GetUtf8ByteLength(c, bytes, index, [0xC0, 0x80])
                    : c.Code <= 0xFFFF
                        ? GetUtf8ByteLength(c, bytes, index, [0xE0, 0x80, 0x80])
                        : c.Code <= 0x10FFFF
                            ? GetUtf8ByteLength(c, bytes, index, [0xF0, 0x80, 0x80, 0x80])
                            : throw new NotImplementedException();
        return l;
    }

    /// <summary>
    /// With a null buffer only the length is returned, which lets GetByteCount share this path. The
    /// loop fills bytes from last to first, taking 6 bits per continuation byte.
    /// </summary>
    private static int GetUtf8ByteLength(UnicodeChar c, byte[]? bytes, int index, byte[] prefix)
    {
        if (bytes == null)
            return prefix.Length;
        var w = c.Code;
        for (var i = prefix.Length - 1; i >= 0; i--)
        {
            // The lead byte keeps all remaining bits; the prefix supplies its marker bits.
            var mask = i > 0 ? 0b00111111 : 0b11111111;
            bytes[index + i] = (byte)(w & mask | prefix[i]);
            w >>= 6;
        }
        return prefix.Length;
    }

    /// <summary>
    /// Calculates the number of bytes that would be produced by encoding a set of characters from the specified character array.
    /// </summary>
    public override int GetByteCount(char[] chars, int index, int count)
    {
        return chars.GetUnicodeChars(index, count).Sum(c => GetUtf8ByteLength(c, null, 0));
    }

    /// <summary>
    /// Encodes a set of characters from the specified character array into the specified byte array.
    /// </summary>
    public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
    {
        return chars.GetUnicodeChars(charIndex, charCount).Aggregate(0, (i, c) => i + GetUtf8ByteLength(c, bytes, byteIndex + i));
    }

    private static (UnicodeChar? u, int consumed) TryReadUtf8(byte[] bytes, int index, int count)
    {
        var b = bytes[index];
        // Bytes 0xF5 to 0xFF and unexpected continuation bytes fall through to a one-byte read, so
        // they decode as the code point equal to the byte value.
        var ret = b switch
        {
            <= 239 when b <= 127 => TryReadUtf8(bytes, index, count, 0, 0x7F, 1),
            <= 223 => TryReadUtf8(bytes, index, count, 0xC0, 0x1F, 2),
            <= 239 => TryReadUtf8(bytes, index, count, 0xE0, 0xF, 3),
            <= 244 => TryReadUtf8(bytes, index, count, 0xF0, 0x7, 4),
            _ => TryReadUtf8(bytes, index, count, 0, 0xFF, 1)
        };
        return ret.u == null ? TryReadUtf8(bytes, index, count, 0, 0xFF, 1) : ret;
    }

    private static (UnicodeChar? u, int consumed) TryReadUtf8(byte[] bytes, int index, int count, byte mask, byte og, int length)
    {
        if (count < length)
            return (null, 0);
        uint u = 0;
        for (var i = 0; i < length; i++)
        {
            var b = bytes[index + i];
            // Each byte must match its marker after its payload bits are masked off. From the
            // second byte on, the marker is 10xxxxxx.
            if ((b & ~og) != mask)
                return (null, 0);
            u = ((u << 6) + ((uint)b & og));
            og = 0b00111111; mask = 0b10000000;
        }
        return (new UnicodeChar(u), length);
    }

    /// <summary>
    /// Calculates the number of characters produced by decoding a sequence of bytes from the specified byte array.
    /// </summary>
    public override int GetCharCount(byte[] bytes, int index, int count)
    {
        UnicodeChar? c = null;
        var r = 0;
        int length;
        // Counting stops at the first byte sequence that cannot be read, so the result
        // covers only the readable prefix, matching what GetChars writes.
        for (; count > 0; r += c!.Value.GetUcs2Chars().Length, index += length, count -= length)
        {
            (var i, length) = TryReadUtf8(bytes, index, count);
            c = i;
            if (c == null)
                break;
        }
        return r;
    }

    /// <summary>
    /// Decodes a sequence of bytes from the specified byte array into the specified character array.
    /// </summary>
    public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
    {
        UnicodeChar? u = null;
        var l = 0;
        // Decoding stops silently at the first sequence that cannot be read instead of throwing; any
        // remaining bytes are dropped.
        while (byteCount > 0)
        {
            var (i, count) = TryReadUtf8(bytes, byteIndex, byteCount);
            u = i;
            if (u == null)
                break;
            var s = u.Value.GetUcs2Chars();
            foreach (var c in s)
                chars[charIndex++] = c;
            l += s.Length;
            byteIndex += count;
            byteCount -= count;
        }
        return l;
    }

    /// <summary>
    /// Calculates the maximum number of bytes produced by encoding the specified number of characters.
    /// </summary>
    public override int GetMaxByteCount(int charCount)
    {
        return charCount * 4;
    }

    /// <summary>
    /// Calculates the maximum number of characters produced by decoding the specified number of bytes.
    /// </summary>
    public override int GetMaxCharCount(int byteCount)
    {
        // Each byte yields at most one char, and a 4-byte sequence yields two chars, so the byte
        // count is an upper bound.
        return byteCount;
    }
    #endregion
}
