/*
 * Supplies the hash, HMAC and PBKDF2 primitives that SCRAM authentication needs, all built on a
 * hash algorithm factory. Each call creates and disposes its own hash instance, so calls share no
 * hash state. HMAC and key derivation both pass blockOverride through to HashMAC.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using GalrozaOne.Scram.Authentication;
using Pbkdf2;

#pragma warning disable 1591

internal sealed class ScramHashProvider(
    Func<HashAlgorithm> hashAlgorithmFactory,
    int blockOverride,
    string name) : IScramAlgorithms
{
    public string Name { get; } = name;

    public ImmutableArray<byte> Hmac(ReadOnlySpan<byte> key, ReadOnlySpan<byte> message)
    {
        using var hashAlgorithm = hashAlgorithmFactory();

        using var hashMAC = new HashMAC.HashMAC(key.ToArray(), hashAlgorithm, blockOverride);
        // AsImmutableArray wraps the array it is given without copying, so ToArray first makes a
        // fresh array owned only by the result.
        return ImmutableCollectionsMarshal.AsImmutableArray(hashMAC.ComputeHash(message.ToArray()).ToArray());
    }

    public ImmutableArray<byte> ComputeHash(ReadOnlySpan<byte> value)
    {
        using var hashAlgorithm = hashAlgorithmFactory();

        return ImmutableCollectionsMarshal.AsImmutableArray(hashAlgorithm.ComputeHash(value.ToArray()).ToArray());
    }

    public ImmutableArray<byte> DeriveKey(ReadOnlySpan<byte> binaryData, ReadOnlySpan<byte> salt, int hashIterations)
    {
        using var hashAlgorithm = hashAlgorithmFactory();

        using var hashMAC = new HashMAC.HashMAC(binaryData.ToArray(), hashAlgorithm, blockOverride);
        using var pbkdf2 = new HmacPbkdf2DeriveBytes(hashMAC, salt.ToArray(), hashIterations);

        // The derived key is as long as one hash output in bytes: a 512-bit hash yields 64 bytes,
        // and a 256-bit hash yields 32.
        return ImmutableCollectionsMarshal.AsImmutableArray(pbkdf2.GetBytes(hashAlgorithm.HashSize / 8).ToArray());
    }

    /// <summary>
    /// The interface members forward to the public methods, so each pair of names gives identical
    /// results.
    /// </summary>
    ImmutableArray<byte> IScramAlgorithms.Hash(ReadOnlySpan<byte> value) => ComputeHash(value);

    ImmutableArray<byte> IScramAlgorithms.Pbkdf2(ReadOnlySpan<byte> binaryData, ReadOnlySpan<byte> salt, int hashIterations) => DeriveKey(binaryData, salt, hashIterations);
}
