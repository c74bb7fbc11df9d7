using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace GalrozaOne.Scram.Authentication;

/// <summary>
/// A value in a SCRAM message: nonce, prefix, salt, etc. Supports encoding/decoding base64 salts.
/// </summary>
public class ScramValue
{
    /// <summary>
    /// String value
    /// </summary>
    public string Value { get; }

    /// <summary>
    /// Byte array if it can be represented as a base64 string.
    /// </summary>
    public ImmutableArray<byte>? ByteValue { get; }

    /// <summary>
    /// The buffer is sized to the string length, which is always at least the decoded length, for
    /// example 8 base64 chars decode to at most 6 bytes.
    /// </summary>
    public ScramValue(string value)
    {
        Value = value;
        var buffer = new byte[value.Length];
        if (Convert.TryFromBase64String(value, buffer, out var bytesWritten))
        {
            // A string that is not valid base64 leaves ByteValue null and is kept only as text.
            ByteValue = ImmutableArray.CreateRange(buffer.Take(bytesWritten));
        }
    }

    public ScramValue(IEnumerable<byte> value)
    {
        var arrayByteValue = ImmutableArray.CreateRange(value);
        ByteValue = arrayByteValue;
        Value = Convert.ToBase64String(arrayByteValue.AsSpan());
    }

    /// <summary>
    /// Byte values are re-encoded from the bytes, so a decoded string is written back in canonical
    /// base64.
    /// </summary>
    public string GetLiteral(string name)
    {
        return name + '=' + (ByteValue == null ? Value : Convert.ToBase64String(ByteValue.Value.AsSpan()));
    }
}
