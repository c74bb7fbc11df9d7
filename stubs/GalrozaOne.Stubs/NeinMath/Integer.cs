// Stand-in for the NeinMath library's Integer (arbitrary-precision integer, not served by a package
// registry): only the members the code calls, carried by System.Numerics.BigInteger.
using System.Numerics;

namespace NeinMath;

/// <summary>
/// Signed integer of any size.
/// </summary>
public readonly struct Integer : IEquatable<Integer>, IComparable<Integer>
{
    internal readonly BigInteger Value;

    internal Integer(BigInteger value) => Value = value;

    /// <summary>Computes (this ^ exponent) mod modulus.</summary>
    public Integer ModPow(Integer exponent, Integer modulus) => new(BigInteger.ModPow(Value, exponent.Value, modulus.Value));

    public static implicit operator Integer(int value) => new(value);
    public static implicit operator Integer(long value) => new(value);

    public static bool operator ==(Integer left, Integer right) => left.Value == right.Value;
    public static bool operator !=(Integer left, Integer right) => left.Value != right.Value;
    public static bool operator <(Integer left, Integer right) => left.Value < right.Value;
    public static bool operator >(Integer left, Integer right) => left.Value > right.Value;
    public static bool operator <=(Integer left, Integer right) => left.Value <= right.Value;
    public static bool operator >=(Integer left, Integer right) => left.Value >= right.Value;

    public bool Equals(Integer other) => Value == other.Value;
    public override bool Equals(object? obj) => obj is Integer other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public int CompareTo(Integer other) => Value.CompareTo(other.Value);
    public override string ToString() => Value.ToString();
}
