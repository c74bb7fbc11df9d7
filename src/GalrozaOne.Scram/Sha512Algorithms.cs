/*
 * Implements the SCRAM primitives with SHA-512: HMAC, plain hash and PBKDF2. Each wraps the
 * freshly computed array in an ImmutableArray without copying it.
 */
using GalrozaOne.Scram.Authentication;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

internal sealed class Sha512Algorithms : IScramAlgorithms
{
    public string Name => "SHA-512";

    public ImmutableArray<byte> Hmac(ReadOnlySpan<byte> key, ReadOnlySpan<byte> input)
        => ImmutableCollectionsMarshal.AsImmutableArray(HMACSHA512.HashData(key, input));

    public ImmutableArray<byte> Hash(ReadOnlySpan<byte> str) => ImmutableCollectionsMarshal.AsImmutableArray(SHA512.HashData(str));

    public ImmutableArray<byte> Pbkdf2(ReadOnlySpan<byte> str, ReadOnlySpan<byte> salt, int iterations)
    {
        using Rfc2898DeriveBytes derive = new(str.ToArray(), salt.ToArray(), iterations, HashAlgorithmName.SHA512);
        // The requested length is the SHA-512 digest size, 64 bytes, giving a salted password one
        // digest long.
        return ImmutableCollectionsMarshal.AsImmutableArray(derive.GetBytes(SHA512.HashSizeInBytes));
    }
}
