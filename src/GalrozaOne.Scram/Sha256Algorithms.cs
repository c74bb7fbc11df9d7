/*
 * Implements the SCRAM primitives with SHA-256: HMAC, plain hash and PBKDF2. Each wraps the newly
 * computed array in an ImmutableArray without copying it.
 */
using GalrozaOne.Scram.Authentication;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

internal sealed class Sha256Algorithms : IScramAlgorithms
{
    public string Name => "SHA-256";

    public ImmutableArray<byte> Hmac(ReadOnlySpan<byte> key, ReadOnlySpan<byte> input) => ImmutableCollectionsMarshal.AsImmutableArray(HMACSHA256.HashData(key, input));

    public ImmutableArray<byte> Hash(ReadOnlySpan<byte> str) => ImmutableCollectionsMarshal.AsImmutableArray(SHA256.HashData(str));

    public ImmutableArray<byte> Pbkdf2(ReadOnlySpan<byte> str, ReadOnlySpan<byte> salt, int iterations)
    {
        using Rfc2898DeriveBytes derive = new(str.ToArray(), salt.ToArray(), iterations, HashAlgorithmName.SHA256);
        // The derived length matches the SHA-256 digest size, 32 bytes, so the salted password is
        // one digest long.
        return ImmutableCollectionsMarshal.AsImmutableArray(derive.GetBytes(SHA256.HashSizeInBytes));
    }
}
