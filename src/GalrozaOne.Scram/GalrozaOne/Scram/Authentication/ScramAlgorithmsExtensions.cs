/*
 * Derives the SCRAM key set from a password. PBKDF2 gives the salted password, and its HMAC with
 * "Client Key" and "Server Key" gives the client and server keys. Hashing the client key gives the
 * stored key.
 */
using System.Collections.Immutable;

namespace GalrozaOne.Scram.Authentication;

public static class ScramAlgorithmsExtensions
{
    /// <summary>
    /// UTF-8 bytes of the fixed labels, built once and reused for every key computation.
    /// </summary>
    private static readonly ImmutableArray<byte> ClientKeyArray = ImmutableArray.Create("Client Key"u8.ToArray());
    private static readonly ImmutableArray<byte> ServerKeyArray = ImmutableArray.Create("Server Key"u8.ToArray());

    public static ScramKeys ComputeKeys(this IScramAlgorithms algorithms, ReadOnlySpan<byte> password,
        ReadOnlySpan<byte> salt, int iterations)
    {
        var saltedPassword = algorithms.Pbkdf2(password, salt, iterations);
        var clientKey = algorithms.Hmac(saltedPassword.AsSpan(), ClientKeyArray.AsSpan());
        var storedKey = algorithms.Hash(clientKey.AsSpan());
        var serverKey = algorithms.Hmac(saltedPassword.AsSpan(), ServerKeyArray.AsSpan());
        return new()
        {
            SaltedPassword = saltedPassword,
            ClientKey = clientKey,
            StoredKey = storedKey,
            ServerKey = serverKey,
        };
    }
}
