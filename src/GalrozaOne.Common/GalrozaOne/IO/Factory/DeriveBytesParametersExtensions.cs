using System.Security.Cryptography;
using System.Collections.Immutable;
using System.Security;
using GalrozaOne.Security;
using Pbkdf2;
using SHA3.Net;
using VirtualList;

namespace GalrozaOne.IO.Factory;

/// <summary>
/// Extensions to derive bytes from <see cref="IDeriveBytesParameters"/>
/// </summary>
public static partial class DeriveBytesParametersExtensions
{
    /// <summary>
    /// Derives bytes from the password.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <param name="password">The password.</param>
    /// <param name="length">The length.</param>
    /// <returns></returns>
    public static IReadOnlyList<byte> DeriveBytes(this IDeriveBytesParameters parameters, SecureString password, int length)
    {
        // The password is turned into UTF-8 bytes, so a SecureString and the same text passed as
        // bytes give the same key material.
        return parameters.DeriveBytes((ReadOnlySpan<byte>)password.ToUtf8(), length);
    }

    /// <summary>
    /// Derives bytes from the password.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <param name="password">The password.</param>
    /// <param name="length">The length.</param>
    /// <returns></returns>
    public static IReadOnlyList<byte> DeriveBytes(this IDeriveBytesParameters parameters, ReadOnlySpan<byte> password, int length)
    {
        // The deriver comes with the input block size of its hash, which the PBKDF2 branch uses as
        // the block size of the virtual list.
        var (deriveBytes, blockSize) = parameters.CreateDeriveBytes(password);
        // PBKDF2 can compute any block on demand
        if (deriveBytes is Pbkdf2DeriveBytes pbkdf2DeriveBytes)
            return new VirtualReadOnlyList<byte>((offset, count) => pbkdf2DeriveBytes.GetBytes(offset, count), length, blockSize);
        // Other derivers have no random access, so all requested bytes are produced at once and
        // copied into an immutable array.
        return deriveBytes.GetBytes(length).ToImmutableArray();
    }

    /// <summary>
    /// Creates the bytes deriver.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <param name="password">The password.</param>
    /// <returns></returns>
    public static (DeriveBytes, int) CreateDeriveBytes(this IDeriveBytesParameters parameters, SecureString password)
    {
        return parameters.CreateDeriveBytes((ReadOnlySpan<byte>)password.ToUtf8());
    }

    /// <summary>
    /// HMAC is built from the configured hash together with that hash's input block size, which it
    /// needs to pad the key.
    /// </summary>
    private static HashMAC.HashMAC CreateHashMac(this IDeriveBytesParameters parameters, byte[] key)
    {
        var hashAlgorithm = parameters.CreatePseudoRandomFunction(out var blockSize);
        return HashMAC.HashMAC.Create(key, hashAlgorithm, blockSize);
    }

    private static HashAlgorithm CreatePseudoRandomFunction(this IDeriveBytesParameters parameters, out int blockSize)
    {
        // The name is lowercased first, so "SHA3-512" and "sha3:512" both match. 72 and 128 are
        // the input block sizes in bytes of SHA3-512 and SHA-512.
        var (hashAlgorithm, hashBlockSize) = parameters.PseudoRandomFunction.ToLower() switch
        {
            "sha3:512" or "sha3-512" => ((HashAlgorithm)Sha3.Sha3512(), 72),
            "sha2:512" or "sha2-512" => ((HashAlgorithm)SHA512.Create(), 128),
            _ => throw new InvalidOperationException("Unknown algorithm " + parameters.PseudoRandomFunction)
        };
        blockSize = hashBlockSize;
        return hashAlgorithm;
    }
}
