/*
 * Implements the SCRAM primitives with SHA-1: HMAC, plain hash and PBKDF2. Each wraps the freshly
 * computed array in an ImmutableArray without copying it.
 */
using GalrozaOne.Scram.Authentication;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

internal sealed class Sha1Algorithms : IScramAlgorithms
{
    public string Name => "SHA-1";

    public ImmutableArray<byte> Hmac(ReadOnlySpan<byte> key, ReadOnlySpan<byte> input) => ImmutableCollectionsMarshal.AsImmutableArray(HMACSHA1.HashData(key, input));

    public ImmutableArray<byte> Hash(ReadOnlySpan<byte> str) => ImmutableCollectionsMarshal.AsImmutableArray(SHA1.HashData(str));

    public ImmutableArray<byte> Pbkdf2(ReadOnlySpan<byte> str, ReadOnlySpan<byte> salt, int iterations)
    {
        using Rfc2898DeriveBytes derive = new(str.ToArray(), salt.ToArray(), iterations, HashAlgorithmName.SHA1);
        // The PBKDF2 output length equals the SHA-1 digest size, 20 bytes, which becomes the
        // salted password.
        return ImmutableCollectionsMarshal.AsImmutableArray(derive.GetBytes(SHA1.HashSizeInBytes));
    }
}
