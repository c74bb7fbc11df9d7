using System.Text;

namespace GalrozaOne.Security;

/// <summary>
/// Base32 (RFC 4648 alphabet, padded with '=' on request when encoding; padding, case and spaces are ignored when decoding).
/// </summary>
public static class Base32
{
    private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

    /// <summary>
    /// Encodes the specified data.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <param name="pad">if set to <c>true</c>, pads with '=' to a multiple of 8 characters.</param>
    public static string Encode(ReadOnlySpan<byte> data, bool pad = false)
    {
        var result = new StringBuilder((data.Length * 8 + 4) / 5);
        int buffer = 0, bits = 0;
        foreach (var b in data)
        {
            buffer = (buffer << 8) | b;
            bits += 8;
            while (bits >= 5)
            {
                result.Append(Alphabet[(buffer >> (bits - 5)) & 31]);
                bits -= 5;
            }
        }
        if (bits > 0)
            result.Append(Alphabet[(buffer << (5 - bits)) & 31]);
        if (pad)
            while (result.Length % 8 != 0)
                result.Append('=');
        return result.ToString();
    }

    /// <summary>
    /// Decodes the specified Base32 text.
    /// </summary>
    /// <returns>The data, or null if the text is not Base32</returns>
    public static byte[]? Decode(string? text)
    {
        if (text is null)
            return null;
        var result = new List<byte>(text.Length * 5 / 8);
        int buffer = 0, bits = 0;
        foreach (var c in text)
        {
            if (c == '=' || char.IsWhiteSpace(c))
                continue;
            var value = Alphabet.IndexOf(char.ToUpperInvariant(c));
            if (value < 0)
                return null;
            buffer = (buffer << 5) | value;
            bits += 5;
            if (bits >= 8)
            {
                result.Add((byte)(buffer >> (bits - 8)));
                bits -= 8;
            }
        }
        return result.ToArray();
    }
}
