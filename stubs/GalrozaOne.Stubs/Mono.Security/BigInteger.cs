// Stand-in for Mono.Security's Mono.Math.BigInteger (not served by a package registry): a
// non-negative big integer read from and written to big-endian bytes, carried by
// System.Numerics.BigInteger, with only the members the code calls.
namespace Mono.Math;

public class BigInteger
{
    private readonly System.Numerics.BigInteger _value;

    /// <summary>Reads an unsigned big-endian value.</summary>
    public BigInteger(byte[] inData)
    {
        ArgumentNullException.ThrowIfNull(inData);
        _value = new System.Numerics.BigInteger(inData, isUnsigned: true, isBigEndian: true);
    }

    /// <summary>Unsigned big-endian bytes, without leading zeros (a single zero byte for zero).</summary>
    public byte[] GetBytes() => _value.ToByteArray(isUnsigned: true, isBigEndian: true);

    public override string ToString() => _value.ToString();
}
