/*
 * Turns an algorithm name into a new HashAlgorithm instance. Names match exactly: either the .NET
 * class name or its lowercase form, and XXH64 is wrapped to behave as a HashAlgorithm.
 */
using System.Security.Cryptography;
using K4os.Hash.xxHash;

namespace GalrozaOne.IO.Factory;

/// <summary>
/// Hash algorithm factory
/// </summary>
public static class HashFactory
{
    /// <summary>
    /// Creates the specified algorithm.
    /// </summary>
    /// <param name="algorithmName">Name of the algorithm.</param>
    /// <returns></returns>
    /// <exception cref="System.ArgumentException">Unknown algorithm @algorithmName</exception>
    public static HashAlgorithm Create(string algorithmName)
    {
        // Matching is case-sensitive, so "Sha256" matches no case and falls through to the
        // exception.
        switch (algorithmName)
        {
            case nameof(MD5):
            case "md5":
                return MD5.Create();

            case nameof(SHA1):
            case "sha1":
                return SHA1.Create();

            case nameof(SHA256):
            case "sha256":
                return SHA256.Create();

            case nameof(SHA384):
            case "sha384":
                return SHA384.Create();

            case nameof(SHA512):
            case "sha512":
                return SHA512.Create();

            // Only the uppercase spelling is accepted here; "xxh64" throws.
            case ("XXH64"):
                return new XXH64().AsHashAlgorithm();
        }
        // A null name also ends up here, since a string switch on null matches no case.
        throw new ArgumentException("Unknown algorithm " + algorithmName, nameof(algorithmName));
    }
}
