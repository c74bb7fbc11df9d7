// Stand-in for the Pbkdf2 library's HmacPbkdf2DeriveBytes (not served by a package registry): PBKDF2
// whose pseudo-random function is an HMAC already keyed with the password.
using System.Security.Cryptography;

namespace Pbkdf2;

public class HmacPbkdf2DeriveBytes : Pbkdf2DeriveBytes
{
    private readonly HashAlgorithm _hmac;

    /// <param name="hmac">HMAC keyed with the password (e.g. HashMAC.HashMAC or HMACSHA256); it stays the caller's.</param>
    public HmacPbkdf2DeriveBytes(HashAlgorithm hmac, byte[] salt, int iterations) : base(salt, iterations)
        => _hmac = hmac ?? throw new ArgumentNullException(nameof(hmac));

    protected override int BlockLength => _hmac.HashSize / 8;

    protected override byte[] PseudoRandomFunction(byte[] data)
    {
        lock (_hmac)
            return _hmac.ComputeHash(data);
    }
}
