/// <summary>
/// Combines two equal-length byte lists element by element with XOR into a new array, throwing
/// InvalidOperationException when their counts differ.
/// </summary>
internal static class ByteArrayExtensions
{
    public static byte[] Xor(this IReadOnlyList<byte> source, IReadOnlyList<byte> other)
    {
        if (source.Count != other.Count)
            throw new InvalidOperationException("Arrays must have same size");
        var result = new byte[source.Count];
        for (var i = 0; i < source.Count; i++)
            result[i] = (byte)(source[i] ^ other[i]);
        return result;
    }
}
