// Stand-in for the NeinMath library's IntegerConverter (not served by a package registry): byte
// conversions of Integer, little-endian two's complement, as the code calls them.
using System.Numerics;

namespace NeinMath;

public static class IntegerConverter
{
    /// <summary>Reads a little-endian two's complement value.</summary>
    public static Integer FromByteArray(byte[] value) => new(new BigInteger(value));

    /// <summary>Writes the shortest little-endian two's complement form of the value.</summary>
    public static byte[] ToByteArray(Integer value) => value.Value.ToByteArray();
}
